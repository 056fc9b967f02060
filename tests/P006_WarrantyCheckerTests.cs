using System;
using System.Collections;
using System.IO;
using System.Xml.Linq;
using SydaRo.Utils;
using Xunit;

/// <summary>
/// SydaRo.exe's rules that touch no WPF type, called in this process: the command line, the
/// scheduled tasks (through the Task Scheduler stand-in, tasks as files under STANDIN_TASKS_DIR).
/// The program itself can't start here (App is a WPF Application), and Common's UI fillers,
/// AppInstance and yieldedDelay name WPF types: they are not called.
/// </summary>
public class P006_WarrantyCheckerTests
{
    static P006_WarrantyCheckerTests()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p006-registry-" + Guid.NewGuid().ToString("N")));
    }

    static void Parse(params string[] args)
    {
        // The options are static and never reset by the program (one parse per process).
        CommandLineOptions.ExecutionMode = CommandLineOptions.ExecutionModeType.OnScheduleForPC;
        CommandLineOptions.IsForHPSA = false;
        CommandLineOptions.DeviceSerial = null;
        CommandLineOptions.MaxTimeout = 0;
        CommandLineOptions.AllArgs = string.Empty;
        CommandLineOptions.ParseCommandLine(args);
    }

    [Theory]
    [InlineData(null, CommandLineOptions.ExecutionModeType.OnScheduleForPC, false, null)]
    [InlineData("install", CommandLineOptions.ExecutionModeType.InstallActivate, false, null)]
    [InlineData("preinstall", CommandLineOptions.ExecutionModeType.PreInstall, false, null)]
    [InlineData("getdevices", CommandLineOptions.ExecutionModeType.DeviceScanForHPSA, true, null)]
    [InlineData("getpcoid", CommandLineOptions.ExecutionModeType.GetPCOIDForHPSA, true, null)]
    [InlineData("/DeviceScanR6", CommandLineOptions.ExecutionModeType.WeeklyScanForR6, false, null)]
    [InlineData("querydashboard", CommandLineOptions.ExecutionModeType.QueryDashboard, false, null)]
    [InlineData("dashboard", CommandLineOptions.ExecutionModeType.DashboardView, false, null)]
    [InlineData("/GetWarranty:AbC1234567", CommandLineOptions.ExecutionModeType.GetWarrantyForHPSA, true, "AbC1234567")]
    [InlineData("/ForDevice:PRN0001XYZ99", CommandLineOptions.ExecutionModeType.OnScheduleForDevice, false, "PRN0001XYZ99")]
    public void CommandLineSelectsMode(string arg, CommandLineOptions.ExecutionModeType mode, bool forHPSA, string serial)
    {
        Parse(arg == null ? new string[0] : new[] { arg });
        Assert.Equal(mode, CommandLineOptions.ExecutionMode);
        Assert.Equal(forHPSA, CommandLineOptions.IsForHPSA);
        Assert.Equal(serial, CommandLineOptions.DeviceSerial);
    }

    [Fact]
    public void MaxTimeoutTakesItsNumberOnly()
    {
        // The mode is still taken when another option comes before it.
        Parse("/MaxTimeout:45", "getdevices");
        Assert.Equal(45, CommandLineOptions.MaxTimeout);
        Assert.Equal(CommandLineOptions.ExecutionModeType.DeviceScanForHPSA, CommandLineOptions.ExecutionMode);
        // A value that isn't a number leaves 0. The reset in Parse is what makes this prove that
        // 45 didn't carry over.
        Parse("/MaxTimeout:soon");
        Assert.Equal(0, CommandLineOptions.MaxTimeout);
    }

    static string TaskFile(TestEnv env, string name)
    {
        return Path.Combine(env.Dir("tasks"), "MellaDor", "HP Support Assistant", name + ".xml");
    }

    [Fact]
    public void RegisterTaskSchedulesThisProgramAndRemoveTaskDeletesIt()
    {
        using (var env = new TestEnv())
        {
            // This is process-wide and never restored, so each test sets its own folder before
            // registering.
            Environment.SetEnvironmentVariable("STANDIN_TASKS_DIR", env.Dir("tasks"));
            var start = new DateTime(2031, 5, 6, 7, 8, 9);
            // With a start time and a zero delay the trigger gets no interval, so it runs once.
            Assert.True(TaskCreator.RegisterTask("WarrantyChecker_PRN0001", "SydaRo: Reminder task", "/ForDevice:PRN0001", new TimeSpan(0), start, false, true));
            Assert.True(TaskCreator.RegisterTask("WarrantyChecker_DeviceScan", "SydaRo: Weekly device scan", "/DeviceScanR6", new TimeSpan(7, 0, 0, 0), DateTime.MinValue, true, false));

            var task = XElement.Load(TaskFile(env, "WarrantyChecker_PRN0001"));
            var exec = task.Element("exec");
            Assert.Equal("SydaRo.exe", Path.GetFileName((string)exec.Attribute("path")));
            Assert.Equal("/ForDevice:PRN0001", (string)exec.Attribute("arguments"));
            // The start is written as local time to the second, with no zone.
            Assert.Equal("2031-05-06T07:08:09", (string)task.Element("trigger").Attribute("start"));
            Assert.Equal("", (string)task.Element("trigger").Attribute("interval"));
            Assert.True((bool)task.Attribute("startWhenAvailable"));

            // No start time: the delay from now, repeated every delay.
            var scan = XElement.Load(TaskFile(env, "WarrantyChecker_DeviceScan")).Element("trigger");
            Assert.Equal("P7D", (string)scan.Attribute("interval"));
            // The window allows for the time between registering and this check.
            Assert.InRange(DateTime.Parse((string)scan.Attribute("start")), DateTime.Now.AddDays(7).AddMinutes(-2), DateTime.Now.AddDays(7).AddMinutes(1));

            var tasks = TaskCreator.GetWarrantyTasks(null, "WarrantyChecker_");
            // The result is keyed by task name; each value is a DictionaryEntry whose Value is the
            // trigger's start.
            Assert.Equal(start, (DateTime)((DictionaryEntry)tasks["WarrantyChecker_PRN0001"]).Value);

            Assert.True(TaskCreator.RemoveTask("WarrantyChecker_PRN0001"));
            Assert.False(File.Exists(TaskFile(env, "WarrantyChecker_PRN0001")));
            // A second removal finds nothing and returns false instead of throwing.
            Assert.False(TaskCreator.RemoveTask("WarrantyChecker_PRN0001"));
            Assert.True(File.Exists(TaskFile(env, "WarrantyChecker_DeviceScan")));
        }
    }

    [Fact]
    public void FixDeviceScanBugMakesTheScanWeeklyAgain()
    {
        using (var env = new TestEnv())
        {
            Environment.SetEnvironmentVariable("STANDIN_TASKS_DIR", env.Dir("tasks"));
            // This is registered like the earlier weekly scan but with the first flag false. The
            // checks below expect FixDeviceScanBug to leave a seven-day interval and the same
            // arguments.
            Assert.True(TaskCreator.RegisterTask("WarrantyChecker_DeviceScan", "old scan", "/DeviceScanR6", new TimeSpan(7, 0, 0, 0), DateTime.MinValue, false, false));
            TaskCreator.FixDeviceScanBug();
            var task = XElement.Load(TaskFile(env, "WarrantyChecker_DeviceScan"));
            Assert.Equal("P7D", (string)task.Element("trigger").Attribute("interval"));
            Assert.Equal("/DeviceScanR6", (string)task.Element("exec").Attribute("arguments"));
        }
    }
}
