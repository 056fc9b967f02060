using System;
using System.Runtime.InteropServices;
using System.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace SydaRo.Utils
{
    /// <summary>
    /// Watches a registry key (with RegNotifyChangeKeyValue) on a background thread and raises
    /// RegChanged each time a value under it changes, as long as the program runs.
    /// </summary>
    public class RegistryMonitor
    {
        const int KEY_NOTIFY = 0x0010;
        const int KEY_QUERY_VALUE = 0x0001;
        const int REG_NOTIFY_CHANGE_NAME = 0x1;
        const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, int dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(IntPtr hKey);

        readonly IntPtr hive;
        readonly string subKey;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            // RegistryHive values lie above int.MaxValue, hence unchecked; IntPtr(int)
            // sign-extends on 64-bit, matching how Windows defines the predefined hive handles.
            this.hive = new IntPtr(unchecked((int)registryHive));
            this.subKey = subKey;
        }

        public void Start()
        {
            // Each call starts another watcher, so two calls raise RegChanged twice per change.
            // Being a background thread, it never keeps the process alive.
            new Thread(Monitor) { IsBackground = true, Name = "RegistryMonitor" }.Start();
        }

        void Monitor()
        {
            IntPtr key = IntPtr.Zero;
            try
            {
                // RegNotifyChangeKeyValue requires KEY_NOTIFY. A nonzero result is a Win32 error,
                // such as a missing key; the thread then ends without raising RegChanged.
                if (RegOpenKeyEx(hive, subKey, 0, KEY_NOTIFY | KEY_QUERY_VALUE, out key) != 0)
                {
                    return;
                }
                using (AutoResetEvent changed = new AutoResetEvent(false))
                {
                    // An asynchronous registration fires once, so it is re-armed before every
                    // wait. Watching the subtree catches subkey changes too. A failed re-arm ends
                    // the loop.
                    while (RegNotifyChangeKeyValue(key, true, REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_LAST_SET, changed.SafeWaitHandle.DangerousGetHandle(), true) == 0)
                    {
                        changed.WaitOne();
                        if (RegChanged != null)
                        {
                            // Handlers run on this watcher thread, not the caller's.
                            RegChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // advapi32 is Windows' own; without it (Mono) nothing is watched.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("RegistryMonitor: " + e.Message);
                }
            }
            finally
            {
                if (key != IntPtr.Zero)
                {
                    RegCloseKey(key);
                }
            }
        }
    }
}
