using System.IO;
using System.Linq;
using Xunit;

public class P003_UploadTests
{
    const double Expired = 200 * 24 * 60;   // minutes; ExpiryDay defaults to 100 days

    static string[] Repository(TestEnv env)
    {
        var repo = env.Dir("repo");
        P003.Cee(repo, "expired", Expired);
        var valid = new[] { P003.Cee(repo, "1", 3), P003.Cee(repo, "2", 2), P003.Cee(repo, "3", 1) };
        P003.Cee(repo, "misnamed", 0.5, misnamed: true);
        return valid;
    }

    static void Settings(TestEnv env, string service, string heartbeat, params string[] more)
    {
        P003.Settings(env, env.Dir("repo"), new[] { "advisor=on" },
            new[] { "ServiceURL=" + service, "HeartBitURL=" + heartbeat }.Concat(more).ToArray());
    }

    [Fact]
    public void Upload_sends_each_valid_payload_oldest_first_deletes_all_files_and_schedules_the_next_run()
    {
        using (var env = P003.Env())
        using (var server = new CeementServer(env))
        {
            env.SetValue(@"HKLM\Software\Velvito-Calmelix\System Properties", "UUID", "uuid-42");
            Repository(env);
            Settings(env, server.Url("/CeementWA/ceement_request.do"), server.Url("/CeementWA/index.jsp"));

            Assert.Equal(0, P003.Run(env, "advisor"));

            var payloads = server.Payloads();
            Assert.Equal(3, payloads.Length);
            for (int i = 0; i < 3; i++)
                Assert.Contains("<event n=\"" + (i + 1) + "\"", payloads[i]);
            Assert.Contains("uuid=\"uuid-42\" lang=\"en\" country=\"us\" TAPI=\"1\"", payloads[0]);
            Assert.Empty(Directory.GetFiles(env.Dir("repo")));
            Assert.Equal(new[] { P003.Job(env, "HPCeeScheduleFortester.task") }, Directory.GetFiles(env.Dir("jobs")));
        }
    }

    [Fact]
    public void Server_down_keeps_the_valid_files_and_registers_the_relaunch_on_connect()
    {
        using (var env = P003.Env())
        {
            var valid = Repository(env);
            var down = "http://127.0.0.1:" + P003.ClosedPort();
            Settings(env, down + "/ceement_request.do", down + "/index.jsp");

            Assert.Equal(0, P003.Run(env, "advisor"));

            Assert.Equal(valid.OrderBy(f => f), Directory.GetFiles(env.Dir("repo")).OrderBy(f => f));
            Assert.Contains("url=" + down + "/index.jsp", File.ReadAllText(P003.Job(env, "HPCeeConnect.bits")));
        }
    }

    [Fact]
    public void Settings_from_the_server_are_saved_to_user_config_and_used_for_the_rest_of_the_run()
    {
        using (var env = P003.Env())
        using (var server = new CeementServer(env, env.Dir("config.xml")))
        {
            Repository(env);
            Settings(env, server.Url("/old/request.do"), server.Url("/old/index.jsp"));
            File.WriteAllText(env.Dir("config.xml"),
                "<ceement-config ceement-config-timestamp=\"07/01/2026\">"
                + string.Concat(new[] { "state=on", "nextrunday=7", "expiryday=50", "maxfilesize=64", "maxreposize=500",
                    "maxreqnum=20", "compress=0", "serviceurl=" + server.Url("/new/request.do"), "heartbeaturl=" + server.Url("/new/index.jsp") }
                    .Select(p => p.Split(new[] { '=' }, 2)).Select(p => "<ceement-param name=\"" + p[0] + "\" value=\"" + p[1] + "\"/>"))
                + "<client name=\"advisor\"><client-param name=\"state\" value=\"on\"/><client-param name=\"repository\" value=\"" + env.Dir("repo") + "\"/></client>"
                + "</ceement-config>");

            Assert.Equal(0, P003.Run(env, "advisor"));

            var config = File.ReadAllText(P003.UserConfig(env));
            foreach (var v in new[] { server.Url("/new/request.do"), server.Url("/new/index.jsp"), "2026-07-01" })
                Assert.Contains("<value>" + v + "</value>", config);
            Assert.Matches("\"MaxReqNum\"[^>]*>\\s*<value>20</value>", config);
            Assert.Equal(3, server.Payloads().Length);
            Assert.Empty(Directory.GetFiles(env.Dir("repo")));
        }
    }

    [Fact]
    public void Cleanup_drops_misnamed_and_oversized_files_then_the_oldest_until_under_the_size_cap()
    {
        using (var env = P003.Env())
        {
            var repo = env.Dir("repo");
            var valid = Enumerable.Range(1, 4).Select(i => P003.Cee(repo, "v" + i, 5 - i, padding: 350)).ToArray();
            P003.Cee(repo, "misnamed", 0.5, misnamed: true);
            P003.Cee(repo, "big", 6, padding: 3000);
            // Sending off: only the cleanup runs. 1 KB cap holds two of the four ~400-byte files.
            P003.Settings(env, repo, new[] { "advisor=on" }, "CeeState=off", "MaxRepoSize=1", "MaxFileSize=2");

            Assert.Equal(0, P003.Run(env, "advisor"));

            Assert.Equal(valid.Skip(2).OrderBy(f => f), Directory.GetFiles(repo).OrderBy(f => f));
            Assert.Empty(Directory.GetFiles(env.Dir("jobs")));

            // a 4 GB cap (in KB) keeps every valid file
            P003.Settings(env, repo, new[] { "advisor=on" }, "CeeState=off", "MaxRepoSize=4194304", "MaxFileSize=2");
            Assert.Equal(0, P003.Run(env, "advisor"));
            Assert.Equal(valid.Skip(2).OrderBy(f => f), Directory.GetFiles(repo).OrderBy(f => f));
        }
    }

    [Fact]
    public void A_leftover_connect_job_means_no_sending_and_the_job_is_registered_again()
    {
        using (var env = P003.Env())
        using (var server = new CeementServer(env))
        {
            var valid = Repository(env);
            Settings(env, server.Url("/request.do"), server.Url("/index.jsp"));
            File.WriteAllText(P003.Job(env, "HPCeeConnect.bits"), "url=old\n");

            Assert.Equal(0, P003.Run(env, "advisor"));

            Assert.Empty(server.Payloads());
            Assert.Equal(valid.OrderBy(f => f), Directory.GetFiles(env.Dir("repo")).OrderBy(f => f));
            Assert.Contains("url=" + server.Url("/index.jsp"), File.ReadAllText(P003.Job(env, "HPCeeConnect.bits")));
        }
    }

    [Fact]
    public void A_launch_id_that_is_no_loaded_client_processes_nothing()
    {
        using (var env = P003.Env())
        {
            Repository(env);
            Settings(env, "http://127.0.0.1:1/request.do", "http://127.0.0.1:1/index.jsp");

            Assert.Equal(0, P003.Run(env, "stranger"));

            Assert.Equal(5, Directory.GetFiles(env.Dir("repo")).Length);
            Assert.Contains("Invalid client", P003.Log(env));
        }
    }
}
