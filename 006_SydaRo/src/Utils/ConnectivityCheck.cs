using System;
using System.Windows;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;
namespace SydaRo.Utils
{
    /// <summary>
    /// Static helpers for online checks. The COM network list manager is created once and then
    /// reused for every later call.
    /// </summary>
    public class ConnectivityCheck
    {
        /// <summary>
        /// This worker is never started or given any handlers here. The connectivity check always
        /// runs on the calling thread.
        /// </summary>
        private static BackgroundWorker internetChecker = new BackgroundWorker();
        /// <summary>
        /// This is held as a plain object and only reached through reflection, so no interop
        /// assembly for the COM type is needed. It stays null until the first real check, and it
        /// stays null again if creation throws.
        /// </summary>
        private static object networkListManager = null;
        
        #region wininet.dll functions to detect internet connectivity

        /// <summary>
        /// These WinINet imports are declared but isInternetConnected does not call them. It asks
        /// the COM network list manager instead.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetOpenA", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr InternetOpen(string sAgent, Int32 lAccessType, string sProxyName, string sProxyBypass, Int32 lFlags);

        [DllImport("wininet.dll", EntryPoint = "InternetConnect", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr InternetConnect(IntPtr hInternetSession, string sServerName, Int32 nServerPort, string sUsername, string sPassword, Int32 lService, Int32 lFlags, IntPtr lContext);

        [DllImport("wininet.dll", EntryPoint = "HttpOpenRequest", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr HttpOpenRequest(IntPtr hConnect, string pwszVerb, string pwszObjectName, string pwszVersion, string pwszReferrer, IntPtr ppwszAcceptTypes, Int32 dwFlags, Int32 dwContext);

        [DllImport("wininet.dll", EntryPoint = "HttpQueryInfo", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int HttpQueryInfo(IntPtr hHttpRequest, Int32 lInfoLevel, string sBuffer, ref Int32 lBufferLength, ref long lIndex);

        [DllImport("wininet.dll", EntryPoint = "HttpSendRequest", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr HttpSendRequest(IntPtr hHttpRequest, string sHeaders, Int32 lHeadersLength, string sOptional, Int32 lOptionalLength);

        [DllImport("wininet.dll", EntryPoint = "InternetCloseHandle", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern Int32 InternetCloseHandle(IntPtr hInet);

        /// <summary>
        /// Returns true only when the system reports an internet connection. Any exception,
        /// including failure to create the COM object, is logged in debug mode and gives false. The
        /// method never throws.
        /// </summary>
        public static bool isInternetConnected(RegistryKey ResourceRegKey = null)
        {
            try
            {
                // A registry value named simInternetCheck overrides the real check whenever it is
                // present and non-empty. The cast assumes the value is stored as a string; any
                // other registry type throws and falls through to false.
                if (ResourceRegKey != null && (string)ResourceRegKey.GetValue("simInternetCheck", string.Empty) != string.Empty)
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case. Any other
                    // text, such as "1", throws and the method returns false rather than the real
                    // state.
                    return Convert.ToBoolean(ResourceRegKey.GetValue("simInternetCheck"));
                }
                
                // The instance is created lazily and then kept. If two threads call this first at
                // the same time, each may create its own instance, and the last one assigned is
                // the one kept.
                if (networkListManager == null)
                {
                    networkListManager = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
                }
                
                // Late-bound property read. If the member lookup fails it throws, and the catch
                // turns that into an offline result.
                return (bool)networkListManager.GetType().InvokeMember("IsConnectedToInternet", System.Reflection.BindingFlags.GetProperty, null, networkListManager, null);
            }
            catch(Exception EX)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in isInternetConnected(): " + EX.Message,IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
            // Reached only after an exception, so any failure is reported as offline.
            return false;    
        }
        #endregion
    }
    #region full screen
    /// <summary>
    /// Decides whether the foreground window covers its whole monitor, so the tool can avoid
    /// popping up over it. The result is kept in a static flag, so concurrent calls can overwrite
    /// each other's result.
    /// </summary>
    class FullScreenMode
    {
        // Full-screen code
        public delegate bool EnumMonitorsDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);
        // Delegate used by EnumDisplayMonitors
        private static bool isMetroAppVisible = false;
        /// <summary>
        /// Enumeration MONITOR_APP_VISIBILITY: Specifies the different visibility modes of a monitor.
        /// </summary>
        public enum MONITOR_APP_VISIBILITY
        {
            MAV_UNKNOWN = 0x00, // The mode for the monitor is unknown
            MAV_NO_APP_VISIBLE = 0x01, // No modern app is visible
            MAV_APP_VISIBLE = 0x02 // A modern app is visible
        }
        /// <summary>
        /// Enumeration HRESULT
        /// </summary>
        public enum HRESULT : long
        {
            S_FALSE = 0x0001,
            S_OK = 0x0000,
            E_INVALIDARG = 0x80070057,
            E_OUTOFMEMORY = 0x8007000E
        }

        /// <summary>
        /// Interface IAppVisibility
        /// </summary>
        [ComImport, Guid("2246EA2D-CAEA-4444-A3C4-6DE827E44313"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAppVisibility
        {
            /// <summary>
            /// Gets the Modern UI app visibility on a monitor.
            /// </summary>
            /// <param name="hMonitor">A monitor handle.</param>
            /// <param name="pMode">When this method returns, receives the visibility mode for the given monitor.</param>
            /// <returns>If the function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code.</returns>
            HRESULT GetAppVisibilityOnMonitor(IntPtr hMonitor, ref MONITOR_APP_VISIBILITY pMode);
            /// <summary>
            /// Gets a value indicating whether the Windows Runtime app launcher is visible.
            /// </summary>
            /// <param name="pfVisible">True if the app launcher is visible; otherwise, false.</param>
            /// <returns>If the function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code.</returns>
            HRESULT IsLauncherVisible(ref bool pfVisible);
            /// <summary>
            /// Registers a client to receive notifications when the app visibility changes.
            /// </summary>
            /// <param name="pCallback">A pointer to an IAppVisibilityEvents instance implemented by the client. This object has methods that the server calls to notify the client of visibility changes.</param>
            /// <param name="pdwCookie">A value with which to unregister the callback object when it is no longer needed. You pass this value to the Unadvise method. </param>
            /// <returns>If the function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code.</returns>
            HRESULT Advise(IAppVisibilityEvents pCallback, ref Int32 pdwCookie);
            /// <summary>
            /// Unregisters a client so that it no longer receives change notifications.
            /// </summary>
            /// <param name="dwCookie">Cookie identifying the client. This is the same value returned by the Advise method when the client was registered.</param>
            /// <returns>If the function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code.</returns>
            HRESULT Unadvise(Int32 dwCookie);
        }

        /// <summary>
        /// Callback Interface, implemented by the client.
        /// </summary>
        [ComImport, Guid("6584CE6B-7D82-49C2-89C9-C6BC02BA8C38"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAppVisibilityEvents
        {
            HRESULT AppVisibilityOnMonitorChanged(IntPtr hMonitor, MONITOR_APP_VISIBILITY previousMode, MONITOR_APP_VISIBILITY currentMode);
            HRESULT LauncherVisibilityChange(bool currentVisibleState);
        }

        /// <summary>
        /// Gets the handle of the desktop window.
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Gets the handle of the shell window.
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        /// <summary>
        /// The GetForegroundWindow function returns a handle to the foreground window
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The GetWindowRect function retrieves the dimensions of the bounding rectangle of the specified window
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowRect(IntPtr hwnd, ref RECT rc);

        /// <summary>
        /// Gets the process ID of the window handle.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lpdwProcessId"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        static extern Int32 GetWindowThreadProcessId(IntPtr hwnd, ref Int32 lpdwProcessId);

        /// <summary>
        /// Enumerates over all monitors an calls a delegate for each monitor, giving you a 
        /// pointer to IAppVisibility and by that an opportunity to get the visibility 
        /// state of that monitor.
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="lprcClip"></param>
        /// <param name="mdEnum"></param>
        /// <param name="dwData"></param>
        /// <returns></returns>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, EnumMonitorsDelegate lpfnEnum, IntPtr dwData);

        /// <summary>
        /// Is the delegate that is called to Enumerate all monitors and also 
        /// to gets us an opportunity to query to idle state for a specific monitor.
        /// </summary>
        /// <param name="hMonitor"></param>
        /// <param name="lprcMonitor"></param>
        /// <param name="hdcMonitor"></param>
        /// <param name="dwData"></param>
        /// <returns></returns>
        private static bool EnumMonitorsCallBack(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData)
        {
            // dwData carries the IAppVisibility interface pointer passed into EnumDisplayMonitors.
            // It is turned back into a managed object for each monitor.
            IAppVisibility appVisibility = (IAppVisibility)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(dwData);
            if (appVisibility != null)
            {
                MONITOR_APP_VISIBILITY MonitorAppVisibility = MONITOR_APP_VISIBILITY.MAV_UNKNOWN;
                HRESULT hr = appVisibility.GetAppVisibilityOnMonitor(hMonitor, ref MonitorAppVisibility);
                if (hr == HRESULT.S_OK)
                {
                    // Only the visible state sets the flag. Unknown results and failed calls leave
                    // it unchanged, so a single monitor showing an app is enough to set it.
                    if (MonitorAppVisibility == MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE)
                    {
                        isMetroAppVisible = true;
                    }
                }
            }
            // Returning true keeps the enumeration going, so every monitor is checked.
            return true;
        }

        /// <summary>
        /// Returns TRUE if the foreground window is neither the desktop, the shell nor 
        /// explorer, no Windows Store app is visible, and the window covers its whole 
        /// screen. Otherwise, it returns FALSE.
        /// </summary>
        /// <returns>True, if the foreground app runs in fullscreen mode.</returns>
        public static bool CheckFullScreen()
        {
            // The method starts from false, and every failure path leaves it that way. An error
            // therefore never blocks the tool as if a full-screen app were running.
            bool runsFullScreen = false;
            try
            {
                IntPtr DesktopWindow = GetDesktopWindow();
                IntPtr ShellWindow = GetShellWindow();
                RECT appBounds = new RECT();
                Rectangle screenBounds = new Rectangle();
                IntPtr hWnd = new IntPtr();

                // Version 6.2 is Windows 8, the first version with the app visibility COM service.
                // On older systems that step is skipped and the flag keeps its previous value.
                if (Environment.OSVersion.Version >= new Version("6.2.0.0"))
                {
                    try
                    {
                        // We need a IAppVisibility
                        IAppVisibility appVisibility = (IAppVisibility)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514")));
                        EnumMonitorsDelegate MyDel = new EnumMonitorsDelegate(EnumMonitorsCallBack);
                        // The flag is reset before enumeration, so a result from an earlier call
                        // does not carry over.
                        isMetroAppVisible = false;
                        // The callback runs synchronously for each monitor before this call
                        // returns. The flag is therefore final when the foreground checks below
                        // read it.
                        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MyDel, Marshal.GetComInterfaceForObject(appVisibility, typeof(IAppVisibility)));
                    }
                    catch (Exception EX)
                    {
                        if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                        {
                            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception calling EnumDisplayMonitors: " + EX.Message,IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                        }
                    }
                }

                hWnd = GetForegroundWindow();
                if (!hWnd.Equals(IntPtr.Zero))
                {
                    Int32 lpdwProcessId = 0;
                    GetWindowThreadProcessId(hWnd, ref lpdwProcessId);
                    // GetProcessById throws if the process has already exited. The outer catch
                    // then returns false.
                    Process p = Process.GetProcessById(lpdwProcessId);
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("dt=" + DesktopWindow.ToString() + "; sh=" + ShellWindow.ToString() + "; hwnd=" + hWnd.ToString() + "; proc=" + p.ProcessName + "\r\n",IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                    // The desktop, the shell and explorer all count as not full screen. A visible
                    // modern app also rules it out, because the foreground handle may then not
                    // belong to that app.
                    if (!hWnd.Equals(DesktopWindow) && !hWnd.Equals(ShellWindow) && (p.ProcessName != "explorer") && (isMetroAppVisible==false))
                    {
                        // The window size must match its own monitor's bounds exactly. For
                        // example, a 1920x1080 window on a 1920x1080 screen counts, while
                        // 1920x1040 with the taskbar showing does not. Only width and height are
                        // compared, not position.
                        GetWindowRect(hWnd, ref appBounds);
                        screenBounds = System.Windows.Forms.Screen.FromHandle(hWnd).Bounds;
                        if (((appBounds.Bottom - appBounds.Top) == screenBounds.Height) &&
                            ((appBounds.Right - appBounds.Left) == screenBounds.Width))
                        {
                            if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                            {
                                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current app is in full screen mode",IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                            }
                            runsFullScreen = true;
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in CheckFullScreen: " + EX.Message,IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
            return runsFullScreen; 
        }
    };
    #endregion
}
