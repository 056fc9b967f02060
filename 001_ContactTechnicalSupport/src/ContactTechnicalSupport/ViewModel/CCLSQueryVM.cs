/*
 * Runs a contact-option query on a background thread as soon as the view model is created, then
 * moves the shared MainWindowVM to the next page based on the result. Except for the Call type,
 * the thread stores the returned service info on MainWindowVM before switching pages. Every page
 * change goes through the application dispatcher because the query thread is not the UI thread. On
 * application exit the query thread is aborted.
 */
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using System;
using System.Threading;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace ContactTechnicalSupport.ViewModel
{
    public class CCLSQueryVM : ViewModelBase
    {
        private MainWindowVM _mainWindow = null;
        private Thread _CCLSQueryThread = null;

        public CCLSQueryVM(MainWindowVM mainWindow)
        {
            _mainWindow = mainWindow;

            // Subscribing before the thread starts makes sure an exit during the query still
            // reaches StopTransferThread.
            Application.Current.Exit += Current_Exit;

            //Start transfer thread
            _CCLSQueryThread = new Thread(CCLSQueryThreadProc);
            _CCLSQueryThread.Start();
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            StopTransferThread();
        }

        private void CCLSQueryThreadProc(object nextHandler)
        {
            CacheFile serviceInfo;
            CCLSClient cclsClient = new CCLSClient();
            string selectedDevice = RegistrationInfo.Instance.SelectDeviceSN;
            string cclsQueryType = UIFeature.OptionRealType;
            // The device serial and option type chosen during registration drive the query; ei
            // carries the outcome and serviceInfo is filled through the out parameter.
            ErrorInfo ei = cclsClient.GetContactOptionInfo(selectedDevice, cclsQueryType, out serviceInfo);
            DebugLog.LogDebugMessage("[CCLSQueryVM] [CCLSQueryThreadProc]: ei.ErrorCode = " + ei.ErrorCode + ": " + ei.Message);

            // For the Call type the result is ignored: whatever the error code, the flow goes
            // straight to STEP_3 and ServiceInfo is left untouched.
            if (UIFeature.CTSType == CTSTypes.Call)//Phone A Friend
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _mainWindow.Next(ContactPageID.STEP_3);
                }));
                return;
            }
            else
            {
                if (ei.ErrorCode == ErrorCode.SUCCEED)
                {
                    _mainWindow.ServiceInfo = serviceInfo;
                    if(UIFeature.CTSType == CTSTypes.LMIChat)
                    {
                        // An LMI chat needs the channel name and company ID of the first entry. If
                        // either is empty, the success is turned into an INVALID_QUEUE error shown
                        // on the exception page, which then leads to END.
                        if (string.IsNullOrEmpty(serviceInfo.GetChannelName(0)) || string.IsNullOrEmpty(serviceInfo.GetCompanyID(0)))
                        {
                            ei.ErrorCode = ErrorCode.INVALID_QUEUE;
                            // In test mode the message carries the prepared query parameters for
                            // diagnosis; otherwise it stays empty.
                            ei.Message = SupportAssistantCommon.IsTestMode ? cclsClient.PrepareParameters(selectedDevice, cclsQueryType) : "";
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                _mainWindow.ExceptionDetail = new ExceptionInfo(ei, ContactPageID.END);
                                _mainWindow.Next(ContactPageID.EXCEPTION);
                            }));
                            return;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _mainWindow.Next(ContactPageID.STEP_1);
                    }));

                }
                else if (ei.ErrorCode == ErrorCode.OUTSIDE_WORKING_HOURS)
                {
                    // The service info is kept here too before the outside-hours page is shown.
                    _mainWindow.ServiceInfo = serviceInfo;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _mainWindow.Next(ContactPageID.OUTSIDE_WORKING_HOURS);
                    }));
                }
                else
                {
                    // When the selected option marks the case as optional, a failed query is not
                    // fatal: ServiceInfo is cleared and the flow continues to STEP_1 as if the
                    // query had succeeded.
                    if (RegistrationInfo.Instance.OptionSelect.CaseOptional)
                    {
                        _mainWindow.ServiceInfo = null;
                        // Ignore the case ID check and jump to next step
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _mainWindow.Next(ContactPageID.STEP_1);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ExceptionInfo ii = new ExceptionInfo(ei, ContactPageID.END);
                            _mainWindow.ExceptionDetail = ii;
                            _mainWindow.Next(ContactPageID.EXCEPTION);
                        }));
                    }
                }
            }
        }

        #region Stop transfer thread delegate
        /// <summary>
        /// Stop upload thread deleget.
        /// </summary>
        private void StopTransferThread()
        {
            // Abort raises ThreadAbortException in the query thread wherever it is; if the thread
            // has already finished, the call has no effect.
            _CCLSQueryThread.Abort();
        }
        #endregion
    }
}
