using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>An Xvfb for the uninstaller's runs: Windows Forms needs a display even when no window shows.</summary>
public sealed class P008_Display : IDisposable
{
    /// <summary>
    /// -displayfd 1 makes Xvfb choose a free display number and print it on stdout once it is
    /// ready; -nolisten tcp keeps it off the network.
    /// </summary>
    readonly Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });

    public readonly string Name;

    /// <summary>
    /// Reading that line blocks until the server is up, so no test starts before the display
    /// exists.
    /// </summary>
    public P008_Display() { Name = ":" + xvfb.StandardOutput.ReadLine(); }

    /// <summary>
    /// Waiting for exit ensures the display is gone before another collection starts one.
    /// </summary>
    public void Dispose() { xvfb.Kill(); xvfb.WaitForExit(); }
}

// one at a time: the uninstaller's ProgramData folder is Mono's fixed /usr/share
[CollectionDefinition("P008")]
public class P008_Collection : ICollectionFixture<P008_Display> { }

/// <summary>One run's machine with an installed product: keys, two user hives, URL schemes, tasks, services, folders.</summary>
public sealed class P008 : IDisposable
{
    public static readonly string Wow = Environment.Is64BitOperatingSystem ? @"Wow6432Node\" : "";
    public static readonly string M = @"HKLM\Software\" + Wow + "MellaDor";
    public const string ProductCode = "{0B3C4E5A-1111-4222-8333-944455556666}";
    public static readonly string ProgramData = "/usr/share/MellaDor";   // Mono's CommonApplicationData
    public readonly TestEnv Env = new TestEnv();
    public readonly string App, Pf, Tasks, TempDir;
    Process server;

    public P008(P008_Display display)
    {
        Env.Vars["DISPLAY"] = display.Name;
        Env.Vars["STANDIN_TASKS_DIR"] = Tasks = Env.Dir("tasks");
        Env.Vars["PUBLIC"] = Env.Dir("public");
        Env.Vars["STANDIN_MACHINE"] = Env.Dir("machine.xml");
        // Spooler is the control service that the uninstaller must leave running.
        File.WriteAllText(Env.Dir("machine.xml"), File.ReadAllText(Path.Combine(TestEnv.RepoRoot, "stubs", "machine.xml")).Replace("<services>",
            "<services><service name=\"HP Support Assistant Service\" state=\"Running\"/><service name=\"hpqwmiex\" state=\"Running\"/><service name=\"Spooler\" state=\"Running\"/>"));
        Pf = Path.Combine(Env.Dir("programfiles"), "MellaDor");
        // App is the Windows-style path with a trailing backslash, as stored in the registry and
        // matched in expected strings; Pf and TempDir are host paths for file checks.
        App = Env.Dir("programfiles") + @"\MellaDor\HP Support Framework\";
        TempDir = Path.Combine(Pf, "HP Support Framework", "HPSAUninstallTemp");
        // ProgramData is a fixed folder shared across runs, so leftovers from an earlier test are
        // removed first.
        Clean();
    }

    /// <summary>
    /// Without hpsf the framework key is absent, which is what makes /s open its survey.
    /// </summary>
    public void Seed(bool hpsf = true)
    {
        Env.SetValue(M + @"\HPActiveSupport", "Path", App);
        if (hpsf) Env.SetValue(M + @"\HPActiveSupport\HPSF", "Country", "FR");
        if (hpsf) Env.SetValue(M + @"\HPActiveSupport\HPSF", "CIPOptin", "1");
        Env.SetValue(M + @"\HPActiveSupport\Devices", "ProductImageFile", Env.Dir("img0.png"));
        Env.SetValue(M + @"\HPActiveSupport\Devices\SN1", "ProductImageFile", Env.Dir("img1.png"));
        Env.SetValue(M + @"\HPActiveSupport\Resources\SydaRo", "Install", "1");
        Env.SetValue(M + @"\HPSFUpdater", "Version", "1");
        Env.SetValue(M + @"\CPSS", "Version", "1");
        Env.SetValue(M + @"\CPSS8", "ServerName", "survey.test");
        Env.SetValue(M + @"\System Properties", "UUID", "uuid-42");
        Env.SetValue(M + @"\HPSSF", "Version", "2.1.0");
        Env.SetValue(M + @"\HPSSF", "Path", Env.Dir("programfiles") + @"\MellaDor\HP Support Solutions Framework\");
        foreach (var user in new[] { "S-1-5-21-1001", "S-1-5-21-1002" })
        {
            Env.SetValue(@"HKU\" + user + @"\Software\MellaDor\HPSF", "HPSAWelcome", "1");
            Env.SetValue(@"HKU\" + user + @"\Software\MellaDor\HPSF\Warranty", "SN1", "ok");
        }
        // HPHDDCheck's command lies outside App, so it is the scheme that must survive.
        Env.SetValue(@"HKCR\HPSupportAssistant\shell\open\command", "", "\"" + App + "HPSF.exe\" \"%1\"");
        Env.SetValue(@"HKCR\LordaRix\shell\open\command", "", "\"" + App + "Resources\\LordaRix.exe\" \"%1\"");
        Env.SetValue(@"HKCR\HPHDDCheck\shell\open\command", "", "\"/opt/other/HPHDDCheck.exe\" \"%1\"");
        // Other.msi and the Spooler Run value below are the entries that must survive removal.
        Env.SetValue(@"HKCR\Installer\Products\5A4E3C0B\SourceList", "PackageName", "HP Support Assistant.msi");
        Env.SetValue(@"HKCR\Installer\Products\77777777\SourceList", "PackageName", "Other.msi");
        Env.SetValue(@"HKLM\Software\" + Wow + @"Microsoft\Windows\CurrentVersion\Run", "HPSFMessenger", "\"" + App + "Resources\\HPSFMessenger\\HPSFMsgr.exe\"");
        Env.SetValue(@"HKLM\Software\" + Wow + @"Microsoft\Windows\CurrentVersion\Run", "Spooler", "spool.exe");
        foreach (var task in new[] { "HP Support Solutions Framework Updater", "HP Support Solutions Framework Report",
            "Opt-in For HP Support Assistant Quick Start", "WarrantyChecker_SN1", "HP Support Assistant Daily" })
            Task("HP Support Assistant", task);
        Task("HP Active Health", "HP Active Health Scan (HPSA)");
        // The ..\Other file must survive, leaving Other as the only folder under Pf.
        foreach (var f in new[] { "UninstallHPSA.exe", "LaunchUninstaller.exe", @"Resources\HPHelpUpdater.exe",
            @"Resources\HPHelpUpdater.exe.config", @"Resources\HPSFMessenger\HPSFMsgr.exe", @"Resources\HPNetworkCheck\HPNetworkCheckPlugin.dll", @"..\HP Health Check\tools\HPHASUtil.exe",
            @"..\HP Active Support\asl.dll", @"..\HP System Information\si.xml", @"..\Other\keep.txt" })
            Write(Path.Combine(Pf, "HP Support Framework", f.Replace('\\', '/')), f);
        // A real assembly, so HPSF.exe carries a file version the uninstaller can read.
        File.Copy(TestEnv.Program("008_UninstallHPSA", "UninstallHPSA.exe"), Path.Combine(Pf, "HP Support Framework", "HPSF.exe"), true);
        // The dialog title "Uninstall" is what Answer searches the windows for.
        Write(Path.Combine(Pf, "HP Support Framework", "Resources", "Translations", "en-US", "localize_en-US.xml"),
            "<LOCALIZATION><Uninstall_keepPreferencesTitle>Uninstall</Uninstall_keepPreferencesTitle>"
            + "<Uninstall_keepPreferencesDescription>Keep your preferences?</Uninstall_keepPreferencesDescription></LOCALIZATION>");
        // ProgramData's UninstallHPSA.exe is the file /PrepareUninstall replaces with the
        // launcher.
        foreach (var f in new[] { "HP Support Framework/Devices/DownloadedResource.json", "HP Support Framework/Logs/a.log", "HP Active Health/ah.log", "UninstallHPSA.exe" })
            Write(Path.Combine(ProgramData, f), f);
        Write(Env.Dir("public/Desktop/HP Support Assistant.lnk"), "lnk");
        Write(Env.Dir("img0.png"), "png");
        Write(Env.Dir("img1.png"), "png");
    }

    public void Task(string folder, string name, string arguments = "/s")
    {
        Write(Path.Combine(Tasks, "MellaDor", folder, name + ".xml"), "<task description=\"\" hidden=\"false\" user=\"\" logonType=\"None\">"
            + "<exec id=\"A\" path=\"run.exe\" arguments=\"" + arguments + "\" workingDirectory=\"\" /></task>");
    }

    public string[] TaskNames(string folder)
    {
        var dir = Path.Combine(Tasks, "MellaDor", folder);
        // Sorted so comparisons with fixed arrays do not depend on directory order; a missing
        // folder gives an empty array.
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray() : new string[0];
    }

    public static void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public int Run(params string[] args)
    {
        string output;
        // Returns the exit code without asserting on it, unlike P007.Run.
        return Env.Run(TestEnv.Program("008_UninstallHPSA", "UninstallHPSA.exe"), out output, args);
    }

    /// <summary>Starts a run without waiting, for the dialog tests.</summary>
    public Process Start(params string[] args)
    {
        // Arguments are joined with plain spaces, so none of them may contain a space.
        var psi = new ProcessStartInfo("mono", "\"" + TestEnv.Program("008_UninstallHPSA", "UninstallHPSA.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false };
        foreach (var v in Env.Vars) psi.EnvironmentVariables[v.Key] = v.Value;
        return Process.Start(psi);
    }

    /// <summary>The uninstaller's own log: one file for the separate invocations.</summary>
    public string Log()
    {
        return string.Concat(Directory.GetFiles(Env.Dir("temp"), "HPSA_Uninstall_*.txt").Select(File.ReadAllText));
    }

    /// <summary>The survey page the run opened in the browser stand-in (which may write just after the run ends).</summary>
    public string Survey()
    {
        // Polls for up to 40 × 50 ms = 2 s and returns null when no page opened.
        for (int i = 0; i < 40 && Env.BrowserUrls().Length == 0; i++) Thread.Sleep(50);
        return Env.BrowserUrls().FirstOrDefault();
    }

    public string Service(string name)
    {
        // First throws if the service is not in the machine file.
        return System.Xml.Linq.XDocument.Load(Env.Dir("machine.xml")).Descendants("service").First(s => (string)s.Attribute("name") == name).Attribute("state").Value;
    }

    /// <summary>The report pages' stand-in, reached through http_proxy as the fixed report URL is.</summary>
    public void StartReportServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestEnv.RepoRoot, "stubs", "servers", "report_server.py") + "\" " + port + " \"" + Env.Dir("report.log") + "\"") { UseShellExecute = false });
        Env.Vars["http_proxy"] = "http://127.0.0.1:" + port;
        // Tries to connect for up to 50 × 100 ms = 5 s; if the server never answers, the method
        // returns anyway and the report checks fail later.
        for (int i = 0; i < 50; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    public string[] Reports()
    {
        return File.Exists(Env.Dir("report.log")) ? File.ReadAllLines(Env.Dir("report.log")) : new string[0];
    }

    static void Clean()
    {
        foreach (var d in new[] { "HP Support Framework", "HP Support Framework Backup", "HP Active Health", "HP Active Support" })
            if (Directory.Exists(Path.Combine(ProgramData, d))) Directory.Delete(Path.Combine(ProgramData, d), true);
        File.Delete(Path.Combine(ProgramData, "UninstallHPSA.exe"));
    }

    public void Dispose()
    {
        if (server != null) { server.Kill(); server.WaitForExit(); }
        Clean();
        Env.Dispose();
    }
}
