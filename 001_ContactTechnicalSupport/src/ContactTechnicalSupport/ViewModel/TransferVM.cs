/*
 * Runs the case-transfer step on a dedicated thread started as soon as the view model is
 * constructed. The thread takes a channel name from the selected option's command line, asks
 * SFDCClient for a case, and then marshals a page change onto the UI thread. It goes to STEP_3 on
 * success or when a case is optional, and otherwise to the EXCEPTION page with END as the
 * follow-up page. StopCommand and application exit both signal _stopEvent and abort the thread.
 * The event check after the service call keeps a stopped transfer from navigating.
 */
using ContactTechnicalSupport.CommonHelp;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ContactTechnicalSupport.ViewModel
{
    public class TransferVM : ViewModelBase
    {
        // Fields
        private MainWindowVM _mainWindow;
        private Thread _transferThread;
        private RelayCommand _stopCommand;

        // Properties
        public ICommand StopCommand
        {
            get
            {
                if (this._stopCommand == null)
                {
                    // The command parameter is ignored.
                    this._stopCommand = new RelayCommand((param) => this.OnStopCommand());
                }
                return this._stopCommand;
            }
        }

        /// <summary>
        /// Passes through the main window's value; this class raises no change notification for it.
        /// </summary>
        public string Step3Text
        {
            get
            {
                return this._mainWindow.Step3Text;
            }
        }

        /// <summary>
        /// Polled once by the worker with a zero timeout. As an AutoResetEvent it clears itself
        /// when that poll observes the signal.
        /// </summary>
        private AutoResetEvent _stopEvent = new AutoResetEvent(false);

        public TransferVM(MainWindowVM mainWindow)
        {
            this._mainWindow = mainWindow;
            // Ties the worker's lifetime to the application so a still-running transfer is stopped
            // on exit.
            Application.Current.Exit+=new ExitEventHandler(Current_Exit);
            // The thread starts at once, so the request begins during construction and the
            // constructor does not wait for it.
            this._transferThread = new Thread(new ParameterizedThreadStart(this.TransferThreadProc));
            this._transferThread.Start();
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            StopTransferThread();
        }

        public void TransferThreadProc(object param)
        {
            try
            {
                //Get incomingChannel from the selected option's command
                string incomingChannel = GetIncomingChannel();
                // Without a channel no service call is made; the exception page is shown with END
                // as the follow-up page.
                if (string.IsNullOrEmpty(incomingChannel))
                {
                    // Dispatcher.Invoke blocks the worker until the UI thread has switched pages.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ExceptionInfo ei = new ExceptionInfo(new ErrorInfo("incomingChannel is empty", ErrorCode.UNKNOWN, false), ContactPageID.END);
                        this._mainWindow.ExceptionDetail = ei;
                        this._mainWindow.Next(ContactPageID.EXCEPTION);
                    }));
                    return;
                }

                //Call SFDC proxy
                CareforceCase output;
                SFDCClient sfdc = new SFDCClient();
                // The second argument is the first option URL, or an empty string when the main
                // window has no ServiceInfo.
                ErrorInfo errInfo = sfdc.GetCaseExt(incomingChannel, this._mainWindow.ServiceInfo == null ? "" : this._mainWindow.ServiceInfo.GetOptionUrl(0), out output);
                DebugLog.LogDebugMessage("[TransferVM] [TransferThreadProc] ErrorCode of SFCD Proxy calling: " + errInfo.ErrorCode);

                // A stop requested while the service call was running ends the thread here, before
                // any result is stored or any page changes.
                if (this._stopEvent.WaitOne(0))
                {
                    return;
                }

                if (errInfo.ErrorCode == ErrorCode.SUCCEED)
                {
                    this._mainWindow.CFCaseInfo = output;
                    UIFeature.CFCaseNumber = output.CaseNumber;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this._mainWindow.Next(ContactPageID.STEP_3);
                    }));
                }
                else
                {
                    // SFDCProxy called with error.
                    if (RegistrationInfo.Instance.OptionSelect.CaseOptional)
                    {
                        this._mainWindow.CFCaseInfo = null;
                        UIFeature.CFCaseNumber = "";
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this._mainWindow.Next(ContactPageID.STEP_3);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ExceptionInfo ei = new ExceptionInfo(errInfo, ContactPageID.END);
                            this._mainWindow.ExceptionDetail = ei;
                            this._mainWindow.Next(ContactPageID.EXCEPTION);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, in debug mode, and no page change happens. A
                // ThreadAbortException from StopTransferThread also lands here and is raised again
                // when the catch block ends.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[TransferVM] [TransferThreadProc] Exception: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Extracts the text between /title=" and the next quote. For example, a command containing
        /// /title="Chat" yields Chat.
        /// </summary>
        private string GetIncomingChannel()
        {
            string command = RegistrationInfo.Instance.OptionSelect.Command;
            DebugLog.LogDebugMessage("[TransferVM] [GetIncomingChannel]: Command: " + command);
            if (string.IsNullOrEmpty(command))
            {
                return "";
            }
            int beginIndex = command.IndexOf("/title=\"");
            if (beginIndex < 0)
            {
                return "";
            }
            // Skips the 8 characters of /title=" so the index points at the first character of the
            // value.
            beginIndex += 8;
            int endIndex = command.IndexOf("\"", beginIndex);
            // A missing closing quote makes endIndex -1 and an empty value /title="" makes the
            // difference 0; both return an empty string.
            if (endIndex - beginIndex > 0)
            {
                return command.Substring(beginIndex, endIndex - beginIndex);
            }
            return "";
        }

        /// <summary>
        /// Stops the worker first so it cannot navigate afterwards, then returns the window to
        /// STEP_1.
        /// </summary>
        private void OnStopCommand()
        {
            this.StopTransferThread();
            this._mainWindow.Next(ContactPageID.STEP_1);
        }

        private void StopTransferThread()
        {
            // The event is set before Abort, so a worker that is already past the service call
            // sees the stop at its poll.
            _stopEvent.Set();
            this._transferThread.Abort();
        }
    }

}
