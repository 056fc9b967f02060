using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[Collection("P008")]
public class P008_UninstallTests
{
    readonly P008_Display display;

    /// <summary>
    /// xUnit injects the one display that the P008 collection shares.
    /// </summary>
    public P008_UninstallTests(P008_Display display) { this.display = display; }

    static string Pd(string path) { return Path.Combine(P008.ProgramData, path); }

    [Fact]
    public void No_argument_exits_0_and_leaves_the_install_as_it_is()
    {
        using (var m = new P008(display))
        {
            m.Seed();

            // With no argument the run exits 0 and changes nothing.
            Assert.Equal(0, m.Run());

            Assert.True(m.Env.KeyExists(P008.M + @"\HPActiveSupport\HPSF"));
            Assert.Equal(5, m.TaskNames("HP Support Assistant").Length);
            Assert.True(File.Exists(Path.Combine(m.Pf, "HP Support Framework", "HPSF.exe")));
            Assert.Equal("Running", m.Service("HP Support Assistant Service"));
        }
    }

    [Fact]
    public void Services_stops_services_and_tasks_removes_shortcuts_and_writes_temp_bat()
    {
        using (var m = new P008(display))
        {
            m.Seed();

            Assert.Equal(0, m.Run("/Services"));

            Assert.Equal("Stopped", m.Service("HP Support Assistant Service"));
            Assert.Equal("Stopped", m.Service("hpqwmiex"));
            // Spooler does not belong to the product, so it stays running.
            Assert.Equal("Running", m.Service("Spooler"));
            // the report task stays, the updater task is kept and pointed at the framework updater with /f
            Assert.Equal(new[] { "HP Support Solutions Framework Report", "HP Support Solutions Framework Updater" }, m.TaskNames("HP Support Assistant"));
            var updater = File.ReadAllText(Path.Combine(m.Tasks, "MellaDor", "HP Support Assistant", "HP Support Solutions Framework Updater.xml"));
            Assert.Contains("arguments=\"/f\"", updater);
            Assert.Contains(@"HP Support Solutions Framework\Modules\HPSSFUpdater.exe", updater);
            Assert.False(File.Exists(m.Env.Dir("public/Desktop/HP Support Assistant.lnk")));
            var bat = File.ReadAllText(Path.Combine(m.TempDir, "temp.bat"));
            Assert.Contains("xcopy \"" + m.App + "Resources\\HPHelpUpdater.exe\"", bat);
        }
    }

    [Fact]
    public void PrepareUninstall_copies_the_uninstaller_and_help_updater_to_the_temp_folder_and_the_launcher_to_ProgramData()
    {
        using (var m = new P008(display))
        {
            m.Seed();

            Assert.Equal(0, m.Run("/PrepareUninstall"));

            // The temp copy must match the installed uninstaller byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(m.Pf, "HP Support Framework", "UninstallHPSA.exe")), File.ReadAllBytes(Path.Combine(m.TempDir, "UninstallHPSA.exe")));
            Assert.True(File.Exists(Path.Combine(m.TempDir, "HPHelpUpdater.exe.config")));
            // Seed wrote each file's name as its content, so this text shows that the launcher
            // replaced the ProgramData uninstaller.
            Assert.Equal("LaunchUninstaller.exe", File.ReadAllText(Pd("UninstallHPSA.exe")));
            Assert.Equal("Stopped", m.Service("HP Support Assistant Service"));
        }
    }

    [Fact]
    public void KeepPreferences_in_silent_mode_keeps_nothing_records_opt_in_and_version_and_drops_old_product_images()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            m.Env.SetValue(P008.M + @"\HPActiveSupport\HPSF", "LHAdmin", "1");
            // an install older than 8.3.50.9 (the stand-in assembly's version is 1.0.0.0)
            File.Copy(Path.Combine(Path.GetDirectoryName(TestEnv.Program("008_UninstallHPSA", "UninstallHPSA.exe")), "TaskScheduler.dll"),
                Path.Combine(m.Pf, "HP Support Framework", "HPSF.exe"), true);

            Assert.Equal(0, m.Run("/KeepPreferences"));

            Assert.Equal("true", m.Env.GetValue(P008.M + @"\HPSAUninstallReport", "IsUserOptedIn"));
            Assert.Equal("1.0.0.0", m.Env.GetValue(P008.M + @"\HPSAUninstallReport", "HPSAVersion"));
            // Silent mode keeps nothing: no KeepPreferences value and no save key are written, and
            // the data folder stays where it is.
            Assert.Null(m.Env.GetValue(P008.M + @"\HPSAUninstallReport", "KeepPreferences"));
            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupportSave"));
            Assert.True(Directory.Exists(Pd("HP Support Framework")));
            Assert.Null(m.Env.GetValue(P008.M + @"\HPActiveSupport\Devices\SN1", "ProductImageFile"));
            Assert.False(File.Exists(m.Env.Dir("img0.png")) || File.Exists(m.Env.Dir("img1.png")));
        }
    }

    // Clicks the dialog's Yes or No button (centred side by side at its foot) until the dialog is gone:
    // a click that comes before the dialog can take it is simply repeated.
    static void Answer(P008 m, bool yes)
    {
        using (var p = m.Start("/KeepPreferences"))
        {
            // --sync blocks until a window titled exactly "Uninstall" exists; head -1 takes the
            // first one if several match.
            string click = "w=$(xdotool search --sync --name ^Uninstall$ | head -1); eval $(xdotool getwindowgeometry --shell $w); "
                + "xdotool mousemove --window $w $((WIDTH / 2 " + (yes ? "- 43" : "+ 49") + ")) $((HEIGHT - 22)) click 1";
            // Up to ten clicks two seconds apart; the loop ends as soon as no such window remains.
            var xdo = new ProcessStartInfo("sh", "-c \"for i in 1 2 3 4 5 6 7 8 9 10; do " + click + "; sleep 2; xdotool search --name ^Uninstall$ >/dev/null || break; done\"") { UseShellExecute = false };
            xdo.EnvironmentVariables["DISPLAY"] = m.Env.Vars["DISPLAY"];
            // Bounded waits make a dialog that never closes fail the test instead of hanging it.
            Assert.True(Process.Start(xdo).WaitForExit(90000));
            Assert.True(p.WaitForExit(60000));
        }
    }

    [Fact]
    public void KeepPreferences_answered_Yes_saves_the_keys_user_hives_and_data_folder_and_No_saves_nothing()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            // No comes first on the same machine, so the keys it must leave are still there for
            // the Yes run to save.
            Answer(m, false);
            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupportSave"));
            Assert.True(m.Env.KeyExists(@"HKU\S-1-5-21-1001\Software\MellaDor\HPSF"));

            Answer(m, true);

            Assert.Equal("1", m.Env.GetValue(P008.M + @"\HPSAUninstallReport", "KeepPreferences"));
            Assert.Equal("FR", m.Env.GetValue(P008.M + @"\HPActiveSupportSave\HPSF", "Country"));
            // warranty values are no preference: removed before the copy
            Assert.Null(m.Env.GetValue(P008.M + @"\HPActiveSupportSave\Resources\SydaRo", "Install"));
            foreach (var user in new[] { "S-1-5-21-1001", "S-1-5-21-1002" })
            {
                // Each user hive's key is copied to HPSF_Save and the original is removed.
                Assert.Equal("ok", m.Env.GetValue(@"HKU\" + user + @"\Software\MellaDor\HPSF_Save\Warranty", "SN1"));
                Assert.False(m.Env.KeyExists(@"HKU\" + user + @"\Software\MellaDor\HPSF"));
            }
            // The data folder is moved to the Backup folder, not copied.
            Assert.False(Directory.Exists(Pd("HP Support Framework")));
            Assert.True(File.Exists(Pd("HP Support Framework Backup/Logs/a.log")));
        }
    }

    [Fact]
    public void Full_uninstall_removes_keys_tasks_schemes_and_folders_sends_the_report_and_opens_the_survey()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            m.StartReportServer();
            // what /KeepPreferences recorded for an opted-in user who kept nothing
            m.Env.SetValue(P008.M + @"\HPSAUninstallReport", "IsUserOptedIn", "true");
            m.Env.SetValue(P008.M + @"\HPSAUninstallReport", "HPSAVersion", "8.8.0.0");

            // The exit code is not checked; only the state after the run is.
            m.Run("/uninstall");

            foreach (var key in new[] { @"\HPActiveSupport", @"\HPSFUpdater", @"\CPSS", @"\HPSAUninstallReport" })
                Assert.False(m.Env.KeyExists(P008.M + key), key);
            Assert.False(m.Env.KeyExists(@"HKU\S-1-5-21-1002\Software\MellaDor\HPSF"));
            Assert.False(m.Env.KeyExists(@"HKCR\HPSupportAssistant") || m.Env.KeyExists(@"HKCR\LordaRix"));
            Assert.True(m.Env.KeyExists(@"HKCR\HPHDDCheck"));
            Assert.False(m.Env.KeyExists(@"HKCR\Installer\Products\5A4E3C0B"));
            Assert.True(m.Env.KeyExists(@"HKCR\Installer\Products\77777777"));
            Assert.Null(m.Env.GetValue(@"HKLM\Software\" + P008.Wow + @"Microsoft\Windows\CurrentVersion\Run", "HPSFMessenger"));
            Assert.Equal("spool.exe", m.Env.GetValue(@"HKLM\Software\" + P008.Wow + @"Microsoft\Windows\CurrentVersion\Run", "Spooler"));
            Assert.Equal(new[] { "HP Support Solutions Framework Report", "HP Support Solutions Framework Updater" }, m.TaskNames("HP Support Assistant"));
            Assert.Equal(new[] { "Other" }, Directory.GetDirectories(m.Pf).Select(Path.GetFileName));
            Assert.False(Directory.Exists(Pd("HP Support Framework")) || Directory.Exists(Pd("HP Active Health")));
            // Exactly one report, carrying the recorded version and KeepPref=0.
            Assert.Contains("/HPSAUninstall.html?HPSAVer=8.8.0.0&KeepPref=0&", Assert.Single(m.Reports()));
            Assert.Contains("ShortcutErr=0&", m.Reports()[0]);
            var survey = m.Survey();
            // The survey takes its values from the seeded keys (Country, UUID, the HPSSF version)
            // and the OS version from the machine file.
            Assert.StartsWith("https://survey.test/CustomerFeedback/", survey);
            Assert.Contains("&cc=FR&", survey);
            Assert.Contains("&uuid=uuid-42&ssf=2.1.0&hpsa=8.8.0.0&os=10.0.19045&", survey);
        }
    }

    [Fact]
    public void Full_uninstall_without_opt_in_sends_no_report_and_its_debug_log_reaches_the_file()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            m.StartReportServer();
            m.Env.SetValue(P008.M + @"\HPSAUninstallReport", "HPSAVersion", "8.8.0.0");
            // The Debug value under HPSATest turns on the debug log checked below.
            m.Env.SetValue(P008.M + @"\HPSATest", "Debug", "true");

            m.Run("/uninstall");

            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupport"));
            Assert.Empty(m.Reports());
            // the run never flushes and ends on an exception under Mono
            Assert.Contains("delete registry key: 5A4E3C0B", File.ReadAllText(Pd("HP Support Framework/Debug/UninstallHPSA.log")), System.StringComparison.OrdinalIgnoreCase);
        }
    }

    [Fact]
    public void Upgrade_keeps_the_framework_folder_and_tray_and_builds_no_report()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            m.StartReportServer();
            // The marker in temp marks an upgrade; its KeepSystemTray text keeps the tray
            // messenger and its Run value.
            P008.Write(m.Env.Dir("temp/upgrade.txt"), "KeepSystemTray");
            m.Env.SetValue(P008.M + @"\HPSAUninstallReport", "IsUserOptedIn", "true");

            m.Run("/uninstall");

            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupport"));
            Assert.True(File.Exists(Path.Combine(m.Pf, "HP Support Framework", "Resources", "HPSFMessenger", "HPSFMsgr.exe")));
            Assert.False(File.Exists(Path.Combine(m.Pf, "HP Support Framework", "Resources", "HPHelpUpdater.exe")));
            Assert.Equal("\"" + m.App + "Resources\\HPSFMessenger\\HPSFMsgr.exe\"", m.Env.GetValue(@"HKLM\Software\" + P008.Wow + @"Microsoft\Windows\CurrentVersion\Run", "HPSFMessenger"));
            Assert.Contains("WarrantyChecker_SN1", m.TaskNames("HP Support Assistant"));
            // Even with opt-in set, an upgrade sends no report and opens no survey.
            Assert.Empty(m.Reports());
            Assert.Null(m.Survey());
        }
    }

    [Fact]
    public void S_switch_is_silent_where_the_framework_key_exists_so_no_survey_opens()
    {
        using (var m = new P008(display))
        {
            m.Seed();

            m.Run("/s");

            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupport"));
            Assert.Null(m.Survey());
        }
        // Same seed but without the framework key: the run is not silent, so the survey opens.
        using (var m = new P008(display))
        {
            m.Seed(hpsf: false);

            m.Run("/s");

            Assert.NotNull(m.Survey());
        }
    }

    [Fact]
    public void ProductCode_removes_that_products_installer_keys_and_folder_and_runs_the_cleanup()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            var uninstall = @"HKLM\Software\" + P008.Wow + @"Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information\";
            m.Env.SetValue(uninstall + P008.ProductCode, "Version", "1");
            // A second product's key is the control that must survive.
            m.Env.SetValue(uninstall + "{99999999-0000-0000-0000-000000000000}", "Version", "1");
            P008.Write(Path.Combine(m.Env.Dir("programfiles"), "Installshield Installation Information", P008.ProductCode, "setup.ini"), "x");

            m.Run("/ProductCode", P008.ProductCode);

            Assert.False(m.Env.KeyExists(uninstall + P008.ProductCode));
            Assert.True(m.Env.KeyExists(uninstall + "{99999999-0000-0000-0000-000000000000}"));
            Assert.False(Directory.Exists(Path.Combine(m.Env.Dir("programfiles"), "Installshield Installation Information", P008.ProductCode)));
            Assert.False(m.Env.KeyExists(P008.M + @"\HPActiveSupport"));
            Assert.False(Directory.Exists(Path.Combine(m.Pf, "HP Support Framework")));
        }
    }

    [Fact]
    public void PostUninstall_removes_the_uninstallers_files_and_after_an_upgrade_only_the_marker()
    {
        using (var m = new P008(display))
        {
            m.Seed();
            // /Services and /PrepareUninstall create temp.bat and the copies that /PostUninstall
            // cleans up.
            m.Run("/Services");
            m.Run("/PrepareUninstall");
            P008.Write(m.Env.Dir("temp/HPHASUtil.exe"), "x");
            P008.Write(m.Env.Dir("temp/upgrade.txt"), "");

            // With the marker present, only the marker, the help updater copy and the ProgramData
            // launcher go; temp.bat stays.
            m.Run("/PostUninstall");

            Assert.False(File.Exists(m.Env.Dir("temp/upgrade.txt")));
            Assert.True(File.Exists(Path.Combine(m.TempDir, "temp.bat")));
            Assert.False(File.Exists(Path.Combine(m.TempDir, "HPHelpUpdater.exe")) || File.Exists(Pd("UninstallHPSA.exe")));

            // Without the marker, the second run also removes temp.bat and the temp HPHASUtil.exe.
            m.Run("/PostUninstall");

            Assert.False(File.Exists(Path.Combine(m.TempDir, "temp.bat")) || File.Exists(m.Env.Dir("temp/HPHASUtil.exe")));
        }
    }
}
