/*
 * Drives a service center search. At construction it reads an optional request timeout from the
 * registry and then fetches the product segment filters from a web service on a background task.
 * SearchCommand later posts the location, the checked segments and product data to a second
 * endpoint. Both calls serialize a parameter object to JSON, post it with the shared timeout and
 * turn the JSON reply into bindable lists. The visibility flags (filter panel, result list, count,
 * error) and Nodata are shared state written by both calls from thread-pool threads, and the last
 * writer decides what the view shows. Search reads Segments, so the filters loaded earlier
 * determine the codes it sends.
 */
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using ContactTechnicalSupport.Model;
using ContactTechnicalSupport.CommonHelp;
using Microsoft.Win32;
using System.Windows.Media;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>
    /// Marks itself as the locator page and exposes all search state as notifying properties.
    /// </summary>
    public class SCLMapVM : ContactWindowBaseVM
    {
        /// <summary>
        /// Request timeout in milliseconds for both web calls: 10000 by default, or the registry
        /// TimeOut value in seconds × 1000, e.g. "30" gives 30000.
        /// </summary>
        int TimeoutForService = 10000;
        /// <summary>
        /// Suffixes appended to the base address from CCLSClient.GetWebServiceRUL for the two
        /// endpoints.
        /// </summary>
        static string strServiceCenterFilters = "/GetServiceCenterFilters";
        static string strServiceCenters = "/GetServiceCenters";

        RelayCommand _SearchCommand = null;
        List<SegmentItemVM> _Segments;
        List<ServiceCenterItemVM> _ServiceCenters;
        bool _IsErrorShow;
        string _CityOrZipCode;
        string _Nodata;
        bool _IsServiceCenterCountShow;
        string _ServiceCenterCount;
        string _WarningText;
        string _UnitDesc;
        string _FilterDesc;
        string _SupportLocation;
        int _Radius;
        bool _IsServiceCenterFilterShow;
        bool _IsServiceCenterListShow;
        RelayCommand _navigatePrivacyCommand;

        /// <summary>
        /// Map centre kept as plain public fields. Search overwrites them with the reply's
        /// coordinates, but no change notification is raised.
        /// </summary>
        public double InitialLat = 37.37028;
        public double InitialLng = -122.04056;

        #region Property
        private GeneralTransform _winZoomInverse = null;
        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public GeneralTransform WinZoomInverse
        {
            get
            {
                return _winZoomInverse;
            }
            set
            {
                _winZoomInverse = value;
                OnPropertyChanged("WinZoomInverse");
            }
        }
        private double _inputFontSize = 0;
        public double InputFontSize
        {
            get
            {
                return _inputFontSize;
            }
            set
            {
                _inputFontSize = value;
                OnPropertyChanged("InputFontSize");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The three flag fields are set directly without notification, while the count flag and
        /// count text go through their setters. Everything starts hidden or empty until the filter
        /// fetch changes it.
        /// </summary>
        public SCLMapVM()
        {
            _currentPageID = ContactPageID.SERVICE_CENTER_LOCATOR;
            SupportLocation = Location.CurrentLocation.CountryName;
            FilterDesc = localize.getResourceTranslation("ProdSegment");
            WarningText = localize.getResourceTranslation("WarningText");
            _IsServiceCenterListShow = false;
            _IsServiceCenterFilterShow = false;
            _IsErrorShow = false;
            IsServiceCenterCountShow = false;
            ServiceCenterCount = "";
            RegistryKey regKey = null;
            try
            {
                // TimeOut is read as a string. A missing, empty or non-numeric value keeps the
                // 10-second default, because the assignment runs only when TryParse succeeds.
                regKey = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "MellaDor" + @"\HPActiveSupport\HPSF" + @"\ContactOption");
                if (regKey != null)
                {
                    string serviceTimeOut = (string)regKey.GetValue("TimeOut", "");
                    int sTimeOut = 10;//default 10s
                    if (!string.IsNullOrEmpty(serviceTimeOut) && int.TryParse(serviceTimeOut, out sTimeOut))
                    {
                        TimeoutForService = sTimeOut * 1000;
                    }
                }
            }
            catch (Exception ex)
            {
                // A registry failure is logged only when debug logging is on and keeps the default
                // timeout; finally closes the key on every path.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in constructor of ServiceCenterLocatorVM:\r\n" + ex.ToString());
            }
            finally
            {
                if (regKey != null) regKey.Close();
            }
            // Fire-and-forget: the constructor returns before the filter request finishes, and
            // Segments stays null until the background call assigns it.
            GetServiceCenterFilters();
        }

        /// <summary>
        /// Nothing escapes the task, because RefreshServiceCenterFilters catches every exception
        /// itself.
        /// </summary>
        private async void GetServiceCenterFilters()
        {
            await Task.Run(() =>
            {
                RefreshServiceCenterFilters();
            });
        }

        private void RefreshServiceCenterFilters()
        {
            try
            {
                // JSON POST to the filter endpoint through the default proxy, using the shared
                // timeout.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CCLSClient.GetWebServiceRUL() + strServiceCenterFilters);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";
                request.Timeout = TimeoutForService;

                ServiceCenterFiltersParameters parameter = new ServiceCenterFiltersParameters();
                //UseCase
                parameter.UseCase = "HPSA8";
                //Language
                string language = SupportAssistantCommon.UILanguage;
                // Only the first two characters of the UI language are sent, e.g. "en-US" becomes
                // "en"; an empty language sends an empty string.
                parameter.Language = string.IsNullOrEmpty(language) ? "" : language.Substring(0, 2);
                //CountryCd
                parameter.CountryCd = GetCountryCd();
                //FilterCdGroup
                parameter.FilterCdGroup = "All";
                //ProductLine
                parameter.ProductLine = Product.GetProductLine();

                String parameterContent = JsonHelper.JsonSerializer<ServiceCenterFiltersParameters>(parameter);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get Service Center Filter request data:\r\n" + parameterContent);
                }
                // The whole UTF-8 body is written and the stream closed before GetResponse is
                // called.
                Stream reqStream = request.GetRequestStream();
                byte[] bParm = Encoding.UTF8.GetBytes(parameterContent);
                reqStream.Write(bParm, 0, bParm.Length);
                reqStream.Close();

                List<SegmentItemVM> fillterItems = new List<SegmentItemVM>();
                // The certificate validation scope wraps the response read, so the reply is
                // fetched and parsed while the scope is in effect.
                using (new IXVEVO.SupportFramework.ServiceManager.Utilities.ServerCertificateValidationScope(request))
                {
                    ServiceCenterFilters filters;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        filters = JsonHelper.JsonDeserialize<ServiceCenterFilters>(response.GetResponseStream());
                    }

                    if (filters != null && !string.IsNullOrEmpty(filters.unitDesc))
                    {
                        // UnitDesc is replaced only when the reply carries one; otherwise the
                        // previous value stays.
                        UnitDesc = filters.unitDesc;
                    }

                    if (filters != null && filters.filters != null && filters.filters.Count > 0)
                    {
                        // The label changes only when the reply has exactly one filter group with
                        // a description. With several groups, the translated default from the
                        // constructor remains.
                        if (filters.filters.Count == 1 && !string.IsNullOrEmpty(filters.filters[0].filterDesc))
                        {
                            FilterDesc = filters.filters[0].filterDesc;
                        }

                        // Values from all groups are flattened into one list, each keeping the
                        // server's preselection; which group a value came from is not kept.
                        foreach (Filter f in filters.filters)
                        {
                            if (f.values != null && f.values.Count > 0)
                            {
                                foreach (FilterValue fv in f.values)
                                {
                                    fillterItems.Add(new SegmentItemVM(fv.valueCd, fv.valueDesc, fv.preSelected));
                                }
                            }
                        }
                    }

                    // A null reply or a non-empty errorDesc switches to the error panel, showing
                    // errorDesc when there is one and the generic text otherwise.
                    if (filters == null || (filters != null && !string.IsNullOrEmpty(filters.errorDesc)))
                    {
                        IsServiceCenterFilterShow = false;
                        IsServiceCenterListShow = false;
                        IsErrorShow = true;
                        Nodata = filters == null ? localize.getResourceTranslation("CON_Exception_title") : filters.errorDesc;
                    }
                }

                // This runs after the error branch. Whenever any values were parsed, the filter
                // panel is shown again, so a reply with both errorDesc and values ends with the
                // filter panel and the error panel both visible. The list is assigned even when it
                // is empty.
                Segments = fillterItems;
                if (Segments.Count > 0)
                {
                    IsServiceCenterFilterShow = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in building, sending or parsing hides both panels and shows the
                // generic exception text; Segments keeps whatever it held before.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CTS RefreshServiceCenterFilters Exception:\r\n" + ex.ToString());
                }
                IsServiceCenterFilterShow = false;
                IsServiceCenterListShow = false;
                IsErrorShow = true;
                Nodata = localize.getResourceTranslation("CON_Exception_title");
            }
        }

        //Commands
        public RelayCommand SearchCommand
        {
            get
            {
                if (_SearchCommand == null)
                {
                    // Created on first read and reused; each execution starts a new background
                    // search.
                    _SearchCommand = new RelayCommand(RunSearch);
                }
                return _SearchCommand;
            }
        }

        /// <summary>
        /// Returns to the command at once; Search catches its own exceptions.
        /// </summary>
        private async void RunSearch(object obj)
        {
            await Task.Run(() =>
            {
                Search();
            });
        }

        private void Search()
        {
            try
            {
                // Certificate validation here is a per-request callback that creates a new
                // ServerCertificateValidationScope for each check, unlike the using scope around
                // the filter call.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CCLSClient.GetWebServiceRUL() + strServiceCenters);
                //validate the service's SSL certificate
                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return new ServerCertificateValidationScope().ValidateSSLCertificate(sender, certificate, chain, sslPolicyErrors);
                    };
                request.Proxy = WebRequest.DefaultWebProxy;
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";
                request.Timeout = TimeoutForService;

                // DateTime is local time with hours and minutes joined by a hyphen after a literal
                // T, formatted with en-US culture so it does not follow the user's locale.
                ServiceCentersParameters parameter = new ServiceCentersParameters();
                //usecase
                parameter.UseCase = "HPSA8";
                //datetime
                parameter.DateTime = DateTime.Now.ToString("yyyy-MM-ddTHH-mm", CultureInfo.GetCultureInfo("en-US"));
                //offset
                TimeSpan utcOffset = TimeZoneInfo.Local.BaseUtcOffset;
                // The offset is the base offset plus one hour while the local zone is in daylight
                // time. For example, base -5:00 in daylight time gives hours -4 and "-0400", where
                // the minus comes from the D2 format; base +5:30 gives "0530", which becomes
                // "+0530".
                int hours = utcOffset.Hours;
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    hours = utcOffset.Hours + 1;
                }
                parameter.Offset = string.Format("{0:D2}{1:D2}", hours, Math.Abs(utcOffset.Minutes));
                // Zero and positive hours get an explicit plus sign, e.g. "+0000".
                if (hours > 0 || hours == 0)
                {
                    parameter.Offset = "+" + parameter.Offset;
                }
                //countrycd
                parameter.CountryCd = GetCountryCd();
                //Language
                string language = SupportAssistantCommon.UILanguage;
                // Same two-letter language rule as the filter request.
                parameter.Language = string.IsNullOrEmpty(language) ? "" : language.Substring(0, 2);
                //zipCdOrCity
                parameter.Address = CityOrZipCode;
                //filterValuecdgroup
                parameter.FilterValueCdgroup = GetFilterValueCdgroup();
                //productline
                parameter.ProductLine = Product.GetProductLine();
                //nameoid
                int nameOid;
                // The product name OID is sent only when it parses as an int; otherwise the
                // property keeps its default.
                if (int.TryParse(Product.GetProductNameOid(), out nameOid))
                {
                    parameter.ProductNameOID = nameOid;
                }
                //radius
                if (Radius > 0)
                {
                    // Only a positive radius is sent; zero or a negative value leaves the
                    // parameter at its default.
                    parameter.Radius = Radius;
                }

                String parameterContent = JsonHelper.JsonSerializer<ServiceCentersParameters>(parameter);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get Service Center request data:\r\n" + parameterContent);
                }
                Stream reqStream = request.GetRequestStream();
                byte[] bParm = Encoding.UTF8.GetBytes(parameterContent);
                reqStream.Write(bParm, 0, bParm.Length);
                reqStream.Close();

                ServiceCenters serviceCenters;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    serviceCenters = JsonHelper.JsonDeserialize<ServiceCenters>(response.GetResponseStream());
                }
                // Results are mapped only when the reply has at least one center.
                if (serviceCenters != null && serviceCenters.serviceCenters != null && serviceCenters.serviceCenters.Count > 0)
                {
                    List<ServiceCenterItemVM> serviceCenterInfos = new List<ServiceCenterItemVM>();
                    // Letters label the centers in order, and i % 26 wraps them, so the 27th
                    // center is labelled A again.
                    string output = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    for (int i = 0; i < serviceCenters.serviceCenters.Count; i++)
                    {
                        ServiceCenter serviceCenter = serviceCenters.serviceCenters[i];
                        ServiceCenterItemVM vm = new ServiceCenterItemVM();
                        // Name and street lines fall back to translated placeholders, note, city
                        // and state to fixed English sentences, and the other text fields to empty
                        // strings. Every field except note has embedded newlines removed.
                        vm.name = string.IsNullOrEmpty(serviceCenter.name) ? localize.getResourceTranslation("NoNameForSite") : serviceCenter.name.Replace("\n", "");
                        vm.note = string.IsNullOrEmpty(serviceCenter.note) ? "No Note for this site." : serviceCenter.note;
                        vm.street1 = string.IsNullOrEmpty(serviceCenter.street1) ? localize.getResourceTranslation("NoStreetForSite") : serviceCenter.street1.Replace("\n", "");
                        vm.street2 = string.IsNullOrEmpty(serviceCenter.street2) ? localize.getResourceTranslation("NoStreetForSite") : serviceCenter.street2.Replace("\n", "");
                        vm.city = string.IsNullOrEmpty(serviceCenter.city) ? "No city information for this site." : serviceCenter.city.Replace("\n", "");
                        vm.zipCd = string.IsNullOrEmpty(serviceCenter.zipCd) ? "" : serviceCenter.zipCd.Replace("\n", "");
                        // Each IsShow flag is true exactly when its field is non-empty after the
                        // fallback, so empty zip, phone, web, email or hours rows are hidden.
                        vm.IsShowZip = string.IsNullOrEmpty(vm.zipCd) ? false : true;
                        vm.state = string.IsNullOrEmpty(serviceCenter.state) ? "No state information for this site." : serviceCenter.state.Replace("\n", "");
                        vm.countryCd = string.IsNullOrEmpty(serviceCenter.countryCd) ? "" : serviceCenter.countryCd.Replace("\n", "");
                        vm.country = string.IsNullOrEmpty(serviceCenter.country) ? "" : serviceCenter.country.Replace("\n", "");
                        vm.latitude = serviceCenter.latitude;
                        vm.longitude = serviceCenter.longitude;
                        // Two decimals with at least one integer digit, e.g. 3.456 gives "3.46"
                        // and 0.5 gives "0.50".
                        vm.distance = serviceCenter.distance.ToString("#0.00");
                        vm.phone = string.IsNullOrEmpty(serviceCenter.phone) ? "" : serviceCenter.phone.Replace("\n", "");
                        vm.IsShowPhone = string.IsNullOrEmpty(vm.phone) ? false : true;
                        vm.url = string.IsNullOrEmpty(serviceCenter.url) ? "" : serviceCenter.url.Replace("\n", "");
                        vm.IsShowWebSite = string.IsNullOrEmpty(vm.url) ? false : true;
                        vm.email = string.IsNullOrEmpty(serviceCenter.email) ? "" : serviceCenter.email.Replace("\n", "");
                        vm.IsShowEmail = string.IsNullOrEmpty(vm.email) ? false : true;
                        vm.whDesc = string.IsNullOrEmpty(serviceCenter.whDesc) ? "" : serviceCenter.whDesc.Replace("\n", "");
                        vm.IsShowWorkingHour = string.IsNullOrEmpty(vm.whDesc) ? false : true;
                        // Every item carries the reply's unit description prefixed with a space.
                        vm.unit = " " + serviceCenters.unitDesc;
                        vm.index = output[i % output.Length].ToString();
                        serviceCenterInfos.Add(vm);
                    }
                    ServiceCenters = serviceCenterInfos;
                    // The map centre comes from the reply as a whole, not from any one center.
                    InitialLat = serviceCenters.latitude;
                    InitialLng = serviceCenters.longitude;

                    IsServiceCenterListShow = true;
                    IsErrorShow = false;
                    IsServiceCenterCountShow = true;
                    // The count shown is the number of centers in this reply.
                    ServiceCenterCount = serviceCenters.serviceCenters.Count.ToString();
                }
                // This also runs after a successful fill. A non-empty errorDesc in the same reply
                // overrides the list that was just shown. An empty center list also shows the
                // error panel instead of the previous results.
                if (serviceCenters == null || (serviceCenters != null && (serviceCenters.serviceCenters == null || serviceCenters.serviceCenters.Count == 0 || (serviceCenters != null && !string.IsNullOrEmpty(serviceCenters.errorDesc)))))
                {
                    // Uses the reply's errorDesc when there is one, otherwise the generic
                    // exception text, e.g. for an empty list with no errorDesc. ServiceCenters is
                    // not cleared here; it is only hidden.
                    Nodata = (serviceCenters == null || string.IsNullOrEmpty(serviceCenters.errorDesc)) ? localize.getResourceTranslation("CON_Exception_title") : serviceCenters.errorDesc;
                    IsServiceCenterListShow = false;
                    IsErrorShow = true;
                    IsServiceCenterCountShow = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout, an HTTP error or a parse error, shows the
                // generic message and hides the list and count. The previous ServiceCenters list
                // and map centre are left as they were.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CTS Search Exception:\r\n" + ex.ToString());
                }
                Nodata = localize.getResourceTranslation("CON_Exception_title");
                IsServiceCenterListShow = false;
                IsErrorShow = true;
                IsServiceCenterCountShow = false;
            }
        }

        /// <summary>
        /// Like every setter in this class, it raises PropertyChanged on each assignment, even when
        /// the same reference is assigned again.
        /// </summary>
        public List<SegmentItemVM> Segments
        {
            get
            {
                return _Segments;
            }
            set
            {
                if (_Segments != value)
                {
                    _Segments = value;
                }
                OnPropertyChanged("Segments");
            }
        }

        public List<ServiceCenterItemVM> ServiceCenters
        {
            get
            {
                return _ServiceCenters;
            }
            set
            {
                if (_ServiceCenters != value)
                {
                    _ServiceCenters = value;
                }
                OnPropertyChanged("ServiceCenters");
            }
        }

        /// <summary>
        /// Written from the background tasks, so its notification is raised on a thread-pool
        /// thread.
        /// </summary>
        public bool IsErrorShow
        {
            get
            {
                return _IsErrorShow;
            }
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
        /// Sent unchanged as the Address of the next search; an empty or null value is not checked
        /// here.
        /// </summary>
        public string CityOrZipCode
        {
            get
            {
                return _CityOrZipCode;
            }
            set
            {
                if (_CityOrZipCode != value)
                {
                    _CityOrZipCode = value;
                }
                OnPropertyChanged("CityOrZipCode");
            }
        }

        public string Nodata
        {
            get
            {
                return _Nodata;
            }
            set
            {
                if (_Nodata != value)
                {
                    _Nodata = value;
                }
                OnPropertyChanged("Nodata");
            }
        }

        public bool IsServiceCenterCountShow
        {
            get
            {
                return _IsServiceCenterCountShow;
            }
            set
            {
                if (_IsServiceCenterCountShow != value)
                {
                    _IsServiceCenterCountShow = value;
                }
                OnPropertyChanged("IsServiceCenterCountShow");
            }
        }

        public string ServiceCenterCount
        {
            get
            {
                return _ServiceCenterCount;
            }
            set
            {
                if (_ServiceCenterCount != value)
                {
                    _ServiceCenterCount = value;
                }
                OnPropertyChanged("ServiceCenterCount");
            }
        }

        public string WarningText
        {
            get
            {
                return _WarningText;
            }
            set
            {
                if (_WarningText != value)
                {
                    _WarningText = value;
                }
                OnPropertyChanged("WarningText");
            }
        }

        public string UnitDesc
        {
            get
            {
                return _UnitDesc;
            }
            set
            {
                if (_UnitDesc != value)
                {
                    _UnitDesc = value;
                }
                OnPropertyChanged("UnitDesc");
            }
        }

        public string FilterDesc
        {
            get
            {
                return _FilterDesc;
            }
            set
            {
                if (_FilterDesc != value)
                {
                    _FilterDesc = value;
                }
                OnPropertyChanged("FilterDesc");
            }
        }

        public string SupportLocation
        {
            get
            {
                return _SupportLocation;
            }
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
        /// Read by Search, which includes it in the request only when it is positive.
        /// </summary>
        public int Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                }
                OnPropertyChanged("Radius");
            }
        }

        public bool IsServiceCenterFilterShow
        {
            get
            {
                return _IsServiceCenterFilterShow;
            }
            set
            {
                if (_IsServiceCenterFilterShow != value)
                {
                    _IsServiceCenterFilterShow = value;
                }
                OnPropertyChanged("IsServiceCenterFilterShow");
            }
        }

        public bool IsServiceCenterListShow
        {
            get
            {
                return _IsServiceCenterListShow;
            }
            set
            {
                if (_IsServiceCenterListShow != value)
                {
                    _IsServiceCenterListShow = value;
                }
                OnPropertyChanged("IsServiceCenterListShow");
            }
        }

        /// <summary>
        /// Created on first read and reused; it runs NavigateToPrivacy.
        /// </summary>
        public RelayCommand NavigatePrivacyCommand
        {
            get
            {
                if (_navigatePrivacyCommand == null)
                {
                    _navigatePrivacyCommand = new RelayCommand(
                        (param) =>
                        {
                            this.NavigateToPrivacy();
                        }
                        );
                }
                return _navigatePrivacyCommand;
            }
        }
        #endregion

        #region private function
        /// <summary>
        /// Opens the privacy page through the shared redirector. If that throws, the fallback
        /// address is opened with the default handler, and an exception from that call propagates
        /// to the caller.
        /// </summary>
        private void NavigateToPrivacy()
        {
            try
            {
                IXVEVO.SupportFramework.Common.AppProperties.SharedCommon.LaunchRedirector("hpprivacy");
            }
            catch
            {
                Process.Start("http://welcome.example/country/us/en/wwprivacy.html");
            }
        }

        //Get CountryCd from registry table HKLM\Software\MellaDor\HPActiveSupport\hpsf
        private string GetCountryCd()
        {
            // Stays "US" unless the registry Country value is exactly two ASCII letters. The value
            // keeps its case, e.g. "gb" is sent as "gb", while "GBR" or "G1" gives "US". Both
            // request builders call this each time, so a changed value is picked up on the next
            // request.
            string countryCode = "US";
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "MellaDor" + @"\HPActiveSupport\HPSF");
                if (regKey != null)
                {
                    string country = (string)regKey.GetValue("Country", "");
                    if (!string.IsNullOrEmpty(country) && country.Length == 2 && Regex.IsMatch(country, @"^[A-Za-z]+$"))
                    {
                        countryCode = country;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetCountryCd of ServiceCenterLocatorVM:\r\n" + ex.ToString());
            }
            finally
            {
                if (regKey != null) regKey.Close();
            }
            return countryCode;
        }

        /// <summary>
        /// Joins the codes of checked segments with semicolons and drops the final one, e.g.
        /// checked A and C give "A;C;" and then "A;C". With no segments loaded, or none checked,
        /// the result is "All".
        /// </summary>
        private string GetFilterValueCdgroup()
        {
            string filterValuecdgroup = "All";
            if (Segments != null && Segments.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (SegmentItemVM seg in Segments)
                {
                    if (seg.IsCheck)
                    {
                        sb.Append(seg.Code);
                        sb.Append(";");
                    }
                }
                string strFilter = sb.ToString().Trim();
                if (!string.IsNullOrEmpty(strFilter))
                {
                    filterValuecdgroup = strFilter.Substring(0, strFilter.Length - 1);
                }
            }
            return filterValuecdgroup;
        }
        #endregion
    }

    /// <summary>
    /// One selectable filter value; GetFilterValueCdgroup reads its Code and IsCheck at search
    /// time.
    /// </summary>
    public class SegmentItemVM : ViewModelBase
    {
        private string _code;
        private string _value;
        bool _IsCheck;

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                if (_code != value)
                {
                    _code = value;
                }
                OnPropertyChanged("Code");
            }
        }
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                }
                OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Fields are set directly, so construction raises no notifications. Any non-zero
        /// preSelect, e.g. 1 or -1, starts the item checked; 0 leaves it unchecked.
        /// </summary>
        public SegmentItemVM(string code, string value, int preSelect)
        {
            _code = code;
            _value = value;
            _IsCheck = preSelect != 0;
        }

        /// <summary>
        /// Read only when a search is built, so toggling it sends nothing until the next search.
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return _IsCheck;
            }
            set
            {
                if (_IsCheck != value)
                {
                    _IsCheck = value;
                }
                OnPropertyChanged("IsCheck");
            }
        }
    }
}
