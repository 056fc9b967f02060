using System;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Registers a URL scheme (HKCR\scheme) that starts an application with the URL, and removes it again.
    /// </summary>
    public static class CustomProtocol
    {
        /// <summary>What the last register or unregister call did, for the caller's log.</summary>
        public static string DebugLog { get; private set; }

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static void RegisterUrlProtocol(string protocol, string applicationPath)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(protocol))
            {
                key.SetValue("", "URL:" + protocol);
                key.SetValue("URL Protocol", "");
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", "\"" + applicationPath + "\" \"%1\"");
            }
            DebugLog = "Registered URL protocol " + protocol + " for " + applicationPath;
        }

        /// <summary>
        /// Removes the scheme only when its open command starts the given application, so a scheme
        /// that another application has taken over stays.
        /// </summary>
        public static void UnregisterUrlProtocol(string protocol, string applicationPath)
        {
            string command;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command"))
                command = key == null ? null : key.GetValue("", "").ToString();

            if (command != null && command.IndexOf(applicationPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(protocol);
                DebugLog = "Unregistered URL protocol " + protocol;
            }
            else
            {
                DebugLog = "URL protocol " + protocol + " is not registered for " + applicationPath;
            }
        }
    }
}
