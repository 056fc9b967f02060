using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// The security settings of Windows that the PC state reports, read where Windows keeps them.
    /// Each returns the stored number as text, or "" when it is not set.
    /// </summary>
    public static class SecCenter
    {
        /// <summary>The automatic update option (AUOptions): the policy's when one is set, else the user's choice.</summary>
        public static string GetOSUpdateStatus()
        {
            object option = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "AUOptions", null)
                ?? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "AUOptions", null);
            return option == null ? "" : option.ToString();
        }

        /// <summary>User Account Control (EnableLUA): "1" on, "0" off.</summary>
        public static string GetUACStatus()
        {
            object enabled = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", null);
            return enabled == null ? "" : enabled.ToString();
        }
    }
}
