/*
 * Stores a device's contact options on disk between sessions, encrypted, and answers questions
 * about them. Save turns the instance into JSON and writes it encrypted under a per-device folder.
 * Load decrypts and deserializes that file and copies back only Sequence and ContactOptionsFull,
 * so the query time stays as the caller set it. The file name depends on the UI language and on a
 * country value from the registry, read on every call, so Save and Load only meet the same file
 * while both agree. FormatData turns line-break tags into newlines and should run before options
 * are read out. GetContactOptions then turns each raw item into a ContactOption, dropping items
 * that fail the name or dependency checks, and the index-based getters read single items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.IO;
using IXVEVO.SupportFramework.Common.Utilities;
using ContactTechnicalSupport.Model;
using System.Web.Script.Serialization;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Config;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>
    /// Data contract for the cached contact options; Sequence and ContactOptionsFull are its data
    /// members.
    /// </summary>
    [DataContract]
    public class CacheFile
    {
        #region Private fields

        /// <summary>
        /// Query time for the cached options; IsInsideWorkingHours and CreateContactOption compare
        /// it with DateTime.MinValue to decide whether time-based values apply.
        /// </summary>
        private DateTime _cclsQueryTime;

        #endregion Private fields

        /// <summary>
        /// Starts the query time from DateTime.MinValue run through ToUniversalTime, so the time
        /// checks begin from that value until a caller sets CCLSQueryTime.
        /// </summary>
        public CacheFile()
        {
            DateTime tempDate = DateTime.MinValue;

            _cclsQueryTime = tempDate.ToUniversalTime();
        }

        #region Public properties

        #region Data contracts

        [DataMember]
        public string Sequence { get; set; }

        /// <summary>
        /// Raw option items as stored and deserialized; this may be null or empty, and every getter
        /// below checks for both before indexing.
        /// </summary>
        [DataMember]
        public List<ChatContactOptionItem> ContactOptionsFull { get; set; }

        /// <summary>
        /// One contact option as stored in the cache file; all fields are strings, including
        /// numbers and flags, and are parsed only where they are read.
        /// </summary>
        [DataContract]
        public class ChatContactOptionItem
        {
            [DataMember]
            public string searchGroup { get; set; }

            [DataMember]
            public string countryCd { get; set; }

            [DataMember]
            public string en { get; set; }

            [DataMember]
            public string timeZoneOffSet { get; set; }

            [DataMember]
            public string serviceType { get; set; }

            [DataMember]
            public string serviceDesc { get; set; }

            [DataMember]
            public string countryServiceDesc { get; set; }

            [DataMember]
            public string serviceUrl { get; set; }

            [DataMember]
            public string companyId { get; set; }

            [DataMember]
            public string chatQueue { get; set; }

            /// <summary>
            /// Phone entries of this option; GetPhoneNumber joins them one per line, FormatPhones
            /// joins them on one line with " / ".
            /// </summary>
            [DataMember]
            public List<PhoneGroupsItem> PhoneGroups { get; set; }

            [DataMember]
            public string whDesc { get; set; }

            [DataMember]
            public string whFee { get; set; }

            [DataMember]
            public string openStatus { get; set; }

            [DataMember]
            public string remainingOpenTime { get; set; }

            [DataMember]
            public string serviceName { get; set; }

            [DataMember]
            public string serviceTitle { get; set; }

            [DataMember]
            public string serviceDescHighlight { get; set; }

            [DataMember]
            public string serviceUrlTarget { get; set; }

            [DataMember]
            public string whGroup { get; set; }

            [DataMember]
            public string whExceptions { get; set; }

            [DataMember]
            public string section { get; set; }

            [DataMember]
            public string sort { get; set; }

            [DataMember]
            public string internet { get; set; }

            [DataMember]
            public string iconCd { get; set; }

            [DataMember]
            public string supersede { get; set; }

            [DataMember]
            public string caseExpiration { get; set; }

            [DataMember]
            public string caseOptional { get; set; }

            [DataMember]
            public string childGroup { get; set; }

            [DataMember]
            public string cmd { get; set; }

            [DataMember]
            public string optionUrl { get; set; }

            [DataMember]
            public string optionUrlDesc { get; set; }

            /// <summary>
            /// One phone entry split into text before the number, the number and text after it; any
            /// of the three may be null.
            /// </summary>
            [DataContract]
            public class PhoneGroupsItem
            {
                [DataMember]
                public string Prefix { get; set; }

                [DataMember]
                public string Phone { get; set; }

                [DataMember]
                public string Suffix { get; set; }
            }
        }

        #endregion Data contracts

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// The folder is per user for a remote device and machine-wide otherwise, with one
        /// subfolder per serial number; it is created if missing.
        /// </summary>
        public void Save(string serialNumber, bool isRemoteDevice)
        {
            string filePath = "";

            if (isRemoteDevice)
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\" +
                    "IXVEVO Support Framework\\Devices\\" + serialNumber;
            }
            else
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\" +
                    "IXVEVO Support Framework\\Devices\\" + serialNumber;
            }

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            string fileName = GetCacheFileName();

            string fileFullName = filePath + "\\" + fileName;

            // Any existing file is deleted before the encrypted write, so a cache from an earlier
            // save is not left in place if the write fails.
            IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface.Instance.DeleteFile(fileFullName);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Contact] [CacheFile] Save cache file: " + fileName);
            }

            // The whole instance is serialized, and the UTF-8 bytes of that JSON are what gets
            // encrypted.
            string cacheStr = JsonHelper.JsonSerializer(this);

            ServiceInterface.Instance.EncryptFile(Encoding.UTF8.GetBytes(cacheStr), fileFullName);
        }

        /// <summary>
        /// Builds the same path as Save for the same serial number, device kind and file name; a
        /// missing file or empty decrypted content leaves this instance unchanged.
        /// </summary>
        public void Load(string serialNumber, bool isRemoteDevice)
        {
            string filePath = "";

            if (isRemoteDevice)
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\" +
                    "IXVEVO Support Framework\\Devices\\" + serialNumber + "\\" + GetCacheFileName();
            }
            else
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\" +
                    "IXVEVO Support Framework\\Devices\\" + serialNumber + "\\" + GetCacheFileName();
            }
             
            if (!File.Exists(filePath))
            {
                return;
            }

            string content = ServiceInterface.Instance.DecryptFile(filePath);
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // The instance is filled in place from a temporary deserialized object rather than
            // being replaced.
            CacheFile fileObj = JsonHelper.JsonDeserialize<CacheFile>(content);
          
            CopyToThis(fileObj);
        }

        /// <summary>
        /// Always builds the machine-wide path, whatever kind of device the cache was saved for.
        /// </summary>
        public string GetCacheFileFullName(string serialNumber)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\" +
                    "IXVEVO Support Framework\\Devices\\" + serialNumber + "\\" + GetCacheFileName();
        }

        /// <summary>
        /// Returns null when there are no raw items, but an empty list when items exist and all are
        /// filtered out by CreateContactOption, so callers must handle both.
        /// </summary>
        public List<ContactOption> GetContactOptions(string serialNumber, bool isRemoteDevice)
        {
            if (ContactOptionsFull == null)
            {
                return null;
            }

            if (ContactOptionsFull.Count == 0)
            {
                return null;
            }

            List<ContactOption> list = new List<ContactOption>();
            foreach (ChatContactOptionItem item in ContactOptionsFull)
            {
                ContactOption tempItem = CreateContactOption(item, serialNumber, isRemoteDevice);

                if (tempItem != null)
                {
                    list.Add(tempItem);
                }
            }

            return list;
        }

        public DateTime CCLSQueryTime
        {
            get { return _cclsQueryTime; }
            set
            {
                _cclsQueryTime = value;
            }
        }

        /// <summary>
        /// Replaces the "&lt;br&gt;", "&lt;br /&gt;" and "&lt;br/&gt;" tags with
        /// Environment.NewLine in the three phone parts and in serviceName, serviceDesc,
        /// countryServiceDesc, whFee and whDesc. Matching is case-sensitive, so "&lt;BR&gt;" stays
        /// as it is. The three tags do not overlap, so the order of the Replace calls does not
        /// matter. Items are changed in place, so a later Save stores the converted text.
        /// </summary>
        public void FormatData()
        {
            if (ContactOptionsFull == null)
            {
                return;
            }

            for (int i = 0; i < ContactOptionsFull.Count; i++)
            {
                ChatContactOptionItem item = ContactOptionsFull[i];
                if (item.PhoneGroups != null)
                {
                    for (int j = 0; j < item.PhoneGroups.Count; j++)
                    {
                        ChatContactOptionItem.PhoneGroupsItem phone = item.PhoneGroups[j];
                        if (!string.IsNullOrEmpty(phone.Prefix))
                        {
                            phone.Prefix = phone.Prefix.Replace("<br>", Environment.NewLine);
                            phone.Prefix = phone.Prefix.Replace("<br />", Environment.NewLine);
                            phone.Prefix = phone.Prefix.Replace("<br/>", Environment.NewLine);
                        }

                        if (!string.IsNullOrEmpty(phone.Phone))
                        {
                            phone.Phone = phone.Phone.Replace("<br>", Environment.NewLine);
                            phone.Phone = phone.Phone.Replace("<br />", Environment.NewLine);
                            phone.Phone = phone.Phone.Replace("<br/>", Environment.NewLine);
                        }

                        if (!string.IsNullOrEmpty(phone.Suffix))
                        {
                            phone.Suffix = phone.Suffix.Replace("<br>", Environment.NewLine);
                            phone.Suffix = phone.Suffix.Replace("<br />", Environment.NewLine);
                            phone.Suffix = phone.Suffix.Replace("<br/>", Environment.NewLine);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(item.serviceName))
                {
                    item.serviceName = item.serviceName.Replace("<br>", Environment.NewLine);
                    item.serviceName = item.serviceName.Replace("<br />", Environment.NewLine);
                    item.serviceName = item.serviceName.Replace("<br/>", Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(item.serviceDesc))
                {
                    item.serviceDesc = item.serviceDesc.Replace("<br>", Environment.NewLine);
                    item.serviceDesc = item.serviceDesc.Replace("<br />", Environment.NewLine);
                    item.serviceDesc = item.serviceDesc.Replace("<br/>", Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(item.countryServiceDesc))
                {
                    item.countryServiceDesc = item.countryServiceDesc.Replace("<br>", Environment.NewLine);
                    item.countryServiceDesc = item.countryServiceDesc.Replace("<br />", Environment.NewLine);
                    item.countryServiceDesc = item.countryServiceDesc.Replace("<br/>", Environment.NewLine);
                }

                if (!string.IsNullOrEmpty(item.whFee))
                {
                    item.whFee = item.whFee.Replace("<br>", Environment.NewLine);
                    item.whFee = item.whFee.Replace("<br />", Environment.NewLine);
                    item.whFee = item.whFee.Replace("<br/>", Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(item.whDesc))
                {
                    item.whDesc = item.whDesc.Replace("<br>", Environment.NewLine);
                    item.whDesc = item.whDesc.Replace("<br />", Environment.NewLine);
                    item.whDesc = item.whDesc.Replace("<br/>", Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Like the other index-based getters, itemIndex must be below ContactOptionsFull.Count, or
        /// the list indexer throws ArgumentOutOfRangeException. A null or empty list or a null item
        /// gives an empty string.
        /// </summary>
        public string GetChannelName(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return "";
            }

            if (item.chatQueue != null)
            {
                return item.chatQueue;
            }

            return "";
        }

        public string GetCompanyID(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return "";
            }

            if (item.companyId != null)
            {
                return item.companyId;
            }

            return "";
        }

        /// <summary>
        /// Unlike the other string getters, this one returns whDesc as it is, which can be null.
        /// </summary>
        public string GetWorkingHours(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item != null)
            {
                return item.whDesc;
            }

            return "";
        }

        /// <summary>
        /// Open only when openStatus equals "true" ignoring case; any other text, such as "1",
        /// counts as closed.
        /// </summary>
        public bool IsOpen(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return false;
            }

            if (ContactOptionsFull.Count == 0)
            {
                return false;
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.openStatus))
            {
                return false;
            }

            if (item.openStatus.ToLowerInvariant() == "true")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the remaining open minutes to the query time and compares that end time with the
        /// local DateTime.Now. Example: query time 10:00 with 90 minutes left gives 11:30, so at
        /// 11:00 this returns true. When the item is not open the minutes are 0, and the result is
        /// true only if now is still before the query time itself.
        /// </summary>
        public bool IsInsideWorkingHours(int itemIndex = 0)
        {
            if (_cclsQueryTime == DateTime.MinValue)
            {
                return false;
            }

            DateTime closerTime = CCLSQueryTime.AddMinutes(GetRemainingOpenTime(itemIndex));
            if (DateTime.Now < closerTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Minutes are read only when openStatus is "true". A null remainingOpenTime converts to 0.
        /// Text that is not a number, or too large for an int, throws inside the try and falls
        /// through to return 0.
        /// </summary>
        public int GetRemainingOpenTime(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return 0;
            }

            if (ContactOptionsFull.Count == 0)
            {
                return 0;
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return 0;
            }

            if (!string.IsNullOrEmpty(item.openStatus))
            {
                if (item.openStatus.ToLowerInvariant() == "true")
                {
                    try
                    {
                        return Convert.ToInt32(item.remainingOpenTime);
                    }
                    catch (Exception)
                    { }
                }
            }

            return 0;
        }

        public string GetFee(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return "";
            }

            if (item.whFee != null)
            {
                return item.whFee;
            }

            return "";
        }

        /// <summary>
        /// Joins the phone entries with newlines, each as Prefix, space, Phone, space, Suffix
        /// without trimming. For example Prefix "Call", Phone "123" and Suffix null give "Call 123
        /// ". Each entry always adds two spaces, so every entry after the first gets a newline
        /// before it.
        /// </summary>
        public string GetPhoneNumber(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return "";
            }

            if (item.PhoneGroups == null)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();
            foreach (ChatContactOptionItem.PhoneGroupsItem phone in item.PhoneGroups)
            {
                if (!string.IsNullOrEmpty(builder.ToString()))
                {
                    builder.Append(Environment.NewLine);
                }

                string temp = phone.Prefix + " " + phone.Phone + " " + phone.Suffix;
                builder.Append(temp);
            }

            return builder.ToString();
        }

        public string GetOptionUrl(int itemIndex = 0)
        {
            if (ContactOptionsFull == null)
            {
                return "";
            }

            if (ContactOptionsFull.Count == 0)
            {
                return "";
            }

            ChatContactOptionItem item = ContactOptionsFull[itemIndex];
            if (item == null)
            {
                return "";
            }

            if (item.optionUrl != null)
            {
                return item.optionUrl;
            }

            return "";
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Builds "CO_{language}_{country}.dat". The country is taken only if it is exactly two
        /// ASCII letters; otherwise it is left empty. For example language "en" with country "US"
        /// gives "CO_en_US.dat", and a missing or invalid country gives "CO_en_.dat".
        /// </summary>
        private string GetCacheFileName()
        {
            string countryCode = "";

            RegistryKey machineKey = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF");
            if (machineKey != null)
            {
                string country = (string)machineKey.GetValue("Country", "");
                if (!string.IsNullOrEmpty(country) && country.Length == 2 && Regex.IsMatch(country, "^[A-Za-z]+$"))
                {
                    countryCode = country;
                }
            }

            string fileName = string.Format("CO_{0}_{1}.dat", SupportAssistantCommon.UILanguage, countryCode);

            return fileName;
        }

        /// <summary>
        /// Copies references, not contents, so the loaded list is shared with the temporary object;
        /// _cclsQueryTime is not touched.
        /// </summary>
        private void CopyToThis(CacheFile cacheFile)
        {
            Sequence = cacheFile.Sequence;
            ContactOptionsFull = cacheFile.ContactOptionsFull;
        }

        /// <summary>
        /// Returns null, dropping the option, when serviceName is empty or any child dependency
        /// fails. Otherwise it maps the raw strings onto a ContactOption.
        /// </summary>
        private ContactOption CreateContactOption(ChatContactOptionItem item, string serialNumber, bool isRemoteDevice)
        {
            if (string.IsNullOrEmpty(item.serviceName))
            {
                return null;
            }

            if (!CheckChildrenDependency(item.childGroup, isRemoteDevice, serialNumber))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [CacheFile] Remove contact option because child dependency failed: " + item.serviceName);
                }

                return null;
            }

            ContactOption newItem = new ContactOption();
            newItem.ServiceName = item.serviceName;
            newItem.DisplayName = item.serviceName;
            newItem.Description = item.serviceDesc;
            newItem.Type = item.serviceType;
            newItem.RAServiceURL = item.serviceUrl;
            newItem.Zone = item.timeZoneOffSet;
            newItem.SessionTimeout = item.caseExpiration;
            newItem.Section = item.section;
            newItem.Sort = item.sort;
            newItem.IconLocation = item.iconCd;
            newItem.Phones = FormatPhones(item.PhoneGroups);
            // Only the exact string "1" turns Internet on; "true" or "yes" count as off.
            newItem.Internet = item.internet == "1" ? true : false;
            newItem.Time = item.whDesc;
            newItem.WorkingHoursGroup = item.whGroup;
            newItem.ExclusionsGroup = item.whExceptions;
            newItem.Supersede = item.supersede;
            newItem.searchGroup = item.searchGroup;

            if (!string.IsNullOrEmpty(item.cmd))
            {
                // The %serialNumber% placeholder in the command is filled with this device's
                // serial number; an empty cmd leaves Command unset.
                newItem.Command = item.cmd.Replace("%serialNumber%", serialNumber);
            }

            // A non-empty caseOptional that is neither "1" nor "true" (ignoring case) leaves
            // CaseOptional at the default value of ContactOption; only empty text sets it to false
            // explicitly.
            if (!string.IsNullOrEmpty(item.caseOptional))
            {
                if (item.caseOptional == "1" || item.caseOptional.ToLowerInvariant() == "true")
                {
                    newItem.CaseOptional = true;
                }
            }
            else
            {
                newItem.CaseOptional = false;
            }

            // Query time and remaining minutes are copied only once a query time has been set. A
            // value that cannot be converted leaves RemainingOpenTime at its default while
            // CCLSQueryTime is still set.
            if (_cclsQueryTime != DateTime.MinValue)
            {
                newItem.CCLSQueryTime = _cclsQueryTime;

                try
                {
                    newItem.RemainingOpenTime = Convert.ToInt32(item.remainingOpenTime);
                }
                catch (Exception)
                { }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Contact] [CacheFile] Create contact option: " + item.serviceName);
            }

            return newItem;
        }

        /// <summary>
        /// Joins phone entries on one line with " / ", trimming each entry. For example entries
        /// "123" and "456" with no prefix or suffix give "123 / 456". An entry that trims to empty
        /// while the builder is still empty adds no separator, so leading empty entries leave no
        /// stray " / ".
        /// </summary>
        private string FormatPhones(List<ChatContactOptionItem.PhoneGroupsItem> phoneGroups)
        {
            if (phoneGroups == null)
            {
                return "";
            }

            if (phoneGroups.Count == 0)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();
            foreach (ChatContactOptionItem.PhoneGroupsItem phone in phoneGroups)
            {
                if (!string.IsNullOrEmpty(builder.ToString()))
                {
                    builder.Append(" / ");
                }

                string temp = phone.Prefix + " " + phone.Phone + " " + phone.Suffix;
                builder.Append(temp.Trim());
            }

            return builder.ToString();
        }

        /// <summary>
        /// All entries separated by ';' must pass, and the first failure stops the loop; a null or
        /// empty group passes. An empty segment, such as one from a trailing ';', is still passed
        /// on to the check.
        /// </summary>
        private bool CheckChildrenDependency(string childGroup, bool isRemoteDevice, string deviceSerialNumber = "")
        {
            if (string.IsNullOrEmpty(childGroup))
            {
                return true;
            }

            string[] fileItems = childGroup.Split(';');
            foreach (string fileItem in fileItems)
            {
                string tempPath = fileItem;
                // Entries containing "REG:" go to CheckChildDependency as they are; all others are
                // first resolved through Configuration.GetExecutablePath.
                if (!fileItem.Contains("REG:"))
                {
                    tempPath = Configuration.GetExecutablePath(fileItem);
                }

                if (!Configuration.CheckChildDependency(tempPath, deviceSerialNumber, isRemoteDevice))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Private methods
    }
}
