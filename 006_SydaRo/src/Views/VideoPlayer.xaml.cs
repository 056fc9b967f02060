using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;

using SydaRo.Utils;
using Win32 = SydaRo.Utils.Win32;

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : Window, INotifyPropertyChanged
    {
        #region Private Fields
        // Holds the title to show in the title bar of the videoplayer window.
        private string _windowTitle = string.Empty;

        // Holds the html client for enabling the embedded browser to view the video.
        WebBrowserWindow wbo;

        // Url of the actual video to play.
        string videoURL;
        #endregion

        #region Constructor

        // -----------------------------------------------------------------------
        // Initializes a new instance of the <see cref="VideoPlayer" /> class.
        // -----------------------------------------------------------------------
        public VideoPlayer(string videoSourceURL)
        {
            // The URL is only stored here; navigation waits until the window has loaded and the
            // browser host exists.
            InitializeComponent();
            // The window binds to itself so WindowTitle can be bound from the XAML.
            this.DataContext = this;
            this.videoURL = videoSourceURL;
            // The emulation value has to be written before the browser control is created in
            // Window_Loaded for it to take effect.
            AddBrowserEmulation();
        }
        #endregion

        #region Public Properties
        // -----------------------------------------------------------------------
        // Property to set & retrieve the page title to show in the window.
        // -----------------------------------------------------------------------
        public string WindowTitle
        {
            get 
            {
                return this._windowTitle;
            }
            set
            {
                // Ignore the title of intermediate redirection pages.
                if (!string.IsNullOrEmpty(value) && value.Contains("Redirection"))
                    return;

                this._windowTitle = value;
                this.OnPropertyChanged("WindowTitle");

                this.Title = value;
            }
        }
        #endregion

        #region Public Methods
        // -----------------------------------------------------------------------
        // Make sure IE loads the page with latest version enabled regardless of HKLM feature flags
        // -----------------------------------------------------------------------
        public void AddBrowserEmulation()
        {
            try
            {
                // Writing to HKLM needs administrator rights; without them the open or write
                // throws and is ignored, and the browser uses its default mode.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", true))
                {
                    if (key == null)
                        return;

                    //ensure our executable is in the registry key
                    if(Common.IsSimulatedForSampleUI)
                        key.SetValue("WCTestSimulator.exe", 11000);
                    // 11000 asks the embedded browser to use IE11 standards mode for this
                    // executable name.
                    key.SetValue("SydaRo.exe", 11000);
                }
            }
            catch { }
        }
        #endregion

        #region Event Handlers
        // --------------------------------------------------------------------
        // Handle when the window closes.
        // --------------------------------------------------------------------
        private void Video_Closing(object sender, CancelEventArgs e)
        {
            // In the simulator the video window stays open while the status window is missing,
            // unloaded or hidden.
            if (Common.IsSimulatedForSampleUI)
            {
                if (Common.AppInstance.StatusWindow == null || !Common.AppInstance.StatusWindow.IsLoaded ||
                    !Common.AppInstance.StatusWindow.IsVisible)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Without a loaded status window nothing else keeps the app alive, so closing the
            // video ends the app.
            if (Common.AppInstance.StatusWindow == null ||
                !Common.AppInstance.StatusWindow.IsLoaded)
            {
                Common.AppInstance.Shutdown();
                return;
            }

            // Brings the reminder back to the top once the video covering it closes, except when
            // the test simulator runs it as not topmost.
            if (Common.AppInstance.StatusWindow.IsVisible && !Common.AppInstance.StatusWindow.NotTopMost)
                Common.AppInstance.StatusWindow.Topmost = true;
        }

        // -----------------------------------------------------------------------
        // Event fires when the window is loaded.
        // -----------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement f in VideoWindowInstance.MoveableElements)
            {
                try
                {
                    f.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Move_Main);
                }
                catch { }
            }
            this.VideoWindowInstance.ExitButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(btnExit_MouseLeftButtonUp);
            // The browser is a separate topmost window placed over MainContentControl, not a child
            // element.
            wbo = new WebBrowserWindow(MainContentControl);
            wbo.WebBrowser.Navigate(videoURL);
        }

        // -----------------------------------------------------------------------
        // Event fires when the mouse is pressed to drag the window.
        // -----------------------------------------------------------------------
        private void Move_Main(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        // -----------------------------------------------------------------------
        // Event handler for Close button.
        // -----------------------------------------------------------------------
        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Property Changed handler

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first so a listener removed on another thread cannot null it
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion 
    }
}
