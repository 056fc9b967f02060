using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.CSharp;
using Xunit;

/// <summary>
/// AldeRo.exe run under Mono: the installed program (HPSF.exe of a given version, registered with
/// its UI language), this PC's and the printers' device records, and the machine file's Windows
/// version; the browser log shows what it opened. SearchTerms.xml lies under Mono's common
/// application data (/usr/share); tests keep what was there.
/// </summary>
public class P005_SearchTests
{
    /// <summary>
    /// Used as a path the program runs directly; the files it reads are seeded into each TestEnv's
    /// own folders by Machine.
    /// </summary>
    static readonly string Exe = TestEnv.Program("005_AldeRo", "AldeRo.exe");
    static readonly string HPActiveSupport = @"HKLM\Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport";
    static readonly string Terms = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MellaDor/HP Support Framework/Data/SearchTerms.xml";
    const string Config = "http://search.example/%cc%-%lc%/q?k=%Search%&client=HPSA&product=%NameOrSeriesOID%";

    /// <summary>
    /// Each call gives a fresh TestEnv. windows goes into the machine file, and config: false
    /// leaves out Search_Config.xml, so the program uses its own support search address (see the
    /// printer test).
    /// </summary>
    static TestEnv Machine(string version, string windows = "10.0.19045", bool config = true)
    {
        var env = new TestEnv();
        var app = env.Dir("programfiles") + "/";
        Directory.CreateDirectory(app + "Resources");
        // A real assembly is compiled so the program can read HPSF.exe's AssemblyFileVersion,
        // which is the only part of it that matters; Main does nothing.
        var built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = app + "HPSF.exe", GenerateExecutable = true },
            "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] class P { static void Main() { } }");
        Assert.False(built.Errors.HasErrors);
        if (config)
            new XElement("SearchConfig", new XElement("WebSearch", new XElement("WebUrl", Config))).Save(app + @"Resources/Search_Config.xml");
        env.SetValue(HPActiveSupport, "Path", app);
        env.SetValue(HPActiveSupport + @"\HPHC", "Lang", "en-GB");
        // The PC's own record sits on Devices itself and the printers sit in subkeys. PRN1 has
        // only a name OID and PRN2 only a series OID, so each test URL shows which OID was picked.
        env.SetValue(HPActiveSupport + @"\Devices", "ProductNameOid", "n/a");
        env.SetValue(HPActiveSupport + @"\Devices", "ProductSeriesOid", "5401");
        env.SetValue(HPActiveSupport + @"\Devices\PRN1", "SerialNumber", "PRN1");
        env.SetValue(HPActiveSupport + @"\Devices\PRN1", "ProductNameOid", "7001");
        // PRN2 is under HKCU, not the HKLM key, which covers the "then remote" case.
        env.SetValue(@"HKCU\Software\MellaDor\HPSF\Devices\PRN2", "SerialNumber", "PRN2");
        env.SetValue(@"HKCU\Software\MellaDor\HPSF\Devices\PRN2", "ProductSeriesOid", "8002");
        env.Vars["STANDIN_MACHINE"] = env.Dir("machine.xml");
        // The Windows version comes from Win32_OperatingSystem's Version here. The Windows 7 test
        // rewrites this text, so the default value must stay "10.0.19045" for its Replace to
        // match.
        File.WriteAllText(env.Dir("machine.xml"), "<machine><wmi namespace=\"root\\cimv2\"><object class=\"Win32_OperatingSystem\"><p name=\"Version\">"
            + windows + "</p></object></wmi></machine>");
        return env;
    }

    static int Run(TestEnv env, params string[] args)
    {
        string output;
        // The output is dropped; tests check only the exit code, the browser log and
        // SearchTerms.xml.
        return env.Run(Exe, out output, args);
    }

    /// <summary>Runs the body with SearchTerms.xml absent, then puts back what was there.</summary>
    static void WithFreshTerms(Action body)
    {
        var saved = File.Exists(Terms) ? File.ReadAllBytes(Terms) : null;
        // The ancestors are checked from the top down, so this is the highest folder that doesn't
        // exist yet. If only MellaDor exists, it is ".../MellaDor/HP Support Framework". It is
        // null when all of them exist, and then no folder is removed.
        var made = new[] { "../../..", "../..", ".." }.Select(d => Path.GetFullPath(Path.Combine(Terms, d))).FirstOrDefault(d => !Directory.Exists(d));
        File.Delete(Terms);
        try { body(); }
        finally
        {
            // The body's file is deleted before anything is restored, so a run that found no file
            // leaves none behind.
            File.Delete(Terms);
            if (saved != null) File.WriteAllBytes(Terms, saved);
            if (made != null && Directory.Exists(made)) Directory.Delete(made, true);
        }
    }

    static string[] Recorded()
    {
        return File.Exists(Terms) ? XDocument.Load(Terms).Root.Elements("SearchTerm")
            .Select(t => (string)t.Element("Keywords") + "|" + (string)t.Element("Device")).ToArray() : new string[0];
    }

    [Fact]
    public void WebSearchOpensConfiguredSearchForThisPC()
    {
        using (var env = Machine("8.7.0.0"))
        {
            // Region before language, the term URL-encoded, the series OID as the name OID isn't numeric.
            var url = "http://search.example/gb-en/q?k=paper+jam+%26+more&client=HPSA&product=5401";
            Assert.Equal(0, Run(env, "paper jam & more"));
            Assert.Equal(new[] { url }, env.BrowserUrls());
        }
    }

    [Fact]
    public void WebSearchForPrinterUsesItsOidLocalThenRemote()
    {
        using (var env = Machine("8.7.2.0", config: false))
        {
            // Without a config file the product comes from the device record's own OID. An unknown
            // device drops the product parameter instead of failing.
            var local = "http://support.example/gb-en/search?q=ink&filter=-1&client=HPSA&product=7001";
            var remote = "http://support.example/gb-en/search?q=wifi&filter=-1&client=HPSA&product=8002";
            var unknown = "http://support.example/gb-en/search?q=scan&filter=-1&client=HPSA";
            Run(env, "/device:PRN1", "ink");
            Run(env, "/device:PRN2", "wifi");
            Run(env, "/device:NOSUCH", "scan");
            Assert.Equal(new[] { local, remote, unknown }, env.BrowserUrls());
        }
    }

    [Fact]
    public void CacheOnlyRecordsTermAndDeviceWithoutSearching()
    {
        using (var env = Machine("8.7.0.0"))
            WithFreshTerms(() =>
            {
                Assert.Equal(0, Run(env, "/CacheOnly", "paper jam"));
                Assert.Equal(0, Run(env, "/CacheOnly", "/device:PRN1", "ink"));
                Assert.Equal(new[] { "paper jam|", "ink|PRN1" }, Recorded());
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), (string)XDocument.Load(Terms).Root.Element("SearchTerm").Element("Date"));
                Assert.Empty(env.BrowserUrls());
            });
    }

    [Fact]
    public void OlderVersionSearchesAndRecordsOnWindows10ButOnlyRecordsOnWindows7()
    {
        using (var env = Machine("8.6.9.0"))
            WithFreshTerms(() =>
            {
                var url = "http://search.example/gb-en/q?k=battery&client=HPSA&product=7001";
                Assert.Equal(0, Run(env, "/device:PRN1", "battery"));
                Assert.Equal(new[] { url }, env.BrowserUrls());
                File.WriteAllText(env.Dir("machine.xml"), File.ReadAllText(env.Dir("machine.xml")).Replace("10.0.19045", "6.1.7601"));
                Assert.Equal(0, Run(env, "/device:PRN2", "wifi"));
                Assert.Equal(new[] { "battery|PRN1", "wifi|PRN2" }, Recorded());
                // The Windows 7 run adds no URL; the one left is the first run's.
                Assert.Single(env.BrowserUrls());
            });
    }

    [Fact]
    public void CacheOnlyWithoutTermExitsWithError()
    {
        using (var env = Machine("8.7.0.0"))
            WithFreshTerms(() =>
            {
                // Only the low byte of an exit code reaches Linux: -1 & 0xFF is 255.
                Assert.Equal(-1 & 0xFF, Run(env, "/CacheOnly")); // -1 as Linux reports it
                Assert.False(File.Exists(Terms));
            });
    }
}
