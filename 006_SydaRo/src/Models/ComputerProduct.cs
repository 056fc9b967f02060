/*
 * Models the local computer as a product. Its product number, serial and name come from registry
 * simulation values or from WMI, and its product-line code is mapped to a group. A region code is
 * split off the product number, and attached devices are loaded from a registry cache and
 * reordered by warranty end date. Most constructors run Init, which does these steps in a fixed
 * order. DeviceEnumerator first reconciles long-serial printer keys in the shared devices registry
 * key, then builds one AttachedDevice per nicknamed key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

using HPWCUtils = SydaRo.Utils;
using SydaRo.Models;

namespace SydaRo.Models
{
	public class ComputerProduct : GenericProductBase
	{
		/// <summary>
		/// Filled only by StripRegionCode from the text after '#'. When it stays null or empty,
		/// IsProductValidForRegionCountry returns false unless the EOS date has already passed.
		/// </summary>
		private string ProductRegionCode;
		/// <summary>
		/// Passed to GetAttachedProductsListFromCache. Null or empty loads every cached device;
		/// otherwise only the key whose name matches it case-insensitively is loaded.
		/// </summary>
		private string _attachedDeviceSN;
		/// <summary>
		/// Set when a simulated SKU or serial is found, or by the four-argument constructor. When
		/// true, Init skips the WMI lookup, so simulated values are not overwritten.
		/// </summary>
		public bool IsSimulatedSKU;

		/// <summary>
		/// A VB Collection of AttachedDevice objects keyed by device serial. RemoveAttachedProduct
		/// and ReorderProductsListBasedonDates rely on that key.
		/// </summary>
		public Collection AttachedProducts;
        /// <summary>
        /// Fixed at 2. The four-argument constructor copies it into BaseWarrantyPeriod and marks
        /// the base warranty as assumed.
        /// </summary>
        public override int AssumedBaseWarrantyPeriod
        {
            get
            {
                return 2;
            }
        }


        public ComputerProduct() // Constructor
        {
            Init();
        }

        /// <summary>
        /// Order matters here. The registry key must be set before PopulateFromRegistry and
        /// SimulateSKUSerials read from it. Simulation must run before RetrieveSystemInfo so a
        /// simulated SKU suppresses the WMI query. Warranty details and the EOS default follow once
        /// identity is known, and the attached list is rebuilt last.
        /// </summary>
        private void Init()
        {
            // When the shared PC key is null, ProductRegistryKey is left as it is, and both
            // registry reads in SimulateSKUSerials are skipped.
            if (HPWCUtils.Common.PCRegKey != null)
            {
                ProductRegistryKey = HPWCUtils.Common.PCRegKey;
            }
            PopulateFromRegistry();
            SimulateSKUSerials();
            if (!IsSimulatedSKU)
            {
                RetrieveSystemInfo();
            }
            InitWarrantyAndProductDetails();
            SetDefaultEOSDate();
            RefreshProductsList();
        }

        public ComputerProduct(string attachDeviceSN) // Constructor
        {
            _attachedDeviceSN = attachDeviceSN;
            Init();
        }
        /// <summary>
        /// Stores the supplied warranty before Init, so the later steps see it.
        /// </summary>
        public ComputerProduct(warrantyInfo warrantyRef) // Constructor
        {
            m_warrantyInfo = warrantyRef;
            Init();
        }

        /// <summary>
        /// Builds a product from explicit values without calling Init, so there is no registry, WMI
        /// or attached-device lookup. The product-line code comes from the group: "CPC" gives "6J"
        /// and any other value gives "KV".
        /// </summary>
        public ComputerProduct(string pLineGroup, string pNumber, string sNumber, string sModel) 
        {
            if (HPWCUtils.Common.WarrantyCheckerRegKey != null)
            {
                ProductRegistryKey = HPWCUtils.Common.PCRegKey;
            }
            m_ProductLineGroup = pLineGroup;
            // Splitting here also records the region code, e.g. "X100#R1" is stored as "X100" with
            // region "R1".
            pNumber = StripRegionCode(pNumber);
            m_ProductNumber = pNumber;
            m_SerialNumber = sNumber;
            m_ProductName = sModel;
            BaseWarrantyPeriod = AssumedBaseWarrantyPeriod;
            UsingAssumedBaseWarranty = true;
            m_ProductLineCode = (pLineGroup == "CPC" ? "6J" : "KV");
            IsSimulatedSKU = true;
        }

        public string StripRegionCode(string pNumber)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Original product number: " + pNumber);
            }

            // Only a '#' after the first character splits the number. With no '#' at all, the
            // number and any earlier region code stay unchanged. Everything after the first '#'
            // becomes the region code.
            int i = pNumber.IndexOf("#");
            if (i > 0)
            {
                ProductRegionCode = pNumber.Substring(i + 1);
                pNumber = pNumber.Substring(0, i);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Region code: " + ProductRegionCode);
                }
            }
            return pNumber;
        }

        /// <summary>
        /// Once the current time reaches EOSDate, this returns true without any region check.
        /// Before that it needs three things: a stored region code, a system region of NA, EMEA,
        /// APJ or LA, and the country's allowed region codes containing that code.
        /// </summary>
        public bool IsProductValidForRegionCountry()
        {
            if (DateTime.Now >= EOSDate)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("today >= EOSDate");
                }
                return (true);
            }


            if (String.IsNullOrEmpty(ProductRegionCode))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("No region code in product number");
                }
                return (false);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("region code in product number: " + ProductRegionCode);
            }

            var codeInfo = HPWCUtils.LangCountry.GetProductRegionCodesForCountry(SystemInfo.CountryCode);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Allowed region codes: " + codeInfo.ProductRegionCodes);
            }

            return (SystemInfo.Region == "NA" || SystemInfo.Region == "EMEA" || SystemInfo.Region == "APJ" || SystemInfo.Region == "LA") && codeInfo.ProductRegionCodes.Contains(ProductRegionCode);
        }

        /// <summary>
        /// Explicit arguments take priority. An empty argument falls back to the SimulateSKU or
        /// SimulateSerial registry value, which is read only when a registry key exists. Either
        /// value being present marks the product as simulated.
        /// </summary>
        public void SimulateSKUSerials(string simulateSKU = "", string simulateSerial = "")
        {
            // if we are simulating some warranty info here, then override the actual values retrieved from the pc, if/when set
            if (simulateSKU == string.Empty && ProductRegistryKey != null)
            {
                simulateSKU = (string) (ProductRegistryKey.GetValue("SimulateSKU", string.Empty));
            }
            if (simulateSKU != string.Empty)
            {
                m_ProductNumber = StripRegionCode(simulateSKU);
                IsSimulatedSKU = true;
            }

            if (simulateSerial == string.Empty && ProductRegistryKey != null)
            {
                simulateSerial = (string) (ProductRegistryKey.GetValue("SimulateSerial", string.Empty));
            }
            if (simulateSerial != String.Empty)
            {
                m_SerialNumber = simulateSerial;
                IsSimulatedSKU = true;
            }


            // Runs on every call, simulated or not, so the product-line code and group are always
            // refreshed from the system.
            ProductLineCode = SystemInfo.GetPCProductLine();
            // Maps product-line codes to four groups. A code not listed here leaves
            // ProductLineGroup unchanged.
            switch (m_ProductLineCode)
            {
                case "6J":  // Consumer Notebook   
                case "1M":  // Consumer Notebook Essential    
                case "6V":  // Consumer p3000 Notebook
                            // Consumer Notebook
                    ProductLineGroup = "CPC";
                    break;
                case "KV":  // Premium Business Notebook                           
                case "7S":  // Premium BIZ Notebook Essential                    
                case "4T":  // Premium Mobile Workstation
                            // Business Notebook
                    ProductLineGroup = "NPC";
                    break;
                case "5U": // Enterprise Mobile Workstation
                case "7F": // Elite (Premium) Business Notebook   
                case "5X": // Enterprise Business Notebook
                case "DG": // Premium Mobile Thin Client
                case "GA": // Premium Consumer Professional Notebook
                    // Business Notebook                        
                    ProductLineGroup = "BPC";
                    break;

                case "AN":  // Consumer Office Desktop MS Win   
                case "6U":  // Consumer Desktop   
                case "TA":  // Desktop mini  
                case "8J":  // business desktop performance
                case "EZ":  // Business Desktop Performance Convertible*
                    // Business Desktop
                    ProductLineGroup = "BNB";
                    break;
            }
        }

        /// <summary>
        /// Runs three WMI queries, each in its own try block, so a failing query just leaves that
        /// value empty. In each foreach loop the last returned instance wins.
        /// </summary>
        public void RetrieveSystemInfo()
        {

            string SKUProductNumber = string.Empty;
            try
            {
                // SystemProduct is the more dominant provider of the SKU, but since it's not available in older Operating Systems,
                // Use the SystemInformation WMI Class
                var ComputerSKUSearcher = new ManagementObjectSearcher(@"root\wmi", "Select * from MS_SystemInformation");
                // Get SystemSKU
                foreach (ManagementObject tmpInstance in ComputerSKUSearcher.Get())
                    SKUProductNumber = tmpInstance["SystemSKU"].ToString();
            }
            catch (Exception ex)
            {
            }
            // The uppercase full number, region suffix included, goes to ProductNumber.
            // m_ProductNumber is then set to the stripped text, which records the region code as a
            // side effect.
            ProductNumber = SKUProductNumber.ToUpper();
            m_ProductNumber = StripRegionCode(SKUProductNumber);

            string SerialNumber = string.Empty;
            try
            {
                // SystemProduct is the more dominant provider of the SN, but since it's not available in older Operating Systems,
                // Use the Bios WMI Class
                var SerialSearcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * from Win32_BIOS");
                // Get SerialNumber
                foreach (ManagementObject tmpInstance in SerialSearcher.Get())
                    SerialNumber = tmpInstance["SerialNumber"].ToString();
            }
            catch
            {
            }
            // Uppercased like the product number, so an empty result stays empty.
            m_SerialNumber = SerialNumber.ToUpper();

            // Fetch the product name in case it was not gotten from reg and UI
            string productName = string.Empty;

            try
            { 
                // SystemProduct is the more dominant provider of the SKU and Family number
                var ComputerProductSearcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * from Win32_ComputerSystemProduct");
                // Get Name
                foreach (ManagementObject tmpInstance in ComputerProductSearcher.Get())
                    productName = tmpInstance["Name"].ToString();
            }
            catch
            {
            }

            // The WMI name is used only when no product name is already known, so an existing name
            // takes precedence.
            if (string.IsNullOrEmpty(m_ProductName))
            {
                ProductName = productName;
            }

        }

        /// <summary>
        /// Discards the previous collection, reloads from the registry cache using the serial
        /// filter fixed at construction, then reorders by date.
        /// </summary>
        public void RefreshProductsList()
        {
            if (AttachedProducts != null)
            {
                AttachedProducts.Clear();
                this.AttachedProducts = null;
            }
            AttachedProducts = new DeviceEnumerator().GetAttachedProductsListFromCache(_attachedDeviceSN);
            ReorderProductsListBasedonDates();
        }

        /// <summary>
        /// Feeds each device into a SortedList through AddToSortedListBasedOnDates, keyed on its
        /// overall warranty end date. A device without warranty data is given DateTime.MinValue.
        /// Any exception is only logged.
        /// </summary>
        public void ReorderProductsListBasedonDates()
        {
            try
            {
                if (AttachedProducts != null && this.AttachedProducts.Count > 0)
                {
                    System.Collections.SortedList slAttachedProducts = new System.Collections.SortedList();

                    foreach (AttachedDevice objComputer in AttachedProducts)
                    {
                        HPWCUtils.Common.AddToSortedListBasedOnDates(ref slAttachedProducts, (objComputer.Warranty == null) ? DateTime.MinValue : objComputer.Warranty.overallWarrantyEndDate, objComputer);
                    }
                    // A VB Collection cannot be sorted in place, so it is emptied and refilled in
                    // the SortedList's enumeration order.
                    AttachedProducts.Clear();
                    foreach (DictionaryEntry de in slAttachedProducts)
                    {
                        AttachedDevice objComputer = (AttachedDevice)de.Value;
                        // Re-adds each device keyed by its serial so lookups by serial keep
                        // working after the reorder.
                        AttachedProducts.Add(objComputer, objComputer.SerialNumber, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ReorderProductsListBasedonDates: " + ex.Message);
                }
            }
        }

        // This method needs access to WCDeviceMgr, which is only available in .exe applications.
        // Hence, Gui is updated outside this call from within the exe window
        public void UpdateWarrantyDatesForAllProducts(GenericProductBase ignoreProduct = null, bool? isSimulatedUI = null)
        {
            // A null isSimulatedUI means the app-wide flag decides, and that flag is false when no
            // app instance exists. In simulated mode, stored registry values are read instead of
            // recomputing dates. ignoreProduct is compared by reference, so only that exact
            // object, possibly this one, is skipped.
            bool isSimulatedForSampleUI = false;
            if (isSimulatedUI == null)
            {
                isSimulatedForSampleUI = (HPWCUtils.Common.AppInstance != null && HPWCUtils.Common.IsSimulatedForSampleUI);
            }
            else //Use the value that was set it by the app
            {
                isSimulatedForSampleUI = isSimulatedUI.Value;
            }
            if (isSimulatedForSampleUI)
            {
                ReadSimulatedValuesFromRegistry();
            }
            else if (ignoreProduct != this && Warranty != null)
            {
                Warranty.SetWarrantyDates();
                Warranty.SetWarrantyPeriodStates();
            }

            // Now for attached products
            if (this.AttachedProducts != null)
            {
                foreach (AttachedDevice objComputer in this.AttachedProducts)
                {
                    // Applies the same choice per attached device: read simulated values, or
                    // recompute dates and period states unless it is the ignored device.
                    if (isSimulatedForSampleUI)
                    {
                        objComputer.ReadSimulatedValuesFromRegistry();
                    }
                    else if (ignoreProduct != objComputer && objComputer.Warranty != null)
                    {
                        objComputer.Warranty.SetWarrantyDates();
                        objComputer.Warranty.SetWarrantyPeriodStates();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the device's cached data through Delete, then removes it from the collection.
        /// Returns false without any change when no entry has that serial key.
        /// </summary>
        public bool RemoveAttachedProduct(string deviceSerial)
        {
            if (AttachedProducts.Contains(deviceSerial))
            {
                ((AttachedDevice)AttachedProducts[deviceSerial]).Delete();
                AttachedProducts.Remove(deviceSerial);
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// This method gets the BOD from decoding the SN. This is later cached for future decode reference. It is most accurate when serviceId is available, 
        /// meaning only for pc's for now
        /// </summary>
        /// <returns>DateTime set to BOD of the PC</returns>
        public DateTime GetBODFromServiceIdOrSerialDecode(bool serviceIdOnly = false)
        {
            // An empty value means the key is absent or unreadable. Unless serviceIdOnly is set,
            // the fallback is the manufacturing date plus 90 days.
            string wsdStr = getINIValue("c:\\hp\\support\\HPsysdrv.dat", "BFirst");
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("wsdStr from HPsysdrv.dat: " + wsdStr);
            }
            if (wsdStr == String.Empty) // serviceID is another way to get a warranty start date. The format is YYYY-MM-DD HH:MM:SS UTC but this may fail for non-English locales.
            {
                if (serviceIdOnly == false)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("serviceId not available, returning 90+ days from mfg date");
                    }
                    // DateTime.MinValue has year 1, so this test detects an unset manufacturing
                    // date and lets the method fall through to MinValue.
                    if (m_MFGDate.Year != 1)  // if it is 0 then mfgdate has not happened
                    {
                        return m_MFGDate.AddDays(90);
                    }
                }
            }
            else  // service id read success. read BOD in en-US
            {
                try
                {
                    // Turning the " UTC" suffix into "Z" makes DateTime.Parse treat the value as
                    // UTC and return it converted to local time. The fixed en-US culture keeps the
                    // parse independent of the user's locale.
                    return DateTime.Parse(wsdStr.Replace(" UTC", "Z"), new CultureInfo("en-US"));
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Error parsing serviceID='" + wsdStr + "' into date:" + ex.Message);
                    }
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Returning min date");
            }
            // DateTime.MinValue is the "unknown" result. It is returned after a parse failure,
            // when no value exists and serviceIdOnly is set, or when the manufacturing date is
            // unset.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Reads the whole file and searches it for the key case-insensitively, anywhere in the
        /// text. The value is everything after the key plus one separator character, up to the next
        /// carriage return. With no carriage return after the match, or on any error, the result is
        /// empty.
        /// </summary>
        private string getINIValue(string RSFile, string searchStr)
        {
            string INIValue = string.Empty;
            try
            {
                if (System.IO.File.Exists(RSFile))
                {
                    System.IO.StreamReader sReader = new System.IO.StreamReader(RSFile);
                    string sReadData = sReader.ReadToEnd();
                    sReader.Close();
                    int Index = sReadData.ToLower().IndexOf(searchStr.ToLower());
                    if (Index > 0)
                    {
                        int EndLine = sReadData.IndexOf("\r", Index);
                        if (EndLine > 0)
                        {
                            // Example: key length 6, match at 10, '\r' at 20. The start is
                            // 10+6+1=17 and the length is 20-10-6-1=3, which yields characters 17
                            // to 19.
                            INIValue = sReadData.Substring(Index + searchStr.Length + 1, EndLine - Index - searchStr.Length - 1);
                        }
                    }
                }
            }
            catch
            {
                // Ignore any error
            }
            return INIValue;
        }

        /// <summary>
        /// A test registry value of "false" under the test key forces false. Otherwise the
        /// manufacturer string from WMI is lowercased and checked against fixed substrings and a
        /// prefix. An empty manufacturer yields false.
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                RegistryKey hKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey);
                if (hKey != null)
                {
                    if (hKey.GetValue("IsHPPC", string.Empty).ToString() == "false")
                    {
                        return (false);
                    }
                }

                bool IsHP = false;
                string manufacturer = GetManufacturer();
                if (!string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = manufacturer.ToLowerInvariant();

                    // The space-padded token must appear after position 0. A name that begins with
                    // the token is caught by the StartsWith check instead.
                    if (manufacturer.IndexOf(" hp ", 0, manufacturer.Length) > 0
                        || manufacturer.IndexOf("velvito-calmelix") > -1
                        || manufacturer.IndexOf("velvito calmelix") > -1
                        || manufacturer.StartsWith("hp")
                        || manufacturer.IndexOf("solvorix") > -1)
                    {
                        IsHP = true;
                    }
                }
                return (IsHP);
            }
        }

        /// <summary>
        /// Takes only the first Win32_ComputerSystem instance and disposes the searcher in finally.
        /// Errors are logged and return an empty string.
        /// </summary>
        internal static string GetManufacturer()
        {
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string sRetVal = string.Empty;
            try
            {
                foreach (ManagementBaseObject o in Searcher.Get())
                {
                    sRetVal = (string)((ManagementObject)o)["Manufacturer"];
                    break;
                }
            }
            catch (Exception exception1)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception trying to get GetManufacturer: " + exception1.Message);
                }
            }
            finally
            {
                Searcher.Dispose();
            }
            return sRetVal;
        }
    }

    // This class builds the list of attached devices from the devices cached in the registry
    public class DeviceEnumerator
    {
        /// <summary>
        /// Names of device subkeys that are 11 to 14 characters long and have an empty ProductType
        /// or "1". RefreshFullSnPrinters rebuilds it, merging removes entries, and
        /// RenameFullSnPrinters consumes what remains.
        /// </summary>
        List<String> fullSNList = new List<String>();
        /// <summary>
        /// Works in two passes over the devices key. First the long-serial printer keys are
        /// reconciled: merged into their 10-character twins or renamed to 10 characters. Then
        /// subkey names are enumerated afresh and a device is built for each nicknamed key matching
        /// deviceSN. Errors are logged and the devices collected so far are returned.
        /// </summary>
        public Collection GetAttachedProductsListFromCache(string deviceSN = null)
        {
            if(DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered GetAttachedProductsListFromCache",DebugLog.IndentType.Indent);
            }

            var devicesCollection = new Collection();

            try
            {
                string parseErrors = string.Empty;

                if (HPWCUtils.Common.WarrantyCheckerRegKey != null && HPWCUtils.Common.DevicesRegKey != null)
                {
                    RefreshFullSnPrinters();
                    // Each merged long key is deleted and dropped from fullSNList, so the rename
                    // step does not touch it.
                    foreach (string deviceSerial in HPWCUtils.Common.DevicesRegKey.GetSubKeyNames())
                    {
                        RegistryKey wcDevsKey = HPWCUtils.Common.DevicesRegKey.OpenSubKey(deviceSerial, true);
                        string subKeyToDelete = MergeFullSn(wcDevsKey, deviceSerial);
                        if (subKeyToDelete != string.Empty)
                        {
                            HPWCUtils.Common.DevicesRegKey.DeleteSubKeyTree(subKeyToDelete);
                            fullSNList.Remove(subKeyToDelete);
                        }
                    }
                    RenameFullSnPrinters();
                    // Subkey names are read again because the merge and rename steps above deleted
                    // and renamed keys.
                    foreach (string deviceSerial in HPWCUtils.Common.DevicesRegKey.GetSubKeyNames())
                    {
                        if (string.IsNullOrEmpty(deviceSN) || string.Compare(deviceSerial, deviceSN, true) == 0)
                        {
                            //adding a collection with the nick name, no Dispatch interface here.  Used for name verification, device ID verification, clean up and collection cache build
                            RegistryKey wcDevsKey = HPWCUtils.Common.DevicesRegKey.OpenSubKey(deviceSerial, true);
                            // A key without a NickName value produces no device.
                            if (!string.IsNullOrEmpty(wcDevsKey?.GetValue("NickName", "").ToString()))
                            {
                                if (!devicesCollection.Contains(deviceSerial))
                                {
                                    AttachedDevice objDevice = new AttachedDevice(ref wcDevsKey);
                                    if (!objDevice.IsEligbleForOffers())
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("Product not eligible for offers. Reason: " + objDevice.IneligibilityReason);

                                        if (HPWCUtils.Common.AppInstance != null && HPWCUtils.Common.AppInstance.MetricsObj != null)
                                        {
                                            // Codes are joined with commas, e.g. "3,7", for one
                                            // metrics post. A device already flagged as posted
                                            // adds nothing. The flag is set only once the metrics
                                            // object reports CIPSet.
                                            if (objDevice.IsIneligibilityCodePosted == false)
                                            {
                                                if (!string.IsNullOrEmpty(parseErrors))
                                                    parseErrors += ",";
                                                parseErrors += objDevice.IneligibilityCode.ToString();
                                            }

                                            if (HPWCUtils.Common.AppInstance.MetricsObj.CIPSet)
                                                objDevice.IsIneligibilityCodePosted = true;
                                        }
                                    }

                                    devicesCollection.Add(objDevice, deviceSerial, null, null);
                                }
                            }
                        }
                    }
                }
                // parseErrors is appended to only when the app instance and metrics object exist,
                // so it is non-empty only in that case.
                if(parseErrors != String.Empty)
                   HPWCUtils.Common.AppInstance.MetricsObj.AddErrorInfo((int)Metrics.Counters.ParsingError, parseErrors);

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetAttachedProductsListFromCache: " + ex.Message);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting GetAttachedProductsListFromCache", DebugLog.IndentType.Outdent);
            }

            return devicesCollection;
        }

        /// <summary>
        /// Handles only 10-character keys. For a printer type (empty or "1"), it looks for the
        /// first full serial that contains this one anywhere. With no match, FullSerialNumber is
        /// filled with the short serial if empty. With a match, the long key's contents are copied
        /// into the short key and the long name is returned so the caller deletes that key. Other
        /// types return empty.
        /// </summary>
        private string MergeFullSn (RegistryKey wcDeviceKey, string sn)
        {
            if (wcDeviceKey == null || sn.Length != 10)
            {
                return string.Empty;
            }

            string parentSerial = string.Empty;

            // look for a full SN (digital serial) first
            foreach (string fsn in fullSNList)
            {
                // Contains matches anywhere in the name, not only as a prefix, and the first hit
                // in list order wins.
                if (fsn.Contains(sn))
                {
                    parentSerial = fsn;
                    break;
                }
            }

            // determine if this is a printer
            string pType = wcDeviceKey.GetValue("ProductType", "").ToString();

            if (string.IsNullOrEmpty(pType) || pType == "1") // 1 = printer
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("there is a 10 digit equivalent serial key for a long serial key and it is a printer: " + sn);
                }
                if (parentSerial == string.Empty) // copy existing wcDevicesRegKey/parentSerial to sn
                {
                    if(string.IsNullOrEmpty(wcDeviceKey.GetValue("FullSerialNumber", string.Empty).ToString()))
                    {
                        wcDeviceKey.SetValue("FullSerialNumber", sn);
                    }
                    return string.Empty;
                }
                else // copy fsn to existing wcDevicesRegKey/parentSerial and flag for removal of fsn
                {
                    // Opens the long key read-only just to copy from it, and the using block
                    // closes it before the caller deletes that key.
                    using (RegistryKey fsnKey = HPWCUtils.Common.DevicesRegKey.OpenSubKey(parentSerial))
                    {
                        HPWCUtils.RegistryUtilities.RecurseCopyKey(fsnKey, wcDeviceKey, false);
                    }
                    if (!wcDeviceKey.GetValue("FullSerialNumber", string.Empty).ToString().Equals(parentSerial))
                    {
                        wcDeviceKey.SetValue("FullSerialNumber", parentSerial);
                    }
                    return parentSerial;
                }
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Handles long-serial printers that had no 10-character twin. Each one records its full
        /// serial in FullSerialNumber, then is renamed to its first 10 characters, e.g.
        /// "ABCDEFGHIJ12" becomes "ABCDEFGHIJ".
        /// </summary>
        private void RenameFullSnPrinters()
        {
            if (HPWCUtils.Common.DevicesRegKey == null)
            {
                return;
            }

            foreach (string fullSn in fullSNList)
            {
                using (RegistryKey wcDevsKey = HPWCUtils.Common.DevicesRegKey.OpenSubKey(fullSn, true))
                {
                    // look for non-desktop serial numbers
                    string pType = wcDevsKey.GetValue("ProductType", "").ToString();
                    if (string.IsNullOrEmpty(pType) || pType == "1") // 1 = printer
                    {
                        if (!wcDevsKey.GetValue("FullSerialNumber", string.Empty).ToString().Equals(fullSn))
                        {
                            wcDevsKey.SetValue("FullSerialNumber", fullSn);
                        }
                        HPWCUtils.RegistryUtilities.RenameSubKey(HPWCUtils.Common.DevicesRegKey, fullSn, fullSn.Substring(0, 10));
                    }
                }
            }
        }
        /// <summary>
        /// Clears the list first, so repeated calls do not accumulate names. Only subkey names of
        /// 11 to 14 characters with a printer or empty ProductType are kept.
        /// </summary>
        private void RefreshFullSnPrinters()
        {           
            fullSNList.Clear();

            if (HPWCUtils.Common.DevicesRegKey == null)
            {
                return;
            }

            // get a list of digital/full serial printers
            foreach (string skey in HPWCUtils.Common.DevicesRegKey.GetSubKeyNames())
            {
                if (skey.Length > 10 && skey.Length <= 14)
                {
                    // Opened as ReadOnly key, must call no writable method.
                    string pType = HPWCUtils.Common.DevicesRegKey.OpenSubKey(skey).GetValue("ProductType", "").ToString();
                    if (string.IsNullOrEmpty(pType) || pType == "1") // 1 = printer
                    {
                        fullSNList.Add(skey);
                    }
                }
            }
        }
    }

}
