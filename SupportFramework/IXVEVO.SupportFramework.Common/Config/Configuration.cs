using System;
using System.IO;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Config
{
    /// <summary>
    /// Commands and paths as the contact options name them: a command is an executable name,
    /// quoted or not, followed by its arguments ("\"KChat.exe\" /New 2" or "KChat.exe /New 2");
    /// a path may hold environment variables and is taken from the installed program's folder
    /// when it is not rooted.
    /// </summary>
    public static class Configuration
    {
        public static string GetExecutableName(string command)
        {
            string trimmed = (command ?? "").Trim();
            if (trimmed.StartsWith("\""))
            {
                int end = trimmed.IndexOf('"', 1);
                return end < 0 ? trimmed.Substring(1) : trimmed.Substring(1, end - 1);
            }
            int space = trimmed.IndexOf(' ');
            return space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        /// <summary>What follows the executable name, trimmed; "" when nothing does.</summary>
        public static string GetExecutableArguments(string command)
        {
            string trimmed = (command ?? "").Trim();
            int start = trimmed.StartsWith("\"") ? trimmed.IndexOf('"', 1) + 1 : trimmed.IndexOf(' ');
            return start <= 0 || start >= trimmed.Length ? "" : trimmed.Substring(start).Trim();
        }

        /// <summary>
        /// The full path: environment variables expanded, a relative path joined to MainAppPath.
        /// A folder keeps its trailing backslash, so a file name can be appended.
        /// </summary>
        public static string GetExecutablePath(string path)
        {
            string expanded = Environment.ExpandEnvironmentVariables(path ?? "");
            return Path.IsPathRooted(expanded) ? expanded : SupportAssistantCommon.MainAppPath + expanded;
        }

        /// <summary>
        /// True when what a contact option depends on is there: "REG:&lt;key&gt;\&lt;value&gt;" a registry
        /// value (key with its hive, e.g. HKEY_LOCAL_MACHINE\...), else a file. "%serialNumber%" in
        /// either stands for the device's serial number.
        /// </summary>
        public static bool CheckChildDependency(string path, string serialNumber, bool isRemoteDevice)
        {
            string resolved = (path ?? "").Replace("%serialNumber%", serialNumber ?? "");
            int reg = resolved.IndexOf("REG:", StringComparison.Ordinal);
            if (reg < 0)
                return File.Exists(resolved);
            string key = resolved.Substring(reg + 4);
            int split = key.LastIndexOf('\\');
            try
            {
                return split > 0 && Registry.GetValue(key.Substring(0, split), key.Substring(split + 1), null) != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
