using System.IO;
using Xunit;

public class P003_IsEnabledTests
{
    [Fact]
    public void IsEnabled_exits_1_only_for_a_client_whose_state_is_on()
    {
        using (var env = P003.Env())
        {
            P003.Settings(env, env.Dir("repo"), new[] { "advisor=ON", "Kumo=off" });
            Assert.Equal(1, P003.Run(env, "ADVISOR", "isenabled"));
            Assert.Equal(0, P003.Run(env, "Kumo", "isenabled"));
            Assert.Equal(0, P003.Run(env, "unknown", "IsEnabled"));
        }
    }
}

public class P003_UninstallTests
{
    [Fact]
    public void Uninstall_cancels_the_connect_job_and_the_users_scheduled_task()
    {
        using (var env = P003.Env())
        {
            // A run that can't reach the server registers both relaunches through the CeeUtil stand-in.
            var down = "http://127.0.0.1:" + P003.ClosedPort();
            P003.Cee(env.Dir("repo"), "1", 1);
            P003.Settings(env, env.Dir("repo"), new[] { "advisor=on" }, "ServiceURL=" + down + "/request.do", "HeartBitURL=" + down + "/index.jsp");
            P003.Run(env, "advisor");
            Assert.True(File.Exists(P003.Job(env, "HPCeeConnect.bits")) && File.Exists(P003.Job(env, "HPCeeScheduleFortester.task")));
            File.WriteAllText(P003.Job(env, "HPCeeScheduleForother.task"), "");   // another user's

            Assert.Equal(0, P003.Run(env, "uninstall"));

            Assert.Equal(new[] { P003.Job(env, "HPCeeScheduleForother.task") }, Directory.GetFiles(env.Dir("jobs")));
            Assert.Contains("cleaning done", P003.Log(env));
        }
    }
}

public class P003_UsageTests
{
    [Fact]
    public void No_arguments_logs_invalid_usage_and_exits_0()
    {
        using (var env = P003.Env())
        {
            Assert.Equal(0, P003.Run(env));
            Assert.Contains("CEEMENTManager.Main: Invalid usage", P003.Log(env));
        }
    }
}
