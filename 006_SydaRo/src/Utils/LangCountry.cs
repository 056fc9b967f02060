/*
 * Works out the user's language, country and region from Windows settings and from XML files
 * embedded in the assembly. GetLangCountryCode asks Windows for the user's nation as an RFC 1766
 * tag, and GetRegion turns the country part of that tag into a region code such as NA or EMEA.
 * GetOOBECountryCode instead reads a nation number from the system profile in the registry and
 * maps it to a two-letter country code. getDefaultLanguageForCountry and
 * getLangCountryCodeForTranslationXML fold a country and language into a smaller set of
 * language-country pairs. GetLocalizedCountryName and GetProductRegionCodesForCountry read
 * embedded XML and keep it in static fields: the country-names document is loaded once, and the
 * region result is cached per country.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Xml;
using System.Reflection;
using System.Security.Principal;

namespace SydaRo.Utils
{
    /// <summary>
    /// Every member is static, so all callers in the process share the cached XML document and the
    /// cached region result below.
    /// </summary>
    public class LangCountry
    {
        /// <summary>
        /// GEO_ values are passed as the GeoType argument of GetGeoInfo and choose which piece of
        /// information it writes; GetLangCountryCode passes GEO_RFC1766 to get a language-country
        /// tag.
        /// </summary>
        private const Int32 GEO_NATION = 1;
        private const Int32 GEO_LATITUDE = 2;
        /// <summary>
        /// GEO_LONGITUDE is unused here.
        /// </summary>
        private const Int32 GEO_LONGITUDE = 3;
        private const Int32 GEO_ISO2 = 4;
        private const Int32 GEO_ISO3 = 5;
        private const Int32 GEO_RFC1766 = 6;
        private const Int32 GEO_LCID = 7;
        private const Int32 GEO_FRIENDLYNAME = 8;
        private const Int32 GEO_OFFICIALNAME = 9;
        private const Int32 GEO_TIMEZONES = 10;
        private const Int32 GEO_OFFICIALLANGUAGES = 11;

        /// <summary>
        /// GEOCLASS_ values are passed to GetUserGeoID to choose the kind of location;
        /// GetLangCountryCode passes GEOCLASS_NATION so the returned GeoID names a country.
        /// </summary>
        private const Int32 GEOCLASS_NATION = 16;
        private const Int32 GEOCLASS_REGION = 14;
        private const Int32 GEOID_NOT_AVAILABLE = -1;

        /// <summary>
        /// Starts null and is filled by the first GetLocalizedCountryName call; every later call
        /// reads the same document without loading it again.
        /// </summary>
        private static XmlDocument static_GetLocalizedCountryName_countryNamesXmlDoc;             
        /// <summary>
        /// Returns the GeoID that the current user has set for the given geo class.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = false, ExactSpelling = false)]
        private static extern Int32 GetUserGeoID(Int32 geoclass);
        
        /// <summary>
        /// Writes the requested piece of geo information into lpGeoData as an ANSI string; cchData
        /// is the buffer size in characters and langid picks the language of the answer.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = false, ExactSpelling = false)]
        private static extern Int32 GetGeoInfo(Int32 geoid, Int32 GeoType, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder lpGeoData, Int32 cchData, Int32 langid);
        
        
        /// <summary>
        /// Returns the user's nation as a lowercase tag, for example "en-us"; GetRegion reads the
        /// country from this string when it gets no country code.
        /// </summary>
        public static string GetLangCountryCode()
        {
            // The capacity of 64 here must match the cchData value passed to GetGeoInfo on the
            // next line, so that the call writes no more than the buffer holds.
            StringBuilder GeoNationInfoStr = new StringBuilder(64);
            // The GeoID comes from the user's nation setting, and the current UI culture's LCID is
            // passed as the language of the result.
            GetGeoInfo(GetUserGeoID(GEOCLASS_NATION), GEO_RFC1766, GeoNationInfoStr, 64, CultureInfo.CurrentUICulture.LCID);
            // Trim and ToLower give a fixed form, so that GetRegion can cut the country at index 3
            // and upper-case it again.
            string tmpLangCountryCode = GeoNationInfoStr.ToString().Trim().ToLower();
            GeoNationInfoStr = null;
            return tmpLangCountryCode;
        }
        /// <summary>
        /// Maps a two-letter country code to one of the region codes NA, LA, EMEA, APJ or WW. An
        /// empty argument makes it use the user's own nation from GetLangCountryCode. For example,
        /// "en-us" becomes "US" and then "NA".
        /// </summary>
        public static string GetRegion(string countryCode = "")
        {
            if (countryCode == string.Empty)
            {
                // This assumes a tag like "en-us", where the country starts at index 3. A result
                // too short to hold a country falls back to "WW". Tags with a longer
                // language part give the wrong substring.
                string langCountryCode = GetLangCountryCode();
                countryCode = langCountryCode.Length > 3 ? langCountryCode.Substring(3).ToUpper() : string.Empty;
            }
            string countryRegion = null;

            // The match is case-sensitive: "US" gives "NA", but "us" gives "WW". A null argument
            // skips the empty-string check above and lands in the default case.
            switch (countryCode)
            {
                case "US":
                case "CA":
                    countryRegion = "NA"; //NA = North America
                    break;
                case "AR":
                case "BR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                    countryRegion = "LA"; //LA = Latin America
                    break;
                case "GB":
                case "IE":
                case "AT":
                case "BE":
                case "CH":
                case "DE":
                case "DK":
                case "ES":
                case "FI":
                case "FR":
                case "IT":
                case "NL":
                case "PL":
                case "PT":
                case "SE":
                case "TR":
                    countryRegion = "EMEA"; //EMEA = Europe, Middle East, and Africa
                    break;
                case "SG":
                case "MY":
                case "CN":
                case "JP":
                case "KR":
                case "AU":
                    countryRegion = "APJ"; //APJ = Asia Pacific Japan
                    break;
                // Every country not listed above, and the empty code from a short tag, ends here;
                // for example "IN" gives "WW".
                default:
                    countryRegion = "WW"; //Worldwide
                    break;
            }
            return countryRegion;
        }
        /// <summary>
        /// Holds the last result of GetProductRegionCodesForCountry; RegionInfoCountry records
        /// which country it was built for.
        /// </summary>
        private static RegionInfo RegionInfoObj;
        /// <summary>
        /// Compared with the argument on each call; a different value makes the method rebuild
        /// RegionInfoObj.
        /// </summary>
        private static string RegionInfoCountry;
        /// <summary>
        /// The result is built on the first call for a country and then cached until a call passes
        /// another country. If loading fails, a partial or empty object may be kept, or null if the
        /// failure happened before it was created.
        /// </summary>
        public static RegionInfo GetProductRegionCodesForCountry(string country)
        {
            // A call with the same country as the last one returns the cached object without
            // reading the XML again, even if that object was left null or empty by a failed load.
            if (RegionInfoObj == null || RegionInfoCountry != country)
            {
                // The old result is dropped and the new country is recorded before loading, so a
                // failure in the try block cannot leave the previous country's result in the
                // cache.
                RegionInfoObj = null;
                RegionInfoCountry = country;
                try
                {
                    // RegionCodeMappings.xml is read from the embedded resources each time the
                    // cache is rebuilt; it is not kept after the method returns.
                    XmlDocument regionCodeMappingXmlDoc = new XmlDocument();
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    regionCodeMappingXmlDoc.Load(_assembly.GetManifestResourceStream("SydaRo.Resources.RegionCodeMappings.xml"));

                    // The object is created only after the XML has loaded, so a failed load
                    // returns null and a later failure returns an object with empty fields.
                    RegionInfoObj = new RegionInfo();

                    // Finds the first Country element whose Code child equals the argument
                    // exactly; the comparison is case-sensitive.
                    XmlNode countryNode = regionCodeMappingXmlDoc.DocumentElement.SelectSingleNode("Country[Code='" + country + "']");
                    // An unknown country leaves CountryRegion empty, and the next step then adds
                    // no codes.
                    if (countryNode != null)
                    {
                        RegionInfoObj.CountryRegion = countryNode.SelectSingleNode("Region").InnerText;
                    }

                    if (!string.IsNullOrEmpty(RegionInfoObj.CountryRegion))
                    {
                        // Collects every Country element that shares the region, including the
                        // requested country itself, so the result covers the whole region and not
                        // just one country.
                        XmlNodeList RegionNodeList = regionCodeMappingXmlDoc.DocumentElement.SelectNodes("Country[Region='" + RegionInfoObj.CountryRegion + "']");
                        foreach (XmlNode RegionNode in RegionNodeList)
                        {
                            // Each code set is appended with a leading comma. For example, two
                            // countries in the region with codes "A" and "B" give ",A,B", so the
                            // string always starts with a comma once any code is added.
                            RegionInfoObj.ProductRegionCodes += "," + RegionNode.SelectSingleNode("RegionCodes").InnerText;
                        }
                    }
                }
                catch (Exception EX)
                {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in GetProductRegionCodesForCountry: "+ EX.Message,IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
            }//end null check for static var 
            // Returns the same shared object to every caller that asks for the same country, so a
            // change made by one caller is seen by the others.
            return RegionInfoObj;
        }//end method GetProductRegionCode
        /// <summary>
        /// Result type of GetProductRegionCodesForCountry; the constructor sets both fields to
        /// empty strings, so they are never null unless a caller sets them so.
        /// </summary>
        public class RegionInfo
        {
            /// <summary>
            /// A comma-separated list in which each entry is preceded by a comma, built from the
            /// RegionCodes of every country in the region.
            /// </summary>
            public string ProductRegionCodes;
            /// <summary>
            /// The Region text of the requested country, or empty if the country was not found.
            /// </summary>
            public string CountryRegion;
            
            public RegionInfo()
            {
                ProductRegionCodes = string.Empty;
                CountryRegion = string.Empty;
            }
        }
        
        /// <summary>
        /// Returns the name of a country in the best-matching language available in
        /// CountryNames.xml. It tries an element named after the language-country pair, then one
        /// named after the language alone, then "en". Inside the chosen element it reads the child
        /// named after the country code, and returns "United States" if any step finds nothing.
        /// </summary>
        public static string GetLocalizedCountryName(string countryCode, string languageCode)
        {
            // The document is loaded only on the first call and kept in the static field for every
            // later call.
            if (static_GetLocalizedCountryName_countryNamesXmlDoc == null)
            {
                static_GetLocalizedCountryName_countryNamesXmlDoc = new XmlDocument();
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("loading country names from xml",IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                Assembly _assembly = Assembly.GetExecutingAssembly();
                static_GetLocalizedCountryName_countryNamesXmlDoc.Load(_assembly.GetManifestResourceStream("SydaRo.Resources.Strings.CountryNames.xml"));
            }
            // The Windows UI culture can override the requested language: see the next condition.
            string WindowsLangCode = CultureInfo.CurrentUICulture.Name;
            string requestLangCulture;

            requestLangCulture = languageCode + "-" + countryCode;
            // For Chinese, or when Windows itself runs in Brazilian Portuguese, the UI culture
            // name is used as is. For example, a UI culture of "pt-BR" with languageCode "en" and
            // countryCode "US" looks up "pt-BR" first and then falls back to "en".
            if (languageCode == "zh" || WindowsLangCode == "pt-BR")
            {
                requestLangCulture = WindowsLangCode;
            }
            else
            {
                // Catalan, Basque and Galician have no names of their own here and are looked up
                // as Spanish. For example, "ca" with "ES" becomes "es-ES", and its fallback is
                // "es".
                if (languageCode == "ca" || languageCode == "eu" || languageCode == "gl")
                {
                    languageCode = "es";
                }
                requestLangCulture = languageCode + "-" + countryCode;
            }

            // The pair is used directly as an element name, so the XML must hold elements named
            // like "es-ES" under its root.
            XmlNode countryNamesXmlNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode(requestLangCulture);
            if (countryNamesXmlNode == null)
            {
                // This second lookup uses languageCode as it is at this point, so in the "ca",
                // "eu" and "gl" case it is already "es".
                countryNamesXmlNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode(languageCode);
            }

            if (countryNamesXmlNode == null)
            {
                // The last fallback before giving up; if even "en" is missing, the method returns
                // the fixed default.
                countryNamesXmlNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode("en");
            }

            if (countryNamesXmlNode != null)
            {
                // The country code is also used as an element name, so country entries must be
                // children such as "US" under each language element.
                XmlNode countryNameNode = countryNamesXmlNode.SelectSingleNode(countryCode);
                if (countryNameNode != null)
                {
                    return countryNameNode.InnerText;
                }
            }
            
            //Default if we can't find a localized country name
            return "United States";
        }
        /// <summary>
        /// Folds a country and a language into a language-country pair, for example "fr-FR" or
        /// "en-US". When a country has more than one language, the given one is kept only if it is
        /// one of those languages; otherwise a fixed default is used. Any country not listed
        /// becomes "en-US".
        /// </summary>
        public static string getLangCountryCodeForTranslationXML(string countryCode, string languageCode)
        {
            switch (countryCode)
            {
                case "US":
                    languageCode = "en";
                    break;
                // For example, ("CA", "fr") gives "fr-FR", ("CA", "en") gives "en-CA", and ("CA",
                // "de") falls back to "en-CA".
                case "CA": //english - french
                    if (!(languageCode == "en" || languageCode == "fr"))
                    {
                        languageCode = "en";
                    }
                    if (languageCode == "fr")
                    {
                        countryCode = "FR";
                    }
                    break;
                case "AR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                case "VE":
                // Each of these countries, including Spain itself, maps to the Spanish pair:
                // ("MX", "en") gives "es-ES".
                case "ES":
                    if (!(languageCode == "es"))
                    {
                        languageCode = "es";
                    }
                    countryCode = "ES";
                    break;
                // The country is kept, so ("BR", "en") gives "pt-BR".
                case "BR":
                    if (languageCode != "pt")
                    {
                        languageCode = "pt";
                    }
                    break;
                // Austria is folded into Germany, so both give "de-DE" whatever language is
                // passed.
                case "AT": //german - austria
                case "DE": //german - germany
                    countryCode = "DE";
                    languageCode = "de";
                    break;
                // The country becomes the upper-cased language, so ("BE", "fr") gives "fr-FR",
                // ("BE", "de") gives "de-DE", and any other language gives "nl-NL".
                case "BE": //belgium - dutch, belgium-french
                    if (!(languageCode == "fr" || languageCode == "de" || languageCode == "nl"))
                    {
                        languageCode = "nl";
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    break;
                // The same scheme as Belgium without Dutch: ("CH", "fr") gives "fr-FR", and ("CH",
                // "it") falls back to "de-DE".
                case "CH": //switzerland, french - german
                    if (!(languageCode == "fr" || languageCode == "de"))
                    {
                        languageCode = "de";
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    break;
                case "DK":
                    languageCode = "da";
                    break;
                case "FI":
                    languageCode = "fi";
                    break;
                case "FR":
                    languageCode = "fr";
                    break;
                case "IT":
                    languageCode = "it";
                    break;
                case "NL":
                    languageCode = "nl";
                    break;
                case "PL":
                    languageCode = "pl";
                    break;
                case "PT":
                    languageCode = "pt";
                    break;
                case "SE":
                    languageCode = "sv";
                    break;
                case "TR":
                    languageCode = "tr";
                    break;
                case "CN":
                    languageCode = "zh";
                    break;
                // English speakers get the plain US pair: ("HK", "en") gives "en-US", and any
                // other language gives "zh-HK".
                case "HK":
                    if (languageCode == "en")
                    {
                        languageCode = "en"; //english, US
                        countryCode = "US";
                    }
                    else
                    {
                        languageCode = "zh";
                    }
                    break;
                case "JP":
                    languageCode = "ja";
                    break;
                case "KR":
                    languageCode = "ko";
                    break;
                // ("TH", "en") gives "en-US"; any other language gives "th-TH".
                case "TH":
                    if (languageCode == "en")
                    {
                        languageCode = "en"; //english, US
                        countryCode = "US";
                    }
                    else
                    {
                        languageCode = "th";
                    }
                    break;
                // This covers every unlisted country, including English-speaking ones such as
                // "GB", "IE" or "AU", and also a null country code; all of them give "en-US".
                default:
                    countryCode = "US";
                    languageCode = "en";//english, US - default
                    break;
            }
            // For every country not handled by the default case, the country code passed in is
            // kept unless its case changed it, so its case is not normalized here.
            return languageCode + "-" + countryCode;
        }
        /// <summary>
        /// Returns one language code for a country, with "en" for any country not listed and for a
        /// null code. Where a country has more than one language, a single one is chosen: "BE"
        /// gives "nl" and "CH" gives "fr".
        /// </summary>
        public static string getDefaultLanguageForCountry(string countryCode)
        {
            string returnLang = "en";
            switch (countryCode)
            {
                case "US":
                case "CA":
                case "IE":
                case "GB":
                case "AU":
                case "SG":
                case "MY":
                case "IN":
                    returnLang = "en";
                    break;
                case "AR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                case "VE":
                    returnLang = "es";
                    break;
                case "BR":
                    returnLang = "pt";
                    break;
                case "AT":
                case "DE":
                    returnLang = "de";
                    break;
                // This matches the Belgian fallback in getLangCountryCodeForTranslationXML, which
                // also picks "nl" when the language is none of its three.
                case "BE":
                    returnLang = "nl";
                    break;
                case "DK":
                    returnLang = "da";
                    break;
                case "ES":
                    returnLang = "es";
                    break;
                case "FI":
                    returnLang = "fi";
                    break;
                // Switzerland defaults to French here, while getLangCountryCodeForTranslationXML
                // falls back to German for it; both results are as coded.
                case "CH":
                case "FR":
                    returnLang = "fr";
                    break;
                case "IT":
                    returnLang = "it";
                    break;
                case "NL":
                    returnLang = "nl";
                    break;
                case "PL":
                    returnLang = "pl";
                    break;
                case "PT":
                    returnLang = "pt";
                    break;
                case "SE":
                    returnLang = "sv";
                    break;
                case "TR":
                    returnLang = "tr";
                    break;
                case "CN":
                    returnLang = "zh";
                    break;
                case "JP":
                    returnLang = "ja";
                    break;
                case "KR":
                    returnLang = "ko";
                    break;
                case "HK":
                    returnLang = "zh";
                    break;
                case "TH":
                    returnLang = "th";
                    break;
                // The explicit English cases above give the same value as this default.
                default:
                    returnLang = "en";
                    break;
            }
            return returnLang;
        }
        /// <summary>
        /// Reads the nation number stored for the system profile in the registry and turns it into
        /// a two-letter country code. Any value not in the table, including a missing value, gives
        /// "WW". Some results, such as "NA" or "LA", are country codes that share their spelling
        /// with GetRegion's region codes, and GetRegion maps them to "WW".
        /// </summary>
        public static string GetOOBECountryCode()
        {
            //https://msdn.microsoft.com/en-us/library/windows/desktop/dd374073(v=vs.85).aspx

            const string UNKNOWN = "WW"; //this is what hp sdk returns if it can't identify the country, all other codes are actual valid country codes.  so rt can be WW 
            // S-1-5-18 is the well-known SID of the LocalSystem account, so this reads that
            // profile's Geo setting under HKEY_USERS and not the current user's. The default ""
            // makes a missing Nation value fall through to the unknown result.
            string RegCountryCode = Registry.Users.OpenSubKey(@"S-1-5-18\Control Panel\International\Geo").GetValue("Nation", "").ToString();

            // The registry value is compared as a decimal string, so each case must be written
            // exactly as stored. For example "244" returns "US", which GetRegion then maps to
            // "NA".
            switch (RegCountryCode)
            {
                case "3":
                    return "AF";
                case "6":
                    return "AL";
                case "8":
                    return "AD";
                case "9":
                    return "AO";
                case "10":
                    return "AS";
                case "10028789":
                    return "AX";
                case "4":
                    return "DZ";
                case "15":
                    return "AI";
                case "2":
                    return "AG";
                case "11":
                    return "AR";
                case "7":
                    return "AM";
                case "1":
                    return "AW";
                case "12":
                    return "AU";
                case "14":
                    return "AT";
                case "5":
                    return "AZ";
                case "19":
                    return "BW";
                case "22":
                    return "BS";
                case "17":
                    return "BH";
                case "23":
                    return "BD";
                case "18":
                    return "BB";
                case "28":
                    return "BJ";
                case "29":
                    return "BY";
                case "21":
                    return "BE";
                case "24":
                    return "BZ";
                case "20":
                    return "BM";
                case "26":
                    return "BO";
                case "27":
                    return "MM";
                case "25":
                    return "BA";
                case "32":
                    return "BR";
                case "34":
                    return "BT";
                case "35":
                    return "BG";
                case "37":
                    return "BN";
                case "38":
                    return "BI";
                case "40":
                    return "KH";
                case "39":
                    return "CA";
                case "41":
                    return "TD";
                case "43":
                    return "CG";
                case "44":
                    return "CD";
                case "47":
                    return "KY";
                case "46":
                    return "CL";
                case "45":
                    return "CN";
                case "49":
                    return "CM";
                case "50":
                    return "KM";
                case "135":
                    return "CX";
                case "48":
                    return "CC";
                case "51":
                    return "CO";
                case "58":
                    return "CK";
                case "54":
                    return "CR";
                case "55":
                    return "CF";
                case "56":
                    return "CU";
                case "57":
                    return "CV";
                case "108":
                    return "HR";
                case "59":
                    return "CY";
                case "75":
                    return "CZ";
                case "61":
                    return "DK";
                case "62":
                    return "DJ";
                case "63":
                    return "DM";
                case "65":
                    return "DO";
                case "66":
                    return "EC";
                case "67":
                    return "EG";
                case "69":
                    return "GQ";
                case "71":
                    return "ER";
                case "72":
                    return "SV";
                case "73":
                    return "ET";
                case "70":
                    return "EE";
                case "78":
                    return "FJ";
                case "77":
                    return "FI";
                case "80":
                    return "FM";
                case "81":
                    return "FO";
                case "84":
                    return "FR";
                case "76":
                    return "GF";
                case "86":
                    return "GM";
                case "87":
                    return "GA";
                case "88":
                    return "GE";
                case "94":
                    return "DE";
                case "89":
                    return "GH";
                case "98":
                    return "GR";
                case "90":
                    return "GI";
                case "91":
                    return "GD";
                case "93":
                    return "GL";
                case "96":
                    return "GP";
                case "99":
                    return "GT";
                case "100":
                    return "GN";
                case "101":
                    return "GY";
                case "103":
                    return "HT";
                case "106":
                    return "HN";
                case "104":
                    return "HK";
                case "109":
                    return "HU";
                case "110":
                    return "IS";
                case "113":
                    return "IN";
                case "114":
                    return "IO";
                case "111":
                    return "ID";
                case "116":
                    return "IR";
                case "119":
                    return "CI";
                case "121":
                    return "IQ";
                case "68":
                    return "IE";
                case "117":
                    return "IL";
                case "118":
                    return "IT";
                case "124":
                    return "JM";
                case "122":
                    return "JP";
                case "126":
                    return "JO";
                case "137":
                    return "KZ";
                case "129":
                    return "KE";
                case "131":
                    return "KP";
                case "133":
                    return "KI";
                case "134":
                    return "KR";
                case "136":
                    return "KW";
                case "130":
                    return "KG";
                case "138":
                    return "LA";
                case "140":
                    return "LV";
                case "139":
                    return "LB";
                case "141":
                    return "LT";
                case "142":
                    return "LR";
                case "145":
                    return "LI";
                case "146":
                    return "LS";
                case "147":
                    return "LU";
                case "148":
                    return "LY";
                case "151":
                    return "MO";
                case "149":
                    return "MG";
                case "167":
                    return "MY";
                case "160":
                    return "MU";
                case "165":
                    return "MV";
                case "166":
                    return "MX";
                case "152":
                    return "MD";
                case "156":
                    return "MW";
                case "158":
                    return "MC";
                case "154":
                    return "MN";
                case "155":
                    return "MS";
                case "157":
                    return "ML";
                case "159":
                    return "MA";
                case "162":
                    return "MR";
                case "163":
                    return "MT";
                case "176":
                    return "NL";
                case "168":
                    return "MZ";
                case "169":
                    return "AN";
                case "170":
                    return "NC";
                case "178":
                    return "NP";
                case "180":
                    return "NR";
                case "183":
                    return "NZ";
                case "182":
                    return "NI";
                case "175":
                    return "NG";
                case "52":
                    return "MP";
                case "177":
                    return "NO";
                case "164":
                    return "OM";
                case "190":
                    return "PK";
                case "161498099":
                    return "PS";
                case "192":
                    return "PA";
                case "194":
                    return "PG";
                case "185":
                    return "PY";
                case "187":
                    return "PE";
                case "195":
                    return "PW";
                case "196":
                    return "GW";
                case "201":
                    return "PH";
                case "191":
                    return "PL";
                case "193":
                    return "PT";
                case "202":
                    return "PR";
                case "197":
                    return "QA";
                case "198":
                    return "RE";
                case "200":
                    return "RO";
                case "203":
                    return "RU";
                case "204":
                    return "RW";
                case "207":
                    return "KN";
                case "208":
                    return "SC";
                case "210":
                    return "SN";
                case "214":
                    return "SM";
                case "218":
                    return "LC";
                case "248":
                    return "VC";
                case "259":
                    return "WS";
                case "205":
                    return "SA";
                case "215":
                    return "SG";
                case "143":
                    return "SK";
                case "212":
                    return "SI";
                case "213":
                    return "SL";
                case "30":
                    return "SB";
                case "209":
                    return "ZA";
                case "216":
                    return "SO";
                case "217":
                    return "ES";
                case "219":
                    return "SD";
                case "42":
                    return "LK";
                case "181":
                    return "SR";
                case "220":
                    return "SJ";
                case "221":
                    return "SE";
                case "222":
                    return "SY";
                case "223":
                    return "CH";
                case "232":
                    return "TG";
                case "237":
                    return "TW";
                case "228":
                    return "TJ";
                case "227":
                    return "TH";
                case "225":
                    return "TT";
                case "231":
                    return "TO";
                case "233":
                    return "ST";
                case "234":
                    return "TN";
                case "235":
                    return "TR";
                case "236":
                    return "TV";
                case "238":
                    return "TM";
                case "239":
                    return "TZ";
                case "229":
                    return "TC";
                case "240":
                    return "UG";
                case "241":
                    return "UA";
                case "224":
                    return "AE";
                case "242":
                    return "GB";
                case "244":
                    return "US";
                case "245":
                    return "BF";
                case "246":
                    return "UY";
                case "247":
                    return "UZ";
                case "174":
                    return "VU";
                case "206":
                    return "PM";
                case "249":
                    return "VE";
                case "251":
                    return "VN";
                case "250":
                    return "VG";
                case "252":
                    return "VI";
                case "253":
                    return "VA";
                case "254":
                    return "NA";
                case "257":
                    return "EH";
                case "260":
                    return "SZ";
                case "261":
                    return "YE";
                case "263":
                    return "ZM";
                case "264":
                    return "ZW";
                case "270":
                    return "ME";
                case "271":
                    return "RS";
                case "301":
                    return "AQ";
                case "306":
                    return "BV";
                case "315":
                    return "FK";
                case "318":
                    return "PF";
                case "319":
                    return "TF";
                case "322":
                    return "GU";
                case "324":
                    return "GG";
                case "325":
                    return "HM";
                case "328":
                    return "JE";
                case "330":
                    return "MQ";
                case "331":
                    return "YT";
                case "335":
                    return "NU";
                case "336":
                    return "NF";
                case "339":
                    return "PN";
                case "342":
                    return "GS";
                case "343":
                    return "SH";
                case "347":
                    return "TK";
                case "352":
                    return "WF";
                case "15126":
                    return "IM";
                case "19618":
                    return "MK";
                case "31706":
                    return "MF";
                case "161832015":
                    return "BL";
                case "161832256":
                    return "UM";
            }
            // Reached for every nation number without a case above, including the empty string
            // from a missing value.
            return UNKNOWN;
        }
    }
}
