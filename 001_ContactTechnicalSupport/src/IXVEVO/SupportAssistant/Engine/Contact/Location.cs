/*
 * Supplies the selectable countries, grouped by region, and caches the user's chosen country.
 * CurrentLocation is resolved once into a static field: a valid two-letter code from the registry,
 * else the user's location, else "US". Its setter replaces the cache and passes the code to
 * ServiceInterface. The other members each create a supported-countries helper and read its
 * country section, whose child elements are named by code and hold the display name as text. Each
 * Country built for RegionGroup is marked selected by comparing its code with CurrentLocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using Microsoft.Win32;
using System.Threading;
using System.ComponentModel;
using IXVEVO.SupportFramework.Common.AppProperties;
using System.Text.RegularExpressions;
using IXVEVO.SupportFramework.Localization;
using System.Xml;
using System.Globalization;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    public class Location
    {
        /// <summary>
        /// Null until CurrentLocation is first read. Once it is filled, the registry and the user
        /// location are not read again unless the setter replaces it.
        /// </summary>
        private static Country _currentLocation;
     
        private static BackgroundWorker _bgUpdateDevicesPID;

        public static Country CurrentLocation
        {
            get
            {
                if (_currentLocation == null)
                {
                    string selectedItemCode = "";
                    string selectedItemName = "";

                    var hpsfRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + SharedCommon.Set64BitPath() + @"\MellaDor\HPActiveSupport\HPSF");
                    if (hpsfRegistryKey != null)
                    {
                        var country = (string)hpsfRegistryKey.GetValue(@"Country", "");
                        if (!string.IsNullOrEmpty(country) && country.Length == 2 && Regex.IsMatch(country, "^[A-Za-z]+$"))
                        {
                            selectedItemCode = country;
                            selectedItemName = GetLocationNameFromISO(selectedItemCode);
                        }
                    }

                    // Only this fallback path passes the code to ServiceInterface. A code found in
                    // the registry is used without calling SetCountry.
                    if (string.IsNullOrEmpty(selectedItemCode))
                    {
                        selectedItemCode = SharedCommon.UserLocation;
                        if (string.IsNullOrEmpty(selectedItemCode))
                        {
                            selectedItemCode = "US";
                        }

                        selectedItemName = GetLocationNameFromISO(selectedItemCode);

                        ServiceInterface.Instance.SetCountry(selectedItemCode); 
                    }

                    // The cached country is built with its own code as the selected code, so its
                    // IsSelected is true.
                    _currentLocation = new Country(selectedItemCode, selectedItemName, selectedItemCode);
                }

                return _currentLocation;
            }

            set
            {
                // The value must not be null, because its CountryCode is read right after the
                // cache is replaced.
                _currentLocation = value;
                ServiceInterface.Instance.SetCountry(_currentLocation.CountryCode);
            }
        }

        /// <summary>
        /// Returns the country data categorized by region.
        /// </summary>
        public static List<Region> RegionGroup
        {
            // Returns null when the country section is missing or the region list is null or
            // empty. Each region found in the section gets a running Index, its element name and
            // text, and a Country for each listed code present in the section. The index is taken
            // before the location list is checked, so a region with a null list is dropped but
            // still uses up an index. With regions A, B and C where B's list is null, the result
            // holds A at 0 and C at 2.
            get
            {
                var hpSupportedCountriesHelper = new HPSupportedCountries();
                XmlNode rootNode = hpSupportedCountriesHelper.CountrySection;

                if (rootNode == null)
                {
                    return null;
                }

                List<string> regionList = hpSupportedCountriesHelper.GetRegionList();
                if (regionList == null)
                {
                    return null;
                }

                if (regionList.Count == 0)
                {
                    return null;
                }

                var regionGroup = new List<Region>();

                // Reading CurrentLocation here may trigger its first-time registry lookup and a
                // SetCountry call.
                string selectedCountryCode = CurrentLocation.CountryCode;

                int index = 0;
                foreach (string regionName in regionList)
                {
                    // Region and country codes are used as XPath expressions relative to the
                    // section, each selecting a child element of that name.
                    XmlNode node = rootNode.SelectSingleNode(regionName);
                    if (node != null)
                    {
                        var item = new Region();

                        item.Index = index++;
                        item.RegionCode = node.Name;
                        item.RegionName = node.InnerText;
                        item.CountryList = new List<Country>();

                        List<string> list = hpSupportedCountriesHelper.GetLocationList(regionName);

                        if (list != null)
                        {
                            foreach (string oneLocationListItem in list)
                            {
                                node = rootNode.SelectSingleNode(oneLocationListItem);
                                if (node != null)
                                {
                                    string countryName = node.InnerText;

                                    var country = new Country(oneLocationListItem, countryName, selectedCountryCode);
                                    item.AddCountry(country);

                                    
                                }
                                
                            }
                            regionGroup.Add(item);
                        }
                    }
                }
                return regionGroup;
            }
        }


        /// <summary>
        ///     Get corresponding location name from location ISO.
        /// </summary>
        public static string GetLocationNameFromISO(string locationISO)
        {
            if (string.IsNullOrEmpty(locationISO))
            {
                return null;
            }
            // The input is upper-cased before matching element names, so "us" finds the "US"
            // element. Returns null for empty input, a missing section or an unknown code.
            string countryISO = locationISO.ToUpper();
            var hpSupportedCountriesHelper = new HPSupportedCountries();
            XmlNode hpsfCountry = hpSupportedCountriesHelper.CountrySection;
            if (hpsfCountry != null)
            {
                XmlNode item = hpsfCountry.SelectSingleNode(countryISO);
                if (item != null)
                {
                    return item.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        ///     Get corresponding location ISO from location name.
        /// </summary>
        public static string GetLocationISOFromName(string locationName)
        {
            if (string.IsNullOrEmpty(locationName))
            {
                return null;
            }
            string result = null;
            var hpSupportedCountriesHelper = new HPSupportedCountries();
            XmlNode hpsfCountrySection = hpSupportedCountriesHelper.CountrySection;
            XmlNodeList hpsfCountryItemNodes = hpsfCountrySection == null ? null : hpsfCountrySection.ChildNodes;
            if (hpsfCountryItemNodes == null)
            {
                return null;
            }
            // Matches display text exactly, including case, and returns the first matching
            // element's name. Region elements are not skipped here, so a region's text can match
            // too.
            foreach (XmlNode node in hpsfCountryItemNodes)
            {
                if (node.InnerText == locationName)
                {
                    result = node.Name;
                    break;
                }
            }
            return result;
        }

        public static Dictionary<string, string> GetISOLocationPairs()
        {
            var countries = new Dictionary<string, string>();
            var hpSupportedCountriesHelper = new HPSupportedCountries();

            // Sets the calling thread's culture as a side effect. The default string ordering used
            // by OrderBy below follows that culture. An unrecognised language name makes the
            // CultureInfo constructor throw.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SupportAssistantCommon.UILanguage);
            XmlNode rootNode = hpSupportedCountriesHelper.CountrySection;
            if (rootNode == null)
            {
                return null;
            }

            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name.StartsWith("Rg_"))
                {
                    continue;   // Skip the region items
                }
                // Add throws if two country elements share a name.
                countries.Add(node.Name, node.InnerText);
            }

            // Sort by country name (value).
            countries = countries.OrderBy(entry => entry.Value).ToDictionary(pair => pair.Key, pair => pair.Value);
            return countries;
        }

        public class Region
        {
            public int Index
            {
                get;
                set;
            }
            public string RegionCode 
            { 
                get; 
                set; 
            }

            public string RegionName
            {
                get;
                set;
            }

            public List<Country> CountryList
            {
                get;
                set;
            }

            public bool ContainSelectedCountry
            {
                get;
                set;
            }

            public void AddCountry(Country country)
            {
                // ContainSelectedCountry only ever turns on. CountryList must be assigned before
                // the first call, or Add throws.
                if (country.IsSelected)
                {
                    ContainSelectedCountry = true;
                }

                CountryList.Add(country);
            }

            public override string ToString()
            {
                return RegionName;
            }
        }

        public class Country
        {
            public Country(string countryCode, string countryName, string selectedCountryCode)
            {
                CountryCode = countryCode;
                CountryName = countryName;
                // The comparison is exact and case-sensitive, so "us" and "US" are not the same
                // selection.
                IsSelected = countryCode == selectedCountryCode;
            }

            public string CountryCode
            {
                get;
                set;
            }

            public string CountryName
            {
                get;
                set;
            }

            public bool  IsSelected
            {
                get;
                set;
            }

            public string TextColor
            {
                get
                {
                    return IsSelected ? "Blue" : "Grey";
                }
            }
        }
    }
}
