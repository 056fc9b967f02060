/*
 * Sends the program's trace output to an appended ceement.log file when the CeeTSwitch trace
 * switch is not Off. The static constructor reads the switch, resolves LOG_ROOT from configuration
 * or a fallback path, creates the folder, and adds a file listener with auto-flush. Each write
 * method puts the calling class and method in front of the message and writes it only if the
 * switch level admits that severity.
 */
using System;
using System.IO;
using System.Diagnostics;
using com.hp.btb.cee.configurator;

namespace com.hp.btb.cee.util
{
    public class LoggingUtil
    {
		#region Data members

        /// <summary>
        /// Stays null when the switch is Off; Transporter reads it for its verbose dump files.
        /// </summary>
        public static string LOG_ROOT;

        private static TraceSwitch tSwitch = null;
        private const string SWITCH_NAME = "CeeTSwitch";
        private const string FILE_NAME = "ceement.log";

		#endregion

		#region Public methods

        static LoggingUtil()
        {
            try
            {
                tSwitch = new TraceSwitch(SWITCH_NAME, SWITCH_NAME);
 
                // At level Off no folder or file is created, and every write method returns
                // without output.
                if (!tSwitch.Level.Equals(TraceLevel.Off))
                {
                    try
                    {
                        // Falls back to a fixed path whenever reading or expanding the configured
                        // setting throws.
                        LOG_ROOT = Environment.ExpandEnvironmentVariables(CeeConfig.Default.LogRoot);
                    }
                    catch {
                        // Fix for when using setting that may not work 
                        LOG_ROOT = Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Hewlett-Calmelix\SDP\");
                    }


                    // Redirect Traces to file

                    // (a) Create (sub-)directory folder
                    Directory.CreateDirectory(LOG_ROOT);

                    // (b) Open File Stream*
                    FileStream fs = new FileStream(LOG_ROOT + FILE_NAME, FileMode.Append);

                    // (c) Add Text Writer Trace Listener
                    TextWriterTraceListener twtl = new TextWriterTraceListener(fs);
                    Trace.Listeners.Add(twtl);
                    // Auto-flush pushes each line to the file as it is written, so nothing waits
                    // in a buffer.
                    Trace.AutoFlush = true;
                    Trace.WriteLine("");
                    Trace.WriteLine("********** " + DateTime.Now + " **********");
                }
            }
            catch (Exception )
            {
                // DefaultTraceListener will be used
                Trace.WriteLineIf(tSwitch.TraceError, 
                    "Unable to write messages to a file. DefaultTraceListener will be used");
            }
        }

        public static bool LogVerbose {
            get
            {
                // True only at Verbose, the highest level; Transporter uses this to write request
                // and response dump files.
                return tSwitch.Level == TraceLevel.Verbose;
            }
        }

		public static void writeError(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteIf(tSwitch.TraceError, getCaller() + ": " + message);
		}
		public static void writeInfo(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteIf(tSwitch.TraceInfo, getCaller() + ": " + message);
		}
		public static void writeVerbose(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteIf(tSwitch.TraceVerbose, getCaller() + ": " + message);
		}
		public static void writeWarning(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteIf(tSwitch.TraceWarning, getCaller() + ": " + message);
		}
		public static void writeLineError(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteLineIf(tSwitch.TraceError, getCaller() + ": " + message);
		}
		public static void writeLineInfo(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteLineIf(tSwitch.TraceInfo, getCaller() + ": " + message);
		}
		public static void writeLineVerbose(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteLineIf(tSwitch.TraceVerbose, getCaller() + ": " + message);
		}
		public static void writeLineWarning(string message)
		{
			if (!tSwitch.Level.Equals(TraceLevel.Off)) Trace.WriteLineIf(tSwitch.TraceWarning, getCaller() + ": " + message);
		}

		#endregion

		#region Private methods

		private static string getCaller()
		{
			// Frame 2 skips getCaller and the write method, naming the method that called the
			// logger, e.g. Transporter.SendData.
			StackFrame caller = new StackFrame(2);
			return caller.GetMethod().ReflectedType.Name + "." + caller.GetMethod().Name;
		}

		#endregion

	}
}
