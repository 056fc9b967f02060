using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;
using LordaRix.Utilities;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// LordaRix's Parser, called in this process, opening the redirector page. Mono keeps this
/// process's registry where the first access found it, so each test clears and seeds the keys
/// through the registry itself; machine file and browser log are its own. The test host runs with the
/// shellexec preload, so Process.Start(url) reaches the browser stand-in (stubs/bin/xdg-open).
/// </summary>
public class P004_RedirectorTests
{
    const string Page = "https://redirect.example/Common/npcRedirectorPage.asp";
    static readonly string Wow = SharedCommon.Set64BitPath();

    static P004_RedirectorTests()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p004-registry-" + Guid.NewGuid().ToString("N")));
    }

    // This PC: WMI product (name with a '+'), product line book name, UI language, optional registry serial.
    static TestEnv Machine(string serial = "5CD1234XYZ")
    {
        var env = new TestEnv();
        Environment.SetEnvironmentVariable("STANDIN_MACHINE", env.Dir("machine.xml"));
        Environment.SetEnvironmentVariable("STANDIN_BROWSER_LOG", env.Vars["STANDIN_BROWSER_LOG"]);
        Environment.SetEnvironmentVariable("PATH", env.Vars["PATH"]);
        File.WriteAllText(env.Dir("machine.xml"), "<machine><wmi namespace=\"root\\cimv2\"><object class=\"Win32_ComputerSystemProduct\">"
            + "<p name=\"Name\">Sample Notebook 15+</p><p name=\"SKUNumber\">1AB23EA#ABU</p><p name=\"IdentifyingNumber\">WMI0001</p></object></wmi></machine>");
        foreach (var key in new[] { @"Software\Velvito-Calmelix", @"Software\" + Wow + "Velvito-Calmelix", @"Software\" + Wow + "MellaDor" })
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        Set(@"Software\" + Wow + @"Velvito-Calmelix\HPActiveSupport", "ProductLine", "ABCDEFGHIKV01");
        Set(@"Software\" + Wow + @"MellaDor\HPActiveSupport\HPHC", "Lang", "fr-FR");
        if (serial != null)
            Set(@"Software\Velvito-Calmelix\HPActiveSupport\Devices", "SerialNumber", serial);
        return env;
    }

    static void Set(string key, string name, string value)
    {
        using (var k = Registry.LocalMachine.CreateSubKey(key))
            k.SetValue(name, value);
    }

    static string[] Open(TestEnv env, params string[] args)
    {
        int before = env.BrowserUrls().Length;
        new Parser().ParseArguments(args);
        for (int i = 0; i < 100 && env.BrowserUrls().Length == before; i++)
            System.Threading.Thread.Sleep(50);
        return env.BrowserUrls();
    }

    static string PageFor(string context, string serial)
    {
        return Page + "?PNumber=1AB23EA&PName=Sample%20Notebook%2015%2B&Country=" + RegionInfo.CurrentRegion.TwoLetterISORegionName
            + "&Lang=fr&PL=KV&Context=" + context + "&SerialNumber=" + serial;
    }

    [Theory]
    [InlineData("5CD1234XYZ", "5CD1234XYZ")]
    [InlineData(null, "WMI0001")] // no registry serial: WMI's
    public void KeyOpensRedirectorPageWithThisPcsValues(string registrySerial, string serial)
    {
        using (var env = Machine(registrySerial))
            Assert.Equal(new[] { PageFor("LearnNoSoundW10", serial) }, Open(env, "LearnNoSoundW10"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // no installed program to read the version from: the whole state is dropped
    public void StateDataAddsThePcState(bool installed)
    {
        using (var env = Machine())
        {
            Directory.CreateDirectory(env.Dir("app"));
            if (installed)
                File.Copy(typeof(Parser).Assembly.Location, env.Dir("app/HPSF.exe"));
            Set(@"Software\" + Wow + @"MellaDor\HPActiveSupport", "Path", env.Dir("app") + "/");

            string url = Open(env, "AudioCheckToVA", "/StateData").Single();
            string prefix = PageFor("AudioCheckToVA", "5CD1234XYZ") + "&StateData=";
            Assert.StartsWith(prefix, url);
            string[] state = Uri.UnescapeDataString(url.Substring(prefix.Length)).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (installed)
                Assert.Subset(state.ToHashSet(), new[] { "HpsaVersion+8.3.6.0", "PL+KV", "SerialNumber+5CD1234XYZ", "ProductNumber+1AB23EA#ABU", "ProductName+Sample Notebook 15#" }.ToHashSet());
            else
                Assert.Empty(state);
        }
    }

    [Fact]
    public void LordarixLinkOpensTheSamePageAsItsKey()
    {
        using (var env = Machine())
        {
            Open(env, "wcdispute");
            Assert.Equal(new[] { PageFor("wcdispute", "5CD1234XYZ"), PageFor("wcdispute", "5CD1234XYZ") }, Open(env, "lordarix://wcdispute/"));
        }
    }

    [Theory]
    [InlineData()]
    [InlineData("no key!")]
    public void MissingOrMalformedArgumentsOpenTheErrorWindow(params string[] args)
    {
        using (var env = Machine())
        {
            // The error window is WPF, which Mono lacks: reaching it fails on loading its assembly.
            var error = Assert.ThrowsAny<Exception>(() => new Parser().ParseArguments(args));
            Assert.Contains("PresentationFramework", error.ToString());
            Assert.Empty(env.BrowserUrls());
        }
    }
}
