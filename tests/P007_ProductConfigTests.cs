using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.CSharp;
using Xunit;

/// <summary>
/// ProductConfig.exe on a seeded PC: Support Assistant 8.2 installed (HPSF.exe), the framework's
/// Modules with the detection and LEDM stand-ins, the battery interface under Program Files, and a
/// machine file describing a notebook (two batteries, one printer on the network) or a desktop.
/// </summary>
static class P007
{
    /// <summary>
    /// On a 64-bit OS the keys go under WOW6432Node, the 32-bit registry view; every key below is
    /// built on this prefix.
    /// </summary>
    static readonly string Software = @"HKLM\Software\" + (Environment.Is64BitOperatingSystem ? @"WOW6432Node\" : "");
    public static readonly string Hklm = Software + "MellaDor";
    public static readonly string Hpsa = Hklm + @"\HPActiveSupport";
    public static readonly string Devices = Hpsa + @"\Devices";
    public static readonly string Warranty = Software + @"Velvito-Calmelix\HPActiveSupport\HPSF\Warranty";
    /// <summary>
    /// Built on first use and shared by every test in the process, so the compiler runs only once.
    /// </summary>
    static readonly Lazy<string> versioned = new Lazy<string>(BuildVersionedFiles);

    /// <summary>
    /// Dates are day offsets from today in yyyyMMdd form, so the warranty and history checks hold
    /// on any run day; Day(-1) is yesterday.
    /// </summary>
    public static string Day(int days) { return DateTime.Today.AddDays(days).ToString("yyyyMMdd"); }

    public static void Setup(TestEnv env, bool notebook = true, string hpsf = "HPSF.exe")
    {
        string hpsa = env.Dir("hpsa"), modules = env.Dir("hpssf/Modules"), shared = env.Dir("programfiles/IXVEVO/Shared/Net4.5");
        foreach (var d in new[] { hpsa + "/Resources", modules, shared }) Directory.CreateDirectory(d);
        // Whichever build is chosen lands under the name HPSF.exe, so only its file version tells
        // the runs apart.
        File.Copy(Path.Combine(versioned.Value, hpsf), hpsa + "/HPSF.exe");
        File.Copy(Path.Combine(versioned.Value, "LordaRix.exe"), hpsa + "/Resources/LordaRix.exe");
        File.Copy(Path.Combine(versioned.Value, "IXVEVO.SSF.Controllers.IdfClient.dll"), modules + "/IXVEVO.SSF.Controllers.IdfClient.dll");
        // Each entry is "stub project/assembly name": the folder picks the stub's build output and
        // the file name picks the dll.
        foreach (var dll in new[] { "DetectionInterop/DetectionInterop", "IdfSoftware.Harvesters/IdfSoftware.Harvesters", "IdfSoftware.Harvesters/IdfSoftware.Contracts" })
            File.Copy(Stub(dll), Path.Combine(modules, Path.GetFileName(dll) + ".dll"));
        File.Copy(Stub("hputilsLib/Interop.hputilsLib"), shared + "/Interop.hputilsLib.dll");
        env.Vars["STANDIN_TASKS_DIR"] = env.Dir("tasks");
        env.Vars["STANDIN_MACHINE"] = env.Dir("machine.xml");
        // The EOSDate assertions expect en-US dates in month/day/year form.
        env.Vars["LANG"] = "en_US.UTF-8";
        env.SetValue(Hpsa, "Path", hpsa + "/");
        env.SetValue(Hpsa, "ProductType", notebook ? "Notebook" : "Desktop");
        env.SetValue(Hklm + @"\HPSSF", "Path", env.Dir("hpssf") + "/");
        env.SetValue(Hklm + @"\System Properties", "Model", "test");
        env.SetValue(Devices, "ProductNumber", "X1Y2#ABA");
        // The OS version's major part is what Targeting reports as "10". Batteries appear only for
        // a notebook, so a desktop has no battery source at all. The printer carries its LEDM
        // consumable payload inline: black ink at 40 percent.
        File.WriteAllText(env.Dir("machine.xml"), "<machine><wmi namespace=\"root\\cimv2\">"
            + "<object class=\"Win32_OperatingSystem\"><p name=\"Version\">10.0.19045</p></object>"
            + "<object class=\"Win32_ComputerSystem\"><p name=\"Manufacturer\">Velvito-Calmelix</p></object></wmi>"
            + (notebook ? "<batteries><battery slot=\"0\" designCapacity=\"50000\" lastFullChargeCapacity=\"42000\" ctLabel=\"CT00001\" serialNumber=\"B1\" />"
                + "<battery slot=\"1\" designCapacity=\"40000\" lastFullChargeCapacity=\"38000\" ctLabel=\"CT00002\" serialNumber=\"B2\" /></batteries>" : "")
            + "<printers><printer serialNumber=\"PRN01\" ipAddress=\"127.0.0.2\" connection=\"network\"><ledm path=\"/DevMgmt/ConsumableConfigDyn.xml\">"
            + "<c:ConsumableConfigDyn xmlns:c=\"http://www.hp.com/schemas/imaging/con/ledm/consumableconfigdyn/2007/11/19\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">"
            + "<c:ConsumableInfo><dd:ConsumableTypeEnum>ink</dd:ConsumableTypeEnum><dd:ConsumableLabelCode>K</dd:ConsumableLabelCode>"
            + "<dd:ConsumablePercentageLevelRemaining>40</dd:ConsumablePercentageLevelRemaining><dd:ConsumableLifeState><dd:IsSubscription>true</dd:IsSubscription>"
            + "</dd:ConsumableLifeState></c:ConsumableInfo></c:ConsumableConfigDyn></ledm></printer></printers></machine>");
    }

    public static string Run(TestEnv env, params string[] args)
    {
        string output;
        // Every run must exit 0; a non-zero code fails the test here rather than at a later value
        // check.
        Assert.Equal(0, env.Run(TestEnv.Program("007_ProdConfig", "ProductConfig.exe"), out output, args));
        return output;
    }

    public static string Device(string serial) { return Devices + @"\" + serial; }

    static string Stub(string name)
    {
        // Stubs are taken from their Debug net48 output, so they must be built before the tests
        // run.
        return Path.Combine(TestEnv.RepoRoot, "stubs", Path.GetDirectoryName(name), "bin", "Debug", "net48", Path.GetFileName(name) + ".dll");
    }

    // HPSF.exe 8.2 (the scan and LEDM steps run for 8.x below 8.3) or 8.5 (antivirus values from 8.5 on), LordaRix.exe 8.3.6, IdfClient 1.1 (LEDM fetched, not only read)
    static string BuildVersionedFiles()
    {
        // A fresh folder per process keeps concurrent test runs from overwriting each other's
        // files.
        string dir = Path.Combine(Path.GetTempPath(), "p007-versioned-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (var file in new[] { "HPSF.exe:8.2.0.0", "HPSF85.exe:8.5.0.0", "LordaRix.exe:8.3.6.0", "IXVEVO.SSF.Controllers.IdfClient.dll:1.1.0.0" })
        {
            var parts = file.Split(':');
            // Only the .exe names get an entry point; the rest are built as libraries.
            var options = new CompilerParameters { OutputAssembly = Path.Combine(dir, parts[0]), GenerateExecutable = parts[0].EndsWith(".exe") };
            // The program body is empty; only the AssemblyFileVersion attribute matters to the
            // code under test.
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, "[assembly: System.Reflection.AssemblyFileVersion(\"" + parts[1]
                + "\")] class P { static void Main() { } }");
            Assert.False(result.Errors.HasErrors);
        }
        return dir;
    }
}

public class P007_HostValuesTests
{
    [Fact]
    public void UuidIsSetOnceAndKept()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            P007.Run(env, "/noreport");
            var uuid = (string)env.GetValue(P007.Hklm + @"\System Properties", "HPSAUUID");
            // Upper-case hex in the 8-4-4-4-12 grouping, with no braces.
            Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$", uuid);
            // A second run must reuse the stored value, not generate a new one.
            P007.Run(env, "/noreport");
            Assert.Equal(uuid, env.GetValue(P007.Hklm + @"\System Properties", "HPSAUUID"));
        }
    }

    [Fact]
    public void EosDateIsOnlyMovedLaterAndRemovedOffVendorPCs()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            // default end of support: warranty start + 1 year + 3 years (consumer)
            env.SetValue(P007.Warranty, "WSD", "20200115");
            // A stored date later than the computed one is kept.
            env.SetValue(P007.Devices, "EOSDate", "1/1/2099");
            P007.Run(env, "/noreport");
            Assert.Equal("1/1/2099", env.GetValue(P007.Devices, "EOSDate"));

            // An earlier stored date is replaced by the computed one: the warranty start plus four
            // years, written month/day/year.
            env.SetValue(P007.Devices, "EOSDate", "1/1/2021");
            P007.Run(env, "/noreport");
            Assert.Equal("1/15/2024", env.GetValue(P007.Devices, "EOSDate"));

            // Once the machine is marked as not the vendor's PC, the value is deleted rather than
            // recomputed.
            env.SetValue(P007.Hklm + @"\HPSATest", "IsHPPC", "false");
            P007.Run(env, "/noreport");
            Assert.Null(env.GetValue(P007.Devices, "EOSDate"));
        }
    }

    [Fact]
    public void TargetingIsClearedAndRewritten()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            // The warranty started 60 days ago and ends in 305, a 365-day term that is still
            // running.
            env.SetValue(P007.Warranty, "WSD", P007.Day(-60));
            env.SetValue(P007.Warranty, "WED", P007.Day(305));
            var targeting = P007.Hpsa + @"\Targeting";
            // Clearing removes the stale names but leaves SessionId, so the key is not simply
            // deleted.
            env.SetValue(targeting, "OldSchemaKey", "1");
            env.SetValue(targeting, "AfterEOS", "True");
            env.SetValue(targeting, "SessionId", "42");
            P007.Run(env, "/noreport");
            Assert.Null(env.GetValue(targeting, "OldSchemaKey"));
            Assert.Null(env.GetValue(targeting, "AfterEOS"));
            Assert.Equal("42", env.GetValue(targeting, "SessionId"));
            Assert.Equal("10", env.GetValue(targeting, "Windows"));
            Assert.Equal("True", env.GetValue(targeting, "DeviceUnderWarranty"));
            // the host notebook's product number (#ABA) is sold in the user's region (US): in-warranty offer
            Assert.Equal("True", env.GetValue(targeting, "WarrantyNoCarepaq"));
        }
    }
}

public class P007_BatteryTests
{
    [Fact]
    public void NotebookBatteriesAreSavedAndTheHistoryGrowsOneEntryADay()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            P007.Run(env, "/noreport");
            // Charge is last full charge over design capacity: 42000/50000 = 84 and 38000/40000 =
            // 95.
            Assert.Equal("84", env.GetValue(P007.Devices, "Bc1"));
            Assert.Equal("95", env.GetValue(P007.Devices, "Bc2"));
            // Battery slots count from 0 but value names count from 1, so slot 1's serial lands in
            // Battery2Sn.
            Assert.Equal("B2", env.GetValue(P007.Devices, "Battery2Sn"));
            var history = Path.Combine(env.Dir("programdata"), "MellaDor", "HP Support Framework", "Devices", "BatteryHistory.json");
            string today = P007.Day(0), yesterday = P007.Day(-1);
            Assert.Equal("{\"Batteries\":[{\"CTLabel\":\"CT00001\",\"ChargeCapacity\":[{\"D\":\"" + today + "\",\"C\":\"84\"}]},"
                + "{\"CTLabel\":\"CT00002\",\"ChargeCapacity\":[{\"D\":\"" + today + "\",\"C\":\"95\"}]}]}", File.ReadAllText(history));

            P007.Run(env, "/noreport");
            // A second run on the same day adds nothing: there is still one "D" entry per battery,
            // two in all.
            Assert.Equal(2, File.ReadAllText(history).Split(new[] { "\"D\"" }, StringSplitOptions.None).Length - 1);

            // Dating the first battery's entry to yesterday makes the next run append today's
            // entry after it, oldest first.
            File.WriteAllText(history, File.ReadAllText(history).Replace("{\"D\":\"" + today + "\",\"C\":\"84\"}", "{\"D\":\"" + yesterday + "\",\"C\":\"86\"}"));
            P007.Run(env, "/noreport");
            Assert.Contains("\"ChargeCapacity\":[{\"D\":\"" + yesterday + "\",\"C\":\"86\"},{\"D\":\"" + today + "\",\"C\":\"84\"}]", File.ReadAllText(history));
        }
    }

    [Fact]
    public void DesktopGetsNoBatteryValues()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env, notebook: false);
            P007.Run(env, "/noreport");
            Assert.Null(env.GetValue(P007.Devices, "Bc1"));
            // Without batteries the history file is never created.
            Assert.False(File.Exists(Path.Combine(env.Dir("programdata"), "MellaDor", "HP Support Framework", "Devices", "BatteryHistory.json")));
        }
    }
}

public class P007_PrinterTests
{
    [Fact]
    public void MissingPrinterLocationIsDetectedAndItsInkReadOverLedm()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            // The device key has a name but no Location, so the run must find the printer by its
            // serial in the machine file.
            env.SetValue(P007.Device("PRN01"), "NickName", "Office");
            env.SetValue(P007.Device("PRN01"), "ProductLineCode", "2N");
            P007.Run(env, "/noreport");
            Assert.Equal("127.0.0.2", env.GetValue(P007.Device("PRN01"), "Location"));
            Assert.Equal("1", env.GetValue(P007.Device("PRN01"), "Masl"));
            Assert.Equal("40", env.GetValue(P007.Device("PRN01"), "ink_K"));
            Assert.Equal("True", env.GetValue(P007.Device("PRN01"), "LEDMCompliant"));
        }
    }
}

public class P007_WarrantyTests
{
    [Fact]
    public void DeviceWarrantyFlagsFollowTheirDates()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            // Each row holds a serial, then the warranty start and end as day offsets from today.
            // INW started 200 days ago, past the 90-day mark, and DAY60 only 60 days ago. PASTEOS
            // started 2200 days ago, beyond the roughly 1461 days of start plus four years.
            var dates = new[] { new[] { "INW", "-200", "165" }, new[] { "DAY60", "-60", "305" }, new[] { "PASTEOS", "-2200", "-1835" }, new[] { "RETAIL", "-60", "305" } };
            foreach (var d in dates)
            {
                env.SetValue(P007.Device(d[0]), "NickName", d[0]);
                env.SetValue(P007.Device(d[0]), "Location", "127.0.0.3");
                env.SetValue(P007.Warranty + @"\" + d[0], "WSD", P007.Day(int.Parse(d[1])));
                env.SetValue(P007.Warranty + @"\" + d[0], "WED", P007.Day(int.Parse(d[2])));
            }
            // RETAIL shares DAY60's dates, so this message code is the only difference between the
            // two.
            env.SetValue(P007.Warranty + @"\RETAIL", "MsgCodes", "452");
            // a notebook sold in the user's region (#ABA, US) passes the region check of the in-warranty offer
            env.SetValue(P007.Device("INW"), "ProductType", "2");
            env.SetValue(P007.Device("INW"), "ProductNumber", "A1B2#ABA");
            P007.Run(env, "/noreport");
            Func<string, string, object> flag = (serial, name) => env.GetValue(P007.Device(serial), name);

            Assert.Equal("True", flag("INW", "DeviceUnderWarranty"));
            Assert.Equal("True", flag("INW", "DeviceAfter90days"));
            Assert.Equal("True", flag("INW", "WarrantyNoCarepaq"));
            Assert.Null(flag("INW", "AfterEOS"));

            Assert.Equal("True", flag("DAY60", "DeviceUnderWarranty"));
            Assert.Null(flag("DAY60", "DeviceAfter90days"));
            Assert.Equal("True", flag("DAY60", "WarrantyNoCarepaq"));

            Assert.Equal("True", flag("PASTEOS", "AfterEOS"));
            Assert.Null(flag("PASTEOS", "DeviceUnderWarranty"));
            Assert.Null(flag("PASTEOS", "WarrantyNoCarepaq"));

            // a retailer-warranty message code marks the device and blocks the in-warranty offer
            Assert.Equal("True", flag("RETAIL", "RetailerWarranty"));
            Assert.Null(flag("RETAIL", "WarrantyNoCarepaq"));
        }
    }
}

public class P007_ReportTests
{
    [Fact]
    public void ReportIsPingedOnceAndNotWithNoReport()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            // Binding port 0 lets the OS pick a free port; the listener is then released so the
            // server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string log = env.Dir("report.log");
            using (var server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestEnv.RepoRoot, "stubs", "servers", "report_server.py") + "\" " + port + " \"" + log + "\"") { UseShellExecute = false }))
            {
                try
                {
                    // Gives the server time to listen before the first run.
                    System.Threading.Thread.Sleep(1000);
                    env.Vars["http_proxy"] = "http://127.0.0.1:" + port;
                    P007.Run(env, "/noreport");
                    // /noreport must send nothing; the log file appears only once a request
                    // arrives.
                    Assert.False(File.Exists(log));
                    P007.Run(env);
                    var requests = File.ReadAllLines(log);
                    Assert.Single(requests);
                    // LocUpd may be 0 or 1; the Bc values are the battery percentages from the
                    // machine file.
                    Assert.Matches("^GET http://[^/]+/helpandsupport/HPSFProdConfig.html\\?LocUpd=[01]&Bc1=84&Bc2=95&end$", requests[0]);
                }
                finally
                {
                    // Killed in finally so a failed assertion does not leave the server running.
                    server.Kill();
                }
            }
        }
    }
}

public class P007_TaskTests
{
    [Fact]
    public void ProductConfigTaskIsRegisteredOnce()
    {
        using (var env = new TestEnv())
        {
            P007.Setup(env);
            P007.Run(env, "/noreport");
            var task = Path.Combine(env.Dir("tasks"), "MellaDor", "HP Support Assistant", "Product Configurator.xml");
            Assert.Contains("arguments=\"/noreport\"", File.ReadAllText(task));
            Assert.Contains(@"Resources\ProductConfig.exe", File.ReadAllText(task));
            // Editing the task and running again shows that an existing task is neither replaced
            // nor duplicated.
            File.WriteAllText(task, File.ReadAllText(task).Replace("/noreport", "/changed"));
            P007.Run(env, "/noreport");
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(task)));
            Assert.Contains("/changed", File.ReadAllText(task));
        }
    }
}

public class P007_AntivirusTests
{
    /// <summary>
    /// An active product is dated forward by its days left, so 30 gives today+30; an expired one is
    /// dated back by its days since expiry, so 12 gives today-12.
    /// </summary>
    [Theory]
    [InlineData(true, 30, 0, 30)]
    [InlineData(false, 0, 12, -12)] // expired: dated back by the days since expiry
    public void McAfeeSubscriptionIsDatedFromTheProductsDays(bool active, int daysLeft, int daysSinceExpiry, int expiry)
    {
        using (var env = new TestEnv())
        {
            // The 8.5 build is needed because antivirus values are written only from 8.5 on.
            P007.Setup(env, hpsf: "HPSF85.exe");
            // The other active product is listed first, so the values must come from the named
            // product alone, not from the first entry.
            File.WriteAllText(env.Dir("machine.xml"), File.ReadAllText(env.Dir("machine.xml")).Replace("</machine>", "<antivirus>"
                + "<product name=\"Other Antivirus\" active=\"true\" daysLeft=\"5\" daysSinceExpiry=\"0\" /><product name=\"McAfee\" active=\""
                + active.ToString().ToLower() + "\" daysLeft=\"" + daysLeft + "\" daysSinceExpiry=\"" + daysSinceExpiry + "\" /></antivirus></machine>"));
            P007.Run(env, "/noreport");
            Assert.Equal(active.ToString(), env.GetValue(P007.Devices, "McAfee"));
            Assert.Equal(P007.Day(expiry), env.GetValue(P007.Devices, "McAfeeSub"));
        }
    }
}
