/*
 * Holds one contact option's display text, schedule data and launch command, and decides whether
 * the option is currently open. InWorkingHours first checks the remaining open time counted from
 * CCLSQueryTime. Otherwise it evaluates WorkingHoursGroup in the support center's time zone, taken
 * from Zone, and then removes the dates listed in ExclusionsGroup. Run opens a web URL or starts a
 * local executable, and CompareTo orders options by the numeric Sort value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using IXVEVO.SupportFramework.Common;
using AppProperties = IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Config;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.HPSFReporting.AppExceptionReporting;
using System.Globalization;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>
    /// Implementing IComparable lets a List&lt;ContactOption&gt;.Sort order options through
    /// CompareTo.
    /// </summary>
    [Serializable]
    public class ContactOption : IComparable
    {
        private string _serviceName; // Also are called Label
        private string _countryCode;
        private string _displayName; // Value
        private string _time;
        private string _zone;
        private string _description;
        private string _description2;
        private string _expiration;
        private string _phones;
        private string _command;
        private bool _internet;
        private string _type;
        private string _queue;

        private string _raServiceURL;
        private string _path;

        private string _iconLocation;
        private string _discFileLocation;
        private string _sessionTimeout;
        private string _section;
        private string _sort;
        private string _languageCd;
        private string _languageName;

        private bool _caseOptional;

        private string _supersede;

        private string _searchGroup;

        /// <summary>
        /// Schedule text read by IsInsideWorkingHours. It holds ';'-separated entries, each a month
        /// range, a weekday range and an hhmm-hhmm span separated by commas.
        /// </summary>
        private string _workingHoursGroup;
        /// <summary>
        /// ';'-separated "M/D" or "M/D,year" dates on which an otherwise open schedule counts as
        /// closed.
        /// </summary>
        private string _exclusionsGroup;

        /// <summary>
        /// Minutes the service stays open after CCLSQueryTime. A value of 1440 counts as always
        /// open.
        /// </summary>
        private int _remainingOpenTime;
        /// <summary>
        /// HasRemainingOpenTime treats DateTime.MinValue here as meaning no recorded query time.
        /// </summary>
        private DateTime _cclsQueryTime;

        public ContactOption()
        {
            DateTime minValue = DateTime.MinValue;
            _cclsQueryTime = minValue.ToUniversalTime();
        }
        
        public string searchGroup
        {
            get
            {
                return _searchGroup;
            }
            set
            {
                _searchGroup = value;
            }
        }

        public string Expiration
        {
            get
            {
                return _expiration;
            }

            set
            {
                _expiration = value;
            }
        }

        /// <summary>
        /// Service name. For example, Email, Priority Chat, Phone, Local Chat.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return _serviceName;
            }
            set
            {
                _serviceName = value;
            }
        }

        /// <summary>
        /// Country code.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return _countryCode;
            }
            set
            {
                _countryCode = value;
            }
        }

        /// <summary>
        /// It is the string to announce to user.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Business times when the service is active, can be empty when the service offer 24/7. For example:
        /// May-Dec,Mon-Thu,170230-235500
        /// Sep-Aug, 1-5,190000-240000 2-5,000000-030000
        /// </summary>
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// Time zone in GMT format. For example: 
        /// GMT-0500 America/New_York
        /// GMT+0100 Europe/Berlin
        /// </summary>
        public string Zone
        {
            get
            {
                return _zone;
            }
            set
            {
                _zone = value;
            }
        }

        /// <summary>
        /// The time announcement text appended in DisplayName when the service is closed. For example:
        /// (14:00-23:00 MON - FRI (GMT-07:00))
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// The time announcement text appended in DisplayName when the service is active. For example:
        /// 7AM - 7PM MON - FRI (GMT)
        /// </summary>
        public string Description2
        {
            get
            {
                return _description2;
            }
            set
            {
                _description2 = value;
            }
        }

        /// <summary>
        /// A string, can be empty and no length limitation. When not empty, append it at the end of DisplayName for notice. For example:
        /// *Please note that due to technical issues telephone support is not available at this time.*
        /// </summary>
        public string Phones
        {
            get
            {
                return _phones;
            }
            set
            {
                _phones = value;
            }
        }

        /// <summary>
        /// The command is a web URL when it begins with "http" or "www" letters. The URL is opened when users click the service. When the command is not a web URL, an executable file is called with the command in the Resources folder or the folder given by Path. For example:
        /// Default command is "KChat.exe"
        /// </summary>
        public string Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
            }
        }

        /// <summary>
        /// Value of 1 indicates communication through chat or web form. Value of 0 indicates traditional telephony.
        /// </summary>

        public bool Internet
        {
            get
            {
                return _internet;
            }
            set
            {
                _internet = value;
            }
        }

        /// <summary>
        /// 1 - Phone 1 Local View 2 - Chat / Priority Chat
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// A queue is the ID of the contact option.
        /// </summary>
        public string Queue
        {                
            get
            {
                return _queue;
            }
            set
            {
                _queue = value;
            }
        }

        public string RAServiceURL
        {
            get
            {
                return _raServiceURL;
            }
            set
            {
                _raServiceURL = value;
            }
        }

        /// <summary>
        /// The executable path to launch the service. When empty, the Resources folder is used. For example:
        /// WelcomePath
        /// RepositoryPath
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        public string IconLocation
        {
            get
            {
                return _iconLocation;
            }
            set
            {
                _iconLocation = value;
            }
        }

        public string DiscFileLocation
        {
            get
            {
                return _discFileLocation;
            }
            set
            {
                _discFileLocation = value;
            }
        }

        /// <summary>
        /// True when the service has remaining open time or is inside its working hours.
        /// </summary>
        public bool InWorkingHours
        {
            get
            {
                return ServiceIsOpen();
            }
        }

        public string SessionTimeout
        {
            get
            {
                return _sessionTimeout;
            }
            set
            {
                _sessionTimeout = value;
            }
        }

        public string Section
        {
            get
            {
                return _section;
            }
            set
            {
                _section = value;
            }
        }

        /// <summary>
        /// Numeric text. CompareTo converts it with Convert.ToInt32, so it must parse as an integer
        /// or be null, which counts as 0.
        /// </summary>
        public string Sort
        {
            get
            {
                return _sort;
            }
            set
            {
                _sort = value;
            }
        }

        public string LanguageCode
        {
            get
            {
                return _languageCd;
            }
            set
            {
                _languageCd = value;
            }
        }

        public string LanguageName
        {
            get
            {
                return _languageName;
            }
            set
            {
                _languageName = value;
            }
        }

        public bool CaseOptional
        {
            get
            {
                return _caseOptional;
            }
            set
            {
                _caseOptional = value;
            }
        }

        public string Supersede
        {
            get
            {
                return _supersede;
            }
            set
            {
                _supersede = value;
            }
        }

        public string WorkingHoursGroup
        {
            get
            {
                return _workingHoursGroup;
            }
            set
            {
                _workingHoursGroup = value;
            }
        }

        public string ExclusionsGroup
        {
            get
            {
                return _exclusionsGroup;
            }
            set
            {
                _exclusionsGroup = value;
            }
        }

        public int RemainingOpenTime
        {
            get
            {
                return _remainingOpenTime;
            }
            set
            {
                _remainingOpenTime = value;
            }
        }

        public DateTime CCLSQueryTime
        {
            get
            {
                return _cclsQueryTime;
            }
            set
            {
                _cclsQueryTime = value;
            }
        }

        /// <summary>
        /// Start command. If the command string begin with "http" or "www", the command is opened as a URL. Otherwise parse it to an executable filename and its parameters. Default execute path is MainAppPath/Resources. Accept a Path property as executing path.
        /// </summary>
        public void Run()
        {
            // There is nothing to run when the command is null or empty.
            if (string.IsNullOrEmpty(_command))
            {
                return;
            }

            try
            {
                if (_command.ToLower().StartsWith("http") || _command.ToLower().StartsWith("www"))
                {
                    string command = _command;
                    if (_command.ToLower().StartsWith("www"))
                    {
                        command = "http://" + command;
                    }

                    Uri commandUri;
                    // Only absolute http or https URIs are opened. A command starting with "http"
                    // that does not parse, or one with another scheme, is logged and ignored.
                    if (!Uri.TryCreate(command, UriKind.Absolute, out commandUri)
                        || (commandUri.Scheme != Uri.UriSchemeHttp && commandUri.Scheme != Uri.UriSchemeHttps))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Contact] [ContactOption] [Run] Command is not a web URL: " + _command);
                        }
                        return;
                    }
                    // The normalized AbsoluteUri is what gets passed to Process.Start.
                    Process.Start(commandUri.AbsoluteUri);
                }
                else
                {
                    string cPath = null;
                    // Without a Path, the executable is looked up in the Resources folder under
                    // MainAppPath. MainAppPath is concatenated directly, so it must end with a
                    // separator.
                    if (string.IsNullOrEmpty(_path))
                    {
                        cPath = AppProperties.SupportAssistantCommon.MainAppPath + "Resources\\" + Configuration.GetExecutableName(_command);
                    }
                    else
                    {
                        cPath = Configuration.GetExecutablePath(_path) + Configuration.GetExecutableName(_command);
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [ContactOption] [Run] Commond: " + _command);
                    }

                    // Configuration helpers take both the executable name and its arguments from
                    // Command, and VerifyRun receives all the arguments as one array element.
                    Validation.VerifyRun(cPath, new string[] { Configuration.GetExecutableArguments(_command) });
                }
            }
            catch (Exception e)
            {
                // Any failure while launching, including from Process.Start or VerifyRun, is
                // reported as an ErrorStop exception instead of reaching the caller.
                HPSFException hpsfException = new HPSFException(HPSFException.SeverityLevel.ErrorStop, HPSFException.ExceptionType.Errors, e);
                hpsfException.ReportExceptionData();
            }
        }

        /// <summary>
        /// Compares Sort values as integers, so "9" comes before "10" although as text it would
        /// not. A null Sort counts as 0 and a non-numeric one throws FormatException. Any object
        /// that is not a ContactOption, including null, throws NotImplementedException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ContactOption)
            {
                ContactOption otherObj = obj as ContactOption;

                int sortValue1 = Convert.ToInt32(this.Sort);
                int sortValue2 = Convert.ToInt32(otherObj.Sort);

                return sortValue1.CompareTo(sortValue2);
            }
            else
                throw new NotImplementedException("obj is not a ContactOption");
        }

        /// <summary>
        /// The remaining open time is checked first, and the weekly schedule is evaluated only when
        /// that check gives false.
        /// </summary>
        private bool ServiceIsOpen()
        {
            if (HasRemainingOpenTime())
            {
                return true;
            }

            if (IsInsideWorkingHours())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when WorkingHoursGroup is empty, and also when parsing the schedule or the
        /// exclusions throws, so malformed data counts as open. Otherwise being open needs one
        /// entry whose month, weekday and time span all contain the support center's current time,
        /// with no exclusion matching today.
        /// </summary>
        private bool IsInsideWorkingHours()
        {
            try
            {
                if (string.IsNullOrEmpty(_workingHoursGroup))
                {
                    return true;
                }

                bool isInWorkingHours = false;
                // Get support center local datetime by time zone
                DateTime datetime = GetSupportCenterTime();

                string[] workingHours = _workingHoursGroup.Split(new char[] { ';' });
                foreach (string str in workingHours)
                {
                    // Each entry needs at least three comma fields, for example
                    // "1-12,1-5,0800-1700". At 09:30 on a Wednesday in March, month 3 is in 1-12,
                    // weekday 3 is in 1-5 and 09:30 is in the span, so the loop stops with true.
                    // An entry with fewer fields throws and ends in the catch.
                    string[] workingRange = str.Trim().Split(new char[] { ',' });
                    string rangeOfMonth = workingRange[0];
                    string rangeOfDayOfWeek = workingRange[1];
                    string workingHoursOfDay = workingRange[2];

                    // current time is in month range
                    bool isInMonth = IsInRange(rangeOfMonth, datetime.Month);
                    // current time is in day of week range
                    bool isInDayOfWeek = IsInRange(rangeOfDayOfWeek, CurrentDayOfWeekMap(datetime.DayOfWeek));
                    // current time is in time span range
                    bool isInTimeSpan = CheckDatetime(workingHoursOfDay, datetime);

                    if (isInMonth && isInDayOfWeek && isInTimeSpan)
                    {
                        isInWorkingHours = true;
                        break;
                    }
                }

                if (isInWorkingHours)
                {
                    // Return true when exclusionsGroup is empty.
                    if (string.IsNullOrEmpty(_exclusionsGroup))
                    {
                        return true;
                    }

                    // Exclusions can only turn an open result off. "12/25" closes that day in
                    // every year, while "12/25" followed by a year closes it only in that year,
                    // because the year defaults to 0, meaning any year.
                    string[] lstExclusions = _exclusionsGroup.Split(new char[] { ';' });
                    foreach (string strExclusions in lstExclusions)
                    {
                        string[] datesOfExclusion = strExclusions.Split(new char[] { ',' });
                        int year = 0;
                        if (1 < datesOfExclusion.Length)
                        {
                            year = Convert.ToInt32(datesOfExclusion[1]);
                        }
                        string[] dayOfExclusion = datesOfExclusion[0].Split(new char[] { '/' });
                        int month = Convert.ToInt32(dayOfExclusion[0]);
                        int day = Convert.ToInt32(dayOfExclusion[1]);
                        // Month and day are compared against support-center time, not machine
                        // local time.
                        if (month == datetime.Month && day == datetime.Day)
                        {
                            if (year == 0)
                            {
                                isInWorkingHours = false;
                            }
                            else if (year == datetime.Year)
                            {
                                isInWorkingHours = false;
                            }
                        }
                    }
                }

                return isInWorkingHours;
            }
            catch (Exception)
            {
            }

            // Reached only through the catch.
            return true;
        }

        /// <summary>
        /// Returns true when a query time is recorded and one of these holds: Time is empty, the
        /// remaining time is 1440 minutes (24 hours), or local time is still before query time plus
        /// the remaining minutes. For example, a query at 10:00 with 90 minutes remaining stays
        /// open until 11:30.
        /// </summary>
        private bool HasRemainingOpenTime()
        {
            if (_cclsQueryTime == DateTime.MinValue)
            {
                return false;
            }

            if (string.IsNullOrEmpty(_time))
            {
                return true;
            }

            if (_remainingOpenTime == 1440)
            {
                return true;
            }

            // A remaining time of 0 or less puts the expiry at or before the query time, so the
            // option counts as closed.
            DateTime ctbTimeOfexpire = _cclsQueryTime.AddMinutes((double)_remainingOpenTime);
            if (DateTime.Now < ctbTimeOfexpire)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the first word of Zone, after any "GMT" prefix, with its last four characters as
        /// hhmm and a leading '-' as west of UTC. "-0530"
        /// gives UTC minus 5h30m. Any parse failure falls back to machine local time.
        /// </summary>
        private DateTime GetSupportCenterTime()
        {
            // Fallback used when Zone is empty or fails to parse: the machine's local time.
            DateTime supportCenterTime = Convert.ToDateTime(System.DateTime.Now, new CultureInfo("en-US"));

            try
            {
                DateTime localUtcDateTime = Convert.ToDateTime(System.DateTime.UtcNow, new CultureInfo("en-US"));
                if (!string.IsNullOrEmpty(_zone))
                {
                    // For example, "GMT+0100 Europe/Berlin" keeps "GMT+0100", drops the prefix to
                    // get "+0100" and gives UTC plus one hour. A Zone without the prefix is read
                    // the same way.
                    string offset = _zone.Trim().Split(new char[] { ' ' })[0];
                    if (offset.StartsWith("GMT", StringComparison.OrdinalIgnoreCase))
                    {
                        offset = offset.Substring(3);
                    }
                    // An offset shorter than four characters makes Substring throw, which falls
                    // back to local time.
                    int hour = Convert.ToInt32(offset.Substring(offset.Length - 4, 2));
                    int minute = Convert.ToInt32(offset.Substring(offset.Length - 2, 2));
                    if (offset.Substring(0, 1) == "-")
                    {
                        hour = 0 - hour;
                        minute = 0 - minute;
                    }
                    supportCenterTime = localUtcDateTime.AddHours(hour);
                    supportCenterTime = supportCenterTime.AddMinutes(minute);

                    return supportCenterTime;
                }
            }
            catch (Exception)
            {
                // ignore the exceptoin and return local datetime
            }

            return supportCenterTime;
        }

        /// <summary>
        /// Maps Monday to 1 through Sunday to 7, so a weekday range such as "1-5" means Monday to
        /// Friday. The default case is never reached, because DayOfWeek has no other values.
        /// </summary>
        private int CurrentDayOfWeekMap(DayOfWeek dayofWeek)
        {
            switch (dayofWeek)
            {
                case DayOfWeek.Sunday:
                    return 7;
                case DayOfWeek.Monday:
                    return 1;
                case DayOfWeek.Tuesday:
                    return 2;
                case DayOfWeek.Wednesday:
                    return 3;
                case DayOfWeek.Thursday:
                    return 4;
                case DayOfWeek.Friday:
                    return 5;
                case DayOfWeek.Saturday:
                    return 6;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Items are separated by spaces, each a single number or an inclusive start-end pair, so
        /// "1-5 7" matches 1 through 5 and also 7. Non-numeric text throws FormatException to the
        /// caller, which treats the option as open.
        /// </summary>
        private bool IsInRange(string ranges, int compareNumber)
        {
            string[] subRanges = ranges.Split(new char[] { ' ' });
            foreach (string subRange in subRanges)
            {
                string[] startEnd = subRange.Split(new char[] { '-' });
                if (startEnd.Length == 1)
                {
                    int num = Convert.ToInt32(startEnd[0]);
                    if (compareNumber == num)
                    {
                        return true;
                    }
                }
                else
                {
                    int start = Convert.ToInt32(startEnd[0]);
                    int end = Convert.ToInt32(startEnd[1]);
                    if (start <= compareNumber && compareNumber <= end)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads "hhmm-hhmm" using only the first four characters of each side, so "170230" is read
        /// as 17:02. Both ends are inclusive and the span is built on the current date, so an end
        /// earlier than the start never matches and an overnight span needs two entries. Any parse
        /// error returns false, leaving the other entries a chance to match.
        /// </summary>
        private bool CheckDatetime(string workingHoursOfDay, DateTime currentTime)
        {
            try
            {
                if (string.IsNullOrEmpty(workingHoursOfDay))
                {
                    return false;
                }

                string[] startEnd = workingHoursOfDay.Split(new char[] { '-' });
                if (startEnd.Length <= 1)
                {
                    return false;
                }

                int hh = Convert.ToInt32(startEnd[0].Substring(0, 2));
                int mm = Convert.ToInt32(startEnd[0].Substring(2, 2));
                DateTime start = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, hh, mm, 0);

                // 24:00:00 == 00:00:00 (next day)
                // [start, end]
                hh = Convert.ToInt32(startEnd[1].Substring(0, 2));
                mm = Convert.ToInt32(startEnd[1].Substring(2, 2));
                DateTime end;
                // For example, "0800-2400" at 23:59 compares against the following midnight, and
                // an end of "2430" becomes 00:30 on the next day.
                if (hh == 24)
                {
                    hh = 0;
                    end = currentTime.AddDays(1);
                }
                else
                {
                    end = currentTime;
                }
                DateTime terminal = new DateTime(end.Year, end.Month, end.Day, hh, mm, 0);

                if (start <= currentTime && currentTime <= terminal)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CheckDatetime: " + e.Message);
                }
                return false;
            }
        }
    }
}
