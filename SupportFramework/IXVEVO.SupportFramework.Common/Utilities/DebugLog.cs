using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// The framework's debug log. It is on when the value "Debug" under the HKLM key
    /// DebugFlagRegKeyPath is "true"; each message is then written to LogFolder\&lt;application&gt;.log
    /// as it is logged, so the file is complete whether or not the program calls Flush.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType
        {
            None,
            Indent,
            IndentOne,
            Outdent
        }

        static readonly object sync = new object();
        static readonly StringBuilder buffer = new StringBuilder();
        static string debugFlagRegKeyPath = @"Software\" + AppProperties.SupportAssistantCommon.Wow6432Path + @"MellaDor\HPSATest";
        static string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Support Framework\Debug";
        static string appName = Process.GetCurrentProcess().ProcessName;
        static bool prependTime = true;
        static bool initialized;
        static bool? isDebug;
        static int indentLevel;

        /// <summary>HKLM key (without the hive) holding the "Debug" flag; setting it reads the flag again.</summary>
        public static string DebugFlagRegKeyPath
        {
            get { return debugFlagRegKeyPath; }
            set { lock (sync) { debugFlagRegKeyPath = value; isDebug = null; } }
        }

        public static string LogFolder
        {
            get { return logFolder; }
            set { lock (sync) { logFolder = value; } }
        }

        public static bool IsDebug
        {
            get
            {
                lock (sync)
                {
                    if (isDebug == null)
                    {
                        isDebug = false;
                        try
                        {
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath))
                            {
                                object flag = key == null ? null : key.GetValue("Debug");
                                isDebug = flag != null && string.Equals(flag.ToString(), "true", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return isDebug.Value;
                }
            }
        }

        /// <summary>
        /// Sets the flag key, the folder and the file name (&lt;logName&gt;.log). A second call keeps
        /// the first call's settings unless forceApply is set.
        /// </summary>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logName, bool prependTime = true, bool forceApply = false)
        {
            lock (sync)
            {
                if (initialized && !forceApply)
                    return;
                initialized = true;
                DebugFlagRegKeyPath = debugFlagRegKeyPath;
                LogFolder = logFolder;
                appName = logName;
                DebugLog.prependTime = prependTime;
            }
        }

        /// <summary>
        /// Indent logs the message and indents the following ones, Outdent undoes one Indent
        /// before logging, IndentOne indents only this message.
        /// </summary>
        public static void LogDebugMessage(string message, IndentType indentType = IndentType.None)
        {
            if (!IsDebug)
                return;
            lock (sync)
            {
                if (indentType == IndentType.Outdent && indentLevel > 0)
                    indentLevel--;
                int level = indentLevel + (indentType == IndentType.IndentOne ? 1 : 0);
                if (prependTime)
                    buffer.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ');
                buffer.Append(new string('\t', level)).Append(message).Append(Environment.NewLine);
                if (indentType == IndentType.Indent)
                    indentLevel++;
                Flush(true);
            }
        }

        /// <summary>Writes what is not written yet (LogDebugMessage leaves nothing behind).</summary>
        public static void Flush(bool force)
        {
            lock (sync)
            {
                if (buffer.Length == 0)
                    return;
                try
                {
                    Directory.CreateDirectory(logFolder);
                    File.AppendAllText(Path.Combine(logFolder, appName + ".log"), buffer.ToString());
                }
                catch (Exception)
                {
                }
                buffer.Clear();
            }
        }
    }
}
