using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// 001's contact engine (IXVEVO.SupportAssistant.Engine.Contact, compiled into
/// ContactTechnicalSupport.exe), called in this process under Mono: the contact service is the
/// stand-in stubs/servers/ccls_server.py, started per test on a data file, its URL in HKLM
/// ...\HPSF\ContactOption "WebService". Mono keeps this process's registry where the first access
/// found it, so each test clears and seeds the product's keys through the registry itself. The cache
/// and session files lie under Mono's common application data (/usr/share/MellaDor/IXVEVO Support
/// Framework): each test uses its own serial numbers and removes what it made.
/// The program's windows and pages are WPF and do not load here.
/// </summary>
public class P001_ContactEngineTests : IDisposable
{
    /// <summary>
    /// Every product key below is built with this prefix, so the tests and the engine in this
    /// process read and write the same registry paths.
    /// </summary>
    static readonly string Wow = SharedCommon.Set64BitPath();
    static readonly string Support = @"Software\" + Wow + @"MellaDor\HPActiveSupport";
    static readonly string Framework = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MellaDor/IXVEVO Support Framework";
    /// <summary>
    /// Unique per run, for example "P001" plus eight hex digits such as "P0013FA2C19B", so device
    /// keys and cache folders never meet another run's; Dispose deletes only this serial's folder.
    /// </summary>
    static readonly string Serial = "P001" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

    readonly TestEnv env = new TestEnv();
    /// <summary>
    /// Read before any test creates the folder: if it was already there, Dispose removes only this
    /// serial's device folder, otherwise the whole MellaDor folder.
    /// </summary>
    readonly bool frameworkExisted = Directory.Exists(Framework);
    Process server;

    /// <summary>
    /// Must run before the first registry access in this process, since Mono fixes the registry
    /// location then; a value already set is kept, so both test classes share one temporary
    /// registry.
    /// </summary>
    static P001_ContactEngineTests()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p001-registry-" + Guid.NewGuid().ToString("N")));
    }

    // Options of the service: chat always open, call me never (month 13), a phone option, and one for another product line.
    const string Data = @"{
      ""options"": [
        {""serviceName"": ""Chat"", ""serviceType"": ""2"", ""sort"": ""10"", ""companyId"": ""C42"", ""chatQueue"": ""Q7"", ""whFee"": ""Free<br>of charge"",
         ""optionUrl"": ""cases/create"", ""cmd"": ""www.chat.test/start?sn=%serialNumber%"", ""whGroup"": ""1-12,1-7,0000-2400"", ""timeZoneOffSet"": ""GMT-0500"", ""productLines"": [""KV""]},
        {""serviceName"": ""Call me"", ""serviceType"": ""6"", ""sort"": ""9"", ""whDesc"": ""Mon-Fri 8-17"", ""whGroup"": ""13,1-7,0800-1700"", ""productLines"": [""KV""]},
        {""serviceName"": ""Phone"", ""serviceType"": ""1"", ""sort"": ""2"", ""countries"": [""US""],
         ""PhoneGroups"": [{""Prefix"": ""Tel"", ""Phone"": ""800 555 0100"", ""Suffix"": """"}, {""Prefix"": ""Fax"", ""Phone"": ""800 555 0199"", ""Suffix"": ""(24h)""}]},
        {""serviceName"": ""Printer chat"", ""serviceType"": ""2"", ""sort"": ""1"", ""productLines"": [""PR""]}
      ]}";

    public P001_ContactEngineTests()
    {
        // Each test starts with both product trees gone; passing false makes a missing tree no
        // error.
        foreach (var key in new[] { @"Software\" + Wow + "MellaDor", @"Software\" + Wow + "Velvito-Calmelix" })
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        // The engine runs in this process, not a child, so TestEnv's browser log and PATH must be
        // set here for Run to reach them.
        Environment.SetEnvironmentVariable("STANDIN_BROWSER_LOG", env.Vars["STANDIN_BROWSER_LOG"]);
        Environment.SetEnvironmentVariable("PATH", env.Vars["PATH"]);
        string app = env.Dir("programfiles") + "/";
        Directory.CreateDirectory(app + "Resources/Contact");
        // The framework's file version; the session file is kept encrypted only from 8.4 on.
        Compile(app + "HPSF.exe", "8.4.0.0");
        File.Copy(typeof(CacheFile).Assembly.Location, app + "Resources/Contact/ContactTechnicalSupport.exe");
        Set(Support, "Path", app);
        Set(Support + @"\HPHC", "Lang", "en-US");
        Set(Support + @"\HPSF", "Country", "US");
        // KV matches the product lines of Chat and Call me, so the PR option is left out.
        Set(Support + @"\Devices\" + Serial, "ProductLineCode", "KV");
    }

    public void Dispose()
    {
        if (server != null && !server.HasExited)
            server.Kill();
        // DirectoryNotFoundException is ignored for tests that never made a folder.
        try { Directory.Delete(frameworkExisted ? Framework + "/Devices/" + Serial : Path.GetDirectoryName(Framework), true); }
        catch (DirectoryNotFoundException) { }
        env.Dispose();
    }

    static void Set(string key, string name, string value)
    {
        using (var k = Registry.LocalMachine.CreateSubKey(key))
            k.SetValue(name, value);
    }

    static void Compile(string exe, string version)
    {
        var built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = exe, GenerateExecutable = true },
            "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] class P { static void Main() { } }");
        // A failed build would leave no HPSF.exe for the engine to read a version from.
        Assert.False(built.Errors.HasErrors);
    }

    /// <summary>Starts the stand-in on the data and points ContactOption "WebService" at it.</summary>
    void StartService(string data = Data)
    {
        File.WriteAllText(env.Dir("ccls.json"), data);
        // Port 0 lets the server pick one; the paths are quoted because they may hold spaces.
        server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestEnv.RepoRoot, "stubs", "servers", "ccls_server.py") + "\" 0 \""
            + env.Dir("ccls.json") + "\" \"" + env.Dir("errors.log") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        // ReadLine waits for the first line the server prints, the port it chose, so the URL is
        // set only once that port is known.
        Set(Support + @"\HPSF\ContactOption", "WebService", "http://127.0.0.1:" + server.StandardOutput.ReadLine().Trim() + "/ccls");
    }

    [Fact]
    public void LoadContactOptionsGivesTheSerialsOptionsSortableWithTheSequence()
    {
        StartService();
        string sequence = null;
        using (var client = new CCLSClient())
        {
            List<ContactOption> options = client.LoadContactOptions(Serial, false, ref sequence);
            options.Sort();
            // The printer line's chat is not this product's; Sort compares numerically (2 < 9 < 10).
            Assert.Equal(new[] { "Phone", "Call me", "Chat" }, options.Select(o => o.ServiceName));
            Assert.Equal("www.chat.test/start?sn=" + Serial, options[2].Command);
            // Phone groups join as "Prefix Phone Suffix" with " / " between them; the empty suffix
            // adds nothing.
            Assert.Equal("Tel 800 555 0100 / Fax 800 555 0199 (24h)", options[0].Phones);
            // The sequence comes back through the ref argument.
            Assert.True(int.Parse(sequence) >= 1000);
        }
    }

    [Fact]
    public void UpdateLocalCacheFileWritesTheEncryptedCacheThatLoadReadsBack()
    {
        StartService();
        using (var client = new CCLSClient())
            Assert.True(client.UpdateLocalCacheFile(Serial, false));

        string file = Framework + "/Devices/" + Serial + "/CO_en-US_US.dat";
        // The cache is not plain text: a service name never shows in its raw bytes.
        Assert.DoesNotContain("Call me", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        var cache = new CacheFile();
        cache.Load(Serial, false);
        // The cache keeps the service's order, unsorted; the PR option is left out here too.
        Assert.Equal(new[] { "Chat", "Call me", "Phone" }, cache.ContactOptionsFull.Select(o => o.serviceName));
        // Chat's hours cover months 1-12, days 1-7, 0000-2400, so it is always open; Call me's
        // month 13 never comes.
        Assert.True(cache.IsOpen(0));
        Assert.False(cache.IsOpen(1));
        // The fee's <br> becomes a line break.
        Assert.Equal("Free" + Environment.NewLine + "of charge", cache.GetFee(0));
        Assert.Equal("cases/create", cache.GetOptionUrl(0));
        // Here the groups join with a line break, and Tel's empty suffix still leaves its trailing
        // space.
        Assert.Equal("Tel 800 555 0100 " + Environment.NewLine + "Fax 800 555 0199 (24h)", cache.GetPhoneNumber(2));
    }

    [Fact]
    public void GetContactOptionInfoAsksForOneTypeAndTellsOpenFromClosed()
    {
        StartService();
        CacheFile chat, callMe;
        using (var client = new CCLSClient())
            Assert.Equal(ErrorCode.SUCCEED, client.GetContactOptionInfo(Serial, ContactOptionType.CHAT, out chat).ErrorCode);
        Assert.Equal("Q7", chat.GetChannelName(0));
        Assert.Equal("C42", chat.GetCompanyID(0));
        Assert.True(chat.IsInsideWorkingHours(0));

        ErrorInfo closed;
        using (var client = new CCLSClient())
            closed = client.GetContactOptionInfo(Serial, ContactOptionType.CALL_ME, out callMe);
        Assert.Equal(ErrorCode.OUTSIDE_WORKING_HOURS, closed.ErrorCode);
        Assert.Contains("Working Hours: Mon-Fri 8-17", closed.Message);
        Assert.False(callMe.IsInsideWorkingHours(0));
    }

    [Fact]
    public void ServiceDownOrSilentOrUnsetGivesItsError()
    {
        CacheFile info;
        // The constructor cleared the registry and no service was started, so no WebService URL
        // exists.
        using (var client = new CCLSClient())
            Assert.Equal("[Error Detail] Can't get CCLS URL!", client.GetContactOptionInfo(Serial, "2", out info).Message);

        // nothing listens: the failed request's message, UNKNOWN; LoadContactOptions gives null
        var port = new TcpListener(IPAddress.Loopback, 0);
        // A port taken and released at once has nothing listening, so the request is refused.
        port.Start();
        int free = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        Set(Support + @"\HPSF\ContactOption", "WebService", "http://127.0.0.1:" + free + "/ccls");
        ErrorInfo down;
        using (var client = new CCLSClient())
            down = client.GetContactOptionInfo(Serial, "2", out info);
        Assert.Equal(ErrorCode.UNKNOWN, down.ErrorCode);
        Assert.StartsWith("[Exception in GetRe", down.Message);
        string sequence = "unset";
        using (var client = new CCLSClient())
            Assert.Null(client.LoadContactOptions(Serial, false, ref sequence));

        // a service that takes the request and never answers: TIMEOUT_CCLS after TimeOut seconds
        var silent = new TcpListener(IPAddress.Loopback, 0);
        // The listener accepts connections but never reads or answers, so only the TimeOut of 1
        // second ends the request.
        silent.Start();
        try
        {
            Set(Support + @"\HPSF\ContactOption", "WebService", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/ccls");
            Set(Support + @"\HPSF\ContactOption", "TimeOut", "1");
            using (var client = new CCLSClient())
                Assert.Equal(ErrorCode.TIMEOUT_CCLS, client.GetContactOptionInfo(Serial, "2", out info).ErrorCode);
        }
        finally
        {
            // Stopped in finally so the port is released even when the assertion fails.
            silent.Stop();
        }
    }

    [Fact]
    public void SendErrorReportReachesTheService()
    {
        StartService();
        CCLSClient.SendErrorReport("1002", ErrorCode.TIMEOUT_SFDC);
        string log = env.Dir("errors.log");
        // The report is sent without blocking; this polls up to 100 × 50 ms = 5 s for the server's
        // log.
        for (int i = 0; i < 100 && !File.Exists(log); i++)
            Thread.Sleep(50);
        // The sequence "1002" goes out as a number, and TIMEOUT_SFDC as its code, 200001.
        Assert.Equal("{\"sequence\": 1002, \"errorCode\": 200001}", File.ReadAllText(log).Trim());
    }

    [Fact]
    public void ActiveSessionManagerReturnsSavedSessionsAndDropsExpiredOnes()
    {
        string other = Serial + "B";
        // With SessionTimeout 4, CASE-OLD at 5 hours old has expired and CASE-NEW at 1 hour has
        // not.
        Func<string, int, ActiveSession> session = (caseId, hoursAgo) => new ActiveSession
        {
            CaseID = caseId,
            DateSessionCreated = DateTime.Now.AddHours(-hoursAgo),
            ContactOptionInfo = new ContactOption { Type = ContactOptionType.CHAT, SessionTimeout = "4" }
        };
        string file = Framework + "/ActiveSessions.xml";
        Directory.CreateDirectory(Framework); // the installed framework's folder
        // The file belongs to the installed framework too, so its bytes are restored or the file
        // deleted in finally.
        byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try
        {
            // A new manager for each call makes every save go through the file instead of one
            // instance's memory.
            new ActiveSessionManager().SaveCurrentSession(Serial, session("CASE-OLD", 5));
            new ActiveSessionManager().SaveCurrentSession(Serial, session("CASE-NEW", 1));
            new ActiveSessionManager().SaveCurrentSession(other, session("CASE-OTHER", 0));
            // kept encrypted: CTS and HPSF are 8.4 or later
            Assert.DoesNotContain("CASE-NEW", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

            Assert.Equal(new[] { "CASE-NEW" }, new ActiveSessionManager().GetActiveSessions(Serial).Select(s => s.CaseID));
            var manager = new ActiveSessionManager();
            // The sum counts CASE-NEW and CASE-OTHER, both read back from the file.
            Assert.Equal(new[] { "CASE-OTHER" }, manager.GetActiveSessions(other).Select(s => s.CaseID));
            // the expired session is gone from the file too
            Assert.Equal(2, manager.ActiveSessionGroupList.Sum(g => g.ActiveSessionList.Count));
        }
        finally
        {
            if (before != null)
                File.WriteAllBytes(file, before);
            else
                File.Delete(file);
        }
    }

    [Fact]
    public void LocationMapsIsoCodesAndNamesFromTheTranslationFile()
    {
        string file = env.Dir("programfiles") + "/Resources/Translations/en-US/localize_en-US.xml";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Regions are the Rg_ elements; each country names its region by the region attribute.
        File.WriteAllText(file, "<LOCALIZATION><HPSFCountry><Rg_AMS>Americas</Rg_AMS><Rg_EU>Europe</Rg_EU>"
            + "<US region=\"Rg_AMS\">United States</US><CA region=\"Rg_AMS\">Canada</CA><FR region=\"Rg_EU\">France</FR></HPSFCountry></LOCALIZATION>");
        Set(Support + @"\HPHC", "Lang", "fr-FR"); // no French file: the en-US one
        Set(Support + @"\HPSF", "Country", "FR");
        // the location is read once per process; another test may have read it already
        Location.CurrentLocation = new Location.Country("FR", "France", "FR");

        // The culture is restored afterwards so a change made by the call can't reach later tests.
        var culture = Thread.CurrentThread.CurrentCulture;
        try
        {
            // The keys come sorted by ISO code, not in file order.
            Assert.Equal(new[] { "CA", "FR", "US" }, Location.GetISOLocationPairs().Keys);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // The ISO code matches without regard to case.
        Assert.Equal("Canada", Location.GetLocationNameFromISO("ca"));
        Assert.Equal("FR", Location.GetLocationISOFromName("France"));
        Assert.Null(Location.GetLocationISOFromName("Atlantis"));
        var regions = Location.RegionGroup;
        // Regions and their countries keep file order: US before CA.
        Assert.Equal(new[] { "Americas:US,CA", "Europe:FR" }, regions.Select(r => r.RegionName + ":" + string.Join(",", r.CountryList.Select(c => c.CountryCode))));
        Assert.Equal(new[] { false, true }, regions.Select(r => r.ContainSelectedCountry)); // the registry's FR
    }

    [Fact]
    public void RunOpensWebCommandAndRefusesUnsignedProgram()
    {
        // A command without a scheme is opened as an http URL; this polls up to 5 s for the
        // browser log.
        new ContactOption { Command = "www.chat.test/start?sn=" + Serial }.Run();
        for (int i = 0; i < 100 && env.BrowserUrls().Length == 0; i++)
            Thread.Sleep(50);
        Assert.Equal(new[] { "http://www.chat.test/start?sn=" + Serial }, env.BrowserUrls());

        // KChat.exe in Resources would leave a mark; the signature check (WinVerifyTrust) refuses it first
        string program = env.Dir("programfiles") + "/Resources/KChat.exe";
        // The script marks a file if it ever runs, which the last assertion looks for after half a
        // second.
        File.WriteAllText(program, "#!/bin/sh\ntouch \"" + env.Dir("ran") + "\"\n");
        Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
        new ContactOption { Command = "KChat.exe /New 2" }.Run();
        Thread.Sleep(500);
        Assert.False(File.Exists(env.Dir("ran")));
    }
}
