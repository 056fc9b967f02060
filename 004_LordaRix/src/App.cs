using System;
using System.Windows;
using LordaRix.Utilities;

namespace LordaRix
{
    /// <summary>
    /// Application class, duh.
    /// The app is launched with args, handles them, and then exits.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets called on startup. Parses the command-line arguments
        /// and exits unless an error window is being shown.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Holds the command-line arguments.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Pass at the args, then win.
                var parser = new Parser();
                parser.ParseArguments(e.Args);
                // The error window can only be opened by the parser, so this check must come after
                // parsing.
                if (!ErrorWindow.IsErrorWindowVisible)
                {
                    // No main window is ever opened, so WPF would keep running; Environment.Exit
                    // ends the process immediately with code 0.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (!ErrorWindow.IsErrorWindowVisible)
                {
                    Shutdown();
                }
            }
        }
    }
}
