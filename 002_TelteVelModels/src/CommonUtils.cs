/*
 * Holds application-wide static state and helpers shared by the views: paths and locale derived
 * from the executing assembly, cached page instances, the main view model, and a virtual agent
 * profile built when the type loads. Other helpers start external processes whose locations come
 * from registry values, forward wheel scrolling to an enclosing ScrollViewerLight, read image URIs
 * from button content, and play a frame animation. Most helpers catch every exception and only
 * write it to the debug log, so callers get a default result instead of an error.
 */
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Localization;
using IXVEVO.SupportFramework.UI.Controls;
using TelteVel.ViewModels;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TelteVel.Views.Controls;

namespace TelteVel.Models
{
    class CommonUtils
    {
        public const string UrlProtocol = "teltevel";
        public static DataReporting ReportingAgent;

        public static string AppName = "TelteVel";
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		/// <summary>
		/// Directory of the executing assembly with no trailing backslash; for example,
		/// C:\Apps\TelteVel.exe gives C:\Apps. HelpPath and AnimateTestSound add the separator
		/// themselves.
		/// </summary>
		public static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf(@"\"));
        public static string CurrentLocale = SupportAssistantCommon.UILanguage;
        /// <summary>
        /// Static field initializers run in textual order, so this must stay below AppPath and
        /// CurrentLocale; moving it above them would build the path from null parts.
        /// </summary>
        public static string HelpPath = AppPath + @"\Resources\HTML\" + CurrentLocale + @"\";
        public static readonly string HPCompanyName = "MellaDor";

        public static AudioDiag AudioCheckObj;
        public static UserControl PreviousPage;
        public static TestRunning TestRunningPage;
        public static AudioInfo AudioInfoPage;
        public static Translations HPSATrans = new Translations();
        /// <summary>
        /// The constructor loads a localization XML file during type initialization, so a failure
        /// there surfaces as a TypeInitializationException on the first use of this class.
        /// </summary>
        public static VirtualAgentProfile VirtualAgentProfile = new VirtualAgentProfile(CurrentLocale);

		public static MainWindowVM MainVMInstance;

        [DllImport("user32.dll")]
        public static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
        private static bool _audioDeviceDriverInstalled = false;

        /// <summary>
        /// Drops every cached page so that each call builds a fresh TestRunning, and sets
        /// FeedbackContext to 1. MainVMInstance must be assigned before this is called.
        /// </summary>
        public static TestRunning GetTestRunningPage()
        {
            AudioInfoPage = null;
            PreviousPage = null;
            TestRunningPage = null;

            TestRunningPage = new TestRunning();
            MainVMInstance.FeedbackContext = 1;

            return TestRunningPage;
        }

        /// <summary>
        /// Lazily creates one AudioInfo and caches it; the same instance is reused until
        /// GetTestRunningPage clears it.
        /// </summary>
        public static AudioInfo GetAudioInfoPage()
        {
            if (AudioInfoPage == null)
            {
                AudioInfoPage = new AudioInfo();
            }
            return AudioInfoPage;
        }

        /// <summary>
        /// Returns PreviousPage once and clears it, so a second call returns null until a page is
        /// stored again.
        /// </summary>
        public static UserControl GetPreviousPage()
        {
            UserControl page = PreviousPage;
            PreviousPage = null;
            return page;
        }

        public static string GetTranslationFor(string translationKey)
		{
			return Translations.Instance.GetTranslationFromKey(translationKey);
		}

        /// <summary>
        /// Ensures the log directory exists under the common application data folder; a failure to
        /// create it is only logged.
        /// </summary>
        public static void LogSessionResults(AudioDiag audioCheckObj)
        {
			string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework\\Logs\\Application\\TelteVel";
            try
            {
                // Check that directory exists
                if (!Directory.Exists(logPath))
					Directory.CreateDirectory(logPath);
            }
            catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception creating logPath in LogSessionResults: " + e.Message);
				}
            }
        }

		/// <summary>
		/// Yields the WOW6432Node\ registry segment only when CustomProtocol reports 64-bit, and an
		/// empty string otherwise. The trailing backslash lets callers concatenate it straight into
		/// a key path.
		/// </summary>
		public static string WOW6432Node
		{
			get
			{
				if (CustomProtocol.Is64Bit() == false)
					return "";
				return @"WOW6432Node\";
			}
		}

		public static bool IsVirtulAgentSupported()
		{
			return VirtualAgentProfile.IsVirtualAgentSupported;
		}

		public static void LoadWebPages(string launcherKey)
		{
			try
			{
				// Registry.GetValue returns the "" default when the value is missing and null when
				// the key is absent; in both cases the launcher is started by file name alone. A
				// stored path must end in a backslash, because Resources\ is appended directly.
				string hpalauncherpath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + WOW6432Node + "MellaDor\\HPActiveSupport", "Path", "");
				if (!string.IsNullOrEmpty(hpalauncherpath))
				{
					hpalauncherpath += @"Resources\";
				}
				string launcherFile = "LordaRix.exe";
				StartProcess(hpalauncherpath, launcherFile, launcherKey);
			}
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception in LoadWebPages(): " + e.Message);
				}
			}

		}


		/// <summary>
		/// Concatenates systemPath and programName without adding a separator, so systemPath must
		/// end in a backslash or be empty; start failures are only logged.
		/// </summary>
		public static void StartProcess(string systemPath, string programName, string parameters = null)
		{
			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage(string.Format("Running Process.Start({0},{1});",
					 systemPath + programName, parameters));
			}
			try
			{
                Process.Start((systemPath + programName), parameters);
			}
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception on StartProcess() => " + e.Message);
				}
			}

		}

        /// <summary>
        /// Climbs logical parents until it finds an element whose exact type is ScrollViewerLight
        /// (a subclass does not match). It then scrolls that viewer by the wheel delta and marks
        /// the event handled, so the inner control does not consume it. For example, a Delta of 120
        /// lowers the offset by 120. If there is no such ancestor, the event is left untouched.
        /// </summary>
        public static void HandlePreviewMouseWheelForInnerControls(DependencyObject controlParent, MouseWheelEventArgs e)
        {
            try
            {
                FrameworkElement controlTemp = controlParent as FrameworkElement;

                while (controlTemp != null && controlTemp.GetType() != typeof(ScrollViewerLight))
                {
                    controlTemp = controlTemp.Parent as FrameworkElement;
                }

                if (controlTemp != null && controlTemp.GetType() == typeof(ScrollViewerLight))
                {
                    ScrollViewer controlParentScrollViewer = ((ScrollViewerLight)controlTemp);
                    controlParentScrollViewer.ScrollToVerticalOffset(controlParentScrollViewer.VerticalOffset - e.Delta);
                    e.Handled = true;
                }
            }
			catch (Exception exc)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception on HandlePreviewMouseWheelForInnerContrlos() => " + exc.Message);
				}
			}
        }

        /// <summary>
        /// Expects a StackPanel whose first child is an Image backed by a BitmapImage; any other
        /// shape throws inside the try and yields an empty string.
        /// </summary>
        public static string GetResourceFilename(object param)
        {
            string fileName="";
            try
            {
                fileName = ((BitmapImage)((param as StackPanel).Children[0] as Image).Source).UriSource.ToString();
            }
            catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception on GetResourceFilename() => " + e.Message);
				}
			}
            return fileName;
        }

        /// <summary>
        /// Expects the same StackPanel shape plus a MediaElement as the second child. There is no
        /// try here, so a wrong shape throws to the caller. gifFilename is relative to AppPath.
        /// </summary>
        public static GifPlayer AnimateTestSound(object param, string gifFilename, int numFrames, EventHandler animationEndedCallback) 
        {
            StackPanel stackPanelParam = param as StackPanel;
            Image imageTarget = stackPanelParam.Children[0] as Image;
            MediaElement waveTarget = stackPanelParam.Children[1] as MediaElement;
            gifFilename = AppPath + "\\" + gifFilename;

            GifPlayer player = new GifPlayer(imageTarget, gifFilename, numFrames, waveTarget);
            player.Play(animationEndedCallback);
            return player;
        }

		public static bool AudioDeviceDriverInstalled
		{
			get
			{
				return _audioDeviceDriverInstalled;
			}
			set
			{
				_audioDeviceDriverInstalled = value;
			}
		}

		public static void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
		{
			CommonUtils.VirtualAgentProfile.LaunchVirtualAgent(onAfterVirtualAgentLoadedCallback);
		}

		public static void SetVirtualAgentHyperLink(TextBlockCommon virtualAgentTextBlock, string translationKey)
		{
			CommonUtils.VirtualAgentProfile.SetVirtualAgentHyperLink(virtualAgentTextBlock, translationKey);
		}

		public static void ChangeVirtualAgentIcon(Image VirtualAgentImage, ButtonTransparent VirtualAgentButton, int Width, int Height)
        {
            // The icon, size and tooltip are swapped only when the virtual agent is unsupported;
            // otherwise the controls keep their current look.
            if(CommonUtils.IsVirtulAgentSupported()==false)
            {
                VirtualAgentImage.Source = new BitmapImage(new Uri(Application.Current.Resources["GlyphGlobe"].ToString()));
                VirtualAgentButton.Width = Width;
                VirtualAgentButton.Height = Height;
                VirtualAgentButton.ToolTip = CommonUtils.GetTranslationFor("AC_Troubleshoot_Article_Hyperlink");

            }
        }

        public static void ContactHPSupport()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ContactHPSupport button clicked");
            }
            try
            {
                // Uses the WOW6432Node path only on 64-bit Windows, like the other registry reads
                // here.
                ProcessStartInfo hpsfLaunchInfo = new ProcessStartInfo((string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + WOW6432Node + "MellaDor\\HPActiveSupport", "HPTCA", ""), "/L GetAssist /p 68");
                // Check if HPSF is running. If it is, switch to its window so that
                // HPSF pops in front.
                Process hpsfProcess = GetProcess("HPSF");
                // If a process with exactly that name is running, its window is brought forward
                // first; the launch below runs in either case.
                if (hpsfProcess != null)
                {
                    hpsfProcess.StartInfo = hpsfLaunchInfo;
                    SwitchToThisWindow(hpsfProcess.MainWindowHandle, true);
                }
                // Tracking id 18 is sent only after Process.Start returns; a start failure skips
                // it, and a null ReportingAgent throws into the same catch.
                Process.Start(hpsfLaunchInfo);
                // notify Reporting agent of the event
                ReportingAgent.AddTracking(18);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ContactHPSupport(): " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the first process whose name matches exactly and case-sensitively (process names
        /// carry no .exe), or null. Unlike most helpers here, it has no try.
        /// </summary>
        public static Process GetProcess(string processName)
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (p.ProcessName.Equals(processName))
                    return p;
            }
            return null;
        }
    }
}
