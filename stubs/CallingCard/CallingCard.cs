// Stand-in for CallingCard.exe, the vendor's remote-support (chat) client that part 001's
// RescueClientMgr starts from <Path>Resources\Contact\ with
// "-customconfig <session file> ... -exit_on_session_end ...". It appends its arguments and the
// session file it was given to the log named by STANDIN_CALLINGCARD_LOG (else CallingCard.log
// beside it), holds the "session" open for STANDIN_SESSION_SECONDS (default 5), and at its end
// runs the session file's post-session command: "<CallBackApp>" <CallBackArg> "<session>,<reason>"
// (the session number is this process's id, reason 0 a normal end, 1 a session without company
// id or channel), as the contact program expects for /PostSession. Under Mono a process is named
// after its /proc/<pid>/exe, the runtime; so it first starts itself again in a copy of the runtime
// named CallingCard beside it, the name the contact program looks for, and waits for that run.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

static class CallingCard
{
    static int Main(string[] args)
    {
        string self = Process.GetCurrentProcess().MainModule.FileName;
        if (Path.GetFileNameWithoutExtension(self) != "CallingCard")
        {
            string runtime = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CallingCard");
            if (!File.Exists(runtime))
                File.Copy(self, runtime);
            Process named = Process.Start(new ProcessStartInfo(runtime, string.Join(" ", new[] { typeof(CallingCard).Assembly.Location }.Concat(args).Select(a => "\"" + a + "\""))) { UseShellExecute = false });
            named.WaitForExit();
            return named.ExitCode;
        }
        string log = Environment.GetEnvironmentVariable("STANDIN_CALLINGCARD_LOG");
        if (string.IsNullOrEmpty(log))
            log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CallingCard.log");
        int at = Array.IndexOf(args, "-customconfig");
        string config = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        if (config == null || !File.Exists(config))
        {
            File.AppendAllText(log, "args: " + string.Join(" ", args) + Environment.NewLine + "no session file" + Environment.NewLine);
            return 1;
        }
        string session = File.ReadAllText(config);
        File.AppendAllText(log, "args: " + string.Join(" ", args) + Environment.NewLine + session + Environment.NewLine);

        XElement root = XDocument.Parse(session).Root;
        Func<string, string> value = name => ((string)root.Element(name) ?? "").Trim();
        int seconds;
        if (!int.TryParse(Environment.GetEnvironmentVariable("STANDIN_SESSION_SECONDS"), out seconds))
            seconds = 5;
        bool complete = value("CompanyID") != "" && value("ChannelName") != "";
        if (complete)
            Thread.Sleep(seconds * 1000);

        string app = value("CallBackApp");
        if (Path.DirectorySeparatorChar == '/')
            app = app.Replace('\\', '/');
        string arguments = value("CallBackArg") + " \"" + Process.GetCurrentProcess().Id + "," + (complete ? "0" : "1") + "\"";
        try
        {
            Process.Start(new ProcessStartInfo(app, arguments) { UseShellExecute = false });
            File.AppendAllText(log, "post-session: \"" + app + "\" " + arguments + Environment.NewLine);
        }
        catch (Exception e)
        {
            File.AppendAllText(log, "post-session failed: \"" + app + "\" " + arguments + ": " + e.Message + Environment.NewLine);
        }
        return complete ? 0 : 1;
    }
}
