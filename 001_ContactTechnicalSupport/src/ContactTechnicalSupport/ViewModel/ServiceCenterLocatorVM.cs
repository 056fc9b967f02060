/*
 * Drives the service-center lookup screen. Construction reads an optional request timeout from the
 * registry, creates the embedded browser for the current country, and starts loading filter
 * choices in the background. Filter loading and searching each post a JSON body to a web service
 * on a thread-pool thread and deserialize the reply. They turn it into bound properties: Segments,
 * ServiceCenters, the count text, and the flags that choose between the filter panel, the result
 * list and the error panel with its Nodata message. Search reads CityOrZipCode, Radius and the
 * checked segments. Until the filter reply has filled Segments, GetFilterValueCdgroup sends "All".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.SupportAssistant.Engine.Contact;
using ContactTechnicalSupport.Model;
using System.Net;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Windows.Controls;
using System.Windows;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using IXVEVO.SupportFramework.Common.AppProperties;
using System.Diagnostics;
using Microsoft.Win32;
using ContactTechnicalSupport.Controls;
using System.Windows.Media;
using ContactTechnicalSupport.CommonHelp;

namespace ContactTechnicalSupport.ViewModel
{
    public class ServiceCenterLocatorVM : ViewModelBase
    {
        MainWindowVM MainWindow;

        public ServiceCenterLocatorVM(MainWindowVM mainWindow)
        {
            MainWindow = mainWindow;
            // The country name comes from the current location; it is shown through
            // SupportLocation and also passed to the first browser below.
            SupportLocation = Location.CurrentLocation.CountryName;
            // This localized label stays the filter header unless the filter reply contains
            // exactly one filter group with its own description.
            FilterDesc = localize.getResourceTranslation("ProdSegment");
            // Backing fields are written directly, so these starting values raise no
            // notifications; the count flag and text go through their setters instead.
            _IsServiceCenterListShow = false;
            _IsServiceCenterFilterShow = false;
            _IsErrorShow = false;
            IsServiceCenterCountShow = false;
            ServiceCenterCount = "";

            // get WebRequest timeout seconds from registry
            RegistryKey regKey = null;
            try
            {
                // Opens the ContactOption key under HKLM. A missing key returns null and leaves
                // TimeoutForService at its 10000 ms field default.
                regKey = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\ContactOption");
                if (regKey != null)
                {
                    // TimeOut holds whole seconds as a string; for example "30" becomes 30000 ms.
                    // An empty or non-numeric value fails the check and the default stays.
                    string strTimeout = (string)regKey.GetValue("TimeOut", "");
                    int nTimeout = 10;
                    if (!string.IsNullOrEmpty(strTimeout) && int.TryParse(strTimeout, out nTimeout))
                    {
                        TimeoutForService = nTimeout * 1000;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A registry failure is only logged, and only in debug mode; construction
                // continues with the default timeout.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in constructor of ServiceCenterLocatorVM:" + Environment.NewLine + ex.ToString());
                }
            }
            finally
            {
                // Closing in finally releases the key handle whether the read succeeded or threw.
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            // No placeholder Border exists yet. The browser is created for the country name with
            // empty coordinates and parameter, and WebBrowserReady, which shows it, is handed to
            // the new browser object.
            WebBrowserNavigate(null, SupportLocation);

            // This async void call returns at its first await, so the constructor finishes before
            // the filter request completes.
            GetServiceCenterFilters();
        }
        /// <summary>
        /// Relative paths appended to the base URL from CCLSClient.GetWebServiceRUL for the two
        /// POST requests.
        /// </summary>
        private static string strServiceCenterFilters = "/GetServiceCenterFilters";
        private static string strServiceCenters = "/GetServiceCenters";

        /// <summary>
        /// Milliseconds. The initializer runs before the constructor body, so it is the value used
        /// when the registry gives none.
        /// </summary>
        private int TimeoutForService = 10000;

        /// <summary>
        /// Each call builds a new WebBrowserWF and replaces the held reference, so ChatWebBrowser
        /// and HideWebBrowser then act on the newest instance.
        /// </summary>
        public void WebBrowserNavigate(Border placeHolder, string country = "United States", string lat = "", string lng = "", string param = "")
        {
            _chatWebBrowser = new WebBrowserWF(this.WebBrowserReady, placeHolder, country, lat, lng, param);
            
        }

        private void WebBrowserReady()
        {
            _chatWebBrowser.Show();
        }

        private WebBrowserWF _chatWebBrowser;
        public WebBrowserWF ChatWebBrowser
        {
            get { return _chatWebBrowser; }
        }


        /// <summary>
        /// Relies on _chatWebBrowser being set, which the constructor guarantees by calling
        /// WebBrowserNavigate.
        /// </summary>
        public void HideWebBrowser()
        {
            _chatWebBrowser.Hide();
        }
        #region GetServiceCenterFilters

        /// <summary>
        /// Moves the blocking HTTP call off the calling thread. RefreshServiceCenterFilters catches
        /// its own exceptions, so nothing propagates out of this async void method.
        /// </summary>
        private async void GetServiceCenterFilters()
        {
            await Task.Run(() =>
            {
                RefreshServiceCenterFilters();
            });
        }

        /// <summary>
        /// Posts the country, language and "All" filter group, then turns every value of every
        /// returned filter into a SegmentItemVM. On a null reply, an error description or any
        /// exception, it switches the screen to the error panel.
        /// </summary>
        private void RefreshServiceCenterFilters()
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(CCLSClient.GetWebServiceRUL() + strServiceCenterFilters);
                webRequest.Proxy = WebRequest.DefaultWebProxy;
                webRequest.ContentType = "application/json; charset=utf-8";
                webRequest.Method = "POST";
                webRequest.Timeout = TimeoutForService;

                ServiceCenterFiltersParameters param = new ServiceCenterFiltersParameters();

                param.UseCase = "HPSA8";

                string strLanguage = SupportAssistantCommon.UILanguage;
                // Only the first two characters of the UI language are sent; an empty or null
                // language sends an empty string.
                param.Language = string.IsNullOrEmpty(strLanguage) ? "" : strLanguage.Substring(0, 2);
                // The country code is re-read from the registry on each request, defaulting to US.
                param.CountryCd = GetCountryCd();
                param.FilterCdGroup = "All";

                string jsonParam = JsonHelper.JsonSerializer(param);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get Service Center Filter request data:" + Environment.NewLine + jsonParam);
                }

                // The body is written and the stream closed before GetResponse, which waits up to
                // TimeoutForService for the reply.
                Stream requestStream = webRequest.GetRequestStream();

                byte[] requestParamBytes = Encoding.UTF8.GetBytes(jsonParam);
                requestStream.Write(requestParamBytes, 0, requestParamBytes.Length);
                requestStream.Close();

                List<SegmentItemVM> segments = new List<SegmentItemVM>();

                // The response is fetched and processed inside a ServerCertificateValidationScope
                // built for this request, which is disposed once the reply has been handled.
                using (new ServerCertificateValidationScope(webRequest))
                {
                    ServiceCenterFilters result;
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        result = JsonHelper.JsonDeserialize<ServiceCenterFilters>(response.GetResponseStream());
                    }
                    if (result != null && !string.IsNullOrEmpty(result.unitDesc))
                    {
                        UnitDesc = result.unitDesc;
                    }
                    if (result != null && result.filters != null && result.filters.Count > 0)
                    {
                        // Only a reply with exactly one filter group replaces the header; with
                        // several groups the localized default stays.
                        if (result.filters.Count == 1 && !string.IsNullOrEmpty(result.filters[0].filterDesc))
                        {
                            FilterDesc = result.filters[0].filterDesc;
                        }

                        // Flattens all groups into one list in server order. For example, groups
                        // with 3 and 2 values give 5 segments, each keeping its preSelected state
                        // as its initial check.
                        foreach (Filter filter in result.filters)
                        {
                            if (filter.values != null && filter.values.Count > 0)
                            {
                                foreach (FilterValue fValue in filter.values)
                                {
                                    segments.Add(new SegmentItemVM(fValue.valueCd, fValue.valueDesc, fValue.preSelected));
                                }
                            }
                        }
                    }

                    // A null reply shows the generic localized message; a reply with errorDesc
                    // shows the server's own text.
                    if (result == null || (result != null && !string.IsNullOrEmpty(result.errorDesc)))
                    {
                        IsServiceCenterFilterShow = false;
                        IsServiceCenterListShow = false;
                        IsErrorShow = true;
                        Nodata = result == null ? localize.getResourceTranslation("CON_Exception_title") : result.errorDesc;
                    }
                }

                // Assigned even when empty, so a new reply always replaces the previous list and
                // notifies the view.
                Segments = segments;

                // Runs after the error check, so a reply carrying both an errorDesc and filter
                // values ends with both the error panel and the filter panel switched on.
                if (Segments.Count > 0)
                {
                    IsServiceCenterFilterShow = true;
                }
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CTS RefreshServiceCenterFilters Exception:" + Environment.NewLine + ex.ToString());
                }

                // Network errors, timeouts and parse failures all land here. Segments keeps its
                // earlier value because the assignment above was skipped.
                IsServiceCenterFilterShow = false;
                IsServiceCenterListShow = false;
                IsErrorShow = true;
                Nodata = localize.getResourceTranslation("CON_Exception_title");
            }
        }

        #endregion


        RelayCommand _SearchCommand;
        public RelayCommand SearchCommand
        {
            get
            {

                if (_SearchCommand == null)
                {
                    _SearchCommand = new RelayCommand(new Action<object>(RunSearch));
                }
                return _SearchCommand;
            }
        }

        /// <summary>
        /// The command parameter is ignored; Search runs on a thread-pool thread, and the handler
        /// returns at the await.
        /// </summary>
        private async void RunSearch(object obj)
        {
            await Task.Run(() =>
            {
                Search();
            });
        }

        /// <summary>
        /// Builds a request from the location text, radius, checked segments, product data and
        /// local time, then posts it. It fills ServiceCenters and the count, or shows the error
        /// panel when the reply is null, empty or carries an error description.
        /// </summary>
        private void Search()
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(CCLSClient.GetWebServiceRUL() + strServiceCenters);
                webRequest.Proxy = WebRequest.DefaultWebProxy;
                webRequest.ContentType = "application/json; charset=utf-8";
                webRequest.Method = "POST";
                webRequest.Timeout = TimeoutForService;

                ServiceCentersParameters param = new ServiceCentersParameters();

                param.UseCase = "HPSA8";
                // Local time, formatted with the en-US culture so the digits do not depend on the
                // user's culture: date, a literal T, then hour and minute joined by a hyphen.
                param.DateTime = string.Format(System.Globalization.CultureInfo.GetCultureInfo("en-US"), "{0:yyyy-MM-ddTHH-mm}", DateTime.Now);

                // BaseUtcOffset ignores daylight saving, so one hour is added below when the
                // current local time falls in daylight saving time.
                TimeSpan localZoneOffSet = TimeZoneInfo.Local.BaseUtcOffset;
                int nHours = localZoneOffSet.Hours;

                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    nHours = localZoneOffSet.Hours + 1;
                }

                // D2 pads the hour and keeps its sign, and the minutes use their absolute value.
                // For example UTC-5 in daylight saving gives -4 and "-0400", while UTC+5:30 gives
                // "0530", which the next step turns into "+0530".
                param.Offset = string.Format("{0:D2}{1:D2}", nHours, Math.Abs(localZoneOffSet.Minutes));

                // Zero and positive offsets get an explicit "+", so UTC itself is sent as "+0000";
                // negative hours already carry "-" from D2.
                if (nHours > 0 || nHours == 0)
                {
                    param.Offset = "+" + param.Offset;
                }

                param.CountryCd = GetCountryCd();

                string strLanguage = SupportAssistantCommon.UILanguage;
                param.Language = string.IsNullOrEmpty(strLanguage) ? "" : strLanguage.Substring(0, 2);

                // Sent as typed, and null if the user never entered anything.
                param.Address = CityOrZipCode;
                param.FilterValueCdgroup = GetFilterValueCdgroup();

                param.ProductLine = ContactTechnicalSupport.Model.Product.GetProductLine();

                int productNameOID;
                // The product OID is only set when it parses as an int; otherwise the parameter
                // keeps its default.
                if (int.TryParse(ContactTechnicalSupport.Model.Product.GetProductNameOid(), out productNameOID))
                {
                    param.ProductNameOID = productNameOID;
                }

                // A zero or negative Radius is not copied, leaving param.Radius at its default.
                if (Radius > 0)
                {
                    param.Radius = Radius;
                }

                string jsonParam = JsonHelper.JsonSerializer(param);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get Service Center request data:" + Environment.NewLine + jsonParam);
                }

                Stream requestStream = webRequest.GetRequestStream();

                byte[] requestParamBytes = Encoding.UTF8.GetBytes(jsonParam);
                requestStream.Write(requestParamBytes, 0, requestParamBytes.Length);
                requestStream.Close();

                using (new ServerCertificateValidationScope(webRequest))
                {
                    ServiceCenters result;
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        result = JsonHelper.JsonDeserialize<ServiceCenters>(response.GetResponseStream());
                    }
                    if (result != null && result.serviceCenters != null && result.serviceCenters.Count > 0)
                    {
                        for (int i = 0; i < result.serviceCenters.Count; i++)
                        {
                            ServiceCenter sc = result.serviceCenters[i];

                            // Empty phone numbers are replaced in the deserialized objects before
                            // binding, so the list always has text to display for each center.
                            if (string.IsNullOrEmpty(sc.phone))
                            {
                                sc.phone = "Phone number is currently unavailable";
                            }
                        }

                        // Replaces the whole list. The count text is built from the same list, for
                        // example 3 centers give "3 Site(s)".
                        ServiceCenters = result.serviceCenters;

                        IsServiceCenterListShow = true;
                        IsErrorShow = false;
                        IsServiceCenterCountShow = true;
                        ServiceCenterCount = result.serviceCenters.Count.ToString() + " Site(s)";
                    }
                    // An empty center list also shows the error panel instead of the previous results and count.
                    if (result == null || (result != null && (result.serviceCenters == null || result.serviceCenters.Count == 0 || !string.IsNullOrEmpty(result.errorDesc))))
                    {
                        // Runs after the success block, so a reply with centers and an errorDesc
                        // ends on the error panel even though ServiceCenters was already updated.
                        Nodata = (result == null || string.IsNullOrEmpty(result.errorDesc)) ? localize.getResourceTranslation("CON_Exception_title") : result.errorDesc;
                        IsServiceCenterListShow = false;
                        IsServiceCenterCountShow = false;
                        IsErrorShow = true;
                    }
                }

            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CTS Search Exception:" + Environment.NewLine + ex.ToString());
                }

                // Any exception during building, sending or parsing shows the generic localized
                // message and hides the list.
                Nodata = localize.getResourceTranslation("CON_Exception_title");
                IsServiceCenterListShow = false;
                IsErrorShow = true;
            }
        }

        /// <summary>
        /// Replaced wholesale by the filter request. List&lt;T&gt; raises no change events, so only
        /// a new assignment through this setter refreshes the view.
        /// </summary>
        private List<SegmentItemVM> _Segments;

        public List<SegmentItemVM> Segments
        {
            get { return _Segments; }
            set
            {
                if (_Segments != value)
                {
                    _Segments = value;
                }
                OnPropertyChanged("Segments");
            }
        }

        private List<ServiceCenter> _ServiceCenters;

        public List<ServiceCenter> ServiceCenters
        {
            get { return _ServiceCenters; }
            set
            {
                if (_ServiceCenters != value)
                {
                    _ServiceCenters = value;
                }
                OnPropertyChanged("ServiceCenters");
            }
        }

        private bool _IsErrorShow;
        public bool IsErrorShow
        {
            get { return _IsErrorShow; }
            set
            {
                if (_IsErrorShow != value)
                {
                    _IsErrorShow = value;
                }
                OnPropertyChanged("IsErrorShow");
            }
        }

        /// <summary>
        /// Bound to the search box and sent verbatim as the Address parameter.
        /// </summary>
        private string _CityOrZipCode;

        public string CityOrZipCode
        {
            get { return _CityOrZipCode; }
            set
            {
                if (_CityOrZipCode != value)
                {
                    _CityOrZipCode = value;
                }
                OnPropertyChanged("CityOrZipCode");
            }
        }

        /// <summary>
        /// Holds the text of the error panel: either the server's errorDesc or the localized
        /// generic message.
        /// </summary>
        private string _Nodata;
        public string Nodata
        {
            get { return _Nodata; }
            set
            {
                if (_Nodata != value)
                {
                    _Nodata = value;
                }
                OnPropertyChanged("Nodata");
            }
        }

        private bool _IsServiceCenterCountShow;

        public bool IsServiceCenterCountShow
        {
            get { return _IsServiceCenterCountShow; }
            set
            {
                if (_IsServiceCenterCountShow != value)
                {
                    _IsServiceCenterCountShow = value;
                }
                OnPropertyChanged("IsServiceCenterCountShow");
            }
        }

        private string _ServiceCenterCount;

        public string ServiceCenterCount
        {
            get { return _ServiceCenterCount; }
            set
            {
                if (_ServiceCenterCount != value)
                {
                    _ServiceCenterCount = value;
                }
                OnPropertyChanged("ServiceCenterCount");
            }
        }


        private string _UnitDesc;

        public string UnitDesc
        {
            get { return _UnitDesc; }
            set
            {
                if (_UnitDesc != value)
                {
                    _UnitDesc = value;
                }
                OnPropertyChanged("UnitDesc");
            }
        }


        private string _FilterDesc;

        public string FilterDesc
        {
            get { return _FilterDesc; }
            set
            {
                if (_FilterDesc != value)
                {
                    _FilterDesc = value;
                }
                OnPropertyChanged("FilterDesc");
            }
        }

        private string _SupportLocation;

        public string SupportLocation
        {
            get { return _SupportLocation; }
            set
            {
                if (_SupportLocation != value)
                {
                    _SupportLocation = value;
                }
                OnPropertyChanged("SupportLocation");
            }
        }

        /// <summary>
        /// Only a value above zero is sent with a search.
        /// </summary>
        private int _Radius;

        public int Radius
        {
            get { return _Radius; }
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                }
                OnPropertyChanged("Radius");
            }
        }


        private bool _IsServiceCenterFilterShow;

        public bool IsServiceCenterFilterShow
        {
            get { return _IsServiceCenterFilterShow; }
            set
            {
                if (_IsServiceCenterFilterShow != value)
                {
                    _IsServiceCenterFilterShow = value;
                }
                OnPropertyChanged("IsServiceCenterFilterShow");
            }
        }


        private bool _IsServiceCenterListShow;

        public bool IsServiceCenterListShow
        {
            get { return _IsServiceCenterListShow; }
            set
            {
                if (_IsServiceCenterListShow != value)
                {
                    _IsServiceCenterListShow = value;
                }
                OnPropertyChanged("IsServiceCenterListShow");
            }
        }

        private RelayCommand _navigatePrivacyCommand;

        public RelayCommand NavigatePrivacyCommand
        {
            get
            {
                if (_navigatePrivacyCommand == null)
                {
                    // The lambda drops the command parameter and always runs NavigateToPrivacy.
                    _navigatePrivacyCommand = new RelayCommand((param) => this.NavigateToPrivacy());
                }
                return _navigatePrivacyCommand;
            }
        }

        private void NavigateToPrivacy()
        {
            try
            {
                // Opens the privacy page through the redirector key. If that throws, the catch
                // opens a fixed privacy address with the default handler through Process.Start.
                SharedCommon.LaunchRedirector("hpprivacy");
            }
            catch
            {
                Process.Start("http://privacy.example/country/us/en/wwprivacy.html");
            }
        }

        /// <summary>
        /// Returns the two-letter Country value from the registry when valid, otherwise "US". A
        /// read failure is logged in debug mode and also falls back to "US".
        /// </summary>
        private string GetCountryCd()
        {
            string strCode = "US";

            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF");
                if (regKey != null)
                {
                    string strValue = (string)regKey.GetValue("Country", "");
                    // The value must be exactly two ASCII letters and is kept in the case read.
                    // For example "de" is accepted, while "USA" (length) and "U1" (digit) fall
                    // back to "US".
                    if (!string.IsNullOrEmpty(strValue) && strValue.Length == 2 && Regex.IsMatch(strValue, "^[A-Za-z]+$"))
                    {
                        strCode = strValue;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetCountryCd of ServiceCenterLocatorVM:" + Environment.NewLine + ex.ToString());
                }
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            return strCode;
        }

        /// <summary>
        /// Joins the codes of checked segments with ";", or returns "All" when there are no
        /// segments or none is checked.
        /// </summary>
        private string GetFilterValueCdgroup()
        {
            string filterValueCdgroup = "All";

            if (Segments != null && Segments.Count > 0)
            {
                StringBuilder strCdgroup = new StringBuilder();

                foreach (SegmentItemVM segment in Segments)
                {
                    if (segment.IsCheck)
                    {
                        strCdgroup.Append(segment.Code);
                        strCdgroup.Append(";");
                    }
                }

                // For checked codes A and B the builder holds "A;B;". Trim leaves the separators
                // alone, and Substring drops the final ";" to give "A;B".
                string resultgroup = strCdgroup.ToString().Trim();

                if (!string.IsNullOrEmpty(resultgroup))
                {
                    filterValueCdgroup = resultgroup.Substring(0, resultgroup.Length - 1);
                }

            }

            return filterValueCdgroup;
        }

        /// <summary>
        /// Unlike the other properties there is no equality check; every assignment stores the
        /// value and notifies.
        /// </summary>
        public GeneralTransform WinZoomInverse
        {
            get
            {
                return this._winZoomInverse;
            }
            set
            {
                this._winZoomInverse = value;
                base.OnPropertyChanged("WinZoomInverse");
            }
        }


        /// <summary>
        /// Also notifies on every assignment, with no equality check.
        /// </summary>
        public double InputFontSize
        {
            get
            {
                return this._inputFontSize;
            }
            set
            {
                this._inputFontSize = value;
                base.OnPropertyChanged("InputFontSize");
            }
        }

        private GeneralTransform _winZoomInverse;
        private double _inputFontSize;
    }
}
