/*
 * Removes the support application from the machine in several phases, each started as a separate
 * run of this executable, with the first argument choosing the phase. The /Services,
 * /PrepareUninstall, /KeepPreferences and /PostUninstall phases each do one job and then exit with
 * code 0. /ProductCode, /silent, /s or any other argument runs the full removal: services,
 * scheduled tasks, protocol handlers, registry keys, folders, an optional report and a survey
 * page. Static flags set early in Main steer every later helper, and registry entries carry
 * choices from one phase run to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using IXVEVO.SupportFramework.ServiceManager.Scheduler;
using InstallHPSA;
using static UninstallHPSA.MessageBoxIndirect;

namespace UninstallHPSA
{
    class Program
    {
        /// <summary>
        /// Static field initializers run in textual order, so this instance must stay above
        /// uninstallTempDir, which reads progFilesPath from it while the class initializes. If it
        /// were moved below, that field would be built from a null instance and class
        /// initialization would fail.
        /// </summary>
        internal static UninstallSettings UninstallSettings = new UninstallSettings();
        internal static StringBuilder sbInstall = new StringBuilder();
        /// <summary>
        /// Set only from the second argument of /ProductCode or /silent and otherwise left null.
        /// When it is null or empty, remInstallShieldMess skips the leftover installer key and
        /// folder and only deletes the cached package.
        /// </summary>
        private static string strProductCode;
        /// <summary>
        /// Starts at 0 in Main and is overwritten only by removeHPSA with the result of remProduct,
        /// so it is nonzero only when the non-legacy removal reports a failure. Main returns this
        /// value, while an exception caught in Main returns 1 instead.
        /// </summary>
        private static int ExitCode;
        /// <summary>
        /// Becomes true in three ways: upgrade.txt is present, the user answers Yes in the
        /// /KeepPreferences dialog, or the full run finds the KeepPreferences report entry that the
        /// dialog phase wrote. removeWindowsTask and deleteRegKeys both read it, so it must be
        /// settled before they run.
        /// </summary>
        private static bool keepPreferences = false;
        /// <summary>
        /// Working folder that /Services and /PrepareUninstall fill with copies of the uninstaller
        /// and the help updater. removeUninstaller empties it during /PostUninstall.
        /// </summary>
        internal static string uninstallTempDir = UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\HPSAUninstallTemp";
        internal static string dashesLine = "---------------------------------------------------------------";
        /// <summary>
        /// Cleared only when upgrade.txt contains the text KeepSystemTray. While it stays true, the
        /// full run unregisters the taskbar component and deletes both Resources folders. When it
        /// is false, removeAppsDirs keeps only the messenger subfolder of Resources.
        /// </summary>
        internal static bool RemoveSystemTray = true;
        /// <summary>
        /// Set from the presence of upgrade.txt in the temp folder. It skips the preference dialog,
        /// the report, the survey, the ActiveHealth removal and several deletions, and it keeps the
        /// warranty tasks and the user's screen settings.
        /// </summary>
        internal static bool isUpgrade = false;
        /// <summary>
        /// True when the LHAdmin value reads "1", or after /s writes that value. It suppresses the
        /// keep-preferences dialog and the survey page; the /silent argument does not set it.
        /// </summary>
        internal static bool silentModeOn = false;
        /// <summary>
        /// Set only by the /silent argument. Together with isUpgrade it decides whether an
        /// uninstall report is built at all, so every report write below repeats the same two-flag
        /// check.
        /// </summary>
        internal static bool legacyUninstall = false;
        /// <summary>
        /// Stays null unless the full run is neither an upgrade nor legacy. Each later assignment
        /// to it is guarded by the same !isUpgrade &amp;&amp; !legacyUninstall test, or by a null
        /// check, so no write reaches a null report.
        /// </summary>
        internal static UninstallReport uninstallReport = null;
        /// <summary>
        /// Set only in the full run, when the IsUserOptedIn report entry holds any non-empty text.
        /// The report is sent only while this is true.
        /// </summary>
        internal static bool isUserOptedIn = false;

        /// <summary>
        /// Creation flag passed to RegisterTaskDefinition. In the Task Scheduler API, create is 2
        /// and update is 4, so 6 creates the task if missing or replaces its definition if present.
        /// </summary>
        private const int TaskCreateOrUpdate = 6;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                bool legacy = false;

                // With no arguments the process exits at once. Environment.Exit ends the process
                // without running Main's finally block, so none of the end-of-session logging, log
                // copying or key removal happens. The same holds for every phase branch below that
                // calls Environment.Exit.
                if (args == null || args.Length == 0) {
                    LogMessage("UninstallHPSA.exe is called without any parameter,exiting...");
                    Environment.Exit(0);
                }

                // check if this is silent mode, need to log out
                RegistryKey hpsfKey64bit64 = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport\\HPSF");
                // The value is compared to "1" ignoring case. A value of "1" turns silent mode on,
                // while "0", any other text or a missing value leaves it off. The key is opened
                // read-only here and reused later by the /KeepPreferences and /s branches.
                if (hpsfKey64bit64 != null && hpsfKey64bit64.GetValue("LHAdmin") != null && string.Compare(hpsfKey64bit64.GetValue("LHAdmin").ToString(), "1", true) == 0)
                {
                    silentModeOn = true;
                }

                ExitCode = 0;

                // first check if this is upgrade

                string applicationVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
                LogMessage("Uninstaller is initializing, the current uninstallHPSA version is: " + applicationVersion);
                

                // The marker file lives in the temp folder of the account running this process. It
                // is deleted only by /PostUninstall, so every phase run before that one sees the
                // same upgrade state. Its text is only searched for the KeepSystemTray token.
                if (File.Exists(Path.GetTempPath() + "upgrade.txt"))
                {

                    if(File.ReadAllText(Path.GetTempPath() + "upgrade.txt").Contains("KeepSystemTray"))
                    {
                        RemoveSystemTray = false;
                    }

                    LogMessage("upgrade.txt exists, this is an upgrade. RemoveSystemTray: " + RemoveSystemTray.ToString());
                    isUpgrade = true;
                    keepPreferences = true;
                }

                // The first four options and /ProductCode and /silent match exactly and
                // case-sensitively. Only the /s branch trims and lower-cases its argument. For
                // example, " /S" selects silent mode, but "/services" matches no phase and falls
                // through to the full removal.
                if (args.Length != 0)
                {
                    // Sets legacy but not legacyUninstall. The full run then skips remOtherMSI and
                    // removeHPSA yet still builds the report, and the optional product code feeds
                    // the leftover-key cleanup in remInstallShieldMess.
                    if (args[0] == "/ProductCode")
                    {
                        legacy = true;
                        if (args.Length > 1)
                        {
                            strProductCode = args[1];
                            LogMessage("passing ProductCode to uninstall HPSA, the code is: " + strProductCode);
                        }
                    }
                    else if (args[0] == "/silent")
                    {
                        // Sets both legacy flags. This skips the product removal calls, the report
                        // and the opt-in check, but it leaves silentModeOn alone, so the survey
                        // page still depends on the LHAdmin value.
                        LogMessage("/silent is passed as argument");
                        legacy = true;
                        legacyUninstall = true;
                        if (args.Length > 1)
                        {
                            strProductCode = args[1];
                        }
                    }
                    else if (args[0] == "/Services")
                    {
                        // this is called by the Setup.exe to uninstall services and kill processes
                        LogMessage("/Services is passed as argument");

                        LogMessage("Calling HideTaskBar");
                        // In this phase the taskbar is hidden and shortcuts are removed first.
                        // Scheduled tasks are then stopped and removed before services are
                        // stopped, services are stopped before processes in the program folders
                        // are killed, and only then are the services removed. stopHPSATasks,
                        // removeWindowsTask, stopService and remService each catch and log their
                        // own errors, so one failure does not end the phase.
                        UninstallTasks.HideTaskBar();

                        LogMessage("Removing HPSF shortcuts");
                        // also remove the HPSA shortcuts/folder so we don't have to call 2 apps for it
                        //the launch HP Support Assistant shortcut fails silently if not removed here
                        UninstallTasks.RemoveHPSAShortcuts();

                        LogMessage("Trying to stop all HPSA related scheduled tasks");
                        stopHPSATasks();

                        LogMessage("Removing windows tasks");
                        // Here keepPreferences can only be true through upgrade.txt, because the
                        // dialog runs in a separate /KeepPreferences invocation. The warranty
                        // tasks are therefore deleted now unless this is an upgrade. The full run
                        // calls this method again later.
                        removeWindowsTask();

                        LogMessage("Cancel possible health check");
                        UninstallTasks.CancelPossibleHealthCheck();

                        LogMessage("Stopping services");
                        // stopService looks up services by their service name and quietly skips
                        // names that are not installed. Each call waits at most ten seconds for
                        // the stop before moving on.
                        stopService("TrustedInstaller");
                        stopService("HP Support Assistant Service");
                        // stop service from the source of image
                        stopService("HP Health Check Service");

                        stopService("hpqwmiex");
                        stopService("hpqcaslwmiex");

                        LogMessage("Stopping all the processes in HP Support Framework and HP Health Check folder");
                        UninstallTasks.KillProcessesInHPSFFolder();

                        LogMessage("Removing services");
                        // remService issues its own net stop before removing, so a service that
                        // ignored the earlier stop request is asked again before deletion.
                        remService("HP Health Check Service");
                        //only calls when software update is 100 or greater, or installs where the image source installs software update
                        // the service is installed by the hphc_service.exe
                        // the below statement removes the service installed by the hphc_service.exe
                        remService("HP Support Assistant Service");

                        // unreg ddemo, as checkmui in system may lock the dll
                        UninstallTasks.UnRegisterDll(Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                                                     "\\Help\\OEM\\scripts\\checkmui.dll");

                        // need to copy UninstallHPSA.exe from the program data folder to temp folder
                        StringBuilder strbInstall = new StringBuilder();
                        strbInstall.AppendLine("@ECHO OFF");

                        LogMessage("creating temp.bat");
                       
                        // Resets the attributes of a copy left in the temp folder by an earlier
                        // run, so that a read-only or hidden file does not block the copy the
                        // batch file will make.
                        if (File.Exists(uninstallTempDir + "\\UninstallHPSA.exe"))
                        {
                            File.SetAttributes(uninstallTempDir + "\\UninstallHPSA.exe", FileAttributes.Normal);
                        }

                        // A copy line for the tools uninstaller is added only when that file
                        // exists, while the help updater copy line below is added unconditionally.
                        // The xcopy switches overwrite read-only files (/r), suppress the
                        // overwrite prompt (/y), include subfolders (/s) and print nothing (/q),
                        // and output goes to nul.
                        if (File.Exists(UninstallSettings.getHCAppPath() + "tools\\UninstallHPSA.exe"))
                        {
                            File.SetAttributes(UninstallSettings.getHCAppPath() + "tools\\UninstallHPSA.exe", FileAttributes.Normal);
                            strbInstall.AppendLine("xcopy \"" + UninstallSettings.getHCAppPath() + "tools\\UninstallHPSA.exe\" \"" + uninstallTempDir + "\\\" /r /y /s /q > nul");
                            LogMessage("The UninstallHPSA.exe exists in " + UninstallSettings.getHCAppPath() + "tools\\");
                        }
                        strbInstall.AppendLine("xcopy \"" + UninstallSettings.getMainAppPath() + "Resources\\HPHelpUpdater.exe" + "\" \"" + uninstallTempDir + "\\\" /r /y /s /q > nul");
                        // File.WriteAllText does not create missing folders, so the folder must
                        // exist before the batch file is written.
                        if (!Directory.Exists(uninstallTempDir))
                        {
                            Directory.CreateDirectory(uninstallTempDir);
                        }
                        // Encoding.Default writes the system ANSI code page, which cmd reads for
                        // batch files. The batch file is only written in this branch and is not
                        // started here.
                        File.WriteAllText(
                            uninstallTempDir + "\\temp.bat",
                            strbInstall.ToString(), System.Text.Encoding.Default);
                        LogMessage("temp.bat created. Exiting");
                        Environment.Exit(0);
                    }
                    else if (args[0] == "/PrepareUninstall")
                    {
                        // stop the services to make sure files in program data can be removed successfully
                        LogMessage("Stopping services");
                        // Unlike /Services, this phase stops the services first and removes none
                        // of them, no scheduled tasks are deleted, and the taskbar and processes
                        // are handled afterward.
                        stopService("hpqwmiex");
                        stopService("hpqcaslwmiex");

                        stopService("TrustedInstaller");
                        stopService("HP Support Assistant Service");
                        // stop service from the source of image
                        stopService("HP Health Check Service");

                        LogMessage("Calling HideTaskBar");
                        UninstallTasks.HideTaskBar();

                        LogMessage("Trying to stop all HPSA related scheduled tasks");
                        stopHPSATasks();

                        LogMessage("Cancel possible health check");
                        UninstallTasks.CancelPossibleHealthCheck();

                        LogMessage("Stopping all the processes in HP Support Framework and HP Health Check folder");
                        UninstallTasks.KillProcessesInHPSFFolder();


                        try
                        {
                            // create the temp folder if it doesn't exists
                            if (!Directory.Exists(uninstallTempDir))
                            {
                                LogMessage($"the uninstall folder {uninstallTempDir} doesn't exist, creating the folder");
                                // The working folder is created before any access rules are added
                                // to it or files are copied into it.
                                Directory.CreateDirectory(uninstallTempDir);
                            }

                            LogMessage("granting access to " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework");
                            // Access is granted on the shared data folder and on the working
                            // folder before any attribute changes or copies, because
                            // File.SetAttributes and File.Copy fail on files the process is not
                            // allowed to change.
                            UninstallTasks.AddFileSecurity(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework");

                            //give admin access to uninstallDir
                            UninstallTasks.AddFileSecurity(uninstallTempDir);

                            // clean up the helpupdater and its config file before copy to the temp folder
                            if (File.Exists(uninstallTempDir + "\\HPHelpUpdater.exe"))
                            {
                                // File.Copy with overwrite still fails on a read-only destination.
                                // Existing copies of the updater and its config are therefore
                                // given access and Normal attributes first, so the copies below
                                // can replace them.
                                LogMessage("removing read-only attribute for file HPHelpUpdater.exe");
                                UninstallTasks.AddFileSecurity(uninstallTempDir + "\\HPHelpUpdater.exe");
                                File.SetAttributes(uninstallTempDir + "\\HPHelpUpdater.exe", FileAttributes.Normal);
                            }
                            if (File.Exists(uninstallTempDir + "\\HPHelpUpdater.exe.config"))
                            {
                                LogMessage("removing read-only attribute for file HPHelpUpdater.exe.config");
                                UninstallTasks.AddFileSecurity(uninstallTempDir + "\\HPHelpUpdater.exe.config");
                                File.SetAttributes(uninstallTempDir + "\\HPHelpUpdater.exe.config", FileAttributes.Normal);
                            }

                            // the HPHelpUpdater.exe may be locked by one previous HPSA uninstall failure, thus copy anyway
                            if (File.Exists(UninstallSettings.getMainAppPath() + "Resources\\HPHelpUpdater.exe" ))
                            {
                                // The config copy is guarded only by the check on the executable.
                                // Any exception here, such as a locked file, jumps to the catch
                                // below, which skips every later copy in this phase.
                                LogMessage($"Copying HPHelpUpdater.exe from {UninstallSettings.getMainAppPath() + "Resources\\HPHelpUpdater.exe"} to {uninstallTempDir + "\\HPHelpUpdater.exe"}");
                                File.Copy(UninstallSettings.getMainAppPath() + "Resources\\HPHelpUpdater.exe", uninstallTempDir + "\\HPHelpUpdater.exe", true);
                                File.Copy(UninstallSettings.getMainAppPath() + "Resources\\HPHelpUpdater.exe.config", uninstallTempDir + "\\HPHelpUpdater.exe.config", true);
                            }
                            if (File.Exists(uninstallTempDir + "\\UninstallHPSA.exe"))
                            {
                                // The earlier copy of the uninstaller in the working folder is
                                // unlocked the same way before the app folder's uninstaller
                                // overwrites it.
                                UninstallTasks.AddFileSecurity(uninstallTempDir + "\\UninstallHPSA.exe");
                                File.SetAttributes(uninstallTempDir + "\\UninstallHPSA.exe", FileAttributes.Normal);
                            }

                            if (File.Exists(UninstallSettings.getMainAppPath() + "UninstallHPSA.exe"))
                            {
                                LogMessage("Copying UninstallHPSA.exe in application folder to ProgramData");
                                File.Copy(UninstallSettings.getMainAppPath() + "UninstallHPSA.exe", uninstallTempDir + "\\UninstallHPSA.exe", true);
                            }
                            
                            // Any existing copy in the shared data folder is first reset by
                            // RemoveFileSecurity, which gives Administrators full control, and its
                            // attributes are cleared, so the overwrite below can succeed.
                            var uninstallerProgramDataFile = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MellaDor\\UninstallHPSA.exe");
                            if (File.Exists(uninstallerProgramDataFile))
                            {
                                RemoveFileSecurity(uninstallerProgramDataFile);
                                File.SetAttributes(uninstallerProgramDataFile, FileAttributes.Normal);
                            }

                            if (File.Exists(Path.Combine(UninstallSettings.getMainAppPath() + "LaunchUninstaller.exe")))
                            {
                                LogMessage("Copying UninstallHPSA.exe in application folder to ProgramData");
                                // LaunchUninstaller.exe is stored under the name UninstallHPSA.exe
                                // in the shared data folder. RemoveFileSecurity then applies its
                                // restricted rule set to the new file.
                                File.Copy(UninstallSettings.getMainAppPath() + "LaunchUninstaller.exe", uninstallerProgramDataFile, true);
                                File.SetAttributes(uninstallTempDir + "\\UninstallHPSA.exe", FileAttributes.Normal);
                                RemoveFileSecurity(uninstallerProgramDataFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the copy steps is only logged. The phase still exits
                            // with code 0, so the caller cannot tell from the exit code whether
                            // the copies happened.
                            LogMessage("exception in /PrepareUninstall: " + ex.Message);
                            LogMessage("Stacktrace: " + ex.StackTrace);
                        }

                        Environment.Exit(0);
                    }
                    else if (args[0] == "/KeepPreferences")
                    {
                        // this step must happen before the remove registry step
                        if (!isUpgrade)
                        {
                            LogMessage("checking if user is opted in for uninstall report");
                            // Only a CIPOptin value of exactly "1" writes the IsUserOptedIn entry.
                            // Any other value, or no value, writes nothing, and the full run
                            // treats any non-empty entry as opted in.
                            if (hpsfKey64bit64 != null && hpsfKey64bit64.GetValue("CIPOptin") != null)
                            {
                                if (hpsfKey64bit64.GetValue("CIPOptin").ToString() == "1")
                                {
                                    LogMessage("user is opted in, we need to send IIS report during uninstall");
                                    UninstallTasks.WriteUninstallReportRegEntry("IsUserOptedIn", "true");
                                }
                                else
                                {
                                    LogMessage("user is not opted in, we don't need to send IIS report during uninstall");
                                }
                            }

                            // write the HPSA version value into registry, this will be used when telling C# report need to be sent during uninstall process
                            string hpsaVersion = UninstallSettings.getAppVersion();
                            // The version written here is read back twice: a few lines below to
                            // decide on the image cleanup, and in the full run, where it fills the
                            // report and the survey URL.
                            UninstallTasks.WriteUninstallReportRegEntry("HPSAVersion", hpsaVersion);


                            // In silent mode no dialog is shown and keepPreferences stays false,
                            // because an upgrade never reaches this code. Preferences are
                            // therefore not kept in silent mode.
                            if (!silentModeOn)
                            {
                                // there may be a failure opening the UI component (another msgbox open already), so assume positive response
                                string sMessage = UninstallSettings.getResourceTranslation("Uninstall_keepPreferencesDescription");
                                string sTitle = UninstallSettings.getResourceTranslation("Uninstall_keepPreferencesTitle");
                                // The result starts as Ignore, and only Yes counts as keeping
                                // preferences. A dialog that throws, a No answer or a closed
                                // dialog all lead to the preferences not being kept.
                                DialogResult result = DialogResult.Ignore;

                                try
                                {
                                    using (System.Windows.Forms.Form f = new System.Windows.Forms.Form())
                                    {
                                        // A temporary Form serves as the owner window and is
                                        // disposed right after the call. The SystemModal modality
                                        // is a property of MessageBoxIndirect.
                                        result = new MessageBoxIndirect(f, sMessage, sTitle, MessageBoxButtons.YesNo,MessageBoxIcon.Question) { Modality = MessageBoxExModality.SystemModal }.Show();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessage("exception showing keeping preferences dialog: " + ex.Message);
                                }
                                
                                if (result == DialogResult.Yes)
                                {
                                    keepPreferences = true;
                                    LogMessage("User accepted to keep hpsa preferences");
                                }
                                else
                                {
                                    LogMessage("User chooses not to keep hpsa preferences");
                                }
                            }

                           
                            // try remove ProductImageFile if from HPSA version before 8390
                            try
                            {
                                string oldHpsaVersion = UninstallTasks.GetUninstallReportValueFromRegistry("HPSAVersion");
                                if (!string.IsNullOrEmpty(oldHpsaVersion) && new Version(oldHpsaVersion) < new Version("8.3.50.9"))
                                {
                                    LogMessage("try to delete ProductImageFile");
                                    RegistryKey keyDevice = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport\\Devices", true);
                                    if (keyDevice != null)
                                    {
                                        // The file path is read before the value is deleted, so
                                        // the image file can still be found afterward. The file is
                                        // removed only if it exists, and DeleteValue with false
                                        // does not throw when the value is absent.
                                        string defImageFile = keyDevice.GetValue("ProductImageFile", "").ToString();
                                        keyDevice.DeleteValue("ProductImageFile", false);
                                        if (File.Exists(defImageFile))
                                        {
                                            File.Delete(defImageFile);
                                        }


                                        // Only the direct subkeys of the Devices key are visited,
                                        // one level deep. Each one loses its own image value and
                                        // image file the same way the parent did.
                                        string[] subKeyNames = keyDevice.GetSubKeyNames();
                                        LogMessage("Devices key path: " + keyDevice.Name);

                                        for (int i = 0; i < subKeyNames.Length; ++i)
                                        {
                                            LogMessage("Try to delete ProductImageFile in " + subKeyNames[i]);
                                            var subSubKey = keyDevice.OpenSubKey(subKeyNames[i], true);
                                            if (subSubKey != null)
                                            {
                                                string imageFile = subSubKey.GetValue("ProductImageFile", "").ToString();
                                                subSubKey.DeleteValue("ProductImageFile", false);
                                                LogMessage("Delete ProductImageFile in " + subKeyNames[i]);
                                                subSubKey.Close();
                                                if (File.Exists(imageFile))
                                                {
                                                    File.Delete(imageFile);
                                                    LogMessage("Delete file: " + imageFile);
                                                }
                                            }
                                        }
                                        keyDevice.Close();
                                    }
                                }
                            
                            }
                            catch (Exception ex)
                            {
                                LogMessage("Error when try to delete ProductImageFile: " + ex.Message);
                            }

                            if (keepPreferences)
                            {
                                // rename HPSF registry to HPSF_Save - now only under hklm

                                RegistryKey hkHP = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor", true);

                                string oldKeyName = "HPActiveSupport";
                                string saveKeyName = "HPActiveSupportSave";

                                // warranty info stored under HPActiveSupport\Resources\SydaRo does not belong to customer preference, remove it
                                try
                                {
                                    // The three values are deleted from the live key before it is
                                    // copied, so they never reach the save copy. DeleteValue
                                    // without the throw flag throws when a value is missing, so
                                    // the first missing value skips the remaining ones, and the
                                    // catch only logs it.
                                    var removePath = hkHP.OpenSubKey("HPActiveSupport\\Resources\\SydaRo", true);
                                    if (removePath != null)
                                    {
                                        LogMessage("Start delete Install, IsWeeklyScanEnabled, R6OptedIn");
                                        removePath.DeleteValue("Install");
                                        removePath.DeleteValue("IsWeeklyScanEnabled");
                                        removePath.DeleteValue("R6OptedIn");
                                        LogMessage("Delete Install, IsWeeklyScanEnabled, R6OptedIn finished.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessage("Error when delete Install, IsWeeklyScanEnabled, R6OptedIn, Exception: " + ex.Message);
                                }

                                try
                                {
                                    LogMessage(
                                        $"copying {"Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport"} to {"Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupportSave"}");
                                    // copy instead of rename so as to support downgrade
                                    CopyKey(hkHP, oldKeyName, saveKeyName);
                                }
                                catch (Exception ex)
                                {
                                    LogMessage("exception when trying to rename HPActiveSupport to HPActiveSupportSave: " +
                                               ex.Message);
                                    UninstallTasks.WriteUninstallReportRegEntry("RegistryKeyRenameError", "true");
                                }
                                
                                // backup hpsf cip value
                                RegistryKey hpsfKey64bit = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupportSave\\HPSF", true);
                                if (hpsfKey64bit != null && string.IsNullOrEmpty(hpsfKey64bit.GetValue("CIPOptin", "").ToString()))
                                {
                                    LogMessage("backing up the CIP value, the CIPOptin registry value doesn't exist previously. checking value from cip.ini and ceement.ini");
                                    string cipValue = getlegacyCIPValue();
                                    if (!string.IsNullOrEmpty(cipValue))
                                    {
                                        LogMessage("setting the CIPOptin value in HPActiveSupportSave\\HPSF to: " + cipValue);
                                        hpsfKey64bit.SetValue("CIPOptin", cipValue);
                                    }
                                }

                                //Preserve the setting of opening hpsa
                                RegistryKey hpsfOld = Registry.CurrentUser.OpenSubKey("Software\\MellaDor\\HPSF");
                                if (hpsfOld != null && !string.IsNullOrEmpty(hpsfOld.GetValue("HPSAWelcome", "").ToString()))
                                {
                                    string HPSAWelcomevalue = hpsfOld.GetValue("HPSAWelcome").ToString();
                                    if(hpsfKey64bit != null)
                                    {
                                        hpsfKey64bit.SetValue("HPSAWelcome", HPSAWelcomevalue);
                                    }
                                }
                         
                                LogMessage("Start to copy keys in HKEY_USERS ");
                                // Each hive loaded under HKEY_USERS that has the per-user settings
                                // key gets that key copied into HPSF_Save under the same parent
                                // and then deleted. A failure for one user is logged, and the loop
                                // moves on to the next hive.
                                RegistryKey UserKey = Registry.Users;
                                if (UserKey != null)
                                {
                                    string[] subKeyUsers = UserKey.GetSubKeyNames();
                                    LogMessage("subkey count in HKEY_USERS is " + subKeyUsers.Length);
                                    for (int i = 0; i < subKeyUsers.Length; i++)
                                    {
                                        try
                                        {
                                            LogMessage("Try to open subkey " + subKeyUsers[i] + "\\Software\\MellaDor\\HPSF");
                                            RegistryKey HKsrc = UserKey.OpenSubKey(subKeyUsers[i] + "\\Software\\MellaDor\\HPSF", true);
                                            if (HKsrc != null)
                                            {
                                                LogMessage("Try to open subkey " + subKeyUsers[i]);
                                                RegistryKey HKsrcParentKey = UserKey.OpenSubKey(subKeyUsers[i], true);
                                                if (HKsrcParentKey != null)
                                                {
                                                    LogMessage("Try to open subkey Software under this user key");
                                                    RegistryKey HKsrcSoftwareKey = HKsrcParentKey.OpenSubKey("Software", true);
                                                    if (HKsrcSoftwareKey != null)
                                                    {
                                                        LogMessage("Try to create subkey MellaDor_Save in Software hive");
                                                        RegistryKey HKDestKey = HKsrcSoftwareKey.CreateSubKey("MellaDor\\HPSF_Save");
                                                        if (HKDestKey != null)
                                                        {
                                                            LogMessage("Try to RecurseCopyKey from MellaDor to MellaDor_Save");
                                                            RecurseCopyKey(HKsrc, HKDestKey);
                                                            LogMessage("RecurseCopyKey finished");

                                                            // The original is deleted only after the copy has
                                                            // finished in the same try block, so a failed copy
                                                            // leaves the source in place.
                                                            HKsrcSoftwareKey.DeleteSubKeyTree("MellaDor\\HPSF");
                                                            LogMessage("Delete MellaDor Registry key");
                                                        }
                                                    }

                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            LogMessage("Error when save keys in HKEY_USERS, error is " + ex.Message);
                                        }
                                    }
                                }

                                //Backup HP Support Framework folder for every user.
                                string HPSFMainfolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework";
                                string HPSFBackupfolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework Backup";
                                if (Directory.Exists(HPSFMainfolder))
                                {
                                    try
                                    {
                                        LogMessage("granting admin access to all files and folders in: " + HPSFMainfolder);
                                        UninstallTasks.GrantAdminAccessToFolderRecursively(HPSFMainfolder);

                                        LogMessage("kill all running executable in: " + HPSFMainfolder);
                                        UninstallTasks.KillProcessesInFolder(HPSFMainfolder);

                                        FileSystemHelper.CopyDirectory(HPSFMainfolder, HPSFBackupfolder, true, null);

                                        FileSystemHelper.DeleteDirectory(HPSFMainfolder);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessage(
                                            $"exception renaming folder {HPSFMainfolder}, message is {ex.Message}");
                                        UninstallTasks.WriteUninstallReportRegEntry("FolderRenameError", "true");
                                    }
                                }

                                string systemDriver = Environment.ExpandEnvironmentVariables("%SystemDrive%");

                                string userRootPath = systemDriver + "\\users";
                                if (Directory.Exists(userRootPath))
                                {
                                    string[] userDirs = Directory.GetDirectories(userRootPath);
                                    for (int i = 0; i < userDirs.Length; ++i)
                                    {
                                        try
                                        {
                                            string targetFolder = Path.Combine(userDirs[i], "AppData\\Local\\"
                                                                                        + "MellaDor\\HP Support Framework");
                                            string destFolder = Path.Combine(userDirs[i], "AppData\\Local\\" +
                                                                                          "MellaDor\\HP Support Framework Backup");

                                            LogMessage($"Target folder is {targetFolder}, dest folder is {destFolder}");

                                            if (Directory.Exists(targetFolder))
                                            {
                                                LogMessage("granting admin access to all files and folders in: " + targetFolder);
                                                UninstallTasks.GrantAdminAccessToFolderRecursively(targetFolder);

                                                LogMessage("kill all running executable in: " + targetFolder);
                                                UninstallTasks.KillProcessesInFolder(targetFolder);

                                                LogMessage(
                                                    $"Start to copy directory from {targetFolder} to {destFolder}");
                                                FileSystemHelper.CopyDirectory(targetFolder, destFolder, true, null);
                                                LogMessage("Copy folder finished.");

                                                FileSystemHelper.DeleteDirectory(targetFolder);
                                                LogMessage("Delete source folder " + targetFolder);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogMessage("Error when backup appdata: error is " + ex.Message);
                                        }

                                    }
                                }

                                // write a temp value so that we know user has chosen to keep HPSA preferences
                                UninstallTasks.WriteUninstallReportRegEntry("KeepPreferences", "1");

                            }
                            else
                            {
                                LogMessage("user has selected not to keep the preferences");
                            }

                        }

                        Environment.Exit(0);
                    }
                    else if (args[0] == "/PostUninstall")
                    {
                        try
                        {
                            LogMessage("PostUninstall");
                            bool isreinstall = false;

                            // Deleting the marker here ends the upgrade state for later runs. Its
                            // presence also skips performPostUninstall, so an upgrade leaves the
                            // post-uninstall work to the install that follows.
                            if (File.Exists(Path.GetTempPath() + "upgrade.txt"))
                            {
                                isreinstall = true;
                                File.Delete(Path.GetTempPath() + "upgrade.txt");
                            }

                            if (!isreinstall)
                            {

                                LogMessage("Running post uninstall");
                                UninstallTasks.performPostUninstall();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessage("Running post uninstall error: " + ex.Message);
                        }
                        finally
                        {
                            // The finally block runs whether or not post-uninstall threw. The
                            // uninstaller files are always removed and the log key is always
                            // cleared before the process exits with code 0.
                            removeUninstaller();
                            // CreateSubKey opens the parent key, creating it if needed, so the log
                            // key beneath it can be tested and deleted. Without that key the next
                            // run generates a fresh log file name.
                            RegistryKey rkUninstall = Registry.LocalMachine.CreateSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor");

                            if (rkUninstall != null && rkUninstall.OpenSubKey("HPSAUninstall") != null)
                            {
                                LogMessage("Delete HPSAUninstall key and uninstall finished.");
                                rkUninstall.DeleteSubKeyTree("HPSAUninstall");
                            }

                            Environment.Exit(0);
                        }

                    }
                    else if (args[0].Trim().ToLowerInvariant() == "/s" || args[0].Trim().ToLowerInvariant() == "-s")
                    {
                        legacy = false;
                        // LHAdmin is written only when the settings key exists and has no LHAdmin
                        // value; an existing "0" is left as it is, and silent mode stays off. The
                        // written "1" persists, so later runs, including phase runs, start in
                        // silent mode through the check at the top of Main.
                        if (hpsfKey64bit64 != null && hpsfKey64bit64.GetValue("LHAdmin") == null)
                        {
                            hpsfKey64bit64 = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport\\HPSF", true);
                            hpsfKey64bit64.SetValue("LHAdmin", "1");
                            silentModeOn = true;
                        }

                    }

                }

                // Every argument that did not exit above arrives here, including /ProductCode,
                // /silent, /s and unknown options.
                LogMessage("Uninstalling HP Support Assistant");

                // delete all downloaded device files. This is required in order to make sure that after upgrade always to retrieve a refreshed version
                try
                {
                    string jsonFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework\\Devices\\DownloadedResource.json";
                    if (File.Exists(jsonFile))
                    {
                        File.Delete(jsonFile);
                    }

                    jsonFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework Backup\\Devices\\DownloadedResource.json";
                    if (File.Exists(jsonFile))
                    {
                        File.Delete(jsonFile);
                    }
                    
                }
                catch (Exception ex)
                {
                    LogMessage("Error when try to delete DownloadedResource.json: " + ex.Message);
                }

                //remove msi registry keys
                remInstallShieldMess(strProductCode);

                // let's always copy all the hp dll file to temp directory so that later we can unregister
                if (!isUpgrade && File.Exists(UninstallSettings.getHCAppPath() + "tools\\HPHASUtil.exe"))
                {
                    // Copied only when this is not an upgrade, overwriting any copy already in the
                    // temp folder. The copy is made before the Health Check folder is deleted by
                    // removeAppsDirs.
                    File.Copy(UninstallSettings.getHCAppPath() + "tools\\HPHASUtil.exe", Path.GetTempPath() + "HPHASUtil.exe", true);
                }

                // to make sure that the Service Manager process is terminated before removing files/directories associated with HPSA
                LogMessage("Stopping all the processes in HP Support Framework and HP Health Check folder, this is called twice just to make sure we close all related process");
                UninstallTasks.KillProcessesInHPSFFolder();

                string appVersion = UninstallTasks.GetUninstallReportValueFromRegistry("HPSAVersion");
                // Both values are captured here, before the settings keys and program folders are
                // deleted further down. appVersion feeds the report and the survey, and the
                // country code is used only in the survey URL.
                string frameworkCountryCode = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "HPSFCountry", null, null, true, true).ToString();

                // The report is built from the entries written by the /KeepPreferences phase, and
                // they must be read before the report key is deleted below. Any non-empty
                // IsUserOptedIn value counts as opted in.
                if (!isUpgrade && !legacyUninstall)
                {
                    // send the uninstall report, must occur before the CIP value is removed since called function requires the SendCIPData value
                    uninstallReport = new UninstallReport();

                    if (!string.IsNullOrEmpty(UninstallTasks.GetUninstallReportValueFromRegistry("IsUserOptedIn")))
                    {
                        // this value is the one used for telling if report needs to be sent, we don't send the report unless the value is true
                        isUserOptedIn = true;
                    }

                    if (!string.IsNullOrEmpty(appVersion))
                    {
                        uninstallReport.HPSAVersion = appVersion;
                    }

                    if(!string.IsNullOrEmpty(UninstallTasks.GetUninstallReportValueFromRegistry("RegistryKeyRenameError")))
                    {
                        uninstallReport.keepPref_RegistryKeyRenameError = true;
                    }
                    if (!string.IsNullOrEmpty(UninstallTasks.GetUninstallReportValueFromRegistry("FolderRenameError")))
                    {
                        uninstallReport.keepPref_FolderRenameError = true;
                    }

                    if (!string.IsNullOrEmpty(UninstallTasks.GetUninstallReportValueFromRegistry("KeepPreferences")))
                    {
                        // Setting keepPreferences here changes two later steps: deleteRegKeys
                        // keeps the per-user warranty key, and removeWindowsTask keeps the
                        // warranty tasks.
                        keepPreferences = true;
                        uninstallReport.KeepPreferences = "1";
                    }
                    else
                    {
                        uninstallReport.KeepPreferences = "0";
                    }

                    RegistryKey hkHPUninstallLog = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor", true);
                    if (hkHPUninstallLog != null && hkHPUninstallLog.OpenSubKey("HPSAUninstallReport") != null)
                    {
                        LogMessage("removing the HPSAUninstallReport key");
                        // The report key is removed once its values have been copied into
                        // uninstallReport, so a later uninstall starts without stale entries.
                        hkHPUninstallLog.DeleteSubKeyTree("HPSAUninstallReport");
                    }
                }

                // Helpers in this file return true when something failed, not when they succeeded.
                // Each result is copied straight into the matching error field of the report.
                bool bShorCutError = UninstallTasks.RemoveHPSAShortcuts();
                if (!isUpgrade && !legacyUninstall)
                {
                    uninstallReport.ShortcutRemoveError = bShorCutError;
                }

                LogMessage("Removing windows tasks");
                bool bRemoveSchedulerTaskError = removeWindowsTask();
                if (!isUpgrade && !legacyUninstall)
                {
                    uninstallReport.SchedulerTaskRemoveError = bRemoveSchedulerTaskError;
                }

                /* uninstall HPSureHeal */
                var sCUtilPath = UninstallSettings.getMainAppPath() + "Resources\\" + "HPSureHeal\\cutil.exe";
                // The cutil.exe helper is started with -l and waited on for up to 180000 ms, which
                // is three minutes. If it is still running after that, the uninstall continues
                // without stopping it. This call is not wrapped in its own try, so an exception
                // goes to Main's catch and ends the full run.
                if (File.Exists(sCUtilPath))
                {
                    LogMessage("Uninstall HPSureHeal.");
                    ProcessStartInfo startInfoSCUtil = new ProcessStartInfo();
                    startInfoSCUtil.FileName = sCUtilPath;
                    startInfoSCUtil.Arguments = "-l";
                    startInfoSCUtil.CreateNoWindow = true;
                    startInfoSCUtil.WindowStyle = ProcessWindowStyle.Hidden;
                    Process processSCUtil = new Process { StartInfo = startInfoSCUtil };
                    processSCUtil.Start();
                    processSCUtil.WaitForExit(180000);
                    LogMessage("Uninstall HPSureHeal finished.");
                }
                
                /* uninstall Active Health*/
                if (!isUpgrade)
                {
                    var activeHealthExe = UninstallSettings.getMainAppPath() + "Resources\\" + "HPActiveHealth\\ActiveHealth.exe";
                    var activeHealthSilentModeArgs = @"-uninstall -source HPSA";

                    try
                    {
                        if (File.Exists(activeHealthExe))
                        {
                            LogMessage("Uninstalling ActiveHealth");
                            ProcessStartInfo startInfo1 = new ProcessStartInfo();
                            startInfo1.FileName = activeHealthExe;
                            startInfo1.Arguments = activeHealthSilentModeArgs;
                            startInfo1.CreateNoWindow = true;
                            startInfo1.WindowStyle = ProcessWindowStyle.Hidden;
                            Process process1 = new Process { StartInfo = startInfo1 };
                            process1.Start();
                            // The wait is limited to 300000 ms, which is five minutes. The timeout
                            // is recorded only when a report exists, so a /silent run skips it
                            // through the null check.
                            bool haStatus = process1.WaitForExit(300000);
                            if (uninstallReport != null)
                            {
                                uninstallReport.ActiveHealthTimeout = !haStatus;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessage("exception when trying to uninstall ActiveHealth: " + ex.Message);
                    }
                }

                // need to unregister the checkmui as the dll might be already locked, such as due to
                // that the checkmui.dll is registered by the hpdemo which is removed by hpsa
                UninstallTasks.UnRegisterDll(Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                                                     "\\Help\\OEM\\scripts\\checkmui.dll");

                LogMessage("Unregistering custom protocols");
                // Each protocol name is passed with the handler path that was registered for it.
                // CustomProtocol does the unregistering, not the private UnregisterUrlProtocol
                // method further down.
                CustomProtocol.UnregisterUrlProtocol("HPSupportAssistant", UninstallSettings.getMainAppPath() + "HPSF.exe");
                //New ones due to app tabs integration
                CustomProtocol.UnregisterUrlProtocol("HPHDDCheck",
                    UninstallSettings.getResourcesPath() + "\\HPHDDCheck\\HPHDDCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPODDCheck",
                    UninstallSettings.getResourcesPath() + "\\HPODDCheck\\HPODDCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPNetworkCheck",
                    UninstallSettings.getResourcesPath() + "\\HPNetworkCheck\\HPNetworkCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPSystemBoardCheck", UninstallSettings.getResourcesPath() + "\\HPSystemBoardCheck\\HPSystemBoardCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPTouchCheck", UninstallSettings.getResourcesPath() + "\\HPTouchCheck\\HPTouchCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPTVTunerCheck", UninstallSettings.getResourcesPath() + "\\HPTVTunerCheck\\HPTVTunerCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPWebcamCheck", UninstallSettings.getResourcesPath() + "\\HPWebcamCheck\\HPWebcamCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("HPVideoCheck", UninstallSettings.getResourcesPath() + "\\HPVideoCheck\\HPVideoCheck.exe");
                CustomProtocol.UnregisterUrlProtocol("LordaRix", UninstallSettings.getResourcesPath() + "\\LordaRix.exe");
                CustomProtocol.UnregisterUrlProtocol("PSGRedirector", UninstallSettings.getMainAppPath() + "Solutions\\PSGRedirector.exe");
                CustomProtocol.UnregisterUrlProtocol("HPSAObjectMetrics", UninstallSettings.getMainAppPath() + "Solutions\\HPSAObjectMetrics.exe");

                // unregister HPOSCheck if version is greater than 1.0.1.0 which is the one for the integration of HPOSCheck with HPSA
                string hpOSFilePath = UninstallSettings.getResourcesPath() + "\\HPOSCheck\\HPOSCheck.exe";
                if (File.Exists(hpOSFilePath))
                {
                    Version hpOSCheckVersion = new Version(FileVersionInfo.GetVersionInfo(hpOSFilePath).FileVersion);
                    Version RegisterVersion = new Version("1.0.1.0");
                    if (hpOSCheckVersion > RegisterVersion)
                    {
                        StartProcess(hpOSFilePath, "/Unregister");
                    }
                }

                //Performance Tune up
                string perfTuneup = UninstallSettings.getResourcesPath() + "\\" + "HPPerformanceTuneup\\HPPerformanceTuneup.exe";
                if (File.Exists(perfTuneup))
                {
                    Version tuneupVersion = new Version(FileVersionInfo.GetVersionInfo(perfTuneup).FileVersion);
                    Version RegisterVersion = new Version("1.0.2.1");
                    if (tuneupVersion > RegisterVersion)
                    {
                        StartProcess(perfTuneup, "/Unregister");
                    }
                }

                // hpprintspooler,as dlls may be used by other apps, such as officejet software
                string printSpooler = UninstallSettings.getResourcesPath() + "\\HPPrintSpooler\\HPPrintSpooler.exe";
                if (File.Exists(printSpooler))
                {
                    LogMessage("Unregister HPPrintSpooler");
                    StartProcess(printSpooler, "/Unregister");
                }

                //TelteVel
                string audioCheck = UninstallSettings.getResourcesPath() + "\\TelteVel\\TelteVel.exe";
                LogMessage("Register TelteVel, filePath: " + audioCheck);
                // This call has no existence check of its own, because StartProcess checks the
                // file itself and only logs when it is missing.
                StartProcess(audioCheck, "/Unregister");

                //HPPrinterOfflineCheck
                string printerOfflineCheck = UninstallSettings.getResourcesPath() + "\\" + "HPPrinterOfflineCheck\\HPPrinterOfflineCheck.exe";
                if (File.Exists(printerOfflineCheck))
                {
                    LogMessage("Unregister HPPrinterOfflineCheck");
                    StartProcess(printerOfflineCheck, "/Unregister");
                }

                //HPBatteryCheck
                string batteryCheck = UninstallSettings.getResourcesPath() + "\\HPBatteryCheck\\HPBC.exe";
                if (File.Exists(batteryCheck))
                {
                    Version batteryCheckVersion = new Version(FileVersionInfo.GetVersionInfo(batteryCheck).FileVersion);
                    Version RegisterVersion = new Version("8.1.0.0");
                    if (batteryCheckVersion > RegisterVersion)
                    {
                        LogMessage("Unregister HPBatteryCheck");
                        StartProcess(batteryCheck, "/Unregister");
                    }
                }

                // legacy is false unless the first argument was /ProductCode or /silent. Only then
                // do remOtherMSI and removeHPSA run, and removeHPSA is the one step that can
                // change ExitCode.
                if (!legacy)
                {
                    LogMessage("Calling remOtherMSI");
                    UninstallTasks.remOtherMSI();
                    LogMessage("Calling removeHPSA");
                    removeHPSA();
                }

                LogMessage("Deleting reg keys, isUpgrade=" + isUpgrade);
                // Runs after the product removal, the protocol unregistration and the
                // cached-package cleanup, which all read values under the settings key that this
                // call deletes.
                bool bRegistryKeyRemoveError = deleteRegKeys();
                if (!isUpgrade && !legacyUninstall)
                {
                    uninstallReport.RegistryKeyRemoveError = bRegistryKeyRemoveError;
                }

                LogMessage("Deleting run once keys");
                removeASL.deleteRunOnceKeys();
                LogMessage("Deleting shortcuts");
                removeASL.deleteShortCuts();

                LogMessage("Calling Unregister HPNC IE plugin.");
                UninstallTasks.UnRegisterDll(UninstallSettings.getMainAppPath() + "Resources\\HPNetworkCheck\\HPNetworkCheckPlugin.dll");
                UninstallTasks.UnRegisterDll(UninstallSettings.getMainAppPath() + "Resources\\HPNetworkCheck\\HPNetworkCheckPluginx64.dll");
                LogMessage("End unregister HPNC IE plugin.");

                string extensionKeyPath = "SOFTWARE\\" + UninstallSettings.str64RegPath + "Google\\Chrome\\Extensions\\jkfpchpiljkaemlpmpebnglgkomamfeo";
                // Opening the keys read-write only tests whether they exist. Each existing key
                // tree is then deleted from the HKLM root.
                RegistryKey extensionKey = Registry.LocalMachine.OpenSubKey(extensionKeyPath, true);
                if (extensionKey != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(extensionKeyPath);
                }
                string chromeNativeIdPath = "Software\\Google\\Chrome\\NativeMessagingHosts\\com.hp.network.check";
                if (Registry.LocalMachine.OpenSubKey(chromeNativeIdPath, true) != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(chromeNativeIdPath);
                }
               
                // Upgrades skip both steps, so the update scheduler values stay as they are and
                // the script-based plugin removal does not run.
                if (!isUpgrade)
                {
                    LogMessage("Calling enableHPUScheduler");
                    enableHPUScheduler();
                    //Uninstall HPNC UWP
                    RemoveHPNCEdgePlugin();
                }

                //taskbar
                if (RemoveSystemTray)
                {
                    LogMessage("Calling UnregisterTaskbar");
                    // When RemoveSystemTray is false the taskbar stays registered, and the
                    // report's taskbar error field keeps its default.
                    var bUnRegisterSysTrayError = UninstallTasks.UnregisterTaskbar();
                    if (!isUpgrade && !legacyUninstall)
                    {
                        uninstallReport.UnregisterTaskbarError = bUnRegisterSysTrayError;
                    }   
                }

                LogMessage("Calling removeSupportFiles");
                // Support files are removed before the program folders. Both helpers decide what
                // to keep from isUpgrade and RemoveSystemTray.
                bool supportFilesRemoveError = removeSupportFiles();
                if (!isUpgrade && !legacyUninstall)
                {
                    uninstallReport.SupportFileRemoveError = supportFilesRemoveError;
                }
                LogMessage("Calling removeAppsDirs");
                bool appsDirRemoveError = removeAppsDirs();
                if (!isUpgrade && !legacyUninstall)
                {
                    uninstallReport.ApplicationFileremoveError = appsDirRemoveError;
                }
                
                // The report is sent only after every step has recorded its error flag. It is sent
                // only when it was built (not an upgrade and not /silent) and the user opted in.
                if (!isUpgrade && !legacyUninstall && uninstallReport != null && isUserOptedIn)
                {
                    LogMessage("sending hpsa uninstall report to IIS");
                    uninstallReport.SendHPSAUninstallReport();
                }
                // Remove uninstall info from add/remove programs.

                RegistryKey installerKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);
                if (installerKey != null)
                {
                    string[] subKeys = installerKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeys)
                    {
                        RegistryKey subkey = installerKey.OpenSubKey(subKeyName).OpenSubKey(@"SourceList");

                        if (subkey != null && subkey.GetValue("PackageName").ToString() == "HP Support Assistant.msi")
                        {

                            installerKey.DeleteSubKeyTree(subKeyName);
                            DebugLog.LogDebugMessage("*************delete registry key: " + subKeyName, DebugLog.IndentType.None);
                        }
                    }
                }

                // The survey is shown only when the run is neither an upgrade nor silent. With a
                // network connection, OpenSurveyPage also runs the browser extension cleanup.
                // Without one, the cleanup runs only if a chrome process is found.
                if (!isUpgrade && !silentModeOn)
                {
                    // Open survey
                    if (UninstallSettings.IsNetworkAvailable)
                    {
                        OpenSurveyPage(appVersion, frameworkCountryCode);
                        LogMessage("open online html");
                    }
                    // Open chrome extension
                    else if (Process.GetProcessesByName("chrome").Count() > 0)
                    {
                        UninstallChromeExtension();
                    }
                }

                LogMessage("ExitCode=" + ExitCode);
                return (ExitCode);
            }
            catch (Exception ex)
            {
                // Any exception that reaches this catch abandons all remaining removal steps and
                // returns 1 instead of ExitCode.
                LogMessage("Exception in main: " + ex.Message + "\r\n" + ex.StackTrace);
                return (1);
            }
            finally
            {
                // This finally runs after the full removal, whether it returned normally or threw,
                // but not after the branches that called Environment.Exit.
                LogMessage("End session");
                LogMessage(dashesLine);

                // Copy log to system.sav folder for MUI silent log analyzer
                if (Directory.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"system.sav\logs"))
                {
                    File.Copy(
                        Path.GetTempPath() + UninstallLogFileName,
                        Path.GetPathRoot(Environment.SystemDirectory) + @"system.sav\logs\" + UninstallLogFileName, true);
                }

                // in finally always remove the key as any uninstall IPC logging into HPSA_Uninstall would fail otherwise
                RegistryKey hkHPUninstallLog = Registry.LocalMachine.CreateSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor");
                // Deleting the log key makes the next run generate a new timestamped log file name
                // instead of appending to this one.
                if (hkHPUninstallLog != null && hkHPUninstallLog.OpenSubKey("HPSAUninstall") != null)
                {
                    hkHPUninstallLog.DeleteSubKeyTree("HPSAUninstall");
                }
            }
        }

        /// <summary>
        /// Gives the Administrators group ownership and full control, and leaves everyone else with
        /// at most read and execute access that does not include delete or permission changes. Any
        /// failure, such as a missing file, is only logged.
        /// </summary>
        public static void RemoveFileSecurity(string FileOrFolderName)
        {
            try
            {
                IdentityReference administratorsIdentityReference = new SecurityIdentifier(
                    WellKnownSidType.BuiltinAdministratorsSid, null);
                //Grant access to management app, administrators 
                FileSecurity fileSecurity = File.GetAccessControl(FileOrFolderName);
                // The current owner is compared with the Administrators identity, and ownership is
                // reassigned when the comparison reports a difference. The new owner takes effect
                // only when File.SetAccessControl writes the descriptor back.
                if (fileSecurity.GetOwner(typeof(SecurityIdentifier)) != administratorsIdentityReference)
                    fileSecurity.SetOwner(administratorsIdentityReference);

                // Both explicit and inherited rules are read, and any rule granting Delete or
                // ChangePermissions is removed. For example, a Modify rule contains the Delete bit
                // and is removed, while a plain ReadAndExecute rule stays.
                AuthorizationRuleCollection acl = fileSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule currentRule in acl)
                {
                    if ((currentRule.FileSystemRights & FileSystemRights.Delete) == FileSystemRights.Delete ||
                        (currentRule.FileSystemRights & FileSystemRights.ChangePermissions) ==
                        FileSystemRights.ChangePermissions)
                        fileSecurity.RemoveAccessRule(currentRule);
                }
                // Added after the removals, so Administrators end up with FullControl and
                // authenticated users with ReadAndExecute, whatever was removed above.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(administratorsIdentityReference,
                    FileSystemRights.FullControl, AccessControlType.Allow));
                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                        FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                // Protects the rule list from inheritance and does not keep copies of inherited
                // rules. After this, only the explicit rules left above apply to the file.
                fileSecurity.SetAccessRuleProtection(true, false);
                File.SetAccessControl(FileOrFolderName, fileSecurity);
            }
            catch (Exception ex)
            {
                LogMessage("RemoveFileSecurity:: Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the embedded script resource to a temp file ending in .ps1 and runs it in a
        /// hidden PowerShell with the execution policy bypassed. Standard output and then standard
        /// error are read to the end and logged before the method waits for exit. A missing
        /// resource or a failed start lands in the catch and is only logged.
        /// </summary>
        private static void RemoveHPNCEdgePlugin()
        {
            try
            {
                string filePath = Path.GetTempFileName() + ".ps1";
                using (Stream file = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("UninstallHPSA.UninstallHPNCEdgeExtension.ps1"))
                using (FileStream fileCopy = new FileStream(
                    filePath,
                    FileMode.Create, FileAccess.Write))
                    file.CopyTo(fileCopy);

                if (File.Exists(filePath))
                {
                    var psi = new ProcessStartInfo();
                    psi.FileName = "powershell.exe";
                    psi.Arguments = "-executionpolicy bypass -File \"" + filePath + "\"";
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.UseShellExecute = false;
                    psi.CreateNoWindow = true;

                    var p = new Process { StartInfo = psi };
                    p.Start();

                    var output = p.StandardOutput.ReadToEnd();
                    LogMessage("UninstallUWP output: \n" + output);

                    var error = p.StandardError.ReadToEnd();
                    LogMessage("UninstallUWP error: \n" + error);

                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Program::UninstallUWP:: Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the file hidden and waits without a time limit for it to exit, so a helper that
        /// hangs stalls the whole uninstall. A missing file is only logged, and start failures are
        /// caught and logged.
        /// </summary>
        private static void StartProcess(string filePath, string para)
        {
            try
            {
                LogMessage("StartProcess: " + filePath);
                if (File.Exists(filePath))
                {
                    LogMessage("file exits");
                    ProcessStartInfo pro = new ProcessStartInfo();
                    pro.WindowStyle = ProcessWindowStyle.Hidden;
                    pro.CreateNoWindow = true;
                    pro.FileName = filePath;
                    pro.Arguments = para;
                    Process x = new Process();
                    x.StartInfo = pro;
                    x.Start();
                    x.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogMessage("StartProcess: Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the survey query from the language, the product number, the country code, the
        /// UUID, the framework version, the app version, the OS version and the product line, then
        /// opens it and runs the extension cleanup. Each lookup that can fail has its own try, so a
        /// missing field stays empty instead of cancelling the survey.
        /// </summary>
        private static void OpenSurveyPage(string hpsaVersion, string countryCode)
        {
            try
            {
                string serverAddress = string.Empty;
                string language = UninstallTasks.getAslLanguage();

                string productNumber = string.Empty;
                // The language code is the first two characters of the language returned by
                // getAslLanguage, for example "en" from "en-us". Chinese is refined further below.
                string languageCode = language.Substring(0, 2);
                string uuid = string.Empty;

                string ssf = string.Empty;

                string osVersion = UninstallTasks.GetOSVersionToReport();

                string productLine = string.Empty;

                RegistryKey serverNameKey = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\CPSS8");
                if (serverNameKey != null)
                {
                    // The server name comes from the ServerName value when present; an empty or
                    // missing value falls back to the built-in server.
                    serverAddress = (string)serverNameKey.GetValue("ServerName", string.Empty);
                }

                if (string.IsNullOrEmpty(serverAddress))
                {
                    serverAddress = "feedback-server.example";
                }

                try
                {
                    ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");

                    // SKUNumber is preferred. When it is empty, the SystemSKU from the WMI system
                    // information class is used, and if that class returns several records the
                    // last one wins.
                    foreach (ManagementObject record in wmiSearcher.Get())
                    {
                        if (record["SKUNumber"] != null && !string.IsNullOrEmpty(record["SKUNumber"].ToString()))
                        {
                            productNumber = record["SKUNumber"].ToString();
                        }
                        else
                        {
                            ManagementObjectSearcher systemInformationSearcher = new ManagementObjectSearcher("root\\wmi", "Select * from MS_SystemInformation");
                            foreach (ManagementObject systemRecord in systemInformationSearcher.Get())
                            {
                                productNumber = systemRecord["SystemSKU"].ToString();
                            }

                            systemInformationSearcher.Dispose();
                        }
                    }

                    wmiSearcher.Dispose();
                }
                catch (Exception ex)
                {
                    LogMessage("OpenSurveyPage: get productNumber Error: " + ex.Message);
                }

                // Text from a '#' onward is cut off only when the '#' is not the first character,
                // and the rest is limited to ten characters. For example, "ABC123#XYZ" becomes
                // "ABC123", and "ABCDEFGHIJKL" becomes "ABCDEFGHIJ".
                productNumber = productNumber.IndexOf('#') > 0 ? productNumber.Substring(0, productNumber.IndexOf('#')) : productNumber;
                if (productNumber.Length > 10)
                {
                    productNumber = productNumber.Substring(0, 10);
                }

                RegistryKey productKeyOld = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\System Properties");
                if (productKeyOld != null)
                {
                    uuid = (string)productKeyOld.GetValue("UUID", "");
                }


                RegistryKey hpssfKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSSF");
                if (hpssfKey != null && hpssfKey.GetValue("Version") != null)
                {
                    ssf = hpssfKey.GetValue("Version").ToString();
                }

                try
                {
                    string query = "Select SystemFamily from MS_SystemInformation";

                    using (ManagementObjectSearcher systemInformationSearcher = new ManagementObjectSearcher("root\\wmi", query))
                    {
                        foreach (ManagementObject systemRecord in systemInformationSearcher.Get())
                        {
                            // Only the first SystemFamily record is used; the loop breaks after
                            // it.
                            productLine = (string)systemRecord["SystemFamily"];
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("OpenSurveyPage: get productLine Error: " + ex.Message);
                }

                try
                {
                    
                    if ((bool)DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "IsHPMachine", null, null, true, false))
                    {
                        // On a machine that passes the DynamicInvoke check, the family string is
                        // cut to its first 11 characters and then to its last two. For example,
                        // "ABCDEFGHIJKLM" gives "ABCDEFGHIJK" and then "JK". On any other machine
                        // the product line is sent empty.
                        productLine = productLine.Length > 11 ? productLine.Substring(0, 11) : productLine;
                        productLine = productLine.Substring(productLine.Length - 2);
                    }
                    else
                    {
                        productLine = String.Empty;
                    }

                }
                catch (Exception ex)
                {
                    LogMessage("exception when trying to check if the current PC is HP machine: " + ex.Message);
                }

                if (!string.IsNullOrEmpty(languageCode))
                {
                    // Only zh-cn, zh-tw and zh-hk are mapped, to zh-hans or zh-hant, ignoring
                    // case. Other Chinese variants keep the plain "zh" code.
                    if (languageCode.ToLowerInvariant() == "zh")
                    {
                        switch (language.ToLowerInvariant())
                        {
                            case "zh-cn":
                                languageCode = "zh-hans";
                                break;

                            case "zh-tw":
                            case "zh-hk":
                                languageCode = "zh-hant";
                                break;
                        }
                    }
                }


                // Only the product number is URL-encoded; every other value is inserted as is.
                // Process.Start with a URL hands it to the shell, which opens the system's default
                // handler.
                string url = string.Format(
                    "https://{0}/CustomerFeedback/{1}/UninstallSurvey.html?source=HPSAUninstall&pn={2}&cc={3}&lc={4}&uuid={5}&ssf={6}&hpsa={7}&os={8}&pl={9}",
                    serverAddress, language, HttpUtility.UrlEncode(productNumber), countryCode, languageCode, uuid, ssf,
                    hpsaVersion, osVersion, productLine);
                LogMessage($"OpenSurveyPage: url: {url}");

                Process.Start(url);

                UninstallChromeExtension();
            }
            catch (Exception ex)
            {
                LogMessage("OpenSurveyPage: error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only when this is not an upgrade, the extension's policy key is absent and the
        /// extension folder exists in the current user's local app data. It then waits three
        /// seconds, creates the policy key with an empty update_url value, waits one second, and
        /// deletes that key and the native messaging host key again.
        /// </summary>
        private static void UninstallChromeExtension()
        {
            try
            {
                if (!isUpgrade)
                {
                    string extensionKeyPath = "SOFTWARE\\" + UninstallSettings.str64RegPath + "Google\\Chrome\\Extensions\\jkfpchpiljkaemlpmpebnglgkomamfeo";
                    var chromeExtensionPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        "Google\\Chrome\\User Data\\Default\\Extensions\\jkfpchpiljkaemlpmpebnglgkomamfeo");
                    if (Registry.LocalMachine.OpenSubKey(extensionKeyPath) == null && Directory.Exists(chromeExtensionPath))
                    {
                        Thread.Sleep(3000);

                        RegistryKey extensionKey = Registry.LocalMachine.CreateSubKey(extensionKeyPath);
                        extensionKey.SetValue("update_url", "");

                        Thread.Sleep(1000);

                        RegistryKey extensionKey2 = Registry.LocalMachine.OpenSubKey(extensionKeyPath, true);
                        if (extensionKey2 != null)
                        {
                            Registry.LocalMachine.DeleteSubKeyTree(extensionKeyPath);
                            extensionKey2.Flush();
                            extensionKey2.Close();
                        }

                        string chromeNativeIdPath = "Software\\Google\\Chrome\\NativeMessagingHosts\\com.hp.network.check";
                        if (Registry.LocalMachine.OpenSubKey(chromeNativeIdPath, true) != null)
                        {
                            Registry.LocalMachine.DeleteSubKeyTree(chromeNativeIdPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("Unintall Chrome Extension: error: " + ex.Message);
            }
        }

        /// <summary>
        /// Grants access to the cached package folder and deletes the whole folder, but only when
        /// the package file sits directly inside it. The folder path is concatenated with the file
        /// name, so the stored location must end with a backslash; for example, "C:\Cache\" plus
        /// the file name.
        /// </summary>
        private static void deleteCachedHPSAMsi()
        {
            try
            {
                string cachedHPSAMsiPathOldHPSA = getCachedHPSAMsiInstallLocation();
                UninstallTasks.AddFileSecurity(cachedHPSAMsiPathOldHPSA);

                if (File.Exists(cachedHPSAMsiPathOldHPSA + @"HP Support Assistant.msi"))
                {
                    FileSystemHelper.DeleteDirectory(cachedHPSAMsiPathOldHPSA);
                    LogMessage("HPSA ProgramData MSI folder Deleted: " + cachedHPSAMsiPathOldHPSA);
                }
                else
                {
                    LogMessage("HPSA MSI Not Found in ProgramData: " + cachedHPSAMsiPathOldHPSA + @"HP Support Assistant.msi");
                }
            }
            catch (Exception ex)
            {
                LogMessage("exception in deleteCachedHPSAMsi: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the InstallSource value of the product's entry in the Windows uninstall list, or
        /// an empty string when the entry or the value is missing or reading fails.
        /// </summary>
        private static string getCachedHPSAMsiInstallLocation()
        {
            string msiInstallLocation = string.Empty;
            try
            {
                RegistryKey hpsaMsiKey = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + InstalledHPSAProductGuid);
                if (hpsaMsiKey != null)
                {
                    return (string)hpsaMsiKey.GetValue("InstallSource", "");
                }
            }
            catch (Exception ex)
            {
                LogMessage("exception in getCachedHPSAMsiInstallLocation: " + ex.Message);
            }

            return msiInstallLocation;
        }

        /// <summary>
        /// Returns the Product value of the settings key only when it is non-empty and
        /// UninstallSettings.isValidGuid accepts it; otherwise an empty string. Read errors are
        /// logged and also give an empty string.
        /// </summary>
        private static string InstalledHPSAProductGuid
        {
            get
            {
                try
                {
                    string foundGuid = string.Empty;
                    RegistryKey hpsaMsiKey = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport");
                    if (hpsaMsiKey != null)
                    {
                        foundGuid = (string)hpsaMsiKey.GetValue("Product", "");

                        if (!string.IsNullOrEmpty(foundGuid) && UninstallSettings.isValidGuid(foundGuid))
                        {
                            return foundGuid;
                        }
                    }

                    return "";
                }
                catch (Exception ex)
                {
                    LogMessage("exception trying to get ProductGuid: " + ex.Message);
                    return "";
                }
            }
        }

        /// <summary>
        /// Finds the legacy data-collection choice. It first reads the whole CIP.ini file and
        /// deletes it. If that file is missing, it searches the ini file named in the registry for
        /// Track=1, then Track=0. Any non-empty result other than exactly "1" becomes "0"; for
        /// example, "yes" becomes "0", and an empty result stays empty.
        /// </summary>
        internal static string getlegacyCIPValue()
        {
            string cipValue = "";
            try
            {
                string cipFileName = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Ceement" + "\\CIP.ini";
                if (File.Exists(cipFileName))
                {
                    cipValue = File.ReadAllText(cipFileName, System.Text.Encoding.UTF8);
                    // delete cip.ini file
                    File.Delete(cipFileName);
                }
                else
                {
                    // try to get the cip.ini file from the Ceement.ini
                    string ceeIniFile = "";
                    LogMessage(string.Format("CIP.ini file is not available at {0}, checking if the ceement.ini is available", cipFileName));

                    RegistryKey sdpAppKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor\\SDPApp");
                    if (sdpAppKey != null && !string.IsNullOrEmpty(sdpAppKey.GetValue("CeeIniFile", "").ToString()))
                    {
                        ceeIniFile = (string)sdpAppKey.GetValue("CeeIniFile");
                        LogMessage("the ceement.ini file path is: " + ceeIniFile);
                    }
                    else
                    {
                        LogMessage("couldn't find the ceement.ini file path");
                    }

                    // The whole path is lower-cased before the %programdata% token is replaced
                    // with the shared data folder. Windows paths ignore case, so the lower-cased
                    // path still points to the same file.
                    if (!string.IsNullOrEmpty(ceeIniFile) && ceeIniFile.ToLower().Contains("%programdata%"))
                    {
                        LogMessage("replacing the %programdata% with real value");
                        ceeIniFile = ceeIniFile.ToLower().Replace("%programdata%", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
                    }

                    if (!string.IsNullOrEmpty(ceeIniFile))
                    {
                        LogMessage("trying to add permission for ceement.ini");
                        // Access is granted on the folder and on the file before reading, so a
                        // restricted ini file can still be read.
                        UninstallTasks.AddFileSecurity(Path.GetDirectoryName(ceeIniFile));
                        UninstallTasks.AddFileSecurity(ceeIniFile);
                    }

                    if (File.Exists(ceeIniFile))
                    {
                        string ceeIniContents = File.ReadAllText(ceeIniFile);
                        if (ceeIniContents.IndexOf("Track=1") != -1)
                        {
                            cipValue = "1";
                        }
                        else if (ceeIniContents.IndexOf("Track=0") != -1)
                        {
                            cipValue = "0";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(cipValue) && cipValue != "1")
                {
                    cipValue = "0";
                }
            }
            catch (Exception ex)
            {
                LogMessage("exception in getlegacyCIPValue: " + ex.Message);
            }
            return cipValue;
        }

        /// <summary>
        /// Deletes the help updater, its config and the shared-data copy of the uninstaller, each
        /// only if present and after clearing its attributes; one failure skips the rest of these
        /// deletes. It then starts a hidden cmd that removes the folder holding the running
        /// executable.
        /// </summary>
        private static void removeUninstaller()
        {
            try
            {
                string hpHelpUpdaterFileName = uninstallTempDir + "\\HPHelpUpdater.exe";
                string configFileName = uninstallTempDir + "\\HPHelpUpdater.exe.config";

                LogMessage("hpHelpUpdaterFileName: " + hpHelpUpdaterFileName);
                LogMessage("configFileName: " + configFileName);

                if (File.Exists(hpHelpUpdaterFileName))
                {
                    LogMessage("try to delete hpHelpUpdaterFileName");
                    File.SetAttributes(hpHelpUpdaterFileName, FileAttributes.Normal);
                    File.Delete(hpHelpUpdaterFileName);
                    LogMessage("deleted hpHelpUpdaterFileName");
                }

                if (File.Exists(configFileName))
                {
                    LogMessage("try to delete configFileName");
                    File.SetAttributes(configFileName, FileAttributes.Normal);
                    File.Delete(configFileName);
                    LogMessage("deleted configFileName");
                }

                string uninstallerProgramData = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MellaDor\\UninstallHPSA.exe");
                if (File.Exists(uninstallerProgramData))
                {
                    LogMessage("try to delete configFileName UninstallHPSA in program data folder.");
                    File.SetAttributes(uninstallerProgramData, FileAttributes.Normal);
                    File.Delete(uninstallerProgramData);
                    LogMessage("deleted UninstallLordaRix");
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception: " + ex.Message);
            }

            // choice waits four seconds and then picks its default Y, after which RD /S /Q removes
            // the folder quietly. The delay gives this process time to exit, because its own
            // executable lies in that folder.
            ProcessStartInfo startInfoFolder = new ProcessStartInfo { Arguments = "/C choice /C Y /N /D Y /T 4 & RD /S /Q \"" + Path.GetDirectoryName(Application.ExecutablePath) + "\"" };
            LogMessage("uninstall folder path: " + Path.GetDirectoryName(Application.ExecutablePath));
            startInfoFolder.WindowStyle = ProcessWindowStyle.Hidden;
            startInfoFolder.CreateNoWindow = true;
            startInfoFolder.FileName = "c:\\windows\\system32\\cmd.exe";
            Process.Start(startInfoFolder);
            LogMessage("started delete uninstaller.");
        }

        /// <summary>
        /// The product GUID comes from UninstallTasks.getProductGuid, and remProduct's return value
        /// becomes the process exit code.
        /// </summary>
        private static void removeHPSA()
        {
            ExitCode = UninstallTasks.remProduct(UninstallTasks.getProductGuid());
        }

        /// <summary>
        /// First runs net stop on the name and waits for it to finish. The removal tool defaults to
        /// installutil from the .NET 2.0 folder: sc.exe delete is used for the support service, and
        /// installutil /u on the service executable for the health check service. Main passes only
        /// these two names, and exit codes are only logged.
        /// </summary>
        private static void remService(string serviceName)
        {
            try
            {
                Process netStopServ = new Process();
                ProcessStartInfo netStopInfo = new ProcessStartInfo();
                netStopInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\net.exe";
                netStopInfo.Arguments = "stop \"" + serviceName + "\"";
                netStopInfo.WindowStyle = ProcessWindowStyle.Hidden;
                netStopInfo.CreateNoWindow = true;
                netStopServ.StartInfo = netStopInfo;
                LogMessage("remService: " + serviceName + ", stopping with command: " + netStopInfo.FileName + " " + netStopInfo.Arguments);
                netStopServ.Start();
                netStopServ.WaitForExit();
                LogMessage("remService: exit code: " + netStopServ.ExitCode);

                string dotNetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                                      "\\Microsoft.NET\\Framework\\v2.0.50727";
                Process pro = new Process();
                ProcessStartInfo proStartInfo = new ProcessStartInfo();
                proStartInfo.FileName = dotNetFolder + "\\installutil.exe";

                switch (serviceName)
                {
                    case "HP Support Assistant Service":
                        proStartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sc.exe";
                        proStartInfo.Arguments = "delete \"HP Support Assistant Service\"";
                        break;
                    case "HP Health Check Service":
                        proStartInfo.Arguments = "/u \"" + UninstallSettings.getHCAppPath() + "hphc_service.exe\"";
                        break;
                }

                proStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proStartInfo.CreateNoWindow = true;

                pro.StartInfo = proStartInfo;
                LogMessage("remService: " + serviceName + ", removing with: " + proStartInfo.FileName + " " + proStartInfo.Arguments);
                pro.Start();
                pro.WaitForExit();
                LogMessage("remService: exit code: " + pro.ExitCode);
            }
            catch (Exception ex)
            {
                LogMessage("Exception uninstalling " + serviceName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes three HKLM settings keys, children first and then the key itself. It then clears
        /// the per-user settings key in user hives, keeping the warranty subkey when preferences
        /// are kept. Outside upgrades, it then deletes that per-user key entirely in every hive,
        /// warranty included. It returns true if any step failed.
        /// </summary>
        private static bool deleteRegKeys()
        {
            bool blnError = false;
            try
            {
                List<string> regKeysPaths = new List<string>();
                regKeysPaths.Add("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupport");
                regKeysPaths.Add("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSFUpdater");
                regKeysPaths.Add("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\CPSS");
                foreach (string path in regKeysPaths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            LogMessage("trying to access the registry key : " + path);
                            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path, true);
                            if (regKey != null)
                            {
                                LogMessage("trying to delete the subkeytree under key : " + path);

                                string[] subkeyNames = regKey.GetSubKeyNames();
                                foreach (var name in subkeyNames)
                                {
                                    LogMessage("Try to delete subkey tree: " + name);
                                    regKey.DeleteSubKeyTree(name);
                                    LogMessage("Delete subkey finished: " + name);
                                }

                                // The children were deleted one by one above so that each failure
                                // is logged by name; the key itself is then deleted through the
                                // HKLM root.
                                Registry.LocalMachine.DeleteSubKeyTree(path);

                                regKey.Close();

                                LogMessage("delete the subkeytree finished under key : " + path);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessage(
                                "Exception when trying to delete registry key under HKLM: " + ex.Message);
                            blnError = true;
                        }
                    }
                }

                string[] userKeys = Registry.Users.GetSubKeyNames();
                foreach (string userKey in userKeys)
                {
                    // Because && binds tighter than ||, .DEFAULT always matches. Other hives match
                    // only when they start with S-1-5-21 and do not end with _Classes. For
                    // example, "S-1-5-21-…-1001" is processed, while "S-1-5-21-…-1001_Classes" and
                    // "S-1-5-18" are skipped.
                    if (string.Compare(userKey, ".DEFAULT", true) == 0 || userKey.StartsWith("S-1-5-21") && !userKey.EndsWith("_Classes"))
                    {
                        LogMessage("trying to access key to: " + userKey + "\\Software\\MellaDor\\HPSF");
                        RegistryKey userSubKey = Registry.Users.OpenSubKey(userKey + "\\Software\\MellaDor\\HPSF", true);
                        if (userSubKey != null)
                        {
                            string[] subkeyNames = userSubKey.GetSubKeyNames();

                            foreach (string subKeyName in subkeyNames)
                            {
                                try
                                {
                                    // The name comparison ignores case. The warranty subkey
                                    // survives this pass only while keepPreferences is true; every
                                    // other subkey is deleted.
                                    if (subKeyName.ToLower() == "warranty" && keepPreferences)
                                    {
                                        LogMessage("we need to keep the warranty key in HKCU if user wants to keep preferences");
                                        continue;
                                    }
                                    LogMessage("Deleting subkey " + subKeyName + " for user key " + userKey);
                                    userSubKey.DeleteSubKeyTree(subKeyName);
                                }
                                catch (Exception ex)
                                {
                                    LogMessage("Exception when trying to delete registry key under current user: " + ex.Message);
                                    blnError = true;
                                }
                            }

                            string[] valueNames = userSubKey.GetValueNames();
                            foreach (string valueName in valueNames)
                            {
                                try
                                {
                                    LogMessage("Deleting " + valueName + " for user key " + userKey);
                                    // the bool specifies whether or not an exception should be thrown if the value isn't found
                                    userSubKey.DeleteValue(valueName, false);
                                }
                                catch (Exception ex)
                                {
                                    LogMessage("Exception when trying to delete user's registry key: " + ex.Message);
                                    blnError = true;
                                }
                            }
                        }
                    }
                }

                // skip the delete if upgrade so that the local screen preference file could be updated without closing screens after an upgrade
                if( !isUpgrade)
                {
                    // Outside an upgrade, the whole per-user tree is removed for every hive under
                    // HKEY_USERS without the SID filter, so the warranty key kept above survives
                    // only in upgrade runs. Errors here are logged but do not change the return
                    // value.
                    RegistryKey userKey = Registry.Users;

                    if (userKey != null)
                    {
                        string[] asubKeyUsers = userKey.GetSubKeyNames();
                        LogMessage("subkey count in HKEY_USERS is " + asubKeyUsers.Length);
                        for (int i = 0; i < asubKeyUsers.Length; i++)
                        {
                            try
                            {
                                LogMessage("Try to open subkey " + asubKeyUsers[i] + "\\Software\\MellaDor\\HPSF");
                                RegistryKey HKsrc = userKey.OpenSubKey(asubKeyUsers[i] + "\\Software\\MellaDor\\HPSF", true);
                                if (HKsrc != null)
                                {
                                    userKey.DeleteSubKeyTree(asubKeyUsers[i] + "\\Software\\MellaDor\\HPSF");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessage("Exception happned when try to delete Registy key, error is " + ex.Message);
                            }
                        }
                    }
                }
                
                
            }
            catch (Exception ex)
            {
                LogMessage("Exception in deleteRegKeys: " + ex.Message);
                LogMessage("StackTrace: " + ex.StackTrace);
                blnError = true;
            }

            return blnError;
        }

        /// <summary>
        /// With a product code, the leftover entry under the installer's uninstall information key
        /// and the matching folder under Program Files are removed. The cached package is deleted
        /// in every case, even without a product code.
        /// </summary>
        private static void remInstallShieldMess(string strProductCode)
        {
            try
            {
                if (!string.IsNullOrEmpty(strProductCode))
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + UninstallSettings.str64RegPath + @"Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information\" + strProductCode) != null)
                    {
                        RegistryKey uninst = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + UninstallSettings.str64RegPath + @"Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information", true);
                        if (uninst != null) uninst.DeleteSubKey(strProductCode);
                    }

                    string progDir = UninstallSettings.progFilesPath;
                    progDir += @"\Installshield Installation Information\" + strProductCode;
                    if (Directory.Exists(progDir))
                    {
                        Directory.Delete(progDir, true);
                    }
                }

                deleteCachedHPSAMsi();
            }
            catch (Exception ex)
            {
                LogMessage("Exception in remInstallShieldMess: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes data files by pattern and then removes a list of folders, choosing the list from
        /// isUpgrade and RemoveSystemTray. Debug and log folders of the shared data folder survive
        /// when the test key asks for them. It returns true only when an exception escapes the
        /// outer try.
        /// </summary>
        private static bool removeSupportFiles()
        {
            bool blnError = false;
            try
            {
                string cfPath = Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData);
                string uPath = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);

                //Delete all data xml files under HP System Information folder
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP System Information", "*.xml");
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP Active Support\HPDOM", "*.xml");
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP Support Framework\HPDOM", "*.xml");
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP Health Check\ActiveCheck\\resources", "*");
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP Health Check\ActiveCheck", "runAssetAgent.wsf");
                FileSystemHelper.DeleteFilesWithPattern(UninstallSettings.progFilesPath + @"\MellaDor\HP Health Check\HPAsset", "SIAssetExt.exe");

                List<string> removeDict = new List<string>();
                removeDict.Add(UninstallSettings.progFilesPath +
                                 @"\MellaDor\HP Active Support");
                removeDict.Add(cfPath + @"\MellaDor\HP Active Support");
                removeDict.Add(cfPath + @"\MellaDor\HP Active Health");

                if (!isUpgrade)
                {
                    // Outside an upgrade, the user's Reg folder is removed. On an upgrade, only
                    // the messenger folder under the shared Resources folder is listed, and the
                    // other Resources content stays unless RemoveSystemTray adds the local
                    // Resources folder below.
                    removeDict.Add(uPath + @"\MellaDor\HP Support Framework\Reg");
                }
                else
                {
                    // for upgrade, need to keep some files under the folder Resources of HP Support Framework
                    removeDict.Add(cfPath + @"\MellaDor\HP Support Framework\Resources\HPSFMessenger");
                }

                if (RemoveSystemTray)
                {
                    removeDict.Add(uPath + @"\MellaDor\HP Support Framework\Resources");
                }
                
                removeDict.Add(UninstallSettings.progFilesPath + @"\MellaDor\HP Health Check\guid");
                removeDict.Add(@"C:\Users\Default\AppData\Roaming\HPActiveHealth");

                try
                {
                    LogMessage("Check isupgrad before delete app data, isUpgrade is " + isUpgrade);
                    if (!isUpgrade)
                    {
                        string systemDriver = Environment.ExpandEnvironmentVariables("%SystemDrive%");


                        string userRootPath = systemDriver + "\\users";
                        if (Directory.Exists(userRootPath))
                        {
                            string[] userDirs = Directory.GetDirectories(userRootPath);
                            for (int i = 0; i < userDirs.Length; ++i)
                            {
                                string tFolder = Path.Combine(userDirs[i], "AppData\\Local\\"
                                                                            + "MellaDor\\HP Support Framework");
                                if (Directory.Exists(tFolder))
                                {
                                    removeDict.Add(tFolder);
                                    LogMessage($"Add folder {tFolder} to remove list.");
                                }
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Exception: error is " + ex.Message);
                }

                try
                {
                    if (!isUpgrade)
                    {
                        bool blnIsDebug = false;
                        bool blnIsSendLog = false;
                        using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + @"MellaDor\HPSATest"))
                        {
                            // SendLog must be the string "1", and Debug must read "true" ignoring
                            // case. When the test key is missing, both flags stay false and the
                            // whole shared framework folder goes on the removal list.
                            if (regKey != null && (string)regKey.GetValue("SendLog", "0") == "1")
                            {
                                blnIsSendLog = true;
                            }

                            if (regKey != null && ((string)regKey.GetValue("Debug", "false")).ToLowerInvariant() == "true")
                            {
                                blnIsDebug = true;
                            }
                        }

                        if (!blnIsDebug && !blnIsSendLog)
                        {
                            removeDict.Add(cfPath + @"\MellaDor\HP Support Framework");
                        }
                        else
                        {
                            string spath = cfPath + @"\MellaDor\HP Support Framework";
                            if (Directory.Exists(spath))
                            {
                                // delete the subfolder
                                string[] folderlist = Directory.GetDirectories(spath);
                                foreach (string folder in folderlist)
                                {
                                    // With Debug set, the Debug folder is kept. With SendLog set,
                                    // the Logs folder is kept, but its subfolders other than Send
                                    // and all its loose files are deleted. Every other subfolder
                                    // is deleted after access is granted.
                                    if (blnIsDebug && folder.ToLowerInvariant() == (spath + @"\Debug").ToLowerInvariant()) continue;


                                    if (blnIsSendLog && folder.ToLowerInvariant() == (spath + @"\Logs").ToLowerInvariant())
                                    {
                                        string[] logFolderList = Directory.GetDirectories(spath + @"\Logs");
                                        foreach (string logFolder in logFolderList)
                                        {

                                            if (logFolder.ToLowerInvariant() ==
                                                (spath + @"\Logs\Send").ToLowerInvariant()) continue;
                                            UninstallTasks.GrantAdminAccessToFolderRecursively(logFolder);
                                            FileSystemHelper.DeleteDirectory(logFolder);
                                        }

                                        //delete the files in the Logs
                                        string[] subfilelist = Directory.GetFiles(spath + @"\Logs");
                                        foreach (string subfile in subfilelist)
                                        {
                                            LogMessage("Delete file: " + subfile);
                                            UninstallTasks.AddFileSecurity(subfile);
                                            File.SetAttributes(subfile, FileAttributes.Normal);
                                            File.Delete(subfile);
                                        }
                                    }
                                    else
                                    {
                                        LogMessage("Delete folder: " + folder);
                                        UninstallTasks.GrantAdminAccessToFolderRecursively(folder);
                                        FileSystemHelper.DeleteDirectory(folder);
                                    }
                                }

                                // delete files under the hp support framework folder
                                string[] filelist = Directory.GetFiles(spath);
                                foreach (string file in filelist)
                                {
                                    LogMessage("Delete file: " + file);
                                    UninstallTasks.AddFileSecurity(file);
                                    File.SetAttributes(file, FileAttributes.Normal);
                                    File.Delete(file);
                                }

                                // check if the spath is empty, delete it
                                if (Directory.GetFiles(spath).Count() == 0
                                    && Directory.GetDirectories(spath).Count() == 0)
                                {
                                    UninstallTasks.GrantAdminAccessToFolderRecursively(spath);

                                    FileSystemHelper.DeleteDirectory(spath);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Exception: error is " + ex.Message);
                }

                foreach (string dir in removeDict)
                {
                    // Entries that do not exist are skipped. Each existing folder gets recursive
                    // admin access before it is deleted.
                    if (Directory.Exists(dir))
                    {
                        UninstallTasks.GrantAdminAccessToFolderRecursively(dir);
                        FileSystemHelper.DeleteDirectory(dir);
                    }
                }

                string healthCheckXmlFile =
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Temp\\HealthCheckAC.xml";
                // A leftover HealthCheckAC.xml in the Windows temp folder is unlocked, its
                // attributes are cleared, and it is deleted.
                if (File.Exists(healthCheckXmlFile))
                {
                    LogMessage("the HealthCheckAC.xml file exists in system temp folder, removing it");
                    UninstallTasks.AddFileSecurity(healthCheckXmlFile);
                    File.SetAttributes(healthCheckXmlFile, FileAttributes.Normal);
                    File.Delete(healthCheckXmlFile);
                }
            }
            catch (Exception ex)
            {
                LogMessage("exception in removeSupportFiles: " + ex.Message);
                blnError = true;
            }

            return blnError;
        }

        /// <summary>
        /// Deletes the program folders under Program Files after granting access; the framework
        /// folder is included only outside an upgrade. On an upgrade, the framework's Resources
        /// folder is either deleted or rebuilt to hold only its messenger subfolder. It returns
        /// true when an exception reaches the outer catch.
        /// </summary>
        private static bool removeAppsDirs()
        {
            bool blnError = false;
            try
            {
                //remove service directory
                List<string> removeDict = new List<string>();
                removeDict.Add(UninstallSettings.progFilesPath +
                                        "\\MellaDor\\HP Health Check");
                removeDict.Add(UninstallSettings.progFilesPath +
                                        "\\MellaDor\\HP Active Support");
                removeDict.Add(UninstallSettings.progFilesPath +
                               "\\MellaDor\\HP System Information");
                removeDict.Add(UninstallSettings.progFilesPath +
                               "\\MellaDor\\HP Battery Check");

                if (!isUpgrade)
                {
                    removeDict.Add(UninstallSettings.progFilesPath +
                                   "\\MellaDor\\HP Support Framework");
                }

                foreach (string dir in removeDict)
                {
                    if (dir != null)
                    {
                        UninstallTasks.GrantAdminAccessToFolderRecursively(dir);
                        FileSystemHelper.DeleteDirectory(dir);
                        
                    }

                }

                // With KeepSystemTray in effect, the messenger folder is copied out of Resources,
                // Resources is deleted and recreated, the copy is moved back, and the temporary
                // copy is deleted. Afterward Resources holds only the messenger folder.
                if (isUpgrade)
                {
                    // for upgrade, need to keep some files under the folder Resources of HP Support Framework
                    if(RemoveSystemTray)
                    {
                        FileSystemHelper.DeleteDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources");

                    }
                    else
                    {
                        try
                        {
                            if(Directory.Exists(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources\\HPSFMessenger"))
                            {
                                LogMessage("hpsa upgrade and the taskbar version is the same, first copy the folder to HP Support Framework");
                                FileSystemHelper.CopyDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources\\HPSFMessenger", UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\HPSFMessenger", true, null);

                                LogMessage("Delete the whole Resources folder");
                                FileSystemHelper.DeleteDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources");

                                if(!Directory.Exists(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources"))
                                {
                                    LogMessage("create the new Resources folder after removing the old one");
                                    Directory.CreateDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources");
                                }

                                LogMessage("finally copy the folder HPSFMessenger from HP Support Framework into Resources and delete the copy");
                                FileSystemHelper.CopyDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\HPSFMessenger", UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\Resources\\HPSFMessenger", true, null);
                                FileSystemHelper.DeleteDirectory(UninstallSettings.progFilesPath + "\\MellaDor\\HP Support Framework\\HPSFMessenger");
                            }
                        }
                        catch(Exception ex)
                        {
                            LogMessage("exception trying to keep the HPSFMessenger folder: " + ex.Message);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogMessage("exception in removeAppsDirs: " + ex.Message);
                blnError = true;
            }

            return blnError;
        }

        /// <summary>
        /// Finds the service by its service name among all installed services; an unknown name only
        /// produces the log line. A running service is asked to stop and given ten seconds, and a
        /// failure to stop or a timeout is logged without stopping the uninstall.
        /// </summary>
        private static void stopService(string serviceName)
        {
            try
            {
                ServiceController serviceController;
                LogMessage("trying to stop service: " + serviceName);
                serviceController = ServiceController.GetServices()
                    .FirstOrDefault(s => s.ServiceName == serviceName);
                if (serviceController != null)
                {
                    if (serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            serviceController.Stop();
                        }
                        catch (Exception ex)
                        {
                            LogMessage("exception trying to stop service: " + ex.Message);
                        }
                        try
                        {
                            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                        }
                        catch (Exception ex)
                        {
                            LogMessage($"timeout exception trying to wait for service to stop: {ex.Message}, service name: {serviceName} ");
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in stopService: " + ex.Message);
            }
        }

        /// <summary>
        /// Walks the task folder of the support application. The updater task is rewritten instead
        /// of deleted, and the report task is always kept. Warranty tasks are kept when preferences
        /// are kept or on upgrade, and the opt-in task is deleted unless this is an upgrade. Each
        /// other task is stopped before it is deleted. A single task in the Active Health folder is
        /// removed too. It returns true when the updater rewrite or the whole method fails.
        /// </summary>
        private static bool removeWindowsTask()
        {
            bool blnError = false;
            try
            {
                bool openOptin = false;
                TaskSchedulerClass taskService = new TaskSchedulerClass();
                if (!taskService.Connected)
                {
                    taskService.Connect(null, null, null, null);
                }

                ITaskFolder tf = null;
                try
                {
                    // GetFolder throws when the folder does not exist. The empty catch leaves tf
                    // null, and the block below is skipped.
                    tf = taskService.GetFolder("\\MellaDor\\HP Support Assistant");
                }
                catch (Exception)
                {
                }

                if (tf != null && tf.GetTasks(0) != null && tf.GetTasks(0).Count > 0)
                {
                    foreach (IRegisteredTask t in tf.GetTasks(0))
                    {
                        if (t.Name == "HP Support Solutions Framework Updater")
                        {
                            try
                            {
                                // fails to remove created or older hpMSGSVC folder created by HPUCore
                                ITaskDefinition oODef = t.Definition;
                                // The updater task is changed only when its action at index 1 does
                                // not already use /f. All its actions are then replaced by one
                                // exec action that runs the updater from the Modules folder under
                                // the Path value, and the task is registered for the
                                // Administrators group.
                                if ((oODef.Actions[1] as IExecAction).Arguments != "/f")
                                {
                                    oODef.Actions.Clear();
                                    IExecAction oExecAction =
                                        (IExecAction)oODef.Actions.Create(TaskActionType.Execute);
                                    oExecAction.Id = "Action";
                                    string oPath = Registry.LocalMachine
                                        .OpenSubKey("SOFTWARE\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSSF")
                                        .GetValue("Path").ToString();
                                    string sUpdaterPath = oPath + @"Modules\HPSSFUpdater.exe";
                                    LogMessage("updating Framework updater task to /f, the updater path is: " +
                                               sUpdaterPath);
                                    oExecAction.Path = sUpdaterPath;
                                    oExecAction.Arguments = "/f";
                                    oExecAction.WorkingDirectory = oPath + @"Modules";
                                    {
                                        string Principal =
                                            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)
                                                .Translate(typeof(NTAccount)).Value;
                                        tf.RegisterTaskDefinition("HP Support Solutions Framework Updater", oODef,
                                            TaskCreateOrUpdate, Principal
                                            , null, TaskLogonType.Group, "");
                                    }
                                }

                                continue;
                            }
                            catch (Exception ex)
                            {
                                LogMessage("exception updating the Framework Updater task: " + ex.Message);
                                blnError = true;
                                continue;
                            }
                        }

                        bool toDeleteTask = true;
                        t.Stop(0);
                        // Tasks whose names start with WarrantyChecker are left in place when
                        // preferences are kept or on upgrade, but they have already been stopped
                        // on the line above.
                        if (keepPreferences || isUpgrade)
                        {
                            if (t.Name.StartsWith("WarrantyChecker"))
                            {
                                LogMessage($"skipping removal of task {t.Name} for upgrade");
                                toDeleteTask = false;
                                continue;
                            }
                        }

                        if (t.Name == "HP Support Solutions Framework Report")
                        {
                            LogMessage($"skipping removal of task {t.Name}");
                            toDeleteTask = false;
                            continue;
                        }

                        if (t.Name == "Opt-in For HP Support Assistant Quick Start")
                        {
                            // Finding the opt-in task is recorded even when the task is kept on
                            // upgrade. The flag decides the OptinTaskCompleted value written
                            // below.
                            openOptin = true;
                            toDeleteTask = !isUpgrade;
                        }

                        try
                        {
                            if (toDeleteTask)
                            {
                                LogMessage("removing the task: " + t.Name);
                                tf.DeleteTask(t.Name, 0);
                            }

                        }
                        catch (Exception ex)
                        {
                            LogMessage(
                                $"exception when trying to delete the task: {t.Name}, the exception is: {ex.Message}");
                        }

                    }

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tf);
                    //set optin task value, after that
                    try
                    {
                        // checking HKCU might fail for remote desktop so only support HKLM CU
                        if (keepPreferences || isUpgrade)
                        {
                            RegistryKey rk = Registry.LocalMachine.CreateSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPActiveSupportSave\\HPSF");

                            if (rk != null)
                            {
                                LogMessage("setting the value OptinTaskCompleted to " + (!openOptin));
                                rk.SetValue("OptinTaskCompleted", (!openOptin).ToString());
                            }

                        }
                    }
                    catch (Exception)
                    {
                        LogMessage("exception trying to write the registry value OptinTaskCompleted");

                    }
                }

                tf = null;
                try
                {
                    tf = taskService.GetFolder("\\MellaDor\\HP Active Health");
                }
                catch (Exception)
                {
                }

                // Only the task with exactly this name is deleted, and the loop stops after the
                // first attempt whether or not the delete succeeded.
                if (tf != null && tf.GetTasks(0) != null && tf.GetTasks(0).Count > 0)
                {
                    foreach (IRegisteredTask t in tf.GetTasks(0))
                    {
                        if (t.Name == "HP Active Health Scan (HPSA)")
                        {
                            LogMessage("removing the Active Health task:  HP Active Health Scan (HPSA)");
                            try
                            {
                                tf.DeleteTask(t.Name, 0);
                                break;
                            }
                            catch (Exception ex)
                            {
                                LogMessage("exception trying to delete the task HP Active Health Scan (HPSA): " + ex.Message);
                                break;
                            }

                        }
                    }

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tf);
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in removeWindowsTask: " + ex.Message);
                blnError = true;
            }

            return blnError;
        }

        /// <summary>
        /// Stops every task in the support application's task folder except the updater, without
        /// deleting any. A missing folder makes GetFolder throw, and the catch only logs it.
        /// </summary>
        private static void stopHPSATasks()
        {
            try
            {
                TaskSchedulerClass taskService = new TaskSchedulerClass();
                if (!taskService.Connected)
                {
                    taskService.Connect(null, null, null, null);
                }

                ITaskFolder hpsaTaskFolder = taskService.GetFolder("\\MellaDor\\HP Support Assistant");
                if (hpsaTaskFolder != null)
                {
                    IRegisteredTaskCollection registeredTask = hpsaTaskFolder.GetTasks(0);
                    // Then stop each of the HPSA task
                    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa380731(v=vs.85).aspx
                    foreach (IRegisteredTask t in registeredTask)
                    {

                        if (t.Name != "HP Support Solutions Framework Updater")
                        {
                            LogMessage($"stopping HPSA task: {t.Name}");
                            t.Stop(0);
                        }
                    }

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(hpsaTaskFolder);
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in stopHPSATasks: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes three DWORD values on the update scheduler key, but only when that key already
        /// exists; nothing is created.
        /// </summary>
        private static void enableHPUScheduler()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + UninstallSettings.str64RegPath + @"MellaDor\HP Software Update", true);
                if (key != null)
                {
                    key.SetValue("never", 0);
                    key.SetValue("NDays", 7);
                    key.SetValue("Notify", 0);
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception in enableHPUScheduler: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the protocol's class key, its ProtocolExecute entry and an elevation policy
        /// entry, plus the Wow6432Node copies on 64-bit systems. The DeleteSubKeyTree overload used
        /// throws when a key is missing, so the first missing key skips the remaining deletions,
        /// and the catch only logs it.
        /// </summary>
        private static void UnregisterUrlProtocol(string UrlProtocol)
        {
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(UrlProtocol);
                string userChoicePath = @"Software\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol;
                Registry.LocalMachine.DeleteSubKeyTree(userChoicePath);
                //For PCA integration
                string PCAUrlProtocol = @"Software\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\4DDD5300-D063-473A-9D82-96B009619DA5";
                Registry.LocalMachine.DeleteSubKeyTree(PCAUrlProtocol);

                if (UninstallSettings.is64Bit)
                {
                    userChoicePath = @"Software\Wow6432Node\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol;
                    Registry.LocalMachine.DeleteSubKeyTree(userChoicePath);

                    //For PCA integration
                    PCAUrlProtocol = @"Software\Wow6432Node\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\4DDD5300-D063-473A-9D82-96B009619DA5";
                    Registry.LocalMachine.DeleteSubKeyTree(PCAUrlProtocol);
                }
            }
            catch (Exception ex)
            {
                LogMessage("UnregisterUrlProtocol error: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one line with a local timestamp to the log file in the temp folder, opening and
        /// closing the file on each call. Empty or null messages are skipped, and any write error
        /// is ignored.
        /// </summary>
        internal static void LogMessage(string message)
        {
            string logFile = UninstallLogFileName;

            if (!string.IsNullOrEmpty(message))
            {
                StreamWriter sw = null;
                try
                {
                    sw = new StreamWriter(Path.GetTempPath() + logFile, true);
                    sw.WriteLine($"{DateTime.Now}: {message}");
                }
                catch
                {

                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The first call in a session writes a timestamped file name into the log key; every later
        /// call, including calls from later phase runs, reads that same name back. Because the
        /// phase branches exit without Main's finally, the name survives until the full run or
        /// /PostUninstall deletes the key, so all phases share one log file.
        /// </summary>
        private static string UninstallLogFileName
        {
            get
            {
                var strLogFilename = "HPSA_Uninstall_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSAUninstall");

                if (regKey != null)
                {
                    var path = regKey.GetValue("LogFilePath", "").ToString();
                    strLogFilename = string.IsNullOrEmpty(path) ? strLogFilename : path;
                }
                else
                {
                    regKey = Registry.LocalMachine.CreateSubKey("Software\\" + UninstallSettings.str64RegPath + "MellaDor\\HPSAUninstall");
                    regKey.SetValue("LogFilePath", strLogFilename);
                }

                return strLogFilename;
            }
        }

        /// <summary>
        /// Copies the subkey tree under the new name and then deletes the original; it returns true
        /// whenever it returns at all.
        /// </summary>
        static bool RenameSubKey(RegistryKey parentKey,
                                 string subKeyName, string newSubKeyName)
        {
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        /// <summary>
        /// Opens the destination writable or creates it, then copies the source tree into it. If
        /// the source key is missing, the recursive copy throws on the null key, and the caller's
        /// catch handles it.
        /// </summary>
        static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            RegistryKey destinationKey = parentKey.OpenSubKey(newKeyName, true);
            if (destinationKey == null)
            {
                destinationKey = parentKey.CreateSubKey(newKeyName);
            }
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);
            RecurseCopyKey(sourceKey, destinationKey);
            return true;
        }

        /// <summary>
        /// Each value is copied with its original value kind, so DWORDs, multi-strings and binary
        /// data keep their types. Subkeys are created under the destination and filled depth-first.
        /// Existing destination values with the same names are overwritten, and other destination
        /// content is left alone.
        /// </summary>
        static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // copy values here
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            // copy subkeys here
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
    }

}
