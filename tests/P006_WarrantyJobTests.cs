using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.CSharp;
using Microsoft.Win32;
using SydaRo.Models;
using SydaRo.Utils;
using Xunit;

/// <summary>
/// SydaRo.exe's jobs as far as they run in this process. App is a WPF Application, and the whole
/// warranty model can't load under Mono either: warrantyInfo's fields are of type
/// WarrantyWindow.StatusType, an enum nested in the WPF control WarrantyWindow, so warrantyInfo,
/// GenericProductBase (a warrantyInfo field), ComputerProduct, AttachedDevice and every method
/// that names them (ProductQuery.GetCarepackInfoForProduct reads ComputerProduct.IsHPMachine) fail
/// with a TypeLoadException. The product, the entitlement query (RunESQuery, the HPWSD stand-in),
/// the warranty states, the device scan's tasks and the writing of this PC's OIDs are followed
/// through the code only (README, 006). What runs: the product line and country the eligibility
/// checks read, the product data services against the server stand-in, the update
/// check up to where it stops, the connectivity override and the usage metrics.
///
/// One seeded PC: support assistant 8.2 installed, the product line, the system account's and
/// (kernel32 stand-in, LANG) the user's location, the machine file, and the server stand-in for
/// 006's fixed hosts (stubs/servers/warranty_server.py) reached through the proxy, answering from
/// the run's data file (https with its own CA, which the run puts in Mono's trust folder). Mono
/// keeps this process's registry where the first access found it, so each run clears the keys it
/// seeds through the registry itself.
/// </summary>
sealed class P006Run : IDisposable
{
    public static readonly string Wow = SharedCommon.Set64BitPath();
    public static readonly string Checker = @"Software\" + Wow + @"Velvito-Calmelix\HPActiveSupport\Resources\SydaRo";
    static readonly Lazy<string> hpsf = new Lazy<string>(BuildHPSF);

    public readonly TestEnv Env = new TestEnv();
    public readonly string Log;
    readonly Process server;
    readonly IWebProxy proxy;
    readonly string trusted;
    readonly System.Collections.Generic.Dictionary<string, string> saved = new System.Collections.Generic.Dictionary<string, string>();

    static P006Run()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p006-registry-" + Guid.NewGuid().ToString("N")));
        // Mono looks for kernel32.dll's functions in the process itself (__Internal, /etc/mono/config):
        // the stand-in joins the process's global symbols, as LD_PRELOAD does for a program.
        Assert.NotEqual(IntPtr.Zero, dlopen(TestEnv.Program("006_SydaRo", "libKernel32.so"), 0x102));
        // The ole32.dll stand-in keeps Mono alive when the code makes a COM class (mscorlib finds it by its soname).
        Assert.NotEqual(IntPtr.Zero, dlopen(TestEnv.Program("006_SydaRo", "libole32.so"), 0x102));
    }

    [System.Runtime.InteropServices.DllImport("libdl.so.2")]
    static extern IntPtr dlopen(string file, int mode);

    public P006Run(string lang = "en_US.UTF-8", params XElement[] data)
    {
        Clear();
        string hpsa = Env.Dir("hpsa") + "/";
        Directory.CreateDirectory(hpsa);
        File.Copy(hpsf.Value, hpsa + "HPSF.exe");
        using (var k = Registry.LocalMachine.CreateSubKey(@"Software\" + Wow + @"MellaDor\HPActiveSupport")) k.SetValue("Path", hpsa);
        ProductLine("SAMPLENB1KV");
        using (var k = Registry.Users.CreateSubKey(@"S-1-5-18\Control Panel\International\Geo")) k.SetValue("Nation", "244");
        foreach (var v in new[] { "STANDIN_MACHINE", "STANDIN_TASKS_DIR", "LANG", "windir", "USERPROFILE" })
            saved[v] = Environment.GetEnvironmentVariable(v);
        Environment.SetEnvironmentVariable("STANDIN_MACHINE", Env.Vars["STANDIN_MACHINE"]);
        Environment.SetEnvironmentVariable("STANDIN_TASKS_DIR", Env.Dir("tasks"));
        Environment.SetEnvironmentVariable("LANG", lang);
        // A new process: the program caches the location and the product line once read.
        foreach (var f in new[] { "m_CountryCode", "m_LanguageCode", "m_OOBECountryCode", "_pcProductLine" })
            typeof(SystemInfo).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        string file = Env.Dir("warranty.xml");
        Log = Env.Dir("server.log");
        new XElement("warranty", data).Save(file);
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestEnv.RepoRoot, "stubs", "servers", "warranty_server.py") + "\" " + port + " \"" + file + "\" \"" + Log + "\" \"" + Env.Dir("certs") + "\"") { UseShellExecute = false });
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { System.Threading.Thread.Sleep(100); }
        }
        // The stand-in's CA in Mono's trust folder of this user, as for 001's case service.
        string ca = Directory.GetFiles(Env.Dir("certs"), "*.0").Single();
        trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust", Path.GetFileName(ca));
        Directory.CreateDirectory(Path.GetDirectoryName(trusted));
        File.Copy(ca, trusted, true);
        // What http_proxy does for a program started here.
        proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
    }

    /// <summary>
    /// The product line where the support assistant keeps it and, as SystemInfo reads it without
    /// WOW6432Node (Windows redirects the 32-bit program there, Mono doesn't), at the plain path.
    /// </summary>
    public static void ProductLine(string value)
    {
        foreach (var wow in new[] { Wow, "" })
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\" + wow + @"Velvito-Calmelix\HPActiveSupport")) k.SetValue("ProductLine", value);
    }

    public static XElement ProductData(string number, string line, string name, int nameOid)
    {
        return new XElement("product", new XAttribute("number", number), new XAttribute("productLine", line), new XAttribute("name", name),
            new XAttribute("nameOid", nameOid), new XAttribute("seriesOid", nameOid + 1), new XAttribute("supportOid", nameOid + 2),
            new XAttribute("familyCode", "5"), new XAttribute("live", "2024-02-01"), new XAttribute("eos", "2031-06-30"), new XAttribute("baseWarranty", "2"));
    }

    public string[] Requests() { return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0]; }

    static void Clear()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Velvito-Calmelix", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + Wow + "Velvito-Calmelix", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + Wow + "MellaDor", false);
        Registry.Users.DeleteSubKeyTree("S-1-5-18", false);
    }

    public void Dispose()
    {
        try { server.Kill(); } catch (InvalidOperationException) { }
        WebRequest.DefaultWebProxy = proxy;
        File.Delete(trusted);
        foreach (var v in saved)
            Environment.SetEnvironmentVariable(v.Key, v.Value);
        Common.SetRegKeyPaths(false, "", false);
        Clear();
        Env.Dispose();
    }

    // Support assistant 8.2 (only its file version is read from HPSF.exe).
    static string BuildHPSF()
    {
        string file = Path.Combine(Path.GetTempPath(), "p006-hpsf-" + Guid.NewGuid().ToString("N") + ".exe");
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = file, GenerateExecutable = true },
            "[assembly: System.Reflection.AssemblyFileVersion(\"8.2.0.0\")] class P { static void Main() { } }");
        Assert.False(result.Errors.HasErrors);
        return file;
    }
}

/// <summary>
/// install/preinstall: App reads the PC's product line and the country for the eligibility check
/// (warrantyInfo.IsProductLineEligible/IsValidCountryForOffers: can't load here), then creates the
/// keys and registers the first task (TaskCreator tests in P006_WarrantyCheckerTests).
/// </summary>
public class P006_InstallTests
{
    [Fact]
    public void ProductLineAndCountryComeFromTheRegistryAndTheUsersLocation()
    {
        using (new P006Run("en_GB.UTF-8"))
        {
            Common.SetRegKeyPaths(true, "", false);
            Assert.Equal("KV", SystemInfo.GetPCProductLine());
            Assert.Equal("GB", SystemInfo.CountryCode);
            Assert.Equal("en", SystemInfo.LanguageCode);
            Assert.Equal("EMEA", SystemInfo.Region);
            Assert.Equal("US", SystemInfo.OOBECountryCode);
            Assert.Equal(",ABA,ABL,ABC", LangCountry.GetProductRegionCodesForCountry("US").ProductRegionCodes);
            Assert.Equal("EMEA", LangCountry.GetProductRegionCodesForCountry(SystemInfo.CountryCode).CountryRegion);
        }
    }

    [Fact]
    public void ASimulatedProductLineWins()
    {
        using (new P006Run())
        {
            Common.SetRegKeyPaths(true, "", false);
            Common.WarrantyCheckerRegKey.SetValue("SimulateProductLineCode", "6J");
            Assert.Equal("6J", SystemInfo.GetPCProductLine());
        }
    }
}

/// <summary>
/// The product data services (ProductQuery) against the server stand-in; the care pack host is
/// https, a tunnel through the proxy. The care pack offer (GetCarePackInfoListForProduct) can't be
/// asked here: the method reads ComputerProduct.IsHPMachine.
/// </summary>
public class P006_ProductQueryTests
{
    static XElement[] Products = { P006Run.ProductData("1A2B3CD", "KV", "Sample Notebook 15", 7001), P006Run.ProductData("K7G93A", "T4", "Sample Printer 100", 8001) };

    [Fact]
    public void HubGivesTheOIDsByNumberThenByQueryAndTheImageByOID()
    {
        using (var run = new P006Run("en_US.UTF-8", Products))
        {
            Assert.Equal(new[] { "7001", "7003" }, ProductQuery.GetProductOIDs("1A2B3CD"));
            Assert.Null(ProductQuery.GetProductOIDs("NOSUCH1"));
            Assert.Equal(3, run.Requests().Length);
            Assert.Contains("h_query=NOSUCH1", run.Requests()[2]);

            using (var image = ProductQuery.LoadImageFromUrl(ProductQuery.GetProductImageURL("8001")))
                Assert.Equal(1, image.Width);
            Assert.EndsWith("h_product=8001&h_pagetype=largeimage", ProductQuery.GetProductImageURL("8001", true));
            Assert.Null(ProductQuery.LoadImageFromUrl(ProductQuery.GetProductImageURL("1")));
        }
    }

    [Fact]
    public void CrestGivesTheFamilyAndTheProductDates()
    {
        using (var run = new P006Run("en_US.UTF-8", Products))
        {
            var family = ProductQuery.GetCrestProductLookupForProduct("K7G93A");
            Assert.Equal(new object[] { "OK", "T4", 5 }, new object[] { family.Status, family.ProductLineCode, family.HwFamilyCode });
            Assert.Equal(new[] { "CONNECT carepacks.example:443", "POST /CarepacksEOL/CrestInfo.svc/GetCrestFamilyInfo?ProductNumber=K7G93A" }, run.Requests().Take(2));
            Assert.Equal("NotFound", ProductQuery.GetCrestProductLookupForProduct("NOSUCH1").Status);

            var ex = ProductQuery.GetCrestProductLookupExForProduct("1A2B3CD");
            Assert.Equal(new DateTime(2031, 6, 30), ex.EOSDate.ToUniversalTime().Date);
            Assert.Equal(new DateTime(2024, 2, 1), ex.LiveDate.ToUniversalTime().Date);
            Assert.Equal(2, ex.BaseWarrantyPeriod);
        }
    }

    [Fact]
    public void ProductIdentificationPostsTheClientAndSerial()
    {
        using (var run = new P006Run("en_US.UTF-8", Products))
        {
            var id = ProductQuery.GetProductIDLookup("HPWC", "CN12345678", string.Empty, "K7G93A");
            Assert.Equal(new object[] { "Sample Printer 100", 8001, 8002, 8003 }, new object[] { id.ProductName, id.ProductNameOid, id.ProductSeriesOid, id.SupportNameOid });
            Assert.Contains("\"Client\":\"HPWC\"", run.Requests()[0]);
            Assert.Contains("\"SerialNumber\": \"CN12345678\"", run.Requests()[0]);
            Assert.Null(ProductQuery.GetProductIDLookup("HPWC", string.Empty, string.Empty, "NOSUCH1"));
        }
    }
}

/// <summary>
/// Self-update (PerformUpdateIfAvailable: support assistant 8, connected, updates opted in): the
/// update server comes from CPSS8 "ServerName", the BITS object (BackgroundCopyManager) can't be
/// created under Mono, and CheckOrStartUpdateIfAvailable asks the Windows network list manager (COM)
/// first, which Mono hasn't: the check stops there, before any request or status change. (Past it,
/// the signed HPSSFConfig.cab stays behind the signature check.)
/// </summary>
public class P006_UpdateTests
{
    [Fact]
    public void UpdateCheckStopsAtTheConnectivityCheck()
    {
        using (var run = new P006Run())
        {
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\" + P006Run.Wow + @"MellaDor\CPSS8")) k.SetValue("ServerName", "updates.example");
            Common.SetRegKeyPaths(true, "", false);
            Common.WarrantyCheckerRegKey.SetValue("UpdateStatus", "-12");
            Assert.False(new AutoUpdater().CheckOrStartUpdateIfAvailable(false));
            Assert.Empty(run.Requests());
            Assert.Equal("-12", Common.WarrantyCheckerRegKey.GetValue("UpdateStatus"));
        }
    }
}

/// <summary>
/// Usage metrics: Application_Startup makes UsageMetrics, the windows record tracking ids, PostMetrics
/// adds the diagnostics and sends. Before support assistant 9 the reporting assembly is the one under
/// %windir%\assembly\GAC_MSIL; the report goes out only when the user joined the improvement program
/// (CIP.ini under Mono's common application data, /usr/share: the test keeps what was there), and
/// Reporting stores it for the CEE uploader under %USERPROFILE%.
/// </summary>
public class P006_MetricsTests
{
    static readonly string CIP = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MellaDor/HP Ceement/CIP.ini";

    [Fact]
    public void RecordedValuesArePostedOnlyWithTheImprovementProgram()
    {
        using (var run = new P006Run())
        {
            string gac = run.Env.Dir("windows") + "/assembly/GAC_MSIL/IXVEVO.SupportFramework/1.0.0.0__0000000000000000/";
            Directory.CreateDirectory(gac);
            File.Copy(TestEnv.Program("SupportFramework/IXVEVO.SupportFramework", "IXVEVO.SupportFramework.dll"), gac + "IXVEVO.SupportFramework.dll");
            Environment.SetEnvironmentVariable("windir", run.Env.Dir("windows"));
            Environment.SetEnvironmentVariable("USERPROFILE", run.Env.Dir("home"));
            string reports = run.Env.Dir("home") + "/AppData/Roaming/mellador/HP Support Framework/cee";
            Common.SetRegKeyPaths(true, "", false);
            var saved = File.Exists(CIP) ? File.ReadAllBytes(CIP) : null;
            var made = new[] { "../..", ".." }.Select(d => Path.GetFullPath(Path.Combine(CIP, d))).FirstOrDefault(d => !Directory.Exists(d));
            Directory.CreateDirectory(Path.GetDirectoryName(CIP));
            try
            {
                File.WriteAllText(CIP, "0");
                var metrics = new UsageMetrics();
                metrics.AddTracking(SydaRo.Metrics.MetricsKeys.OfferDetailsExit);
                metrics.SendData(Common.AppProductName);
                Assert.False(Directory.Exists(reports));

                File.WriteAllText(CIP, "1");
                metrics = new UsageMetrics();
                Assert.True(metrics.CIPSet);
                metrics.AddTracking(SydaRo.Metrics.MetricsKeys.OfferDetailsExit);
                metrics.AddTracking(54);
                metrics.AddDiagnosticInfo(8, 3);
                metrics.AddErrorInfo((int)SydaRo.Metrics.Counters.ParsingError, "0x80070002-17");
                metrics.SendData(Common.AppProductName);
                var report = XElement.Load(Directory.GetFiles(reports, "*.cee").Single()).Element("payload").Element("report");
                Assert.Equal("US", (string)report.Attribute("country"));
                Assert.Equal(new[] { "b0=70", "b1=54", "d0=83", "p0=0x80070002-17", "e0=30x80070002-", "a0=SydaRo", "a1=1.0.0.0", "a2=1", "a3=0" },
                    report.Elements("p").Select(p => (string)p.Attribute("t") + (string)p.Attribute("i") + "=" + p.Value).Take(9));
            }
            finally
            {
                if (saved != null) File.WriteAllBytes(CIP, saved); else File.Delete(CIP);
                if (made != null) Directory.Delete(made, true);
            }
        }
    }
}

/// <summary>The connectivity check every online step asks: the checker key's simInternetCheck overrides it.</summary>
public class P006_ConnectivityTests
{
    [Fact]
    public void SimInternetCheckOverridesTheCheck()
    {
        using (new P006Run())
        {
            Common.SetRegKeyPaths(true, "", false);
            var key = Common.WarrantyCheckerRegKey;
            key.SetValue("simInternetCheck", "True");
            Assert.True(ConnectivityCheck.isInternetConnected(key));
            key.SetValue("simInternetCheck", "1");
            Assert.False(ConnectivityCheck.isInternetConnected(key));
            // No network list manager under Mono: offline.
            key.DeleteValue("simInternetCheck");
            Assert.False(ConnectivityCheck.isInternetConnected(key));
        }
    }
}
