using System.Windows;
using TelteVel.Models;
using TelteVel.ViewModels;
using TelteVel.Views;

namespace TelteVel
{
    /// <summary>
    /// Started with "/Register" or "/Unregister" (the installer and uninstaller), a teltevel:// link
    /// with a launch point, or "/P &lt;launch point&gt;"; registration ends the program, a launch point
    /// opens the audio check.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CustomProtocolManager protocolManager = new CustomProtocolManager();
            if (protocolManager.ParsingError)
            {
                Shutdown();
                return;
            }
            if (CommandLineParser.Register || CommandLineParser.Unregister)
            {
                protocolManager.RegisteringActionRequested();
                protocolManager.UnregisteringActionRequested();
                Shutdown();
                return;
            }
            CommonUtils.MainVMInstance = new MainWindowVM();
            CommonUtils.ReportingAgent = new DataReporting();
            new MainWindow().Show();
        }
    }
}
