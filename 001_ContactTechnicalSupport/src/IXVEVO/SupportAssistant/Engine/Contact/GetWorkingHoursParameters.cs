/*
 * Builds the request body for a working-hours lookup, serialized through DataContract attributes,
 * and fills every field in the constructor from the clock, application settings, the registry and
 * warranty dates. The constructor calls GetWarrantyLevel and GetProductLine, which look up the
 * device's registry entries by serial number. GetWarrantyLevel checks SmartFriendFlagIsDetected
 * before it reads any warranty date. Registry values are checked against strict patterns, and a
 * value that fails is dropped, so malformed data is kept out of the request.
 */
using System;
using System.Globalization;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.HPSFWarranty;
using Microsoft.Win32;

using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    [DataContract]
    internal class GetWorkingHoursParameters
    {   
        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Modifier { get; set; }

        /// <summary>
        /// Null means the element is left out of the serialized output. The constructor sets it to
        /// null when the registry value is missing or is not all digits.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ProductBigSeriesOid { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ProductSeriesOid { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ProductNameOid { get; set; }

        [DataMember]
        public string ServiceType { get; set; }

        [DataMember]
        public string Slc { get; set; }

        [DataMember]
        public string Offset { get; set; }

        [DataMember]
        public string DateTime { get; set; }

        [DataMember]
        public string Bod { get; set; }

        [DataMember]
        public string WarrantyLevel { get; set; }

        [DataMember]
        public string ProductLine { get; set; }

        [DataMember]
        public string UseCase { get; set; }

        [DataMember]
        public string AppVersion { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Install { get; set; }

        [DataMember]
        public string ResponseFmt { get; set; }

        public GetWorkingHoursParameters(string serialNumber, string serviceType = "All")
        {
            UseCase = "HPSA8";
            AppVersion = SupportAssistantCommon.ApplicationVersion;
            // The fixed en-US culture keeps the digits stable whatever the user's locale. Hours
            // and minutes are joined by a hyphen, not a colon.
            DateTime = System.DateTime.Now.ToString("yyyy-MM-ddTHH-mm", CultureInfo.GetCultureInfo("en-US"));
            ServiceType = serviceType;
            Modifier = "";
            Slc = "";
            WarrantyLevel = GetWarrantyLevel(serialNumber);
            ProductLine = GetProductLine(serialNumber);
            ResponseFmt = "1";

            var autoInstall = SupportAssistantCommon.AnalysisAutoInstall;
            // Null keeps Install out of the output, because it is marked EmitDefaultValue = false.
            Install = !string.IsNullOrEmpty(autoInstall) ? autoInstall : null;

            var hpsfRegistryKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF");
            if (hpsfRegistryKey != null)
            {
                var country = (string)hpsfRegistryKey.GetValue(@"Country", "");
                // Country is set only when the stored value is exactly two letters. Otherwise it
                // stays null and is still emitted, because it has no EmitDefaultValue setting.
                if (!string.IsNullOrEmpty(country) && country.Length == 2 && Regex.IsMatch(country, "^[A-Za-z]+$"))
                {
                    Country = country;
                }
            }
            var uiLanguage = SupportAssistantCommon.UILanguage;
            // Only the first two characters are kept, so "en-US" becomes "en". A one-character
            // setting makes Substring throw.
            Language = string.IsNullOrEmpty(uiLanguage) ? "" : uiLanguage.Substring(0, 2);

            // The machine-wide device key is tried first, and the per-user key only when it is
            // absent. GetProductLine repeats the same lookup order.
            var regKeyDevice = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + serialNumber);
            if (regKeyDevice == null)
            {
                regKeyDevice = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + serialNumber);
            }
            if (regKeyDevice != null)
            {
                var productNameOid = (string)regKeyDevice.GetValue(@"ProductNameOid", null);
                if (!string.IsNullOrEmpty(productNameOid) && Regex.IsMatch(productNameOid, "^[0-9]+$"))
                {
                    ProductNameOid = productNameOid;
                }
                else
                {
                    ProductNameOid = null;
                }
                var productSeriesOid = (string)regKeyDevice.GetValue(@"ProductSeriesOid", null);
                if (!string.IsNullOrEmpty(productSeriesOid) && Regex.IsMatch(productSeriesOid, "^[0-9]+$"))
                {
                    ProductSeriesOid = productSeriesOid;
                }
                else
                {
                    ProductSeriesOid = null;
                }
                var productBigSeriesOid = (string)regKeyDevice.GetValue(@"ProductBigSeriesOid", null);
                if (!string.IsNullOrEmpty(productBigSeriesOid) && Regex.IsMatch(productBigSeriesOid, "^[0-9]+$"))
                {
                    ProductBigSeriesOid = productBigSeriesOid;
                }
                else
                {
                    ProductBigSeriesOid = null;
                }
            }

            // BaseUtcOffset excludes daylight saving, so one hour is added while DST is in effect.
            // For UTC-5 in summer, hourOffset is -4 and Offset becomes "-0400". For UTC+5:30 it
            // becomes "+0530". Minutes are taken as absolute because the hours already carry the
            // sign.
            var timeZoneOffset = TimeZoneInfo.Local.BaseUtcOffset;
            var hourOffset = timeZoneOffset.Hours;
            if (TimeZoneInfo.Local.IsDaylightSavingTime(System.DateTime.Now))
            {
                hourOffset = timeZoneOffset.Hours + 1;
            }
            Offset = string.Format("{0:D2}{1:D2}", hourOffset, Math.Abs(timeZoneOffset.Minutes));
            // Negative hours already format with a leading minus, so only zero and positive
            // offsets get an explicit plus; UTC gives "+0000".
            if (hourOffset > 0 || hourOffset == 0)
            {
                Offset = "+" + Offset;
            }

            var bodDate = HPWarranty.GetWarrantyDate(HPWarranty.WarrantyCategory.ExtendedCoverage, serialNumber);
            // The MinValue sentinel from GetWarrantyDate means no date, and it becomes an empty
            // string.
            Bod = bodDate == System.DateTime.MinValue ? "" : bodDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Returns "SF" when the flag is set. Otherwise it checks the standard warranty, the
        /// extended warranty and extended coverage, in that order. An active standard or extended
        /// warranty returns at once, an expired one leaves "OW", and "UN" remains when no date
        /// exists. Extended coverage counts only when there is no standard date, and it gets six
        /// months of grace: coverage that ended three months ago yields "IW", even over an "OW"
        /// from an expired extended warranty.
        /// </summary>
        private string GetWarrantyLevel(string serialNumber)
        {
            if (SmartFriendFlagIsDetected())
            {
                return "SF";
            }

            var warrantyLevel = "UN";
            var standardWarrantyExpiryDate = HPWarranty.GetWarrantyDate(HPWarranty.WarrantyCategory.StandardWarranty, serialNumber);
            if (standardWarrantyExpiryDate != System.DateTime.MinValue)
            {
                if (System.DateTime.Today <= standardWarrantyExpiryDate)
                {
                    return "IW";
                }
                else
                {
                    warrantyLevel = "OW";
                }
            }
            var extendedWarrantyExpiryDate = HPWarranty.GetWarrantyDate(HPWarranty.WarrantyCategory.ExtendedWarranty, serialNumber);
            if (extendedWarrantyExpiryDate != System.DateTime.MinValue)
            {
                if (System.DateTime.Today <= extendedWarrantyExpiryDate)
                {
                    return "XW";
                } 
                else
                {
                    warrantyLevel = "OW";
                }
            }
            var extendedCoverageExpiryDate = HPWarranty.GetWarrantyDate(HPWarranty.WarrantyCategory.ExtendedCoverage, serialNumber);
            if (standardWarrantyExpiryDate == System.DateTime.MinValue && extendedCoverageExpiryDate != System.DateTime.MinValue)
            {
                if (System.DateTime.Today <= extendedCoverageExpiryDate.AddMonths(6))
                {
                    warrantyLevel = "IW";
                }
                else
                {
                    warrantyLevel = "OW";
                }
            }
            return warrantyLevel;
        }

        private bool SmartFriendFlagIsDetected()
        {
            var smartFriendRegKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\SmartFriend");
            // True only when the value reads "true" in any letter case; a missing key or value
            // gives false.
            if (smartFriendRegKey != null && ((string)smartFriendRegKey.GetValue("SmartFriend", "")).ToLowerInvariant() == "true")
            {
                return true;
            }
            return false;
        }

        private string GetProductLine(string serialNumber)
        {
            // With no serial number, the machine-wide product line is used. A name containing
            // "touchsmart" gives "TS"; any other name gives its last two characters in upper case,
            // so it must be at least two characters long. A missing line gives "KV".
            if (string.IsNullOrEmpty(serialNumber))
            {
                var productLine = SharedCommon.ProductLine;
                if (!string.IsNullOrEmpty(productLine))
                {
                    return productLine.ToLowerInvariant().Contains("touchsmart") ? "TS" : productLine.Substring(productLine.Length - 2).ToUpper();
                }
                else
                {
                    return "KV"; 
                }
            }

            var regKeyDevice = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + serialNumber);
            if (regKeyDevice == null)
            {
                regKeyDevice = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + serialNumber);
            }
            if (regKeyDevice != null)
            {
                var productLineCode = (string)regKeyDevice.GetValue(@"ProductLineCode", "");
                // The empty default fails the one-or-more pattern, so a missing or
                // non-alphanumeric code returns an empty string.
                if (Regex.IsMatch(productLineCode, "^[A-Za-z0-9]+$"))
                {
                    return productLineCode;
                }
            }
            return "";
        }
    }
}
