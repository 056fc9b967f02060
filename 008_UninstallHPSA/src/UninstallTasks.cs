using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using IXVEVO.SupportFramework.ServiceManager.Scheduler;
using Microsoft.Win32;
using UninstallHPSA;

namespace InstallHPSA
{
    /// <summary>
    /// The single steps of the uninstall that Program strings together.
    /// </summary>
    internal static class UninstallTasks
    {
        private static string UninstallReportKey
        {
            // Lives in the 32-bit view on 64-bit Windows, like the other product keys.
            get { return "SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSAUninstallReport"; }
        }

        private static string UninstallKey
        {
            get { return "SOFTWARE\\" + UninstallSettings.str64RegPath + "Microsoft\\Windows\\CurrentVersion\\Uninstall"; }
        }

        internal static void WriteUninstallReportRegEntry(string name, string value)
        {
            try
            {
                // CreateSubKey makes the key when it is missing. Any failure is logged, and the
                // value is not kept.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallReportKey))
                    key.SetValue(name, value);
            }
            catch (Exception ex)
            {
                Program.LogMessage("WriteUninstallReportRegEntry " + name + ": " + ex.Message);
            }
        }

        /// <summary>The value kept for the report, "" when it was never written.</summary>
        internal static string GetUninstallReportValueFromRegistry(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallReportKey))
                return key == null ? "" : key.GetValue(name, "").ToString();
        }

        /// <summary>Gives the Administrators full control of a file or folder; failures are only logged.</summary>
        internal static void AddFileSecurity(string path)
        {
            try
            {
                var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                // Folders get a rule that new children inherit. Existing children are handled by
                // GrantAdminAccessToFolderRecursively.
                if (Directory.Exists(path))
                {
                    DirectorySecurity security = Directory.GetAccessControl(path);
                    security.AddAccessRule(new FileSystemAccessRule(administrators, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(path, security);
                }
                else if (File.Exists(path))
                {
                    FileSecurity security = File.GetAccessControl(path);
                    // A path that is neither a file nor a folder is left untouched.
                    security.AddAccessRule(new FileSystemAccessRule(administrators, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(path, security);
                }
            }
            catch (Exception ex)
            {
                Program.LogMessage("AddFileSecurity " + path + ": " + ex.Message);
            }
        }

        internal static void GrantAdminAccessToFolderRecursively(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            AddFileSecurity(folder);
            // The folder is done first, then every file and subfolder below it. A failure on one
            // entry is logged by AddFileSecurity, and the walk goes on.
            foreach (string entry in Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories))
                AddFileSecurity(entry);
        }

        /// <summary>Ends every other process whose program file lies in the folder.</summary>
        internal static void KillProcessesInFolder(string folder)
        {
            // Normalised to end with exactly one separator, so "...\App" does not also match
            // "...\App2".
            string prefix = folder.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The uninstaller may run from a folder it clears, so it never ends itself.
            int self = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // MainModule throws for processes that can't be inspected, and the catch below
                    // skips those.
                    if (process.Id != self && process.MainModule.FileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        Program.LogMessage("killing process " + process.MainModule.FileName);
                        process.Kill();
                        // Waits up to 10 seconds for the process to end. The loop goes on even if
                        // it hasn't.
                        process.WaitForExit(10000);
                    }
                }
                catch (Exception)
                {
                    // processes of other users or the system can't be inspected; they are not ours
                }
            }
        }

        internal static void KillProcessesInHPSFFolder()
        {
            KillProcessesInFolder(UninstallSettings.getMainAppPath());
            KillProcessesInFolder(UninstallSettings.getHCAppPath());
        }

        /// <summary>Closes the tray component, which runs from the framework's HPSFMessenger folder.</summary>
        internal static void HideTaskBar()
        {
            KillProcessesInFolder(UninstallSettings.getResourcesPath() + "\\HPSFMessenger");
        }

        /// <summary>Removes the autostart entries that start the tray component; true on a failure.</summary>
        internal static bool UnregisterTaskbar()
        {
            // Matched by folder substring, so every Run value whose command points into
            // HPSFMessenger is removed.
            return DeleteRunValues("Run", UninstallSettings.getResourcesPath() + "\\HPSFMessenger");
        }

        /// <summary>
        /// Deletes the values of the machine's Run/RunOnce keys (both registry views) whose command
        /// lies in the folder; true when one could not be deleted.
        /// </summary>
        internal static bool DeleteRunValues(string runKey, string folder)
        {
            bool error = false;
            // Covers the native and 32-bit views. On 32-bit Windows both are "", and Distinct
            // keeps one.
            foreach (string view in new[] { "", UninstallSettings.str64RegPath }.Distinct())
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + view + "Microsoft\\Windows\\CurrentVersion\\" + runKey, true))
                    {
                        // A missing key is not an error.
                        if (key == null)
                            continue;
                        // GetValueNames returns an array up front, so deleting values inside the
                        // loop is allowed.
                        foreach (string name in key.GetValueNames())
                        {
                            if (key.GetValue(name, "").ToString().IndexOf(folder, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                Program.LogMessage("deleting " + runKey + " value " + name);
                                key.DeleteValue(name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.LogMessage("DeleteRunValues: " + ex.Message);
                    // A failure in one view marks the result, but the other view is still tried.
                    error = true;
                }
            }
            return error;
        }

        /// <summary>Removes the shortcuts named after the product from the public desktop and start menu; true on a failure.</summary>
        internal static bool RemoveHPSAShortcuts()
        {
            return DeleteShortcuts("HP Support Assistant");
        }

        internal static bool DeleteShortcuts(string name)
        {
            bool error = false;
            foreach (string folder in new[] { "%PUBLIC%\\Desktop", "%ProgramData%\\Microsoft\\Windows\\Start Menu\\Programs" })
            {
                try
                {
                    // Removes both "name.lnk" and a folder of the same name, the folder with
                    // everything in it.
                    string path = Environment.ExpandEnvironmentVariables(folder) + "\\" + name;
                    if (File.Exists(path + ".lnk"))
                    {
                        Program.LogMessage("deleting shortcut " + path + ".lnk");
                        File.Delete(path + ".lnk");
                    }
                    if (Directory.Exists(path))
                    {
                        Program.LogMessage("deleting shortcut folder " + path);
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception ex)
                {
                    Program.LogMessage("DeleteShortcuts: " + ex.Message);
                    // A failure in one location doesn't stop the other.
                    error = true;
                }
            }
            return error;
        }

        /// <summary>Stops a health scan that the Active Health task may be running.</summary>
        internal static void CancelPossibleHealthCheck()
        {
            try
            {
                TaskSchedulerClass taskService = new TaskSchedulerClass();
                if (!taskService.Connected)
                {
                    taskService.Connect(null, null, null, null);
                }
                // A missing folder throws into the catch, and then there is nothing to stop.
                foreach (IRegisteredTask t in taskService.GetFolder("\\MellaDor\\HP Active Health").GetTasks(0))
                {
                    Program.LogMessage("stopping health check task: " + t.Name);
                    // Stop takes a flags argument, passed as 0.
                    t.Stop(0);
                }
            }
            catch (Exception ex)
            {
                Program.LogMessage("CancelPossibleHealthCheck: " + ex.Message);
            }
        }

        /// <summary>Has regsvr32 unregister the DLL when it is there; a failure is only logged.</summary>
        internal static void UnRegisterDll(string dllPath)
        {
            if (!File.Exists(dllPath))
                return;
            try
            {
                // /u unregisters, and /s suppresses regsvr32's dialogs so nothing waits for the
                // user.
                RunAndWait(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\regsvr32.exe", "/u /s \"" + dllPath + "\"");
            }
            catch (Exception ex)
            {
                Program.LogMessage("UnRegisterDll " + dllPath + ": " + ex.Message);
            }
        }

        /// <summary>Runs a program hidden and returns its exit code.</summary>
        private static int RunAndWait(string fileName, string arguments)
        {
            Program.LogMessage("running " + fileName + " " + arguments);
            // Runs with no shell and no window. WaitForExit below has no time limit.
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false }))
            {
                process.WaitForExit();
                Program.LogMessage("exit code: " + process.ExitCode);
                return process.ExitCode;
            }
        }

        /// <summary>The user's UI language, e.g. "en-US".</summary>
        internal static string getAslLanguage()
        {
            string language = CultureInfo.CurrentUICulture.Name;
            // The invariant culture has an empty name, and en-US stands in for it.
            return string.IsNullOrEmpty(language) ? "en-US" : language;
        }

        /// <summary>The version of Windows as WMI gives it, "" when it can't be read.</summary>
        internal static string GetOSVersionToReport()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
                {
                    // Only the first result is used.
                    foreach (ManagementObject os in searcher.Get())
                        return os["Version"].ToString();
                }
            }
            catch (Exception ex)
            {
                Program.LogMessage("GetOSVersionToReport: " + ex.Message);
            }
            return "";
        }

        /// <summary>The product code under which Windows Installer lists the product, "" when it is not listed.</summary>
        internal static string getProductGuid()
        {
            return FindProductCode("HP Support Assistant");
        }

        private static string FindProductCode(string displayName)
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                    return "";
                foreach (string code in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey product = uninstall.OpenSubKey(code))
                    {
                        // Only subkeys named by a valid GUID count, and the first match wins.
                        if (product != null && displayName == product.GetValue("DisplayName", "").ToString() && UninstallSettings.isValidGuid(code))
                            return code;
                    }
                }
            }
            return "";
        }

        /// <summary>Has Windows Installer remove the product; returns its exit code, 0 when there is nothing to remove.</summary>
        internal static int remProduct(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return 0;
            try
            {
                // /qn runs without UI. REBOOT=ReallySuppress keeps msiexec from restarting the
                // machine.
                return RunAndWait(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\msiexec.exe", "/x " + productCode + " /qn REBOOT=ReallySuppress");
            }
            catch (Exception ex)
            {
                Program.LogMessage("remProduct " + productCode + ": " + ex.Message);
                // Windows Installer's code for a fatal error, so callers treat a failure to start
                // msiexec like a failed removal.
                return 1603;
            }
        }

        /// <summary>Removes the products installed beside the framework.</summary>
        internal static void remOtherMSI()
        {
            foreach (string name in new[] { "HP Active Support", "HP Health Check" })
            {
                string code = FindProductCode(name);
                // Products that aren't listed are skipped.
                if (code.Length > 0)
                {
                    Program.LogMessage("removing " + name + " " + code + ", result " + remProduct(code));
                }
            }
        }

        /// <summary>Deletes what the uninstall left in the temp folders for itself.</summary>
        internal static void performPostUninstall()
        {
            foreach (string file in new[] { Path.GetTempPath() + "HPHASUtil.exe", Program.uninstallTempDir + "\\temp.bat" })
            {
                if (File.Exists(file))
                {
                    Program.LogMessage("deleting " + file);
                    // Clearing attributes such as read-only lets File.Delete remove the file.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }
        }
    }
}
