/*
 * Works out and caches the locale and the PC product line code. CountryCode, OOBECountryCode and
 * LanguageCode each call UpdateLangCountry when their cached field is empty, and that call
 * refreshes all three fields and Region together. Registry values under
 * Common.WarrantyCheckerRegKey can replace the locale, the language or the product line.
 * GetPCProductLine caches its first non-empty answer for the life of the process.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;

namespace SydaRo.Models
{
    public static class SystemInfo
    {
        static private string m_CountryCode;
        /// <summary>
        /// An empty or null cache causes a recompute on each read. Once set, the value lasts until
        /// UpdateLangCountry is called again.
        /// </summary>
        static public string CountryCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_CountryCode))
                {
                    UpdateLangCountry();
                }
                return m_CountryCode;
            }
        }

        static private string m_OOBECountryCode;
        static public string OOBECountryCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_OOBECountryCode))
                {
                    UpdateLangCountry();
                }
                return m_OOBECountryCode;
            }
        }

        static private string m_LanguageCode;
        static public string LanguageCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_LanguageCode))
                {
                    UpdateLangCountry();
                }
                return m_LanguageCode;
            }
        }

        static public string Region { get; private set; }

        /// <summary>
        /// Can also be called directly to pick up a changed locale. The previous values are
        /// captured first, only so that a change can be logged.
        /// </summary>
        static public void UpdateLangCountry()
        {
            string previousCountryCode = (m_CountryCode == null ? String.Empty : m_CountryCode);
            string previousLanguageCode = (m_LanguageCode == null ? String.Empty : m_LanguageCode);

            string langCountryCode = LangCountry.GetLangCountryCode();
            string simulatedCountryLang = String.Empty;
            // In sample UI mode, "SimulatedLocale" replaces the whole code, and the language is
            // still cut from it. Otherwise "SimulateLang" overrides only the language, and the
            // country comes from the real code.
            if (Common.IsSimulatedForSampleUI)
            {
                if (Common.WarrantyCheckerRegKey != null)
                {
                    simulatedCountryLang = (string)Common.WarrantyCheckerRegKey.GetValue("SimulatedLocale", String.Empty);
                    if (simulatedCountryLang != String.Empty)
                    {
                        langCountryCode = simulatedCountryLang;
                        simulatedCountryLang = String.Empty;
                    }
                }
            }
            else if (Common.WarrantyCheckerRegKey != null)
            {
                simulatedCountryLang = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateLang", String.Empty);
            }

            // Set the variables now so future calls won't be so expensive.

            // divide simLang into 2, 3 chars
            if (simulatedCountryLang == String.Empty)
            {
                // Expects a language–separator–country layout, such as "en-us", which gives "en".
                // A code shorter than three characters makes Substring throw here or below.
                m_LanguageCode = langCountryCode.Substring(0, 2);
            }
            else
            {
                m_LanguageCode = simulatedCountryLang;
            }

            // Everything after the separator, in upper case, so "en-us" gives "US".
            m_CountryCode = langCountryCode.Substring(3).ToUpper();

            Region = LangCountry.GetRegion(m_CountryCode);

            // Logs only when the country or language actually changed since the last call.
            if (previousCountryCode != m_CountryCode || previousLanguageCode != m_LanguageCode)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(
                        "UpdateLangCountry: CountryCode=" + m_CountryCode + "; LanguageCode=" + m_LanguageCode
                        + " previousCountryCode=" + previousCountryCode + "; previousLanguageCode=" +
                        previousLanguageCode);
                }
            }
            // Refreshed on every call, independent of the simulation values.
            m_OOBECountryCode = LangCountry.GetOOBECountryCode();
        }

        private static string _pcProductLine;
        /// <summary>
        /// Returns a short product line code. The simulated registry value wins and is returned
        /// unchanged. Otherwise the code comes from the ProductLine registry value, or failing that
        /// the first WMI SystemFamily result, reduced and mapped below.
        /// </summary>
        public static string GetPCProductLine()
        {
            if (!String.IsNullOrEmpty(_pcProductLine))
            {
                return _pcProductLine;
            }

            // The "6J" default survives only if the registry read itself throws. A missing key or
            // failed match moves on to WMI, and if WMI also yields nothing, the result is an empty
            // string.
            string productLine = "6J";
            string simulatedProductLine = String.Empty;
            if (Common.WarrantyCheckerRegKey != null)
            {
                simulatedProductLine = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateProductLineCode", String.Empty);
            }

            if (simulatedProductLine == String.Empty)
            {
                try
                {
                    // A missing registry key leaves productLine empty, so the WMI fallback below
                    // is used.
                    productLine = (string)Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPActiveSupport)?.GetValue("ProductLine", "");
                    // The registry value is used only if its first 11 characters are letters,
                    // digits or underscores. Anything else is cleared so that WMI is tried.
                    Regex productLineRegex = new Regex(@"^[a-zA-Z0-9_]{11}");
                    if (String.IsNullOrEmpty(productLine) || (productLineRegex.IsMatch(productLine) == false))
                    {
                        productLine = "";
                    }

                    if (String.IsNullOrEmpty(productLine))
                    {
                        string Query = "Select SystemFamily from MS_SystemInformation";
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\wmi", Query))
                        {
                            foreach (ManagementObject mo in searcher.Get())
                            {
                                productLine = (string)mo["SystemFamily"];
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in getProductLine: " + e.Message);
                    }
                }
                if (!String.IsNullOrEmpty(productLine))
                {
                    // Values of 11 or more characters are reduced to characters 9 and 10:
                    // "ABCDEFGHI7S" gives "7S", which then maps to "KV". Shorter values, such as a
                    // short SystemFamily, are kept whole and only upper-cased.
                    if (productLine.Length >= 11)
                        productLine = productLine.Substring(9, 2);
                    productLine = productLine.ToUpperInvariant();
                    if (productLine == "6V")
                    {
                        productLine = "6J";
                    }
                    else if (productLine == "7S" || productLine == "4T")
                    {
                        productLine = "KV";
                    }
                }
            }
            else
            {
                productLine = simulatedProductLine;
            }
            // An empty result is stored too, but the check at the top treats it as missing, so
            // later calls recompute it.
            _pcProductLine = productLine;
            return productLine;
        }
    }
}
