/*
 * Looks up the product name, product line, name OID, product number and serial number for the
 * support request, mostly from registry values under the Devices key. Every getter branches on
 * RegistrationInfo.Instance.SelectDeviceSN. When it is empty, they read machine-wide values or
 * fall back to system information. When it is set, they read that device's subkey under HKLM and,
 * failing that, the matching key under HKCU. Product line and product number are filtered by
 * regular expressions, and a rejected value behaves as if it were missing.
 */
using System;
using System.Linq;
using IXVEVO.SupportFramework.Common.SystemInformation;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportAssistant.Engine.Contact;
using System.Text.RegularExpressions;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Product infomation
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Get product full name
        /// </summary>
        /// <returns>Return the product full name</returns>
        public static string GetProductFullName()
        {
            // Stays empty when neither device key is found in the serial-number branch, so callers
            // can receive an empty name.
            string productFN = "";

            #region Productmarketingname from multi properties
            if (String.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN))
            {
                RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices");
                if (productKey != null)
                {
                    // When the Devices key exists, its ProductName is used even if empty; system
                    // information is consulted only when the key itself is missing.
                    productFN = (string)productKey.GetValue("ProductName", "");
                }
                else
                {
                    HPSystemInformation sys = new HPSystemInformation();
                    productFN = sys.ProductName;
                }
            }
            else
            {
                // The HKLM path includes the 64-bit path segment, while the HKCU fallback path has
                // no such segment.
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN == null)
                {
                    productSN = productSN = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                }
                if (productSN != null)
                {
                    productFN = (string)productSN.GetValue("ProductName", "");
                }

            }
            #endregion

            return productFN;
        }

        /// <summary>
        /// Get product line. 
        /// </summary>
        /// <returns>
        /// Return product line, like "KV". If PL couldn't get from registry, specify type by the product book name in config file.
        /// </returns>
        public static string GetProductLine()
        {
            string productLine = String.Empty;

            // With no selected device, the code is derived from the configured product book name
            // rather than from the registry.
            if (String.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN))
            {
                string prodBookName = SharedCommon.ProductLine;
                if (!string.IsNullOrEmpty(prodBookName))
                {
                    // A book name that contains touchsmart in any letter case maps to TS before
                    // the suffix rule is tried.
                    if (prodBookName.ToLowerInvariant().Contains("touchsmart"))
                    {
                        productLine = "TS";
                    }
                    else
                    {
                        // Otherwise the last two characters are upper-cased; for example, a name
                        // ending in kv yields KV.
                        productLine = prodBookName.Substring(prodBookName.Length - 2).ToUpper();
                    }
                }
                else
                {
                    // With no book name at all, KV is the default.
                    productLine = "KV";
                }
            }
            else
            {
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN != null)
                {
                    string plCode = (string)productSN.GetValue("ProductLineCode", "");
                    // Only letters and digits are accepted. An empty, missing or punctuated code
                    // such as K-V leaves productLine empty and triggers the HKCU lookup below.
                    if (Regex.IsMatch(plCode, "^[A-Za-z0-9]+$"))
                        productLine = plCode;
                }
            }

            // This is reached with an empty result only from the serial-number branch, because the
            // no-device branch always assigns a non-empty code.
            if (String.IsNullOrEmpty(productLine))
            {
                RegistryKey productSN = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN != null)
                {
                    string plCode = (string)productSN.GetValue("ProductLineCode", "");
                    if (Regex.IsMatch(plCode, "^[A-Za-z0-9]+$"))
                        productLine = plCode;
                }
            }

            return productLine;
        }

        /// <summary>
        /// Get product name OID. For multi-languages.
        /// </summary>
        /// <returns>Return product name OID</returns>
        public static string GetProductNameOid()
        {
            string productNumberOid = string.Empty;

            // Without a selected device, the ProductNameOid value is read from the Devices key
            // itself rather than from a device subkey.
            if (String.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN))
            {
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\");
                if (productSN != null)
                {
                    productNumberOid = (string)productSN.GetValue("ProductNameOid", "");
                }
            }
            else
            {
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN != null)
                {
                    productNumberOid = (string)productSN.GetValue("ProductNameOid", "");
                }
            }

            // Falls back to HKCU when HKLM gave nothing. With no selected device, the path ends in
            // Devices\ and reads that key's value. Unlike the line and number getters, the OID is
            // not pattern-checked.
            if (String.IsNullOrEmpty(productNumberOid))
            {
                RegistryKey productSN = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN != null)
                {
                    productNumberOid = (string)productSN.GetValue("ProductNameOid", "");
                }
            }

            return productNumberOid;
        }

        /// <summary>
        /// Get product number.
        /// </summary>
        /// <returns>
        /// Return product number, like KQ133AA#ABZ. This function will split off "#", then return the left part.
        /// </returns>
        public static string GetProductNumber()
        {
            string productNumber = "";

            if (String.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN))
            {
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices");
                if (productSN != null)
                {
                    string value = (string)productSN.GetValue("ProductNumber", "");
                    // Only letters, digits and # are accepted; any other value is treated as
                    // absent.
                    if (Regex.IsMatch(value, "^[A-Za-z0-9#]+$"))
                        productNumber = value;
                }

                // An absent or rejected registry value falls back to the system information
                // product number. That number skips the pattern check but still goes through the #
                // trim below.
                if (String.IsNullOrEmpty(productNumber))
                {
                    productNumber = new HPSystemInformation().ProductNumber;
                }
            }
            else
            {
                RegistryKey productSN = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                if (productSN == null)
                {
                    productSN = productSN = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                }
                if (productSN != null)
                {
                    string value = (string)productSN.GetValue("ProductNumber", "");
                    if (Regex.IsMatch(value, "^[A-Za-z0-9#]+$"))
                        productNumber = value;
                }

            }

            // Some BIOS support product numbers that contain "#". This is not a best practice, but it has shipped in
            // some PCs/notebooks. Since "#" is used to separate the product number from the serial number, 
            // we need to handle this so we don't pass the serial number as part of the product number.
            if (!string.IsNullOrEmpty(productNumber) && productNumber.Contains("#"))
            {
                // Keeps the text before the first #: AB1#CD#E gives AB1, and a value that starts
                // with # becomes empty.
                productNumber = productNumber.Substring(0, productNumber.IndexOf('#'));
            }

            return productNumber;
        }

        /// <summary>
        /// Get serial number.
        /// </summary>
        /// <returns>Return serial number, like "8CK0240P9L"</returns>
        public static string GetSerialNumber()
        {
            string serialNumber = "";

            // With a selected device, its serial is returned unchanged; otherwise the serial comes
            // from system information.
            if (String.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN))
            {
                HPSystemInformation sys = new HPSystemInformation();
                serialNumber = sys.SerialNumber;
            }
            else
            {
                serialNumber = RegistrationInfo.Instance.SelectDeviceSN;
            }

            return serialNumber;
        }
    }
}
