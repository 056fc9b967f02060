/*
 * Queries a contact-option web service whose base URL and timeout come from the registry. It posts
 * a JSON serial number and service type to the GetWorkingHours endpoint and deserializes the reply
 * into a CacheFile. Each public query method stores its inputs in fields, starts an asynchronous
 * request-stream write and blocks on _allDone. GetRequestStreamCallback then builds the body from
 * those fields and starts the response read, and GetResponseCallback fills _cacheFile. A
 * thread-pool watchdog on each stage calls ResponseTimeoutCallback, which sets _timeout and aborts
 * the request; callers then read _timeout, _cacheFile and _exceptionMessage to shape their result.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;

using IXVEVO.SupportFramework.Common.Utilities;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.Common;
using AppProperties = IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using IXVEVO.SupportFramework.HPSFReporting.AppExceptionReporting;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    internal class CCLSClient : IDisposable
    {
        /// <summary>
        /// Blocks the calling public method until a callback reports that the exchange finished or
        /// failed. GetResponseCallback sets it on both its paths, and GetRequestStreamCallback sets
        /// it only on failure.
        /// </summary>
        private ManualResetEvent _allDone = new ManualResetEvent(false);

        /// <summary>
        /// The deserialized reply, written by GetResponseCallback on a thread-pool thread and read
        /// by the public methods once _allDone is signalled. It is null when the reply did not
        /// deserialize.
        /// </summary>
        private CacheFile _cacheFile;

        /// <summary>
        /// Set by ResponseTimeoutCallback when a stage does not complete within GetResponseTimeout.
        /// The public methods check it before anything else and return their failure result.
        /// </summary>
        private bool _timeout = false;

        /// <summary>
        /// Inputs for the request body. The public methods must set both before starting the
        /// request, because GetRequestStreamCallback reads them on another thread to build the
        /// JSON.
        /// </summary>
        private string _serialNumber;
        private string _serviceType;

        /// <summary>
        /// Text of the last callback exception, which GetContactOptionInfo reports when no reply
        /// was deserialized.
        /// </summary>
        private string _exceptionMessage;

        private bool _disposed = false;

        /// <summary>
        /// Fetches every service type for a serial number and returns the options from the reply,
        /// passing back its Sequence through the ref parameter. It returns null without touching
        /// sequence when no URL is configured, on timeout or on an exception. When no reply
        /// deserialized, it sets sequence to empty and returns null.
        /// </summary>
        public List<ContactOption> LoadContactOptions(string serialNumber, bool isRemoteDevice, ref string sequence)
        {
            _serialNumber = serialNumber;
            // "All" asks for every service type, whereas GetContactOptionInfo passes the caller's
            // type.
            _serviceType = "All";

            string URLString = GetWebServiceRUL();
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Contact] [CCLSClient] [LoadContactOptions] Web service: " + URLString);
            }
            // GetWebServiceRUL yields null when the registry key is missing and an empty string
            // when the value is not an absolute URI, so both cases end here.
            if (string.IsNullOrEmpty(URLString))
            {
                return null;
            }

            string finalURLString = URLString + "/GetWorkingHours";

            try
            {               
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(finalURLString);
                // Use OS proxy setting
                try
                {
                    request.Proxy = WebRequest.DefaultWebProxy;
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Failed to set default web proxy: " + exception.ToString());
                    }
                }
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";

                // The scope is created with the request and disposed only after the reply has been
                // processed, so it spans both asynchronous stages.
                using (new ServerCertificateValidationScope(request))
                {
                    // Set a watchdog to monitor the request/response action
                    ThreadPool.RegisterWaitForSingleObject(request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request).AsyncWaitHandle, ResponseTimeoutCallback, request, GetResponseTimeout(), true);
                    // This wait has no limit of its own. When the watchdog aborts the request, the
                    // pending End call throws, and that callback's catch sets the event.
                    _allDone.WaitOne();

                    // After a timeout the callbacks have failed through the abort, so nothing from
                    // the reply is used.
                    if (_timeout)
                    {
                        return null;
                    }

                    if (_cacheFile != null)
                    {
                        // save cache
                        if (_cacheFile.ContactOptionsFull != null && _cacheFile.ContactOptionsFull.Count > 0)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("[Contact] [CCLSClient] [LoadContactOptions] the cache file returned from CCLS contains options. So save it.");
                            }
                            _cacheFile.Save(_serialNumber, isRemoteDevice);
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("[Contact] [CCLSClient] [LoadContactOptions] the cache file returned from CCLS doesn't contain any options. Don't save it.");
                            }
                        }

                        sequence = _cacheFile.Sequence;
                        return _cacheFile.GetContactOptions(_serialNumber, isRemoteDevice);
                    }
                    else
                    {
                        sequence = "";
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] [LoadContactOptions] Exception: " + exception.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Checks one service type and maps the result to an ErrorInfo. It gives TIMEOUT_CCLS on
        /// timeout and SUCCEED when IsOpen(0) holds, otherwise OUTSIDE_WORKING_HOURS with the
        /// working hours and remaining time in the message. UNKNOWN covers a missing URL, no
        /// network, no deserialized reply or an exception. serviceInfo receives the reply whenever
        /// one was deserialized.
        /// </summary>
        public ErrorInfo GetContactOptionInfo(string serialNumber, string serviceType, out CacheFile serviceInfo)
        {
            _serialNumber = serialNumber;
            _serviceType = serviceType;

            serviceInfo = null;
            
            ErrorInfo errorInfo = new ErrorInfo();
            // ShowInProduction stays false on every path.
            errorInfo.ShowInProduction = false;

            string webServiceURL = GetWebServiceRUL();
            // The endpoint is built only when a base URL exists, so the single empty check below
            // covers both the null and the empty case.
            string URLString = string.IsNullOrEmpty(webServiceURL) ? null : webServiceURL + "/GetWorkingHours";
            
            if (string.IsNullOrEmpty(URLString))
            {
                errorInfo.ErrorCode = ErrorCode.UNKNOWN;
                errorInfo.Message = "[Error Detail] Can't get CCLS URL!";
                return errorInfo;
            }

            try
            {
                if (!AppProperties.SharedCommon.IsNetworkAvailable)
                {
                    errorInfo.ErrorCode = ErrorCode.UNKNOWN;
                    errorInfo.Message = "Network is not available";
                    return errorInfo;
                }

                // Validation is registered on ServicePointManager, which applies process-wide,
                // while the other two queries wrap the request in a scope instead.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return new ServerCertificateValidationScope().ValidateSSLCertificate(sender, certificate, chain, sslPolicyErrors);
                };

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                // Use OS proxy setting
                try
                {
                    request.Proxy = WebRequest.DefaultWebProxy;
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Failed to set default web proxy: " + exception.ToString());
                    }
                }
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";

                // This is the same two-stage exchange as in LoadContactOptions, but without a
                // using scope around it.
                ThreadPool.RegisterWaitForSingleObject(request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request).AsyncWaitHandle, ResponseTimeoutCallback, request, GetResponseTimeout(), true);
                _allDone.WaitOne();

                if (_timeout)
                {
                    errorInfo.ErrorCode = ErrorCode.TIMEOUT_CCLS;
                    return errorInfo;
                }

                if (_cacheFile != null)
                {
                    serviceInfo = _cacheFile;
                    if (_cacheFile.IsOpen(0))
                    {
                        errorInfo.ErrorCode = ErrorCode.SUCCEED;
                        return errorInfo;
                    }
                    else
                    {
                        errorInfo.ErrorCode = ErrorCode.OUTSIDE_WORKING_HOURS;
                        errorInfo.Message = "[Error Detail] Outside working hours. Working Hours: " + _cacheFile.GetWorkingHours(0) + " Remaining Open Time: " + _cacheFile.GetRemainingOpenTime(0);
                        return errorInfo;
                    }
                }
                else
                {
                    errorInfo.ErrorCode = ErrorCode.UNKNOWN;
                    // Holds the callback exception text, or null when a reply arrived but did not
                    // deserialize and no callback had failed.
                    errorInfo.Message = _exceptionMessage;
                    return errorInfo;
                }

            }
            catch (Exception exception)
            {
                errorInfo.ErrorCode = ErrorCode.UNKNOWN;
                errorInfo.Message = "[Exception in GetQueueInfo] " + exception.Message;
                return errorInfo;
            }
        }

        /// <summary>
        /// Fetches every service type and saves any deserialized reply for the serial number,
        /// returning true only in that case. It returns false on a missing URL, timeout, no reply
        /// or an exception. Unlike LoadContactOptions, it saves the reply even when the option list
        /// is empty.
        /// </summary>
        public bool UpdateLocalCacheFile(string serialNumber, bool isLocalDevice)
        {
            _serialNumber = serialNumber;
            _serviceType = "All";

            string URLString = GetWebServiceRUL();
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Contact] [CCLSClient] [UpdateLocalCacheFile] Web service: " + URLString);
            }
            if (string.IsNullOrEmpty(URLString))
            {
                return false;
            }

            string finalURLString = URLString + "/GetWorkingHours";

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(finalURLString);
                // Use OS proxy setting
                try
                {
                    request.Proxy = WebRequest.DefaultWebProxy;
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Failed to set default web proxy: " + exception.ToString());
                    }
                }
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";

                using (new ServerCertificateValidationScope(request))
                {
                    // Set a watchdog to monitor the request/response action
                    ThreadPool.RegisterWaitForSingleObject(request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request).AsyncWaitHandle, ResponseTimeoutCallback, request, GetResponseTimeout(), true);
                    _allDone.WaitOne();

                    if (_timeout)
                    {
                        return false;
                    }

                    if (_cacheFile != null)
                    {
                        // save cache
                        _cacheFile.Save(_serialNumber, isLocalDevice);

                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] [UpdateLocalCacheFile] Exception: " + exception.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Serializes the two body fields to JSON for GetWorkingHours. GetRequestStreamCallback
        /// calls it with the stored serial number and service type.
        /// </summary>
        public string PrepareParameters(string serialNumber, string serviceType)
        {
            return JsonHelper.JsonSerializer(new GetWorkingHoursParameters(serialNumber, serviceType));
        }

        /// <summary>
        /// Posts an error report to PostErrorReport synchronously, and silently discards any
        /// failure while writing the body.
        /// </summary>
        public static void SendErrorReport(string sequence, string errorCode)
        {
            string URLString = GetWebServiceRUL();
            if (string.IsNullOrEmpty(URLString))
            {
                return;
            }

            string finalURLString = URLString + "/PostErrorReport";

            HttpWebRequest request = WebRequest.Create(finalURLString) as HttpWebRequest;
            try
            {
                request.Proxy = WebRequest.DefaultWebProxy;
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Failed to set default web proxy: " + exception.ToString());
                }
            }
            request.ContentType = "application/json; charset=utf-8";
            request.Method = "Post";

            // Values are inserted without quotes or escaping, so sequence "7" and errorCode "110"
            // give {"sequence":7,"errorCode":110}.
            string parms = "{" + string.Format("\"sequence\":{0},\"errorCode\":{1}", sequence, errorCode) + "}";
            byte[] bytArray = Encoding.UTF8.GetBytes(parms);
            // ContentLength counts UTF-8 bytes rather than characters, so it matches what is
            // written.
            request.ContentLength = bytArray.Length;
            try
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(bytArray, 0, bytArray.Length);
                }
            }
            catch (Exception)
            {
                // if failed, ignore. web service is not critical, the user cannot be notified.
            }
        }

        /// <summary>
        /// Reads the WebService value under the ContactOption registry key, using a path segment
        /// from Set64BitPath. It returns null when the key is missing and an empty string when the
        /// value is not a well-formed absolute URI.
        /// </summary>
        public static string GetWebServiceRUL()
        {
            RegistryKey parameter = Registry.LocalMachine.OpenSubKey("Software\\" + AppProperties.SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\ContactOption");
            if (parameter == null)
            {
                return null;
            }

            string parmAsString = (string)parameter.GetValue("WebService", "");
            if (Uri.IsWellFormedUriString(parmAsString, UriKind.Absolute))
            {
                return parmAsString;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Timeout in milliseconds for each request stage. It is the TimeOut registry value in
        /// whole seconds times 1000, so "30" gives 30000. It stays 60000 when the value is absent,
        /// contains non-digits or does not fit Int32, and is 0 when the key itself is missing.
        /// </summary>
        private int GetResponseTimeout()
        {
            int timeout = 60000;
            try
            {
                RegistryKey parameter = Registry.LocalMachine.OpenSubKey("Software\\" + AppProperties.SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\ContactOption");
                if (parameter == null)
                    return 0;
                string parmAsString = (string)parameter.GetValue("TimeOut", "");
                // The digit-only pattern rejects signs, spaces and decimals before conversion.
                if (!string.IsNullOrEmpty(parmAsString) && Regex.IsMatch(parmAsString, @"^[0-9]+$"))
                {
                    timeout = Convert.ToInt32(parmAsString) * 1000;
                }
            }
            catch (Exception)
            {
            }

            return timeout;
        }

        /// <summary>
        /// Runs when the request stream is ready: it writes the JSON body, then starts the response
        /// read under a second watchdog with the same timeout. A failure here records the message
        /// and releases the waiting caller, because no response callback will follow.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);

                // Reads the fields that the public method set before the request began.
                string postParm = PrepareParameters(_serialNumber, _serviceType);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] Parameters: " + postParm);
                }

                byte[] byteArray = Encoding.UTF8.GetBytes(postParm);

                postStream.Write(byteArray, 0, byteArray.Length);

                // The request stream has to be closed before BeginGetResponse so that the body is
                // complete.
                postStream.Close();

                ThreadPool.RegisterWaitForSingleObject(request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request).AsyncWaitHandle, ResponseTimeoutCallback, request, GetResponseTimeout(), true);
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] [GetRequestStreamCallback] Exception: " + exception.ToString());
                }

                _exceptionMessage = "[Exception in GetRequestStreamCallback] " + exception.Message;
                _allDone.Set();
            }
        }

        /// <summary>
        /// Deserializes the reply into _cacheFile, stamps it with the query time and calls
        /// FormatData. It signals _allDone on every path, including failure, so the caller does not
        /// stay blocked once this callback runs.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                Stream streamResponse = response.GetResponseStream();

                _cacheFile = JsonHelper.JsonDeserialize<CacheFile>(streamResponse);
                streamResponse.Close();
                response.Close();

                if (_cacheFile != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [CCLSClient] [GetResponseCallback] valid response.");
                    }

                    // Records when the reply was received, in machine local time.
                    _cacheFile.CCLSQueryTime = DateTime.Now;
                    _cacheFile.FormatData();
                }
                else
                {
                    // invalid response
                    StreamReader streamReader = new StreamReader(streamResponse);
                    string tempStr = streamReader.ReadToEnd();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [CCLSClient]  [GetResponseCallback] invalid response: ");
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(tempStr);
                    }
                }

                _allDone.Set();
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] [GetResponseCallback] Exception: " + exception.ToString());
                }

                _exceptionMessage = "[Exception in GetResponseCallback] " + exception.Message;
                _allDone.Set();
            }
        }

        /// <summary>
        /// Watchdog for both stages, called once per registration. With timeout false the stage
        /// finished in time and nothing is done. With true it sets _timeout and aborts the request,
        /// so the pending callback fails and releases the caller.
        /// </summary>
        private void ResponseTimeoutCallback(object state, bool timeout)
        {
            if (timeout)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CCLSClient] [ResponseTimeoutCallback] CCLS query timeout!");
                }

                _timeout = true;
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the standard dispose pattern: the event is disposed only when called from
        /// Dispose, not from the finalizer, and repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _allDone.Dispose(); 
                }
            }
            _disposed = true;
        }

        ~CCLSClient()
        {
            Dispose(false);
        }
    }
}
