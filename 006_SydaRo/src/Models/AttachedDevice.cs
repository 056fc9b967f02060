/*
 * Keeps the registry record of one attached device, stored as a subkey named by its serial number.
 * The first constructor opens or creates that subkey and seeds it from caller values when the
 * device is new; the second wraps an existing subkey, typically one found by enumeration. Both
 * then run the base class's PopulateFromRegistry, InitWarrantyAndProductDetails and
 * SetDefaultEOSDate in that order, once ProductRegistryKey and the serial number are set. Delete
 * resets the product and removes its subkey.
 */
using System;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;

namespace SydaRo.Models
{
    public class AttachedDevice : GenericProductBase
    {
        /// <summary>
        /// Fixed at 1 for every attached device, replacing the base class value.
        /// </summary>
        public override int AssumedBaseWarrantyPeriod
        {
            get { return 1; }
        }


        /// <summary>
        /// Stored in the device subkey as the text "True" or "False". An absent value reads as
        /// false, and Convert.ToBoolean parses the stored text.
        /// </summary>
        public bool IsSimulatedProduct
        {
            get { return Convert.ToBoolean(ProductRegistryKey.GetValue("IsSimulatedProduct", "False")); }
            // Write failures are swallowed, so with no usable device key the flag is simply not
            // saved.
            set 
            {
                try
                {
                    ProductRegistryKey.SetValue("IsSimulatedProduct", value.ToString());
                }
                catch { }
            }
        }

        // Grab all the data from the Registry

        public AttachedDevice(string pLineGroup, string pNumber, string sNumber, string sModel, bool isSimulated = false, bool isForParsing = false)
        {
            // Anything from a '#' onward is dropped, so "ABC123#X" becomes "ABC123". A '#' at
            // index 0 is left in place because the test is > 0.
            int simulate = pNumber.IndexOf("#");
            if (simulate > 0)
            {
                pNumber = pNumber.Substring(0, simulate);
            }
            string tempFullSerialNumber = sNumber;
            // The registry key name uses at most the first 10 characters, so "CN12345678AB" is
            // stored under "CN12345678". The untruncated value is kept in tempFullSerialNumber for
            // FullSerialNumber.
            if (sNumber.Length > 10)
            {
                sNumber = sNumber.Substring(0, 10);
            }
            // Parsing mode fills the fields straight from the arguments, with the full serial, and
            // returns before any registry access or warranty setup.
            if (isForParsing)
            {
                m_ProductLineGroup = pLineGroup;
                m_ProductNumber = pNumber;
                m_SerialNumber = tempFullSerialNumber;
                m_ProductName = sModel;
                return;
            }
            bool isNewDevice = false;
            try
            {
                // The key is opened writable so the property setters below can store values. If
                // opening or creating it throws, the error is only logged and ProductRegistryKey
                // may stay null.
                ProductRegistryKey = Common.DevicesRegKey.OpenSubKey(sNumber, true);
                if (ProductRegistryKey == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Creating new device key for " + sNumber, DebugLog.IndentType.None);
                    }
                    ProductRegistryKey = Common.DevicesRegKey.CreateSubKey(sNumber);
                    isNewDevice = true;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error creating ProductRegistryKey in GenericProductBase constructor: " + e.Message, DebugLog.IndentType.None);
                }
            }
            // Only a freshly created key is seeded through the properties. An existing device sets
            // just the truncated serial field, and PopulateFromRegistry supplies the rest from
            // what was stored before.
            if (isNewDevice)
            {
                // Since this is a new device, set parameters to what is passed in.
                ProductNumber = pNumber;
                SerialNumber = sNumber;
                FullSerialNumber = tempFullSerialNumber;
                ProductName = sModel;
            }
            else
            {
                m_SerialNumber = sNumber;
            }
            ProductLineGroup = pLineGroup;
            // Runs for new and existing devices alike, so the stored simulated flag is overwritten
            // with the argument on every construction.
            IsSimulatedProduct = isSimulated;

            PopulateFromRegistry();
            InitWarrantyAndProductDetails();
            SetDefaultEOSDate();
        }


        /// <summary>
        /// Wraps a key the caller already holds. A null key leaves the object unpopulated.
        /// </summary>
        public AttachedDevice(ref RegistryKey ProductRegistryKeyPassed)
        {
            ProductRegistryKey = ProductRegistryKeyPassed;
            // The serial is the text after the last backslash of the key's full name, so a key
            // ending in "\Devices\CN12345678" yields "CN12345678".
            if (ProductRegistryKey != null)
            {
                // Get the serial number, and run code to obtain the rest of the data.
                SerialNumber = ProductRegistryKey.Name.Substring(
                    (ProductRegistryKeyPassed.Name.LastIndexOf(@"\")) + 1);
                PopulateFromRegistry();
                if (string.IsNullOrEmpty(m_ProductLineGroup))
                {
                    // An empty line group is defaulted to "PRN" only when Common.HPSAVersion
                    // parses lower than 8.1.0.0. Otherwise it stays empty.
                    if (new Version(Common.HPSAVersion) < new Version("8.1.0.0"))
                        m_ProductLineGroup = "PRN";
                }
                InitWarrantyAndProductDetails();
                SetDefaultEOSDate();
            }
        }

        /// <summary>
        /// Removes "Devices\&lt;serial&gt;" under WarrantyCheckerRegKey, using the stored serial of
        /// at most 10 characters. The false argument makes an already missing key a no-op, and the
        /// held key is then cleared.
        /// </summary>
        public void Delete()
        {
            ResetProduct();
            Common.WarrantyCheckerRegKey.DeleteSubKey(@"Devices\" + m_SerialNumber, false);
            ProductRegistryKey = null;
        }

    }
}
