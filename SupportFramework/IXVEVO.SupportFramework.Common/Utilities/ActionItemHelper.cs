using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// The action items that the health check's ActiveCheck left for the user, one subkey each
    /// under HKLM ...\Velvito-Calmelix\HPActiveSupport\HPHC\ActionItems.
    /// </summary>
    public static class ActionItemHelper
    {
        /// <summary>The number of open action items; "" when the health check keeps none.</summary>
        public static string GetActiveCheckCount()
        {
            using (RegistryKey items = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPHC\ActionItems"))
            {
                return items == null ? "" : items.SubKeyCount.ToString();
            }
        }
    }
}
