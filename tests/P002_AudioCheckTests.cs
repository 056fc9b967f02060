using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using TelteVel.Models;
using Xunit;

/// <summary>
/// TelteVel.exe (part 002) is a WPF program: under Mono App, its window and pages can't load, and
/// neither can CommonUtils, whose fields are WPF types (UserControl, the pages). What names neither
/// runs here in-process: the start's CustomProtocolManager and CommandLineParser, AudioDeviceDriver
/// with the setupapi/newdev stand-ins, EasyFixResultReport's reading. Not run here, followed
/// through the code instead:
/// - TestHelper.ForceFailureForTesting reads HPSATest\TelteVel through CommonUtils.WOW6432Node. Under
///   Mono its first call fails to compile and throws TypeLoadException to the caller (UpdateDriver);
///   later calls catch it and say false. So ForceDriverRepairFailure = 1 can't make UpdateDriver fail
///   here, and the driver tests make that first call before UpdateDriver's.
/// - VirtualAgentProfile's constructor (virtual agent or article, from the translation file) and
///   LaunchVirtualAgent (CommonUtils.LoadWebPages: "&lt;Path&gt;Resources\LordaRix.exe &lt;key&gt; /StateData")
///   pass through CommonUtils; only the Windows-version article rule is called here.
/// - The Easy Fix marks (Fix…Result) read translations through CommonUtils.
/// </summary>
static class P002
{
    [DllImport("__Internal")]
    static extern int mono_runtime_set_main_args(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

    public static readonly string Exe = typeof(CommandLineParser).Assembly.Location;

    static P002()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p002-registry-" + Guid.NewGuid().ToString("N")));
        // Mono looks for setupapi.dll/newdev.dll as lib<name>.so beside the assembly that imports them.
        foreach (var lib in new[] { "libsetupapi.so", "libnewdev.so" })
            File.Copy(TestEnv.Program("002_TelteVelModels", lib), Path.Combine(Path.GetDirectoryName(Exe), lib), true);
    }

    /// <summary>
    /// Starts CustomProtocolManager as App does, with this process's command line set to TelteVel.exe
    /// and the arguments (the parser reads Environment.GetCommandLineArgs()); the parser's state is
    /// that of a new process.
    /// </summary>
    public static CustomProtocolManager Start(params string[] args)
    {
        var saved = Environment.GetCommandLineArgs();
        CommandLineParser.Register = CommandLineParser.Unregister = false;
        CommandLineParser.LaunchPoint = null;
        mono_runtime_set_main_args(args.Length + 1, new[] { Exe }.Concat(args).ToArray());
        try { return new CustomProtocolManager(); }
        finally { mono_runtime_set_main_args(saved.Length, saved); }
    }

    /// <summary>Spends TestHelper's first, throwing call under Mono (see above).</summary>
    public static void PassTestHook()
    {
        try { TestHelper.ForceFailureForTesting("ForceDriverRepairFailure"); }
        catch (TypeLoadException) { }
    }

    public static void UseMachine(TestEnv env, string content)
    {
        File.WriteAllText(env.Dir("machine.xml"), content);
        Environment.SetEnvironmentVariable("STANDIN_MACHINE", env.Dir("machine.xml"));
    }
}

public class P002_RegistrationTests
{
    [Fact]
    public void RegisterThenUnregisterTheLinkScheme()
    {
        Registry.ClassesRoot.DeleteSubKeyTree("teltevel", false);
        var manager = P002.Start("/Register");
        Assert.False(manager.ParsingError);
        Assert.True(manager.RegisteringActionRequested());
        Assert.False(manager.UnregisteringActionRequested());
        using (var command = Registry.ClassesRoot.OpenSubKey(@"teltevel\shell\open\command"))
            Assert.Equal("\"" + P002.Exe + "\" \"%1\"", command.GetValue(""));
        Assert.Equal("", Registry.ClassesRoot.OpenSubKey("teltevel").GetValue("URL Protocol"));

        manager = P002.Start("/Unregister");
        Assert.False(manager.RegisteringActionRequested());
        Assert.True(manager.UnregisteringActionRequested());
        Assert.Null(Registry.ClassesRoot.OpenSubKey("teltevel"));
    }
}

public class P002_LaunchPointTests
{
    [Theory]
    [InlineData("teltevel://check?launchpoint=12", "12")]
    [InlineData("TelteVel://check?source=hpsa&launchpoint=55/", "55")] // scheme in any case, a browser's trailing slash
    [InlineData("/P 5", "5")]
    [InlineData("/L x", "0")] // other arguments without /P: launch point 0
    public void LaunchPointFromLinkOrArguments(string commandLine, string launchPoint)
    {
        var manager = P002.Start(commandLine.Split(' '));
        Assert.False(manager.ParsingError);
        Assert.Equal(launchPoint, CommandLineParser.LaunchPoint);
    }

    [Theory]
    [InlineData("teltevel://check?source=hpsa")]
    [InlineData("teltevel://check?launchpoint=five")]
    public void LinkWithoutLaunchPointFailsParsing(string link)
    {
        Assert.True(P002.Start(link).ParsingError);
    }
}

public class P002_DriverRepairTests
{
    public P002_DriverRepairTests()
    {
        P002.PassTestHook();
    }

    [Fact]
    public void UpdateDriverReinstallsEachPresentAudioDevice()
    {
        using (var env = new TestEnv())
        {
            P002.UseMachine(env, "<machine><audio><device description=\"Sample High Definition Audio Device\" />"
                + "<device description=\"Unplugged Headset\" present=\"false\" /><device description=\"USB\" present=\"true\" /></audio></machine>");
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_LOG", env.Dir("devices.log"));
            Assert.True(new AudioDeviceDriver().UpdateDriver());
            Assert.Equal(new[] { "reinstalled Sample High Definition Audio Device", "reinstalled USB" }, File.ReadAllLines(env.Dir("devices.log")));
        }
    }

    [Fact]
    public void UpdateDriverFailsWhenTheDevicesCantBeListed()
    {
        using (var env = new TestEnv())
        {
            Environment.SetEnvironmentVariable("STANDIN_MACHINE", env.Dir("missing.xml"));
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_LOG", env.Dir("devices.log"));
            Assert.False(new AudioDeviceDriver().UpdateDriver());
            Assert.False(File.Exists(env.Dir("devices.log")));
        }
    }
}

public class P002_EasyFixReportTests
{
    const string Header = "<ResultReport><Header><Data id=\"Time\">2024-03-01 10:15:00</Data><Data id=\"RunningAsAdmin\">true</Data>"
        + "<PackageInformation name=\"AudioPlayback\"><Data id=\"Version\">1.0</Data><Data id=\"Publisher\">Sample</Data>"
        + "<Data id=\"Description\">Plays audio</Data></PackageInformation></Header><Package><Problem><RootCauseInformation>";

    static string Cause(string id, string resolution)
    {
        return "<RootCause id=\"" + id + "\" name=\"" + id + " name\"><Data id=\"Description\">d</Data><Data id=\"Status\">Found</Data>"
            + "<ResolutionInformation>" + resolution + "</ResolutionInformation></RootCause>";
    }

    static EasyFixResultReport Read(TestEnv env, string causes)
    {
        File.WriteAllText(env.Dir("ResultReport.xml"), Header + causes + "</RootCauseInformation></Problem></Package></ResultReport>");
        return new EasyFixResultReport(env.Dir("ResultReport.xml"));
    }

    [Fact]
    public void ReadsTheCausesWithTrimmedIds()
    {
        using (var env = new TestEnv())
        {
            var report = Read(env, Cause("RC_Mute/1", "<Resolution name=\"Unmute\"><Data id=\"Description\">u</Data><Data id=\"Status\">Succeeded</Data></Resolution>")
                + Cause("RC_AudioService", ""));
            Assert.False(report.HasErrors);
            Assert.Equal("AudioPlayback", report.PackageName);
            Assert.True(report.RunAsAdmin);
            Assert.Equal(new[] { "RC_Mute|Unmute|Succeeded", "RC_AudioService||" },
                report.RootCauseInformation.Select(c => c.ID + "|" + c.ResolutionName + "|" + c.ResolutionStatus));
        }
    }

    [Theory]
    [InlineData("<RootCause id=\"RC_LowVolume\" name=\"n\"><Data id=\"Description\">d</Data><Data id=\"Status\">Found</Data></RootCause>")] // no ResolutionInformation
    [InlineData("<RootCause id=\"RC_LowVolume\" name=\"n\"><Data id=\"Status\">Found</Data><Data id=\"Status\">Found</Data><ResolutionInformation /></RootCause>")] // doubled id
    public void BrokenReportHasErrors(string cause)
    {
        using (var env = new TestEnv())
            Assert.True(Read(env, cause).HasErrors);
    }
}

public class P002_HelpArticleTests
{
    // VirtualAgentProfile can't be constructed here (see P002); its article rule needs no state.
    [Theory]
    [InlineData("6.1.7601", "LearnNoSoundW7")]
    [InlineData("6.3.9600", "LearnNoSoundW8")]
    [InlineData("10.0.19045", "LearnNoSoundW10")]
    public void ArticleForTheWindowsVersion(string version, string context)
    {
        using (var env = new TestEnv())
        {
            P002.UseMachine(env, "<machine><wmi namespace=\"root\\cimv2\"><object class=\"Win32_OperatingSystem\"><p name=\"Version\">"
                + version + "</p></object></wmi></machine>");
            var profile = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(VirtualAgentProfile));
            Assert.Equal(context, typeof(VirtualAgentProfile).GetMethod("GetContextBasedOnWindowsVersion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(profile, null));
        }
    }
}
