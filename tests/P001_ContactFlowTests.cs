using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// 001's contact flows (ContactTechnicalSupport.exe), in this process under Mono, at the classes on
/// their way that name no WPF type: case creation (SFDCClient, AWSUtil) against the case service
/// stand-in stubs/servers/case_server.py, the chat client's start (RescueClientMgr) with the
/// CallingCard.exe stand-in, /PostSession's client side, and the exit report (IISReport) to
/// stubs/servers/report_server.py through the proxy.
/// Not here: App, the windows and every page view model (WPF: MainWindowVM, CCLSQueryVM, TransferVM,
/// SCLMapVM, ServiceCenterLocatorVM ... derive from or hold WPF types), so the page changes, the
/// locator, the feedback prompt and the reboot resume (App.LoadLMIChatRebootInfo, SetSystemRebootSetting)
/// are followed through the code only; the pipe leg of /PostSession can't run either: Mono refuses the
/// server name "localhost" the client gives (remote pipes are not supported), and the server side
/// ends in SessionEndHandler (WPF).
/// </summary>
public class P001_ContactFlowTests : IDisposable
{
    static readonly string Wow = SharedCommon.Set64BitPath();
    static readonly string Support = @"Software\" + Wow + @"MellaDor\HPActiveSupport";
    static readonly string Serial = "P001F" + Guid.NewGuid().ToString("N").Substring(0, 7).ToUpperInvariant();

    readonly TestEnv env = new TestEnv();
    readonly string app;
    Process server;
    string trusted;

    static P001_ContactFlowTests()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p001-registry-" + Guid.NewGuid().ToString("N")));
    }

    public P001_ContactFlowTests()
    {
        foreach (var key in new[] { @"Software\" + Wow + "MellaDor", @"Software\" + Wow + "Velvito-Calmelix" })
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        app = env.Dir("programfiles") + "/";
        Directory.CreateDirectory(app + "Resources/Contact");
        var built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = app + "HPSF.exe", GenerateExecutable = true },
            "[assembly: System.Reflection.AssemblyFileVersion(\"8.4.0.0\")] class P { static void Main() { } }");
        Assert.False(built.Errors.HasErrors);
        Set(Support, "Path", app);
        Set(Support + @"\HPHC", "Lang", "en-US");
        Set(Support + @"\HPSF", "Country", "US");
        Set(Support + @"\Devices\" + Serial, "ProductNumber", "1A2B3CD#ABA");
        Set(Support + @"\Devices\" + Serial, "ProductName", "Sample Notebook 15");

        var registration = RegistrationInfo.Instance;
        registration.SelectDeviceSN = Serial;
        registration.FirstName = "Ada";
        registration.LastName = "Lovelace";
        registration.Email = "ada@example.test";
        registration.ProblemDescription = "No sound after the update";
        registration.OptionSelect = new ContactOption { Type = ContactOptionType.CHAT, DisplayName = "Chat with an agent" };
    }

    public void Dispose()
    {
        if (server != null && !server.HasExited)
            server.Kill();
        if (trusted != null)
            File.Delete(trusted);
        env.Dispose();
    }

    static void Set(string key, string name, object value)
    {
        using (var k = Registry.LocalMachine.CreateSubKey(key))
            k.SetValue(name, value);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts a stand-in server of stubs/servers; returns the first line it prints.</summary>
    string Start(string script, params string[] args)
    {
        server = Process.Start(new ProcessStartInfo("python3", string.Join(" ", new[] { Path.Combine(TestEnv.RepoRoot, "stubs", "servers", script) }.Concat(args).Select(a => "\"" + a + "\"")))
        { UseShellExecute = false, RedirectStandardOutput = true });
        return args[0] == "0" ? server.StandardOutput.ReadLine().Trim() : args[0];
    }

    static string WaitForFile(string file, Func<string, bool> done)
    {
        for (int i = 0; i < 200; i++, Thread.Sleep(50))
        {
            try
            {
                if (File.Exists(file) && done(File.ReadAllText(file)))
                    return File.ReadAllText(file);
            }
            catch (IOException) { }
        }
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    [DataContract]
    class CaseRequestRecord
    {
        [DataMember] public string path;
        [DataMember] public string apiKey;
        [DataMember] public bool signed;
        [DataMember] public RESTAPICRMCreateCaseExtRequest request;
    }

    [Fact]
    public void CaseCreationPostsTheSignedCaseAndGivesTheServicesCaseNumber()
    {
        // AWSUtil keeps its API key encrypted where this key exists (its first use in the process stores it)
        Registry.LocalMachine.CreateSubKey(Support + @"\Protected").Dispose();
        string port = Start("case_server.py", "0", env.Dir("cases.log"), env.Dir("certs"));
        // the program trusts the stand-in's CA: Mono's trust folder of this user
        trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust",
            Path.GetFileName(Directory.GetFiles(env.Dir("certs"), "*.0").Single()));
        Directory.CreateDirectory(Path.GetDirectoryName(trusted));
        File.Copy(Directory.GetFiles(env.Dir("certs"), "*.0").Single(), trusted, true);
        Set(@"Software\" + Wow + @"MellaDor\HPSATest", "TestMode-SFDCProxy", "localhost:" + port);

        CareforceCase created;
        Assert.Equal(ErrorCode.SUCCEED, new SFDCClient().GetCaseExt("Chat", "cases/create", out created).ErrorCode);
        Assert.Equal(Serial + "-1", created.CaseNumber);
        Assert.Equal("5000000001", created.Id);

        var record = (CaseRequestRecord)new DataContractJsonSerializer(typeof(CaseRequestRecord))
            .ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllLines(env.Dir("cases.log"))[0])));
        Assert.True(record.signed);
        Assert.Equal("/cases/create", record.path);
        Assert.Equal("YOUR_API_KEY", record.apiKey);
        var sent = record.request.CaseExchange;
        Assert.Equal(new[] { "Chat with an agent", "No sound after the update", "Chat", Serial, "1A2B3CD", Location.CurrentLocation.CountryCode },
            new[] { sent.Subject, sent.Description, sent.IncomingChannel, sent.Asset.SerialNumber, sent.Asset.ProductNumber, sent.Account.Address.Country });
        Assert.Equal("Ada Lovelace ada@example.test", string.Join(" ", sent.Contact.Select(c => c.FirstName + " " + c.LastName + " " + c.PrimaryEmailAddress)));
        var stored = (byte[])Registry.LocalMachine.OpenSubKey(Support + @"\Protected").GetValue("ApiKey");
        Assert.DoesNotContain("YOUR_API_KEY", Encoding.UTF8.GetString(stored));

        // a description beyond ASCII: the signed length is its length in bytes
        RegistrationInfo.Instance.ProblemDescription = "Kein Ton nach dem Update für die Lautsprecher";
        Assert.Equal(ErrorCode.SUCCEED, new SFDCClient().GetCaseExt("Chat", "cases/create", out created).ErrorCode);

        // the service's faults: no case
        RegistrationInfo.Instance.ProblemDescription = "";
        ErrorInfo refused = new SFDCClient().GetCaseExt("Chat", "cases/create", out created);
        Assert.Equal(ErrorCode.INVALID_SFCASE, refused.ErrorCode);
        Assert.Equal("400 Missing Description", refused.Message);
        Assert.Null(created);

        // no service: TIMEOUT_SFDC
        server.Kill();
        server.WaitForExit();
        Assert.Equal(ErrorCode.TIMEOUT_SFDC, new SFDCClient().GetCaseExt("Chat", "cases/create", out created).ErrorCode);
    }

    [Fact]
    public void RescueClientStartsCallingCardWithTheSessionFile()
    {
        string log = env.Dir("callingcard.log");
        Environment.SetEnvironmentVariable("STANDIN_CALLINGCARD_LOG", log);
        Environment.SetEnvironmentVariable("STANDIN_SESSION_SECONDS", "0");
        string standIn = Path.Combine(TestEnv.RepoRoot, "stubs", "CallingCard", "bin", "Debug", "net48", "CallingCard.exe");

        // no client installed: nothing starts
        Assert.False(RescueClientMgr.LaunchRescueClient("C42", "Q7", new CareforceCase { Id = "5000000001", CaseNumber = Serial + "-1" }));

        File.Copy(standIn, app + "Resources/Contact/CallingCard.exe");
        File.WriteAllText(app + "Resources/Contact/callingcard.ini", "; the client's settings\r\n type=4\r\n");
        Assert.True(RescueClientMgr.LaunchRescueClient("C42", "Q7", new CareforceCase { Id = "5000000001", CaseNumber = Serial + "-1" }));
        Assert.Equal(new[] { "1", "0", "4" }, new[] { IISReport.ChatStatus, IISReport.CFStatus, IISReport.CFPerf });

        string[] lines = WaitForFile(log, text => text.Contains("post-session")).Split('\n');
        Assert.Equal("args: -customconfig " + RescueClientMgr.SessionFileFullName + " -hidefooter -skip_update -grantpermissions -accept_eula -exit_on_session_end -exit_on_error -storecustomconfig -hidemenu",
            lines[0].TrimEnd('\r'));
        XElement session = XDocument.Parse(string.Join("\n", lines.Skip(1).TakeWhile(l => !l.StartsWith("post-session")))).Root;
        Assert.Equal(new[] { "C42", "Q7", Serial + "-1", "5000000001", "Sample Notebook 15", "Ada Lovelace", "ada@example.test", "/PostSession", app + @"Resources\Contact\ContactTechnicalSupport.exe" },
            new[] { "CompanyID", "ChannelName", "Comment4", "Comment5", "Comment3", "Name", "Comment1", "CallBackArg", "CallBackApp" }.Select(n => (string)session.Element(n)));
    }

    [Fact]
    public void PostSessionDropsTheRebootResume()
    {
        const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        using (var run = Registry.CurrentUser.CreateSubKey(Run))
            run.SetValue("CTS", "\"" + app + "Resources\\Contact\\ContactTechnicalSupport.exe\" /LMIChatReboot \"a\" \"b\" \"c\" \"4\"");
        // the value then goes to the pipe, which Mono refuses for "localhost" (see the class summary)
        RescueClientMgr.RescueClientCallbackHandler("4711,0");
        using (var run = Registry.CurrentUser.OpenSubKey(Run))
            Assert.Null(run.GetValue("CTS"));
    }

    [Fact]
    public void ExitReportReachesTheReportPageWithTheSessionsValues()
    {
        string port = Start("report_server.py", FreePort().ToString(), env.Dir("report.log"));
        for (int i = 0; i < 100; i++, Thread.Sleep(50))
        {
            try { new TcpClient("127.0.0.1", int.Parse(port)).Close(); break; }
            catch (SocketException) { }
        }
        Set(Support + @"\HPSF\ContactOption", Serial + "_noCO", 2);
        UIFeature.GetCTSType(ContactOptionType.CHAT, "2", "");
        UIFeature.CTSType = CTSTypes.LMIChat;
        IISReport.AcceptTermsAndConditions = true;
        IISReport.CFStatus = "1";
        IISReport.CFPerf = "4";
        IISReport.ChatStatus = "1";
        IISReport.errMsg = ErrorCode.OUTSIDE_WORKING_HOURS;
        var proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port); // what http_proxy gives
        try
        {
            IISReport.SendCTSReport();
            Assert.Equal("GET http://support.example/helpandsupport/HPSFCts.html?Type=2&Cc=US&Ll=en-US&HPSAVer=8.4.0.0&CTSVer=8.4.0.0&CFStatus=1&CFPerf=4&ChatStatus=1&errMsg=100003&noCO=2&end",
                File.ReadAllLines(env.Dir("report.log"))[0]);
            // reported once: the device's noCO is gone
            Assert.Null(Registry.LocalMachine.OpenSubKey(Support + @"\HPSF\ContactOption").GetValue(Serial + "_noCO"));

            // terms not accepted and no improvement program: nothing goes out, unless the chat resumed after a reboot
            IISReport.AcceptTermsAndConditions = false;
            IISReport.SendCTSReport();
            Assert.Single(File.ReadAllLines(env.Dir("report.log")));
            UIFeature.CTSType = CTSTypes.LMIChatReboot;
            IISReport.SendCTSReport();
            Assert.Equal(2, File.ReadAllLines(env.Dir("report.log")).Length);
        }
        finally
        {
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
