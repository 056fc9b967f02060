/*
 * Runs one configuration pass that writes registry values under the Targeting, Devices and HPSA
 * keys and under each device subkey in HKLM and HKCU, then can report them through PingHP. Main
 * calls the steps in a fixed order. It clears old per-device values, computes host facts (UUID,
 * EOS date, batteries, a location scan, LEDM data), writes per-device warranty values, writes the
 * host targeting values in ApplyRegistryChanges, and last builds the Dynamic summary, which reads
 * what the earlier steps wrote. Every warranty check goes through the one shared _warranty object.
 * Most steps wrap their body in a catch that logs only when DebugLog.IsDebug is set, so a failing
 * step leaves the later ones to run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using ProductConfig;
using ProductConfig.Properties;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Web.Script.Serialization;

namespace ProdConfig
{
/// <summary>
/// Every step is a static method, and the shared state (the _warranty instance and the value-name
/// lists) sits at the end of the class. Nothing is instantiated; Main decides the order in which
/// the steps run.
/// </summary>
static class Program
{      
    /// <summary>
    /// Passed by ref to PingHP.Ping, which may set it. If it is still false after the ping, or the
    /// ping was skipped, Main closes the ServiceManager interface itself during cleanup.
    /// </summary>
    static bool isChannelClosed = false;

    /// <summary>
    /// The main entry point for the application.
    /// This app creates system keys that will inform the DTO UI Custom.
    /// </summary>
    [STAThread]
    static void Main(string[] args = null)
    {
        //Enable ProductConfig's debug log
        DebugLog.DebugFlagRegKeyPath = ConstantPaths.HP_HKLM + @"\HPSATest";
        DebugLog.LogFolder = ConstantPaths.Fwork_PrgramData + @"\Debug";
        // Must run before any other step, because each step checks DebugLog.IsDebug before
        // logging. The flag path and log folder are the same two values assigned to the properties
        // just above.
        DebugLog.Init(ConstantPaths.HP_HKLM + @"\HPSATest", ConstantPaths.Fwork_PrgramData + @"\Debug", "ProductConfig", prependTime:false, forceApply:false);

        if (DebugLog.IsDebug)
        {
            DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion + "============", DebugLog.IndentType.None);
        }

        // Registers the scheduled task first. That task starts this same exe with /noreport, which
        // CheckFirstBootORNoReport turns into skipping the ping.
        CreateTaskToCallProductConfig();

        // Delete the reg keys that are created for each device under HKLM\Software\IXVEVO\Device
        DeleteRegKeyForDevice();

        // Create the HPSAUUID key
        SetHPSAUUID();

        //Create the EOS date
        SetEOSDate();

        //Get the battery capacity
        Dictionary<string, CapacityInfo> BatteryCapacity = GetBatteryCapacity();

        //Create the Battery check device key
        if (Common.IsHPMachine && Common.GetProductTypeforHostPC().ToUpper() == "NOTEBOOK")
        {
            // Both methods take the dictionary from GetBatteryCapacity and return early when it is
            // null. A host without the battery interop DLL therefore gets no Bc values and no
            // history file. The notebook gate uses the host product type.
            SaveBatteryCheckValue(BatteryCapacity);
            BuildBatteryHistory(BatteryCapacity);
        }

        //Update location info for the devices
        bool locationUpdated = UpdateLocation();

        //Get the devices' masl compliant info
        PostScanRoutine();

        //Create 'localUserGuide' key
        SetLocalUserGuide();

        //Create 'LoJackExists' key
        SetLocalLoJackExists();

        //Create Masl key for each device
        SetKeysforDevices();

        //Create the rest keys for DTO UI
        ApplyRegistryChanges();

        //Create the FusionCaps key
        SetFusionCapsKey();

        //Create the disk keys
        SetDiskStatusKeys();

        //Create the ShowHPRecovery key
        SetShowHPRecoveryKey();

        //Create IE10AndHigher and ShowCtsSC key
        SetIE10AndHigherShowCtsSCKey();

        // Runs after the other registry steps because it copies the current values of the host
        // field lists into the Dynamic string. ApplyRegistryChanges has already deleted the old
        // host Dynamic value, so the string is normally rebuilt from empty.
        SetDynamicKey();

        //Ping to return data to the DTO web 
        if (!CheckFirstBootORNoReport(args))
        {
            // Skipped for /firstboot or /noreport. locationUpdated tells the ping whether the
            // device scan filled an empty printer location. The battery dictionary, possibly null,
            // is passed on unchanged.
            PingHP.Ping(locationUpdated, ref isChannelClosed, null, BatteryCapacity, true);
        }

        #region Clean up
        // Runs only when the ping did not already close the channel. The ServiceManager assembly
        // is loaded by name at run time, its Instance member is read, and Close is invoked on that
        // same instance.
        if (!isChannelClosed)
        {
            string assemblyName = "IXVEVO.SupportFramework.ServiceManager";
            string typeName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
            object svcInf = DynamicInvoke.Invoke(assemblyName, typeName, "Instance");

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Calling Close dynamically in ServiceInterface", DebugLog.IndentType.None);

            DynamicInvoke.Invoke(assemblyName, typeName, "Close", null, svcInf);
        }

        if (DebugLog.IsDebug)
        {
            DebugLog.LogDebugMessage("=================== End Session ===================",DebugLog.IndentType.None);
            // Flushes the buffered debug log before Main returns.
            DebugLog.Flush(true);
        }
        #endregion
    }

    /// <summary>
    /// Add the keys that DTO UI is looking for
    /// </summary>
    public static bool ApplyRegistryChanges()
    {
        // Writes the host-level targeting values in stages: clear old values, record product
        // identity, apply SKU rules, set warranty flags, then the per-feature values. Any
        // exception jumps to the catch, leaves the later values unwritten and returns false.
        try
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("begin ApplyRegistryChanges", DebugLog.IndentType.None);
            }

            // hpsaKey may be null. The ProductID/SysID block and the ProductType fallback below
            // check it before use.
            RegistryKey hpsaKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM, true);
            //Get the Product Line Code
            string productLineCode = Common.GetTwoCodeProuctLineFromRegistry();

            // Both keys are opened writable and created when missing, so the code below can treat
            // them as non-null.
            RegistryKey targetingKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Targeting_HKLM, true);
            RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true);

            if (targetingKey == null)
                targetingKey = Registry.LocalMachine.CreateSubKey(ConstantPaths.Targeting_HKLM);

            if (devicesKey == null)
                devicesKey = Registry.LocalMachine.CreateSubKey(ConstantPaths.Devices_HKLM);

            //Delete the keys under Targeting as we may have old entries in v57 that we don't use anymore
            try
            {
                // Deletes every Targeting value except SessionId, so each run rebuilds the
                // targeting flags from scratch. The empty catch lets a failed delete pass without
                // aborting the method.
                string[] subKeyNames = targetingKey.GetValueNames();
                for (int i = 0; i < subKeyNames.Length; i++)
                {
                    var value = subKeyNames[i];
                    if (value != "SessionId")
                        targetingKey.DeleteValue(value);
                }
            }
            catch { }

            //Delete the old keys for Devices
            List<string> deviceKeysToDel = new List<string> { 
                                                              "AfterEOS", "BeforeEOS", "CarepackExists",
                                                              "DeviceAfter90days", "DeviceUnderWarranty", "ExtendWarrantyPw",
                                                              "RetailerWarranty","ShowEService", "WarrantyNoCarepaq", "Windows",
                                                              "Dynamic", "FusionCaps", "Disk1", "Disk2",
                                                              "McAfee","McAfeeSub"
                                      };
            // DeleteValue with false ignores names that are absent. Later steps recreate these
            // values: this method, then SetFusionCapsKey, SetDiskStatusKeys and SetDynamicKey,
            // which Main calls afterwards. A condition that no longer holds therefore leaves its
            // value absent.
            foreach (var keyName in deviceKeysToDel)
            {
                devicesKey.DeleteValue(keyName, false);
            }

            //Create the Windows key with OSVersion
            targetingKey.SetValue("Windows", Common.GetOSMajorVersion());

            //Get Product Number and SysID for the registered machine
            string productNum = Common.GetProductNumber();
            // SysID is the SimulateSysID test value when present, otherwise the WMI baseboard
            // Product. It is empty when neither can be read, and an empty SysID disables the SysID
            // SKU rule below.
            string sysID = GetSysID();

            //Get product type from registry or WMI
            if (Common.IsHPMachine)
            {
                // Only two codes are written: "2" when the registry product type is NOTEBOOK and
                // "5" for anything else. GetProductAudience combines this code with the
                // two-character product line code.
                string productType = Common.GetProductTypeFromRegistry().ToUpper() == "NOTEBOOK" ? "2" : "5";

                if (hpsaKey != null)
                {
                    hpsaKey.SetValue("ProductID", productNum);
                    hpsaKey.SetValue("SysID", sysID);

                    // Copies SysID into the ActiveCheck key, but only below HPSA 8.5 and only when
                    // the SysID is non-empty.
                    UpdateSysID(sysID);

                    hpsaKey.SetValue("ProductAudience", Common.GetProductAudience(productLineCode, productType));
                }

                // Here and below, the Devices copy of a host flag is written only when
                // IsHPSA8OrLater. Older versions get the Targeting value alone.
                if (Common.IsHPSA8OrLater)
                {
                    devicesKey.SetValue("ProductAudience", Common.GetProductAudience(productLineCode, productType));
                }
            }

            #region Get sorted SKUNodes
            // LoadSKUXml returns null when the SKU DLL is missing, fails signature verification,
            // or its resource cannot be read. The whole SKU block is then skipped.
            XmlDocument skuXmlDoc = LoadSKUXml();
            if (skuXmlDoc != null)
            {
                // Nodes come back sorted by ProcessingOrder when every SKU node has one, otherwise
                // in document order. Later nodes can write the same KeyName, so this order decides
                // which value wins.
                List<XmlNode> skuSortedNodes = GetSortedSKUNodes(skuXmlDoc);
                // The location is read once and reused for every CountryId rule.
                string userLocation = UserLocation.GetLocation();

                foreach (XmlNode skuNode in skuSortedNodes)
                {
                    // Each SKU node needs KeyName, KeyValue and IdType children. A missing one
                    // makes InnerText throw, and the outer catch ends the method with false.
                    string KeyName = skuNode.SelectSingleNode("KeyName").InnerText;
                    string KeyValue = skuNode.SelectSingleNode("KeyValue").InnerText;
                    string IdType = skuNode.SelectSingleNode("IdType").InnerText;
                    XmlNode ProductId = skuNode.SelectSingleNode("ProductId");

                    // IdType chooses what the node's Id children are matched against: the host
                    // product number, the host SysID, the user's country, or a device value
                    // (ProductSeriesOid, or a value named after IdType).
                    switch (IdType)
                    {
                        case "ProductID":
                            {
                                // Id[.='x'] selects an Id child whose text equals the product
                                // number exactly. The empty-string guard keeps an Id with empty
                                // text from matching when no product number is known.
                                if (productNum != "" && skuNode.SelectSingleNode("Id[.='" + productNum + "']") != null)//not using regex for equals
                                {
                                    targetingKey.SetValue(KeyName, KeyValue);

                                    if (ProductId != null)
                                    {
                                        // A matching SKU node may also carry ProductId. That value
                                        // then replaces the ProductID written from
                                        // Common.GetProductNumber above.
                                        hpsaKey.SetValue("ProductID", ProductId.InnerText);
                                    }
                                }
                                break;
                            }

                        // Unlike ProductID, this is a substring test: an Id whose text contains
                        // the SysID matches. The inner loop stops at the first such Id whether or
                        // not it writes anything.
                        case "SysID":
                            {
                                if (sysID != "")
                                {
                                    foreach (XmlNode node in skuNode.SelectNodes("Id"))
                                    {
                                        string skunodeId = node.InnerText;

                                        if (skunodeId.Contains(sysID))
                                        {
                                            // When skip ends up true, the key is applied. An Id
                                            // without DtoPremium always applies. An Id containing
                                            // DtoPremium applies only when ProductInfo reports a
                                            // premium product; otherwise the loop breaks without
                                            // writing.
                                            bool skip = false;
                                            if (skunodeId.Contains("DtoPremium"))
                                            {
                                                ProductInfo productinfo = new ProductInfo();
                                                if (productinfo.IsPremiumProduct)
                                                    skip = true;
                                            }
                                            else
                                            {
                                                skip = true;
                                            }

                                            if (!skip)
                                                break;

                                            targetingKey.SetValue(KeyName, KeyValue);

                                            if (ProductId != null)
                                            {
                                                hpsaKey.SetValue("ProductID", ProductId.InnerText);
                                            }

                                            break;
                                        }
                                    }
                                }
                                break;
                            }

                        // Exact match of an Id against the country code from UserLocation. Only
                        // the Targeting key is written.
                        case "CountryId":
                            {
                                if (skuNode.SelectSingleNode("Id[.='" + userLocation + "']") != null)//not using regex for equals
                                {
                                    targetingKey.SetValue(KeyName, KeyValue);
                                }
                                break;
                            }

                        // PTSOID rules write only into device subkeys, never into the host
                        // Targeting or Devices values.
                        case "PTSOID":
                            {
                                SetSKUKeysForDevices("PTSOID", skuNode, KeyName, KeyValue);
                                break;
                            }

                        // The host Devices value is deleted first, so a rule that no longer
                        // matches the host's ProductSeriesOid leaves no stale value. A match
                        // writes to both Targeting and Devices, and then the same rule runs over
                        // every device subkey.
                        case "sOID":
                            {
                                devicesKey.DeleteValue(KeyName, false);

                                if (skuNode.SelectSingleNode("Id[.='" + devicesKey.GetValue("ProductSeriesOid", "").ToString() + "']") != null) //not using regex for equals
                                {
                                    targetingKey.SetValue(KeyName, KeyValue);
                                    devicesKey.SetValue(KeyName, KeyValue);
                                }

                                SetSKUKeysForDevices("sOID", skuNode, KeyName, KeyValue);
                                break;
                            }

                        // Any other IdType names a value under the host Devices key, whose text is
                        // matched against the Ids. An absent value reads as empty and matches only
                        // an Id with empty text. The rule is then applied per device.
                        default:
                            {
                                devicesKey.DeleteValue(KeyName, false);
                                if (skuNode.SelectSingleNode("Id[.='" + devicesKey.GetValue(IdType, "").ToString() + "']") != null) //not using regex for equals
                                {
                                    devicesKey.SetValue(KeyName, KeyValue);
                                }

                                SetSKUKeysForDevices(IdType, skuNode, KeyName, KeyValue);
                                break;
                            }
                    }
                }
            }
            #endregion

            //Determine if the machine if off warranty
            if (Common.IsHPMachine)
            {
                #region Set IW and PW keys for Host PC
                // CheckRegionInfo(null, true) examines the host. Hosts that are not notebooks or
                // tablets pass. Notebooks and tablets pass only when the user's region is NA, EMEA
                // or APJ and equals the region of the product's code. The IW and PW flags are
                // skipped otherwise.
                if (CheckRegionInfo(null, true))
                {
                    // IW needs a known WSD, no CED, and today more than 45 days before WED. It
                    // also fails when any entry of the device's MsgCodes is in the MsgCodes list.
                    if (IsConditionMeetForIWKey())
                    {
                        targetingKey.SetValue("WarrantyNoCarepaq", "True");
                        if (Common.IsHPSA8OrLater)
                        {
                            devicesKey.SetValue("WarrantyNoCarepaq", "True");
                            devicesKey.SetValue("CarepackExists", "False");
                        }
                    }

                    // PW holds during the first year after OED, while EOS is still more than a
                    // year away. It has the same message-code rejection as IW. This check has no
                    // catch of its own, so a throw in it ends this method with false.
                    if (IsConditionMeetForPwKey())
                    {
                        targetingKey.SetValue("ExtendWarrantyPw", "True");
                        if (Common.IsHPSA8OrLater)
                        {
                            devicesKey.SetValue("ExtendWarrantyPw", "True");
                            devicesKey.SetValue("CarepackExists", "False");
                        }
                    }
                }
                #endregion

                // Set once EOS has been reached and OED has passed. WSD, EOS and OED must all be
                // known.
                if (IsConditionMeetForEOLKey())
                {
                    targetingKey.SetValue("AfterEOS", "True");
                    if (Common.IsHPSA8OrLater)
                    {
                        devicesKey.SetValue("AfterEOS", "True");
                    }
                }

                // True when today is on or before CED, on or before WED, or within 180 days after
                // WSD. The tests run in that order and the first hit returns.
                if (IsDeviceUnderWarranty())
                {
                    targetingKey.SetValue("DeviceUnderWarranty", "True");
                    if (Common.IsHPSA8OrLater)
                    {
                        devicesKey.SetValue("DeviceUnderWarranty", "True");
                    }
                }

                // Set once more than 91 days have passed since WSD, provided WED is known.
                if (IsDeviceAfter90days())
                {
                    targetingKey.SetValue("DeviceAfter90days", "True");
                    if (Common.IsHPSA8OrLater)
                    {
                        devicesKey.SetValue("DeviceAfter90days", "True");
                    }
                }

                // Covers the window from two years after WED up to six months before EOS.
                if (IsBeforeEOS())
                {
                    targetingKey.SetValue("BeforeEOS", "True");
                    if (Common.IsHPSA8OrLater)
                    {
                        devicesKey.SetValue("BeforeEOS", "True");
                    }
                }
            }

            //Create HPSureHeal key
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Set HPSureHeal for targeting and device", DebugLog.IndentType.None);
            }
            // Version parsing throws when GetHPSAVersion is not a dotted number, which ends the
            // method through the catch. The same host decision is written to Targeting and to the
            // Devices root.
            if (new Version(Common.GetHPSAVersion) >= new Version("8.0.0.0") && Common.IsHPMachine)
            {
                SetHPSureHeal(targetingKey);
                SetHPSureHeal(devicesKey);
            }

            //Create ShowEService key
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Set ShowEService for targeting and device", DebugLog.IndentType.None);
            }
            // True when any of four vendor subkeys exists under HKLM, in either the native or the
            // Wow6432Node view.
            if (EServiceIsAvailable())
            {
                targetingKey.SetValue("ShowEService", "True");

                if (Common.IsHPSA8OrLater)
                {
                    devicesKey.SetValue("ShowEService", "True");
                }
            }

            //Create Windows and CarepackExists key
            if (Common.IsHPSA8OrLater)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Set Windowsand CarepackExists key for devices", DebugLog.IndentType.None);
                }

                // Devices receives the same OS major version that Targeting received above.
                devicesKey.SetValue("Windows", Common.GetOSMajorVersion());

                // Wrapping the Devices root key in a UserDevice lets the per-device helpers write
                // host values. Its SerialNumber is left unset.
                UserDevice device = new UserDevice();
                device.DeviceKey = devicesKey;
                SetCarepackExistsKey(device);

                //Before v8.4 the device ProductType may be missing, so set it from the product type of the host PC
                if ((new Version(Common.GetHPSAVersion) < new Version("8.4.0.0")) && (devicesKey.GetValue("ProductType") == null) && (hpsaKey != null))
                { 
                    // Maps the host's product type text to the numeric codes this file uses:
                    // NOTEBOOK becomes "2", DESKTOP becomes "5", and any other text writes
                    // nothing.
                    string ProductType = hpsaKey.GetValue("ProductType", "").ToString().ToUpper();
                    if (ProductType == "NOTEBOOK") 
                        devicesKey.SetValue("ProductType", "2");
                    else
                        if (ProductType == "DESKTOP") 
                        devicesKey.SetValue("ProductType", "5");
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Set RetailerWarranty key for devices", DebugLog.IndentType.None);
                }
                if (Common.IsHPMachine)
                {
                    SetRetailerWarranty(device);
                }
            }

            //Create NoAV key
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Set NoAV key for targeting", DebugLog.IndentType.None);
            }
            // Writes NoAV to Targeting and the antivirus values to the Devices root. Both were
            // cleared earlier in this method: NoAV by the Targeting sweep, the antivirus values by
            // the device list.
            SetNoAVKey(targetingKey, devicesKey);

            //Create HpHwDiag Key
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Set HpHwDiag Key for targeting", DebugLog.IndentType.None);
            }
            // Writes only HpHwDiag. It needs HPSA 8.4 or later, a host flagged by
            // Common.IsHPMachine, and OS major version "10".
            SetHpHwDiagKey(targetingKey);


            if (targetingKey != null)
                targetingKey.Close();

            if (devicesKey != null)
                devicesKey.Close();
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("An Error occurred in DTOCustom.ApplyRegistryChanges: " + e.Message, DebugLog.IndentType.None);
            }
            // False tells the caller that the values after the failing step may be missing.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sort the SKU nodes by node "ProcessingOrder"
    /// </summary>
    /// <param name="skuXmlDoc">
    /// </param>
    /// <returns>
    /// </returns>
    static List<XmlNode> GetSortedSKUNodes(XmlDocument skuXmlDoc)
    {
        // Returns null for a null document. Otherwise it collects every SKUS/SKU element under the
        // root.
        if (skuXmlDoc == null)
        {
            return null;
        }

        List<XmlNode> XmlNodes = new List<XmlNode>();
        // A single node without ProcessingOrder turns off sorting for the whole list, so a mixed
        // file keeps document order.
        bool hasProcessingOrder = true;

        foreach (XmlNode skuNode in skuXmlDoc.DocumentElement.SelectNodes("SKUS/SKU"))
        {
            XmlNodes.Add(skuNode);
            if (skuNode.SelectSingleNode("ProcessingOrder") == null)
            {
                hasProcessingOrder = false;
            }
        }

        if (!hasProcessingOrder)
        {
            return XmlNodes;
        }

        //bubble sort
        for (int j = XmlNodes.Count - 1; j > 0; j--)
        {
            // Bubble sort: each pass moves the largest remaining order to position j, and a pass
            // with no swap ends the sort. For orders 3,1,2 the first pass gives 1,3,2 and then
            // 1,2,3; the second pass swaps nothing and stops.
            bool swapped = false;
            for (int i = 0; i < j; i++)
            {
                // ProcessingOrder must parse as Int32. A non-numeric value throws, and
                // ApplyRegistryChanges returns false.
                int value0 = Convert.ToInt32(XmlNodes[i].SelectSingleNode("ProcessingOrder").InnerText);
                int value1 = Convert.ToInt32(XmlNodes[i + 1].SelectSingleNode("ProcessingOrder").InnerText);
                // Only a strictly greater order swaps, so nodes with equal orders keep their
                // document order.
                if (value0 > value1)
                {
                    XmlNode temp = XmlNodes[i];
                    XmlNodes[i] = XmlNodes[i + 1];
                    XmlNodes[i + 1] = temp;
                    swapped = true;
                }
            }
            if (!swapped)
                break;
        }

        return XmlNodes;
    }    

    /// <summary>
    /// Read the simulated SysID from the test key, otherwise the baseboard product from WMI
    /// </summary>
    /// <returns></returns>
    static string GetSysID()
    {
        string sysID = string.Empty;
        try
        {
            // A SimulateSysID value under the HPSATest key, the same key that holds the debug
            // flag, overrides the hardware value.
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(ConstantPaths.HP_HKLM + @"\HPSATest"))
            {
                if (regkey != null)
                {
                    // A non-string SimulateSysID value makes the cast throw. The catch then
                    // returns sysID, which is still empty.
                    sysID = (string)regkey.GetValue("SimulateSysID", "");
                }
            }

            if (string.IsNullOrEmpty(sysID))
            {
                // With no override, each Win32_BaseBoard instance overwrites sysID, so the last
                // one returned wins. A null Product property throws into the catch.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "Select * from Win32_BaseBoard");

                foreach (ManagementObject item in searcher.Get())
                {
                    sysID = item.Properties["Product"].Value.ToString();
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("An Error occured in GetSysID: " + exception.Message, DebugLog.IndentType.None);
            }
        }
        // Empty means neither source produced a value, and callers treat empty text as "no SysID".
        return sysID;
    }

    /// <summary>
    /// get SKU list by HPSF_SKU.dll
    /// </summary>
    /// <returns></returns>
    static XmlDocument LoadSKUXml()
    {
        try
        {
            XmlDocument skuxmldoc = new XmlDocument();
            // The SKU list is an XML resource embedded in HPSF_SKU.dll, in the main app's
            // Resources folder.
            string skudll_filepath = ConstantPaths.Resources_MainApp + @"\HPSF_SKU.dll";
            bool loadxml = false;

            // The DLL is loaded only when it exists and WinTrust.VerifyHPSignature accepts it.
            // Otherwise the method returns null and no SKU rule is applied.
            if (File.Exists(skudll_filepath) && IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(skudll_filepath))
            {
                Assembly skuAssembly = Assembly.LoadFile(skudll_filepath);
                if (skuAssembly != null)
                {
                    // GetManifestResourceStream returns null when the resource name is absent. The
                    // StreamReader constructor then throws, and the catch returns null.
                    using (Stream skuStream = skuAssembly.GetManifestResourceStream("HPSF_SKU.HPSF_SKU.xml"))
                    {
                        using (StreamReader skurdr = new StreamReader(skuStream))
                        {
                            skuxmldoc.LoadXml(skurdr.ReadToEnd());

                            skurdr.Close();
                            skuStream.Close();

                            loadxml = true;
                        }
                    }
                }
            }

            // loadxml is set only after LoadXml succeeds, so every earlier miss turns into a null
            // result.
            if (!loadxml)
            {
                skuxmldoc = null;
            }

            return skuxmldoc;
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("An Error occured in LoadSKUXml: " + exception.Message, DebugLog.IndentType.None);
            }
        }
        return null;
    }

    /// <summary>
    /// Decides WarrantyNoCarepaq for the host (null) or for a device. Example: with WED 100 days
    /// ahead, the cutoff (WED minus 45 days) is 55 days ahead, so today passes; with WED 30 days
    /// ahead, the cutoff has already passed and the check fails. If WED holds DateTime.MinValue,
    /// AddDays(-45) throws and the catch returns false.
    /// </summary>
    static bool IsConditionMeetForIWKey(UserDevice userDevice=null)
    {
        try
        {
            // CleanData and the UserDevice assignment must come before any date is read. _warranty
            // is shared by every check and would otherwise still answer for the previous device.
            _warranty.CleanData();
            _warranty.UserDevice = userDevice;

            //Won't create IW key when MsgCode is invalid
            if (!String.IsNullOrEmpty(_warranty.MsgCodes)) 
            {
                // Entries are compared exactly after splitting on commas, so a space around a code
                // makes it miss the list.
                string[] msgCodes = _warranty.MsgCodes.Split(new char[] { ',' });
                for (int i = 0; i < msgCodes.Length; i++)
                {
                    if (MsgCodes.Contains(msgCodes[i]))
                    {
                        if (DebugLog.IsDebug)
                        {                         
                            
                            if (userDevice != null)
                                DebugLog.LogDebugMessage("Invalid msgCode: " + msgCodes[i] + ". Failed to create 'WarrantyNoCarepaq' for device [" + userDevice.SerialNumber + "].",DebugLog.IndentType.None);
                            else
                                DebugLog.LogDebugMessage("Invalid msgCode: " + msgCodes[i] + ". Failed to create 'WarrantyNoCarepaq' for host PC.",DebugLog.IndentType.None);

                        }
                        return false;
                    }
                }
            }
            // Needs WSD known and CED absent. Then, below, today must be strictly earlier than 45
            // days before WED.
            if (_warranty.WSD != DateTime.MinValue && _warranty.CED == DateTime.MinValue)
            {
                if (DateTime.Today < _warranty.WED.AddDays(-45)) 
                return true;
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Today is greater than 180 days after WSDor no care pack exists or WED not exists. ",DebugLog.IndentType.None);
            return false;
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in IsConditionMeetForIWKey:" + exception.Message,DebugLog.IndentType.None); 
            return false;
        }
    }

    /// <summary>
    /// The PW check. It first applies the same MsgCodes rejection as IW, then needs WSD, OED and
    /// EOS all known.
    /// </summary>
    static bool IsConditionMeetForPwKey(UserDevice userDevice=null)
    {
        _warranty.CleanData();
        _warranty.UserDevice = userDevice;

        //Won't create PW key when MsgCode is invalid
        if (!String.IsNullOrEmpty(_warranty.MsgCodes)) 
        {
            string[] msgCodes = _warranty.MsgCodes.Split(new char[] { ',' });
            for (int i = 0; i < msgCodes.Length; i++)
            {
                if (MsgCodes.Contains(msgCodes[i]))
                {
                    if (DebugLog.IsDebug)
                    {
                        if (userDevice!=null)
                            DebugLog.LogDebugMessage("Invalid msgCode: " + msgCodes[i] + ". Failed to create 'ExtendWarrantyPw' for device [" + userDevice.SerialNumber + "].",DebugLog.IndentType.None);
                        else
                            DebugLog.LogDebugMessage("Invalid msgCode: " + msgCodes[i] + ". Failed to create 'ExtendWarrantyPw' for host PC.",DebugLog.IndentType.None);
                    }
                    return false;
                }
            }
        }

        if (_warranty.WSD != DateTime.MinValue && _warranty.OED != DateTime.MinValue && _warranty.EOS!=DateTime.MinValue)
        {
            // Three conditions: OED already passed, today less than one year after OED, and EOS
            // more than one year away. OED two months ago with EOS three years ahead passes; OED
            // thirteen months ago fails.
            if (_warranty.OED < DateTime.Today && DateTime.Today < _warranty.OED.AddYears(1) && DateTime.Today < _warranty.EOS.AddYears(-1))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike IW and PW, this check has no MsgCodes rejection.
    /// </summary>
    static bool IsConditionMeetForEOLKey(UserDevice userDevice=null)
    {
        _warranty.CleanData();
        _warranty.UserDevice = userDevice;

        if (_warranty.WSD != DateTime.MinValue && _warranty.EOS != DateTime.MinValue && _warranty.OED != DateTime.MinValue)
        {
            // EOS counts as reached on the day itself, while OED must be strictly in the past.
            if (_warranty.EOS <= DateTime.Today && _warranty.OED < DateTime.Today)
                return true;
        }
        return false;
    }

    static bool IsDeviceUnderWarranty(UserDevice userDevice = null)
    {
        _warranty.CleanData();
        _warranty.UserDevice = userDevice;
        DateTime CED_date = _warranty.CED;
        if (CED_date != DateTime.MinValue)
        {        
            if (DateTime.Today <= CED_date)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("CED is after today.", DebugLog.IndentType.None);
                return true;
            }
        }

        DateTime WED = _warranty.WED;
        if (WED != DateTime.MinValue)
        {        
            if (DateTime.Today <= WED)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("WED is after today.", DebugLog.IndentType.None);
                return true;
            }
        }

        DateTime WSD = _warranty.WSD;
        if (WSD != DateTime.MinValue)
        {      
            // Inclusive: a WSD exactly 180 days ago still passes this test, and one 181 days ago
            // fails it.
            if (DateTime.Today <= WSD.AddDays(180))
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("WSD is greater than 180 days after today.", DebugLog.IndentType.None);
                return true;
            }
        }

        return false;
    }

    static bool IsDeviceAfter90days(UserDevice userDevice = null)
    {
        try
        {
            _warranty.CleanData();
            _warranty.UserDevice = userDevice;

            if (_warranty.WED != DateTime.MinValue)
            {
                // Strictly more than 91 days: a WSD 92 days ago returns true, one 91 days ago does
                // not.
                if (_warranty.WSD.AddDays(91) < DateTime.Today)
                    return true;
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in DeviceAfter90days method:" + exception.Message,DebugLog.IndentType.None); 
        }
        return false;
    }

    static bool IsBeforeEOS(UserDevice userDevice=null)
    {
        try
        {
            _warranty.CleanData();
            _warranty.UserDevice = userDevice;

            if (_warranty.WED != DateTime.MinValue && _warranty.EOS!=DateTime.MinValue)
            {
                // Example: WED three years ago with EOS a year ahead passes. EOS four months ahead
                // fails, because that falls inside the six-month margin.
                if (DateTime.Today >= _warranty.WED.AddYears(2) && DateTime.Today < _warranty.EOS.AddMonths(-6))
                    return true;
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in IsBeforeEOS method:" + exception.Message,DebugLog.IndentType.None); 
        }
        return false;
    }

    /// <summary>
    /// Checks four subkeys in turn and is true at the first one found. The Wow6432Node paths are
    /// the 32-bit registry view on 64-bit Windows.
    /// </summary>
    static bool EServiceIsAvailable()
    {
        //Check EService status
        bool installed = false;
        if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\StarSoftComm\CooCare3") != null)
        {
            installed = true;
        }
        else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\StarSoftComm\CooCare3") != null)
        {
            installed = true;
        }
        else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\StarSoftComm\CooCare4") != null)
        {
            installed = true;
        }
        else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\StarSoftComm\CooCare4") != null)
        {
            installed = true;
        }
        return installed;
    }

    /// <summary>
    /// Maintains the localUserGuide value on the Devices root for HPSA 8 and later. The text "true"
    /// is written when a documentation viewer, a launchdoc shortcut target or an index page exists;
    /// otherwise the value is deleted. Below HPSA 8 the value is left untouched.
    /// </summary>
    static void SetLocalUserGuide()
    {
        if (!Common.IsHPMachine)
        {
            return;
        }

        try
        {
            string valueName = "localUserGuide";
            RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true);

            if (Common.GetHPSAMajorVersion >= 8)
            {
                // Stops at the first source found. Only the writing branch creates the Devices
                // key; a missing key with nothing to write stays missing.
                if (ViewerIsExist() || launchdocIsAvailable() || IsIndexFileExist())
                {
                    if (devicesKey == null)
                        devicesKey = Registry.LocalMachine.CreateSubKey(ConstantPaths.Devices_HKLM);

                    devicesKey.SetValue(valueName, "true");
                }
                else if (devicesKey != null) 
                {
                    devicesKey.DeleteValue(valueName, false);
                }
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetLocalUserGuide:" +e.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetLocalLoJackExists()
    {
        try
        {
            if (!Common.IsHPMachine)
            {
                return;
            }
            string servicepath = @"SYSTEM\CurrentControlSet\Services\rpcnet";
            // The presence of the rpcnet service key, and of the file named by its ImagePath,
            // decides the value.
            RegistryKey servicekey = Registry.LocalMachine.OpenSubKey(servicepath);
            bool LojackExists = false;

            if (servicekey != null)
            {
                // ImagePath is used directly as a file path, so a value with quotes or arguments
                // fails File.Exists and counts as absent.
                string imagepath = (string)servicekey.GetValue("ImagePath", "");
                if (!string.IsNullOrEmpty(imagepath) && File.Exists(imagepath))
                {
                    LojackExists = true;
                }
            }

            string ptype = Common.GetProductTypeFromRegistry().ToUpper();
            // The HPSA key must exist. A null key throws here, before anything is written, so
            // LoJackExists keeps its previous value.
            string productAudience = (string)Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM,true).GetValue("ProductAudience", "");
            RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true);

            // Written as False first, so the value is present whatever the outcome. SetValue
            // stores a bool as the text "False" or "True".
            devicesKey.SetValue("LoJackExists", false);
            // All three must hold: the service image exists, the host product type is NOTEBOOK,
            // and ProductAudience is exactly "cons" (a case-sensitive match).
            if (LojackExists && ptype.ToUpper().Equals("NOTEBOOK") && productAudience.Equals("cons"))
            {
                devicesKey.SetValue("LoJackExists", true);
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetLocalLoJackExists:" + e.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetFusionCapsKey()
    {
        try
        {
            if (!Common.IsHPMachine)
            {
                return;
            }

            string osVer = Common.GetOSVersion();
            // Takes the digits after the last dot of the OS version. A version ending in .1809
            // gives 1809 and passes; one ending in .1703 gives 1703 and fails. A non-numeric tail
            // throws into the catch.
            if (Convert.ToInt32(osVer.Substring(osVer.LastIndexOf(".") + 1)) >= Convert.ToInt32("1709")) 
            {
                bool isFusionCB = false;
                // ServiceController.Status throws InvalidOperationException for a service that is
                // not installed, so a missing service ends the method without writing.
                ServiceController sControlAppHelper = new ServiceController("HPAppHelperCap");
                ServiceController sControlNetworkCap = new ServiceController("HPNetworkCap");
                ServiceController sControlSysInfoCap = new ServiceController("HPSysInfoCap");

                if (sControlAppHelper.Status == ServiceControllerStatus.Running && sControlNetworkCap.Status == ServiceControllerStatus.Running && sControlSysInfoCap.Status == ServiceControllerStatus.Running)
                {
                    isFusionCB = true;
                }

                RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true);

                if(devicesKey!=null)
                {
                    if(isFusionCB)
                    {
                        // Only true is ever written here. The absence that stands for false comes
                        // from ApplyRegistryChanges deleting FusionCaps earlier in the same run.
                        devicesKey.SetValue("FusionCaps", true);
                    }
                }
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetFusionCapsKey:" + e.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetDiskStatusKeys()
    {
        try
        {
            if (!Common.IsHPMachine)
            {
                return;
            }

            RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM,true);

            if(devicesKey!=null)
            {
                // Each pair from Common.GetDiskStatus becomes a value on the Devices root.
                // ApplyRegistryChanges clears Disk1 and Disk2 before this runs.
                Dictionary<string, string> ds = Common.GetDiskStatus();

                foreach (KeyValuePair<string,string> kv in ds)
                {
                    devicesKey.SetValue(kv.Key, kv.Value);
                }
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetDiskStatusKey:" + e.Message, DebugLog.IndentType.None);
            }
        }
    }

    /// <summary>
    /// Finds the viewer in one of three places: the exe under Program Files, or an Open path in
    /// either of two documentation registry keys.
    /// </summary>
    private static bool ViewerIsExist()
    {
        if (File.Exists(Common.GetProgramFilesPath() + "\\Velvito-Calmelix\\Documentation\\HpDocViewer.exe"))
        {
            return true;
        }
        string key = "Software\\" + str64RegPath + "Velvito-Calmelix\\IXVEVO Documentation";
        string key2 = "Software\\" + str64RegPath + "IXVEVO\\IXVEVO Documentation";
        RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key);
        // The second key is read only when the first key is missing, not when the first key lacks
        // a usable Open value.
        RegistryKey regkey2 = ((regkey != null) ? regkey : Registry.LocalMachine.OpenSubKey(key2));
        if (regkey2 != null)
        {
            // Open must name a file that exists; an empty or stale path does not count.
            string strOpen = (string)regkey2.GetValue("Open", "");
            if (!string.IsNullOrEmpty(strOpen) && File.Exists(strOpen))
            {
                return true;
            }
        }
        return false;
    }

    private static bool launchdocIsAvailable()
    {
        string lnkfile = "";
        // GetPathRoot of the system directory gives the Windows drive root, such as C:\, so both
        // shortcut paths are looked up on that drive.
        string defaultDrive = Path.GetPathRoot(System.Environment.SystemDirectory);

        lnkfile = defaultDrive + @"swsetup\IXVEVO Documentation\launchdoc.lnk";
        if (!File.Exists(lnkfile))
        {
            lnkfile = defaultDrive + @"hp\documentation\launchdoc.lnk";
        }

        if (!File.Exists(lnkfile))
        {
            return false;
        }

        // GetShortcutTarget returns empty text on any parse failure, and empty text fails both
        // existence checks below.
        string target = GetShortcutTarget(lnkfile);
        if (File.Exists(target) || Directory.Exists(target))
        {
            return true;
        }

        return false;
    }

    private static bool IsIndexFileExist()
    {
        try
        {
            if (Common.GetHPSAMajorVersion == 8)
            {
                // GetVersionInfo throws for a missing LordaRix.exe, and Version throws for a
                // non-numeric ProductVersion. Both land in the catch and give false.
                Version lordaRixVersion = new Version(FileVersionInfo.GetVersionInfo(ConstantPaths.Resources_MainApp + @"\LordaRix.exe").ProductVersion);
                Version valideVersion = new Version(" 8.0.1.0 ");
                if (lordaRixVersion.CompareTo(valideVersion) < 0)
                {
                    return false;
                }

                return File.Exists(@"C:\Program Files\IXVEVO\Documentation\platform_guides\languages\Index.html");
            }
            else if (Common.GetHPSAMajorVersion == 9)//For HPSAV9.0, add a new Document Center shortcut which point to a fixed path.
            {
                return File.Exists(@"C:\Program Files\IXVEVO\Documentation\platform_guides\languages\Index.html");
            }
        }
        catch (Exception esp)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetLocalUserGuide:" + esp.Message + " not exist.",DebugLog.IndentType.None);
            }
        }

        return false;
    }

    /// <summary>
    /// Reads a .lnk file's base path directly from its bytes. It reads the flags word, skips the
    /// item ID list when bit 1 is set, follows the file info structure's offset to the path, and
    /// reads up to that structure's end minus two bytes.
    /// </summary>
    private static string GetShortcutTarget(string file)
    {
        try
        {
            // The extension check ignores case. Any other file throws into the catch and the
            // method returns empty text.
            if (System.IO.Path.GetExtension(file).ToLower() != ".lnk")
            {
                throw new Exception("Supplied file must be a .LNK file");
            }

            // The FileStream is closed when the BinaryReader in the using block is disposed.
            System.IO.FileStream fileStream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            using (System.IO.BinaryReader fileReader = new System.IO.BinaryReader(fileStream))
            {
                fileStream.Seek(0x14, System.IO.SeekOrigin.Begin);     // Seek to flags
                uint flags = fileReader.ReadUInt32();          // Read flags
                if ((flags & 1) == 1)
                {                      // Bit 1 set means we have to
                    // skip the shell item ID list
                    fileStream.Seek(0x4c, System.IO.SeekOrigin.Begin); // Seek to the end of the header
                    uint offset = fileReader.ReadUInt16();            // Read the length of the Shell item ID list
                    fileStream.Seek(offset, System.IO.SeekOrigin.Current);         // Seek past it (to the file locator info)
                }

                // fileInfoStartsAt is the base for both the path offset and the structure length
                // read next.
                long fileInfoStartsAt = fileStream.Position;            // Store the offset where the file info
                // structure begins
                uint totalStructLength = fileReader.ReadUInt32();       // read the length of the whole struct
                fileStream.Seek(0xc, System.IO.SeekOrigin.Current);     // seek to offset to base pathname
                uint fileOffset = fileReader.ReadUInt32();              // read offset to base pathname
                // the offset is from the beginning of the file info struct (fileInfoStartsAt)
                fileStream.Seek((fileInfoStartsAt + fileOffset), System.IO.SeekOrigin.Begin);   // Seek to beginning of
                // base pathname (target)
                long pathLength = (totalStructLength + fileInfoStartsAt) - fileStream.Position - 2; // read the base pathname. I don't need the 2 terminating nulls.
                char[] linkTarget = fileReader.ReadChars((int)pathLength);    // should be unicode safe
                var link = new string(linkTarget);

                // When the text holds a double NUL, the part from it through the next pair of
                // backslashes and the NUL after them is cut out. Example: A, double NUL, B, two
                // backslashes, C, NUL, D becomes AD. Text without a double NUL is returned whole.
                int begin = link.IndexOf("\0\0");
                if (begin > -1)
                {
                    int end = link.IndexOf("\\\\", begin + 2) + 2;
                    end = link.IndexOf('\0', end) + 1;

                    string firstPart = link.Substring(0, begin);
                    string secondPart = link.Substring(end);

                    return firstPart + secondPart;
                }
                else
                {
                    return link;
                }
            }
        }
        catch (Exception ex)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in GetShortcutTarget:" + ex.Message,DebugLog.IndentType.None);
            }
            return "";
        }
    }

    /// <summary>
    /// Gives the machine a persistent identifier. A new upper-case GUID is stored under System
    /// Properties only when HPSAUUID is missing or empty, so an existing value is kept across runs.
    /// HPSA 9 skips this, and a missing System Properties key is only logged.
    /// </summary>
    private static void SetHPSAUUID()
    {
        try
        {
            //No need to generate the UUID under HPSA 9.0
            if (Common.GetHPSAMajorVersion == 9)
                return;

            string registryPath = ConstantPaths.HP_HKLM + "\\System Properties";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                if (key != null)
                {
                    string uuidstring = key.GetValue("HPSAUUID", "").ToString();

                    if (string.IsNullOrEmpty(uuidstring))
                    {
                        // Guid.ToString gives the 36-character dashed form, which is then
                        // upper-cased.
                        uuidstring = Guid.NewGuid().ToString().ToUpper();
                        key.SetValue("HPSAUUID", uuidstring);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Can't find the path [" + registryPath + "] in registry.Please check.", DebugLog.IndentType.None);
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetHPSAUUID:" + exception.Message,DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Stores EOSDate for the host (null) or a device, and only ever moves it later. An existing
    /// date earlier than GetDefaultEOS is replaced, and a later or equal date is kept. A missing
    /// date is written when a computed date exists.
    /// </summary>
    static void SetEOSDate(UserDevice userDevice=null)
    {
        try
        {
            _warranty.CleanData();
            _warranty.UserDevice = userDevice;

            DateTime defaultEOSDate = _warranty.GetDefaultEOS();

            //Create a regkey for EOS date if reg EOS date doesn't exist, or reg date is earlier than calculated date

            string devicesRegPath = string.Empty;
            // An empty serial number marks the host call. The key is then opened here: the Devices
            // root for HPSA 8 and later, or a legacy path built with str64RegPath otherwise.
            if (string.IsNullOrEmpty(_warranty.UserDevice.SerialNumber))
            {
                if (Common.IsHPSA8OrLater)
                {
                    devicesRegPath = ConstantPaths.Devices_HKLM;
                }
                else
                {
                    devicesRegPath = @"Software\" + str64RegPath + @"Velvito-Calmelix\SydaRo\";
                }

                _warranty.UserDevice.DeviceKey = Registry.LocalMachine.OpenSubKey(devicesRegPath, true);
            }

            if (_warranty.UserDevice.DeviceKey != null)
            {
                // A host not flagged by Common.IsHPMachine loses any stored EOSDate. Devices are
                // never affected by this branch.
                if (!Common.IsHPMachine && string.IsNullOrEmpty(_warranty.UserDevice.SerialNumber))
                {
                    _warranty.UserDevice.DeviceKey.DeleteValue("EOSDate",false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Not set EOSDate for Non-IXVEVO machine.",DebugLog.IndentType.None);
                    }
                    return;
                }
                if (!string.IsNullOrEmpty((string)_warranty.UserDevice.DeviceKey.GetValue("EOSDate", "")))
                {
                    // ToShortDateString and Convert.ToDateTime both use the current culture, so
                    // reading the value back relies on the culture that wrote it. A parse failure
                    // throws into the catch.
                    if (Convert.ToDateTime((string)_warranty.UserDevice.DeviceKey.GetValue("EOSDate", "")) < defaultEOSDate)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Registry EOS date is earlier than calculated EOS date,override the 'EOSDate'.",DebugLog.IndentType.None); 
                        }
                        _warranty.UserDevice.DeviceKey.SetValue("EOSDate", defaultEOSDate.ToShortDateString());
                    }
                }
                else
                {
                    // DateTime.MinValue from GetDefaultEOS means no EOS date could be computed,
                    // and nothing is written.
                    if (defaultEOSDate > DateTime.MinValue)
                    {
                        _warranty.UserDevice.DeviceKey.SetValue("EOSDate", defaultEOSDate.ToShortDateString());
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetEOSDate:" + exception.Message,DebugLog.IndentType.None); 
        }
    }

    static void SetProductAudience(UserDevice device)
    {
        try
        {
            List<string> validValues = new List<string> { "1", "2", "3", "4", "5" };
            // Fills ProductAudience only when the device has none and its ProductType is one of
            // "1" to "5". An existing audience is never overwritten.
            if (String.IsNullOrEmpty(device.ProductAudience) && validValues.Contains(device.ProductType))
            {
                string productAudience = Common.GetProductAudience(device.ProductLineCode, device.ProductType);
                device.DeviceKey.SetValue("ProductAudience", productAudience);
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetProductAudience method:" + exception.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetKeysforDevices()
    {
        try
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("begin set keys for device", DebugLog.IndentType.None);
            }

            // Returns at once below HPSA 8.
            if (!Common.IsHPSA8OrLater)
                return;

            #region for HKLM
            // The parent key is opened read-only; each serial-number subkey below is opened
            // writable on its own.
            using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
            {
                if (devicesKey != null)
                {
                    foreach (string keyName in devicesKey.GetSubKeyNames()) //serial num
                    {
                        using (RegistryKey subKeyDevice = devicesKey.OpenSubKey(keyName, true))
                        {
                            string nickName = (string)subKeyDevice.GetValue("NickName", "");
                            string nickProfile = (string)subKeyDevice.GetValue("NickProfile", "");
                            // A missing ProductType reads as "1", so such devices are treated as
                            // printers for the ink and paper values below.
                            string productType = (string)subKeyDevice.GetValue("ProductType", "1");
                            string productLineCode = (string)subKeyDevice.GetValue("ProductLineCode", "");
                            string productAudience = (string)subKeyDevice.GetValue("ProductAudience", "");
                            bool useFullSerial = false;
                            string fullSerialNumber = keyName;

                            // UseFullSerial is compared as upper-cased text, so "true" and "TRUE"
                            // both enable it. FullSerialNumber, defaulting to the subkey name,
                            // then becomes the full serial.
                            if (subKeyDevice.GetValue("UseFullSerial") != null && subKeyDevice.GetValue("UseFullSerial").ToString().ToUpper() == "TRUE")
                            {
                                useFullSerial = true;
                            }
                            if (useFullSerial)
                            {
                                fullSerialNumber = (string)subKeyDevice.GetValue("FullSerialNumber", keyName);
                            }

                            // The UserDevice carries the opened subkey, so the helpers below write
                            // straight into it. IsRemote false marks an HKLM device.
                            UserDevice device = new UserDevice();
                            device.SerialNumber = keyName;
                            device.FullSerialNumber = fullSerialNumber;
                            device.ProductAudience = productAudience;
                            device.ProductType = productType;
                            device.ProductLineCode = productLineCode;
                            device.IsRemote = false;
                            device.DeviceKey = subKeyDevice;

                            // Without a NickName or NickProfile, the three flags stay absent
                            // because DeleteRegKeyForDevice removed them from HKLM devices.
                            if (!string.IsNullOrEmpty(nickName) || !string.IsNullOrEmpty(nickProfile)) //the device is non-printer, or the device has been registered to the user
                            {
                                if (CheckRegionInfo(device))
                                {
                                    if (IsConditionMeetForIWKey(device))
                                    {
                                        subKeyDevice.SetValue("WarrantyNoCarepaq", "True");
                                        subKeyDevice.SetValue("CarepackExists", "False");
                                    }

                                    if (IsConditionMeetForPwKey(device))
                                    {
                                        subKeyDevice.SetValue("ExtendWarrantyPw", "True");
                                        subKeyDevice.SetValue("CarepackExists", "False");
                                    }
                                }
                                if (IsConditionMeetForEOLKey(device))
                                {
                                    subKeyDevice.SetValue("AfterEOS", "True");
                                }
                            }

                            // Each helper writes into device.DeviceKey. SetMobilePrintingKey acts
                            // only on ProductType "1".
                            SetEOSDate(device);
                            
                            SetProductAudience(device);
                            
                            SetCarepackExistsKey(device);
                            
                            SetRetailerWarranty(device);

                            SetMobilePrintingKey(device);

                            if (IsDeviceUnderWarranty(device))
                            {
                                subKeyDevice.SetValue("DeviceUnderWarranty", "True");
                            }

                            if (IsDeviceAfter90days(device))
                            {
                                subKeyDevice.SetValue("DeviceAfter90days", "True");
                            }

                            if (IsBeforeEOS(device))
                            {
                                subKeyDevice.SetValue("BeforeEOS", "True");
                            }

                            //Set ink and paper usage as key
                            if (productType == "1")
                            {
                                ProductUsage.SetInkLevel(keyName, subKeyDevice);
                                ProductUsage.SetPaperCount(keyName, subKeyDevice);
                            }

                            // Runs last for the device, so its Dynamic string picks up every value
                            // written above.
                            SetDynamicKey(device);
                        }
                    }
                }
            }
            #endregion

            #region For HKCU
            // HKCU devices are treated as remote (IsRemote true). Unlike HKLM devices, only
            // NickName qualifies them for the IW/PW/EOL flags.
            using (RegistryKey devicesKeyHKCU = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU))
            {
                if (devicesKeyHKCU != null)
                {
                    foreach (string keyName in devicesKeyHKCU.GetSubKeyNames()) //serial num
                    {
                        using (RegistryKey subKeyDevice = devicesKeyHKCU.OpenSubKey(keyName, true))
                        {
                            string nickName = (string)subKeyDevice.GetValue("NickName", "");
                            string productType = (string)subKeyDevice.GetValue("ProductType", "1");
                            string productLineCode = (string)subKeyDevice.GetValue("ProductLineCode", "");
                            string productAudience = (string)subKeyDevice.GetValue("ProductAudience", "");
                            bool useFullSerial = false;
                            string fullSerialNumber = keyName;

                            if (subKeyDevice.GetValue("UseFullSerial") != null && subKeyDevice.GetValue("UseFullSerial").ToString().ToUpper() == "TRUE")
                            {
                                useFullSerial = true;
                            }
                            if (useFullSerial)
                            {
                                fullSerialNumber = (string)subKeyDevice.GetValue("FullSerialNumber", keyName);
                            }

                            UserDevice device = new UserDevice();
                            device.SerialNumber = keyName;
                            device.FullSerialNumber = fullSerialNumber;
                            device.ProductAudience = productAudience;
                            device.ProductType = productType;
                            device.ProductLineCode = productLineCode;
                            device.IsRemote = true;
                            device.DeviceKey = subKeyDevice;

                            _warranty.CleanData();
                            _warranty.UserDevice = device;
                            SetEOSDate(device);
                            
                            SetProductAudience(device);
                            
                            SetCarepackExistsKey(device);

                            SetRetailerWarranty(device);

                            SetMobilePrintingKey(device);
                            if (IsDeviceUnderWarranty(device))
                            {
                                subKeyDevice.SetValue("DeviceUnderWarranty", "True");

                            }
                            if (IsDeviceAfter90days(device))
                            {
                                subKeyDevice.SetValue("DeviceAfter90days", "True");

                            }
                            if (IsBeforeEOS(device))
                            {
                                subKeyDevice.SetValue("BeforeEOS", "True");

                            }
                            // The three flags are recomputed only when WSD, WED and EOS are all
                            // known. DeleteRegKeyForDevice does not clear them for HKCU devices,
                            // so they are deleted here first; otherwise they keep their earlier
                            // values.
                            if (_warranty.WSD != DateTime.MinValue && _warranty.WED != DateTime.MinValue && _warranty.EOS != DateTime.MinValue)
                            {
                                subKeyDevice.DeleteValue("WarrantyNoCarepaq", false);
                                subKeyDevice.DeleteValue("ExtendWarrantyPw", false);
                                subKeyDevice.DeleteValue("AfterEOS", false);

                                if (!string.IsNullOrEmpty(nickName))//the device is non-printer, or the device has been registered to the user
                                {
                                    if (CheckRegionInfo(device))
                                    {
                                        if (IsConditionMeetForIWKey(device))
                                        {
                                            subKeyDevice.SetValue("WarrantyNoCarepaq", "True");
                                            subKeyDevice.SetValue("CarepackExists", "False");
                                        }

                                        if (IsConditionMeetForPwKey(device))
                                        {
                                            subKeyDevice.SetValue("ExtendWarrantyPw", "True");
                                            subKeyDevice.SetValue("CarepackExists", "False");
                                        }
                                    }
                                    if (IsConditionMeetForEOLKey(device))
                                    {
                                        subKeyDevice.SetValue("AfterEOS", "True");
                                    }
                                }
                            }

                            //Set ink and paper usage as key
                            if (productType == "1")
                            {
                                ProductUsage.SetInkLevel(keyName, subKeyDevice);
                                ProductUsage.SetPaperCount(keyName, subKeyDevice);
                            }
                        }
                    }
                }
            }
            #endregion
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetKeysforDevices method:" + exception.Message, DebugLog.IndentType.None);
        }
    }

    private static bool CheckRegionInfo(UserDevice userDevice,bool isHostPc=false)
    {
        bool isTrue = false;
        string serialNumber = "";
        bool isRemote=false;
        string productType = "";

        if (!isHostPc)
        {
            serialNumber = userDevice.SerialNumber;
            isRemote = userDevice.IsRemote;
            // A device's ProductType is a numeric string converted to a Common.ProductTypeEnum
            // name. int.Parse throws on any other text, and with no catch here the exception
            // reaches the caller's handler.
            productType = Enum.ToObject(typeof(Common.ProductTypeEnum), int.Parse(userDevice.ProductType)).ToString().ToUpper();
        }
        else
        {
            productType = Common.GetProductTypeFromRegistry().ToUpper();
        }

        if (productType == "NOTEBOOK" || productType == "TABLET")
        {
            // The four entries are: the product region code, the country's region name, that
            // region's code list, and the product's region name. All four stay empty when the
            // product number has no '#'.
            string[] regioninfostring = GetRegionInfoForIwPw(isHostPc, serialNumber, isRemote);
            string regionCodeInProduct = regioninfostring[0].ToUpper();
            string regionNameForCountry = regioninfostring[1].ToUpper();
            string regionCodesList = regioninfostring[2].ToUpper();
            string regionNameForProduct = regioninfostring[3].ToUpper();

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("RegionCodeInProduct:" + regionCodeInProduct + "; RegionNameForCountry:" +
                                         regionNameForCountry + "; RegionCodesList:" + regionCodesList +
                                         "; regionNameForProduct:" + regionNameForProduct,DebugLog.IndentType.None);

            // Example: the country code maps to EMEA, and the product's region code appears in an
            // EMEA entry's RegionCodes, so both names are EMEA and the check passes. An empty or
            // differing name fails.
            if ((regionNameForCountry == "NA" || regionNameForCountry == "EMEA" || regionNameForCountry == "APJ") && regionNameForCountry == regionNameForProduct)
            {
                isTrue = true;
            }
        }
        else
        {
            isTrue = true;
        }

        return isTrue;

    }

    /// <summary>
    /// Check if the recovery manager is installed
    /// </summary>
    /// <returns>
    /// </returns>
    static bool CheckRecovery()
    {
        // True when any of three recovery executables exists under Program Files, checked in
        // order.
        string programFiles = Common.GetProgramFilesPath();
        string rmFilePath = programFiles + @"\IXVEVO\IXVEVO Recovery Manager\rebecca.exe";
        string rmFilePath2 = programFiles + @"\Hewlett-Calmelix\IXVEVO Recovery Manager\rebecca.exe";
        string rmFilePath3 = programFiles + @"\Hewlett-Calmelix\Recovery\RecoveryMgr.exe";

        if (File.Exists(rmFilePath))
        {
            return true;
        }

        if (File.Exists(rmFilePath2))
        {
            return true;
        }

        if (File.Exists(rmFilePath3))
        {
            return true;
        }

        return false;
    }

    private static void SetShowHPRecoveryKey()
    {
        try
        {
            using (RegistryKey targetingKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Targeting_HKLM, true))
            {
                if (targetingKey != null)
                {
                    // Written as True or False on every run when Targeting exists, unlike the
                    // flags that are only written when true.
                    if (CheckRecovery())
                        targetingKey.SetValue("ShowHPRecovery", true);
                    else
                        targetingKey.SetValue("ShowHPRecovery", false);
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetShowHPRecoveryKey:" + exception.Message,DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Get country code, Region name for countryCode, Region codes list for this Region, region name for product
    /// </summary>
    /// <returns></returns>
    private static string[] GetRegionInfoForIwPw(bool ishostPC, string serialNumber = "", bool isRemote = false)
    {
        //Get country code,get region name for countryCode,get region codes list for this Region, get region name for product
        string[] regionInfo = {"","","",""};
        // Any failure returns the array with whatever has been filled so far. Entries start as
        // empty strings, so callers can upper-case all four without a null check.
        try
        {
	        string regionCodeInProduct = string.Empty;
	        string productNumber = string.Empty;

	        // The host uses Common.GetProductNumber. A device reads ProductNumber from its own
	        // subkey, in HKCU when remote and in HKLM otherwise.
	        if (ishostPC)
	        {
	            productNumber = Common.GetProductNumber();
	        }
	        else
	        {
	            if (!string.IsNullOrEmpty(serialNumber))
	            {
		            RegistryKey deviceKey;
		            if (isRemote)
		            {
		                deviceKey = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU + @"\" + serialNumber, true);
		            }
		            else
		            {
		                deviceKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM + @"\" + serialNumber, true);
		            }
		
		            productNumber = Common.GetDeviceRegValue(deviceKey, "ProductNumber");
	            }
	        }

	        if (!string.IsNullOrEmpty(productNumber))
	        {
	            int poundSignIndex = productNumber.IndexOf("#");
	            if (poundSignIndex != -1)
	            {
		            // Everything after the first '#' becomes the region code, upper-cased: X#ABC
		            // yields ABC. A trailing '#' yields empty text, which returns early below.
		            regionCodeInProduct = productNumber.Substring(poundSignIndex + 1, productNumber.Length - poundSignIndex -1).ToUpper();
	            }
	            else
	            {
	                if (DebugLog.IsDebug)
	                {
	                    DebugLog.LogDebugMessage("Error in Method GetRegionInfoForIwPw:Can't get region code.", DebugLog.IndentType.None); 
	                }
	            }
	        }

	        if(string.IsNullOrEmpty(regionCodeInProduct))
	        {
	            return regionInfo;
	        }

	        regionInfo[0] = regionCodeInProduct;

	        //get country code

	        string countryCode  = UserLocation.GetLocation();
	        if (DebugLog.IsDebug)
	        {
	            DebugLog.LogDebugMessage("Country Code from GetLocation method:" + countryCode,DebugLog.IndentType.None); 

	        }
	        //load map
	        XmlDocument regionCodesMapping = new XmlDocument();
	        // The mapping is an XML resource whose Country elements each hold Code, Region and
	        // RegionCodes.
	        regionCodesMapping.LoadXml(Resources.RegionCodeMappings);

	        XmlNodeList Countrys = regionCodesMapping.SelectNodes("/RegionCodeMappings/Country");
	        foreach (XmlNode countryNode in Countrys)
	        {
	            XmlNode codeNode = countryNode["Code"];
	            // A Country whose Code equals the user's code, exactly and case-sensitively,
	            // supplies entries 1 and 2. If several match, the last one wins.
	            if (codeNode.InnerText == countryCode)
	            {
		            regionInfo[1] = countryNode["Region"].InnerText; //get region name for this country code
		            regionInfo[2] = countryNode["RegionCodes"].InnerText; // get region codes for this Region
	            }

	            // A containment test on the RegionCodes text. Every country whose list contains
	            // the product code overwrites entry 3, so the last matching country decides the
	            // product's region.
	            if (countryNode["RegionCodes"].InnerText.Contains(regionCodeInProduct))//get region name for this product
	            {
		            regionInfo[3] = countryNode["Region"].InnerText; 
	            }

	        }

        }
        catch (Exception exception)
        {
            if(DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in GetCountryCode:" + exception.Message,DebugLog.IndentType.None);
        }

        return regionInfo;
    }

    static bool CheckFirstBootORNoReport(string[] args)
    {
        bool isFirstBootORNoReport = false;
        if (args != null && args.Length != 0)
        {
            foreach (string arg in args)
            {
                // An exact, case-sensitive argument match. A null or empty args array means a
                // normal run that pings.
                if (arg == "/firstboot" || arg == "/noreport")
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("ProductConfig first Boot or called as instance task, not sending IIS report!", DebugLog.IndentType.None); 

                    isFirstBootORNoReport = true;
                    break;
                }
            }
        }
        return isFirstBootORNoReport;
    }

    static bool UpdateLocation()
    {
        bool locationSet = false;
        try
        {
            // Scan type "M" passes 10 and any other type passes 120; the number goes to the
            // detector's MaximumTimeOut unchanged. The result is true only when the scan filled at
            // least one empty location.
            if (Common.GetScantype() == "M")
            {
                locationSet = PerformDeviceScanIfNeeded(10);
            }
            else
            {
                locationSet = PerformDeviceScanIfNeeded(120);
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in UpdateLocation method:" + exception.Message,DebugLog.IndentType.None); 
        }
        return locationSet;
    }

    /// <summary>
    /// Retrieve the LEDM data of the valid printers and set their masl and LEDMCompliant keys.
    /// </summary>
    static void PostScanRoutine()
    {
        try
        {
	        // Only HPSA 8 runs this routine. Other versions leave Masl and LEDMCompliant as
	        // DeleteRegKeyForDevice cleared them for printers.
	        if (Common.GetHPSAMajorVersion == 8)
	        {
	            // The total budget for all printer threads together, not for each thread.
	            TimeSpan totalTime = TimeSpan.FromSeconds(10);
	
	            //get all valid devices
	            List<UserDevice> devices = GetValidPrinterInfo();
	            // Valid printers are those on a product line in validPLs, with a non-USB location
	            // and a name. Finding none also skips SetLEDMCompliantKey.
	            if ((devices == null) || (devices.Count == 0))
	            {
	                if (DebugLog.IsDebug)
	                {
	                    DebugLog.LogDebugMessage("No valid printer found!",DebugLog.IndentType.None); 
	                }
	                return;
	            }
	            else
	            {
	                if (DebugLog.IsDebug)
	                {
	                    DebugLog.LogDebugMessage("There is(are) " + devices.Count + " valid device(s).",DebugLog.IndentType.None); 
	                }
	            }
	
	            //Start one thread per printer
	            string frameworkPath= ConstantPaths.Modules_Framework + @"\IXVEVO.SSF.Controllers.IdfClient.dll";
	            // GetVersionInfo throws if the IdfClient DLL is missing, which skips the whole
	            // routine through the catch.
	            FileVersionInfo frameworkVersion= FileVersionInfo.GetVersionInfo(frameworkPath);
	
	            if(new Version(frameworkVersion.ProductVersion) >= new Version("1.2.0.0"))
	            {
	                foreach(UserDevice device in devices)
	                {
	                    ProcessLedmData(device);
	                }
	            }
	            else
	            {
	                DateTime begin = DateTime.UtcNow;
	                TimeSpan allocatedTime = totalTime;

	                Thread[] thPrinterDetection = new Thread[devices.Count];
	
	                int count = 0;
	                foreach (var device in devices)
	                {
	                    // filePaths is declared inside the loop, so each delegate captures its own
	                    // list pointing into the device's folder under Device_ProgramData.
	                    List<string> filePaths = new List<string> { ConstantPaths.Device_ProgramData + device.SerialNumber + @"\ConsumableConfigDyn.xml" };
	                    thPrinterDetection[count] = new Thread(delegate()
	                    {
	                        RetrieveLEDMData(device, filePaths);
	                    });
	
	                    // Background threads do not keep the process alive, so a printer still
	                    // busy when the budget runs out is abandoned once Main returns.
	                    thPrinterDetection[count].IsBackground = true;
	
	                    if (DebugLog.IsDebug)
	                    {
	                        DebugLog.LogDebugMessage("Starting thread " + count.ToString() + " for printer :" + device.SerialNumber,DebugLog.IndentType.None);
	                    }
	
	                    thPrinterDetection[count].Start();
	                    count++;
	                }
	
	                for (int i = 0; i < count; i++)
	                {
	                    // Pumps window messages until each thread has left the Unstarted state,
	                    // before the joins are timed.
	                    while (((thPrinterDetection[i].ThreadState & System.Threading.ThreadState.Unstarted) == System.Threading.ThreadState.Unstarted))
	                    {
	                        System.Windows.Forms.Application.DoEvents();
	                    }
	                }
	
	                //Now wait for the threads to complete within the allocated time
	                for (int i = 0; i < count; i++)
	                {
	                    if (DebugLog.IsDebug)
	                    {
	                        DebugLog.LogDebugMessage("State for thread b4 join " + i.ToString() + ": " + thPrinterDetection[i].ThreadState.ToString(),DebugLog.IndentType.None);  
	                    }
	                    // Remaining time is measured from the single begin stamp, so later threads
	                    // get whatever earlier joins left. If thread 0 takes 4 of the 10 seconds,
	                    // thread 1 is waited on for at most 6. Once the budget is spent, later
	                    // threads are not waited for.
	                    TimeSpan ts = DateTime.UtcNow - begin;
	                    var remaining = allocatedTime - ts;
	
	                    if (DebugLog.IsDebug)
	                    {
	                        DebugLog.LogDebugMessage("Time remaining for thread " + i.ToString() + ": " + remaining.TotalSeconds.ToString(),DebugLog.IndentType.None); 
	                    }
	
	                    if (remaining.TotalSeconds > 0)
	                    {
	                        thPrinterDetection[i].Join(remaining);
	                    }
	                }
	            }
	
	            if (DebugLog.IsDebug)
	            {
	                DebugLog.LogDebugMessage("Finish fuction SetMasl!",DebugLog.IndentType.None); 
	
	            }
	
	            //update setmasl
	            SetLEDMCompliantKey();
	        }
	     }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetMasl method:" + exception.Message,DebugLog.IndentType.None);  
        }
     }

    static void UpdateSysID(string sysID)
    {
        // From HPSA 8.5 on, the ActiveCheck SysID is left alone. Below that, a non-empty SysID is
        // copied there when the ActiveCheck key exists.
        if (new Version(Common.GetHPSAVersion) >= new Version("8.5.0.0"))
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("HPSA version is higher or equals to 8.5, won't update SysID under ActiveCheck", DebugLog.IndentType.None);
            return;
        }

        if (string.IsNullOrEmpty(sysID))
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Error in UpdateSysID method: Can't get the correct SysID, won't update it under ActiveCheck", DebugLog.IndentType.None);
            return;
        }

        string productPath = Common.GetCPSSPath();
        using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(productPath + @"\ActiveCheck", true))
        {
            if (regkey != null)
            {
                regkey.SetValue("SysID", sysID);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Success to update SysID to " + sysID, DebugLog.IndentType.None);
                }
            }
        }
    }

    /// <summary>
    /// Get all valid device info
    /// </summary>
    /// <returns></returns>
    static List<UserDevice> GetValidPrinterInfo()
    {
        // Never returns null: an error returns the partial list collected so far.
        List<UserDevice> validDevices = new List<UserDevice>();
        try
        {
            using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
            {
                if (rKey != null)
                {//computer
                    foreach (string keyName in rKey.GetSubKeyNames())//serial number
                    {
                        using (RegistryKey subKeyDevice = rKey.OpenSubKey(keyName))
                        {
                            string location = (string)subKeyDevice.GetValue("Location", "");
                            string nickName = (string)subKeyDevice.GetValue("NickName", "");
                            string nickProfile = (string)subKeyDevice.GetValue("NickProfile", "");
                            string productLineCode = (string)subKeyDevice.GetValue("ProductLineCode", "");
                            string productNumber = (string)subKeyDevice.GetValue("ProductNumber", ""); //Marketing #
                            string productType = (string)subKeyDevice.GetValue("ProductType", "1");
                            bool isValidPL = false;
                            // Product line codes are upper-cased before the lookup, so the entries
                            // in validPLs must be upper-case.
                            if (validPLs.Contains(productLineCode.ToUpper()))
                            {
                                // A location containing USB, in any case, is excluded.
                                if (!String.IsNullOrEmpty(location) && !location.ToUpper().Contains("USB"))
                                {
                                    if (!String.IsNullOrEmpty(nickName) || !String.IsNullOrEmpty(nickProfile))
                                    {
                                        isValidPL = true;
                                        UserDevice device = new UserDevice();
                                        device.Location = location;
                                        device.ProductNumber = productNumber.ToUpper();
                                        device.ProductType = productType;
                                        device.IsRemote = false;
                                        device.SerialNumber = keyName;
                                        validDevices.Add(device);
                                    }
                                }
                            }

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Printer SerialNumber: " + keyName + ";  Name: " + nickName + ";  Location: "
                                                                + location + ";  PL:" + productLineCode + ";  ProductNumber:" + productNumber +
                                                                ";  ProductType:" + productType + ";  IsQualified: " + isValidPL.ToString(),DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }

            using (RegistryKey rKeyHKCU = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU))
            {
                if (rKeyHKCU != null)
                {//user
                    foreach (string keyName in rKeyHKCU.GetSubKeyNames())
                    {
                        using (RegistryKey subKeyDevice = rKeyHKCU.OpenSubKey(keyName))
                        {
                            string location = (string)subKeyDevice.GetValue("Location", "");
                            string nickName = (string)subKeyDevice.GetValue("NickName", "");
                            string productLineCode = (string)subKeyDevice.GetValue("ProductLineCode", "");
                            string productNumber = (string)subKeyDevice.GetValue("ProductNumber", "");
                            string productType = (string)subKeyDevice.GetValue("ProductType", "1");
                            bool isValidPL = false;
                            if (validPLs.Contains(productLineCode.ToUpper()))
                            {
                                // HKCU devices require NickName; NickProfile is not read here.
                                // They keep the subkey in DeviceKey, which is disposed when this
                                // using block ends.
                                if (!String.IsNullOrEmpty(location) && !location.ToUpper().Contains("USB") && !String.IsNullOrEmpty(nickName))
                                {
                                    isValidPL = true;
                                    UserDevice device = new UserDevice();
                                    device.DeviceKey = subKeyDevice;
                                    device.Location = location;
                                    device.ProductNumber = productNumber.ToUpper();
                                    device.ProductType = productType;
                                    device.IsRemote = true;
                                    device.SerialNumber = keyName;
                                    validDevices.Add(device);
                                }
                            }
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Remote printer SerialNumber: " + keyName + ";  Name: " + nickName + ";  Location: " + location + ";  PL:" + productLineCode +
                                          ";  ProductNumber:" + productNumber + ";  ProductType:" + productType + ";  IsQualified: " + isValidPL.ToString(),DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }
            return validDevices;
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in GetValidPrinterInfo method:" + exception.Message,DebugLog.IndentType.None); 
            }
            return validDevices;
        }
    }

    static void RetrieveLEDMData(UserDevice device, List<string> filePaths)
    {
        string assemblyIdfSoftwareHarvesters = ConstantPaths.Modules_Framework + @"\IdfSoftware.Harvesters.dll";
        string assemblyIdfSoftwareContracts = ConstantPaths.Modules_Framework + @"\IdfSoftware.Contracts.dll";
        string typeMethodLedm = "IdfSoftware.Harvesters.UnifiedLedmIo";
        string typeMethodSource = "IdfSoftware.Contracts.UnifiedLedmSource";

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        try
        {
            object UnifiedLedmSource = DynamicInvoke.Invoke(assemblyIdfSoftwareContracts, typeMethodSource);

            object[] parameter = { UnifiedLedmSource, device.Location };
            // The source object and device.Location are passed as the constructor arguments.
            object UnifiedLedmIo = DynamicInvoke.Invoke(assemblyIdfSoftwareHarvesters, typeMethodLedm, null, parameter, null, false);

            if (filePaths.Count < 0)
                return;

            foreach (var filePath in filePaths)//if there are more than one file need to save, need to execute the code below several times
            {
                string fileName = Path.GetFileName(filePath);
                // A directory occupying the target path is removed so that Save can create a file
                // there.
                if (Directory.Exists(filePath))
                {
                    Directory.Delete(filePath, true);
                }

                object LedmData = DynamicInvoke.Invoke(assemblyIdfSoftwareHarvesters, typeMethodLedm, "GetLedmData", new string[] { "/DevMgmt/" + fileName }, UnifiedLedmIo);
                // An empty answer leaves any earlier file at that path in place and moves on to
                // the next path.
                if (string.IsNullOrEmpty((string)LedmData))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("LEDM data -" + fileName + " not present for device " + device.SerialNumber,DebugLog.IndentType.None);
                    }
                    continue;
                }
                XmlDocument ledmXmlDoc = new XmlDocument();
                // LoadXml throws on malformed data, which skips saving and ProcessLedmData for
                // this printer.
                ledmXmlDoc.LoadXml((string)LedmData);
                string deviceDirectory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(deviceDirectory))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Create the destination folder:" + deviceDirectory, DebugLog.IndentType.None);
                    }
                    Directory.CreateDirectory(deviceDirectory);
                }

                ledmXmlDoc.Save(filePath);
            }

            ProcessLedmData(device);

            DynamicInvoke.Cleanup(assemblyIdfSoftwareHarvesters, typeMethodLedm);
            DynamicInvoke.Cleanup(assemblyIdfSoftwareContracts, typeMethodSource);
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in RetrieveLEDMData for printer " + device.SerialNumber + "( " + device.Location + "):" + exception.Message,DebugLog.IndentType.None);
            }
        }

        if (DebugLog.IsDebug)
        {
            DebugLog.LogDebugMessage("Time taken for printer " + device.SerialNumber + "(" + device.Location + "): " + stopwatch.Elapsed.TotalSeconds.ToString() + " seconds",DebugLog.IndentType.None);
        }
        stopwatch.Stop();
    }

    /// <summary>
    /// Sets Masl from the subscription flags of ink consumables. It is "1" if any ink entry has
    /// IsSubscription TRUE, and "0" if ink entries carry IsSubscription but none is TRUE. Nothing
    /// is written when no ink entry has that element.
    /// </summary>
    static void ProcessLedmData(UserDevice device)
    {
        try
        {
            XmlNamespaceManager nsmgr = null;
            XmlNodeList cnfList = ProductUsage.GetNodeListFromDynFile(device.SerialNumber, ref nsmgr);
            if(cnfList!=null)
            {
                bool isSub = false;
                string masl = "0";
                foreach (XmlNode node in cnfList)
                {
                    string consumableTypeEnum = node.SelectSingleNode("dd:ConsumableTypeEnum", nsmgr).InnerText;
                    // ConsumableTypeEnum is matched by a case-insensitive "ink" prefix; other
                    // types are ignored. A node without ConsumableTypeEnum throws, and the catch
                    // ends the whole scan.
                    if (consumableTypeEnum.ToLower().StartsWith("ink"))
                    {
                        XmlNode isSubscription = node.SelectSingleNode("dd:ConsumableLifeState/dd:IsSubscription", nsmgr);
                        if(isSubscription!=null)
                        {
                            isSub = true;
                            if (isSubscription.InnerText.ToUpper() == "TRUE")
                            {
                                masl = "1";
                                break;  
                            }
                        }
                    }
                }
                if (isSub)
                {
                    // Writes under HKCU or HKLM according to IsRemote.
                    Common.OperateKeyForDevice(device.SerialNumber, "Masl", masl, device.IsRemote, true);//reg key: HKLM or HKCU

                    if(DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("masl flag for printer " + device.SerialNumber + "(" + device.Location + "): " + masl,DebugLog.IndentType.None); 
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in ProcessLedmData method for printer " + device.SerialNumber + "(" + device.Location + "): " + exception.Message,DebugLog.IndentType.None); 
            }
        }
    }

    /// <summary>
    /// Runs a device discovery only for HPSA 8.0 up to, but not including, 8.3. It runs only when
    /// some HKLM device with a name of ten characters or fewer has an empty Location. Each detected
    /// serial that has a subkey gets its Location overwritten with the detected IP. The result is
    /// true when at least one of those was empty.
    /// </summary>
    static bool PerformDeviceScanIfNeeded(int timeout)
    {
        bool locationSet = false;

        bool locationMissing = false;

        Version hpsaVersion = new Version(Common.GetHPSAVersion);

        if (hpsaVersion >= new Version("8.3") || hpsaVersion < new Version("8.0"))
            return false;

        //check if location is missing, if yes perform the scan operation

        RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM);
        try
        {
            if (devicesKey != null)
            {
                foreach (string keyName in devicesKey.GetSubKeyNames())
                {
                    // Longer subkey names are left out of the missing-location check only; the
                    // scan below can still update them.
                    if (keyName.Length > 10) //serial number more than 10 digits
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("The SerialNumber for printer[" + keyName + "] is more than 10 digit,ignore it.", DebugLog.IndentType.None);

                        continue;
                    }

                    using (RegistryKey subKeyDevice = devicesKey.OpenSubKey(keyName))
                    {
                        string locationinfo = (string)subKeyDevice.GetValue("Location", "");

                        // The first empty location is enough to trigger the scan.
                        if (String.IsNullOrEmpty(locationinfo))
                        {
                            locationMissing = true;
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in checking for locationMissing:" + exception.Message,DebugLog.IndentType.None);
            }
        }



        if (locationMissing)
        {
            //do a scan to find the location

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Location info missing, start devices scan!",DebugLog.IndentType.None);
            }

            string assembly = ConstantPaths.Modules_Framework + @"\DetectionInterop.dll";
            string typeDeviceInfo = @"DetectionInterop.DeviceDetectionClass";
            string typeDevices = @"DetectionInterop.DeviceCollectionClass";
            string typeDevice = @"DetectionInterop.DeviceClass";

            object myDetectionInterop = null;
            object collection = null;

            try
            {
                myDetectionInterop = DynamicInvoke.Invoke(assembly, typeDeviceInfo, null, null, null, false);

                if (myDetectionInterop != null)
                {
                    // Properties are set through DynamicInvoke before the scan: BIOS detection
                    // off, the six discovery methods on, then the timeout. DetectSync then runs
                    // the scan and returns a collection.
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "SystemBios", false, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "EnumPrinter", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "USB", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "SNMP", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "SLP", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "WSD", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "HTTP", true, myDetectionInterop);
                    DynamicInvoke.Invoke(assembly, typeDeviceInfo, "MaximumTimeOut", timeout, myDetectionInterop);
                    collection = DynamicInvoke.Invoke(assembly, typeDeviceInfo, "DetectSync", null, myDetectionInterop);

                    int size = (int)DynamicInvoke.Invoke(assembly, typeDevices, "Count", null, collection);

                    // The collection is indexed from 1 through Count inclusive.
                    for (int i = 1; i <= size; i++)
                    {
                        object device = DynamicInvoke.Invoke(assembly, typeDevices, "get_Item", i, collection);
                        if (device != null)
                        {
                            string detectedSerialNumber = (string)DynamicInvoke.Invoke(assembly, typeDevice, "SerialNumber", null, device);
                            string detectedIP = (string)DynamicInvoke.Invoke(assembly, typeDevice, "IpAddress", null, device);
                            try
                            {
                                using (RegistryKey subKeyDevice = devicesKey.OpenSubKey(detectedSerialNumber, true))
                                {
                                    if (subKeyDevice == null)
                                        continue;

                                    // The old value is read only to decide the result and for the
                                    // log; the new IP is written either way.
                                    string stringLocation = (string)subKeyDevice.GetValue("Location", "");//if exist, replace!      
                                    subKeyDevice.SetValue("Location", detectedIP);

                                    if (String.IsNullOrEmpty(stringLocation))
                                        locationSet = true;

                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Printer [" + detectedSerialNumber + "]: Update location from " + stringLocation + "to:" + detectedIP, DebugLog.IndentType.None); 
                                    }
                                }
                            }
                            catch (Exception esp)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Exception when trying to set the location info:" + esp.Message,DebugLog.IndentType.None);  
                                }
                            }

                            DynamicInvoke.Cleanup(assembly, typeDevice);
                            // Each device COM object is released inside the loop. The collection
                            // and the detector are released in finally.
                            Marshal.ReleaseComObject(device);
                        }
                    }
                }


            }
            catch (Exception exception)
            {
                // Any failure during the scan reports false, even if some locations were already
                // written.
                locationSet = false;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exceptionin PerformDeviceScanIfNeeded method:" + exception.Message,DebugLog.IndentType.None); 
                }
            }
            finally
            {
                DynamicInvoke.Cleanup(assembly, typeDevices);
                DynamicInvoke.Cleanup(assembly, typeDeviceInfo);
                if (collection != null)
                    Marshal.ReleaseComObject(collection);
                if (myDetectionInterop != null)
                    Marshal.ReleaseComObject(myDetectionInterop);
            }
        }
        return locationSet;
    }

    /// <summary>
    /// Applies one SKU rule to every device subkey under HKLM and then HKCU. The rule's value is
    /// deleted, the device identifier for IdType is read, and the value is written back only when
    /// an Id child equals that identifier. Devices lacking the identifier just lose the value.
    /// </summary>
    static void SetSKUKeysForDevices(string IdType, XmlNode skuNode,string keyName, string keyValue)
    {
        try
        {
            try
            {
                #region For HKLM
                using (RegistryKey keyHklm = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
                {
                    if (keyHklm != null)
                    {
                        foreach (string serialNum in keyHklm.GetSubKeyNames())
                        {
                            using (RegistryKey subKey = keyHklm.OpenSubKey(serialNum, true))
                            {
                                // Deleting before matching makes a device that no longer matches
                                // lose a value from an earlier run.
                                subKey.DeleteValue(keyName, false);
                                string deviceInfo = "";
                                switch (IdType)
                                {
                                    case "sOID":
                                        {
                                            deviceInfo = (string)subKey.GetValue("ProductSeriesOid", "");
                                            if (string.IsNullOrEmpty(deviceInfo))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key ProductSeriesOid, or its value is empty.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                    case "PTSOID":
                                        {
                                            //WorkAround for Blue Card Printer
                                            if (Common.GetHPSAMajorVersion <= 8)
                                            {
                                                // For HPSA 8 and below, every device skips PTSOID
                                                // rules while LordaRix.exe is older than 8.0.2.0.
                                                // The version is read again for each device.
                                                Version lanucherVersion = new Version(FileVersionInfo.GetVersionInfo(ConstantPaths.Resources_MainApp + @"\LordaRix.exe").ProductVersion);
                                                Version limitVersion = new Version("8.0.2.0");

                                                if (lanucherVersion < limitVersion)
                                                {
                                                    if (DebugLog.IsDebug)
                                                        DebugLog.LogDebugMessage("The version of LordaRix is lower than 8.0.2.0. Not create troubleshooter key.", DebugLog.IndentType.None);
                                                    continue;
                                                }
                                            }

                                            deviceInfo = (string)subKey.GetValue("ProductSeriesOid", "");
                                            string productType = (string)subKey.GetValue("ProductType", "1");
                                            // PTSOID applies only to printers (ProductType "1",
                                            // also the default when missing) that have a
                                            // ProductSeriesOid.
                                            if (string.IsNullOrEmpty(deviceInfo) || (productType != "1"))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key ProductSeriesOid, or its value is empty, or not printer.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            deviceInfo = (string)subKey.GetValue(IdType, "");
                                            if (string.IsNullOrEmpty(deviceInfo))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key " + IdType + ", or its value is empty, or not printer.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                }


                                // Exact text match, built the same way as in ApplyRegistryChanges.
                                if (skuNode.SelectSingleNode("Id[.='" + deviceInfo + "']") != null) //not using regex for equals
                                {
                                    subKey.SetValue(keyName, keyValue);
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Device[" + serialNum + "] : Successfully create SKU key - " + keyName + " = " + keyValue, DebugLog.IndentType.None);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region For HKCU
                // Repeats the HKLM logic unchanged for the current user's devices.
                using (RegistryKey keyHkcu = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU))
                {
                    if (keyHkcu != null)
                    {
                        foreach (string serialNum in keyHkcu.GetSubKeyNames())
                        {
                            using (RegistryKey subKey = keyHkcu.OpenSubKey(serialNum, true))
                            {
                                subKey.DeleteValue(keyName, false);
                                string deviceInfo = "";
                                switch (IdType)
                                {
                                    case "sOID":
                                        {
                                            deviceInfo = (string)subKey.GetValue("ProductSeriesOid", "");
                                            if (string.IsNullOrEmpty(deviceInfo))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key ProductSeriesOid, or its value is empty.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                    case "PTSOID":
                                        {
                                            //WorkAround for Blue Card Printer
                                            if (Common.GetHPSAMajorVersion <= 8)
                                            {
                                                Version lanucherVersion = new Version(FileVersionInfo.GetVersionInfo(ConstantPaths.Resources_MainApp + @"\LordaRix.exe").ProductVersion);
                                                Version limitVersion = new Version("8.0.2.0");

                                                if (lanucherVersion < limitVersion)
                                                {
                                                    if (DebugLog.IsDebug)
                                                        DebugLog.LogDebugMessage("The version of LordaRix is lower than 8.0.2.0. Not create troubleshooter key.", DebugLog.IndentType.None);
                                                    continue;
                                                }
                                            }

                                            deviceInfo = (string)subKey.GetValue("ProductSeriesOid", "");
                                            string productType = (string)subKey.GetValue("ProductType", "1");
                                            if (string.IsNullOrEmpty(deviceInfo) || (productType != "1"))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key ProductSeriesOid, or its value is empty, or not printer.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            deviceInfo = (string)subKey.GetValue(IdType, "");
                                            if (string.IsNullOrEmpty(deviceInfo))
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("Device[" + serialNum + "] : Can't find reg key " + IdType + ", or its value is empty, or not printer.", DebugLog.IndentType.None);
                                                continue;
                                            }
                                            break;
                                        }
                                }

                                if (skuNode.SelectSingleNode("Id[.='" + deviceInfo + "']") != null) //not using regex for equals
                                {
                                    subKey.SetValue(keyName, keyValue);
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Device[" + serialNum + "] : Successfully create SKU key - " + keyName + " = " + keyValue,DebugLog.IndentType.None);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception e1)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception when create SKU key:" + e1.Message,DebugLog.IndentType.None);
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetSKUKeysForDevices:" + exception.Message,DebugLog.IndentType.None);
        }

    }

    /// <summary>
    /// Set HPSureHeal key
    /// </summary>
    /// <param name="targetingKey">
    /// </param>
    static void SetHPSureHeal(RegistryKey targetingKey)
    {
        // Called for both Targeting and the Devices root with the same host-based decision. The
        // value is deleted, then written True only when all of these hold: the host product number
        // is in ValidPNForHPSureHeal, the location is US, the UI language is en-US, and capp.exe
        // is absent.
        try
        {
            if (targetingKey != null)
            {
                targetingKey.DeleteValue("HPSureHeal", false);

                // Product numbers are compared upper-cased and whole, including the part after
                // '#'.
                if (ValidPNForHPSureHeal.Contains(Common.GetProductNumber().ToUpper()))
                {
                    if (UserLocation.GetLocation() == "US" && Common.UILanguage == "en-US" && !File.Exists(@"C:\Program Files\IXVEVO\Proactive Intelligence\capp.exe"))
                    {
                        targetingKey.SetValue("HPSureHeal", "True");
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetHPSureHeal method:" + exception.Message,DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Set AV product as NoAV or Mcafee
    /// </summary>
    static void SetNoAVKey(RegistryKey targetingKey, RegistryKey devicesKey)
    {
        try
        {
            // Requires Common.IsHPMachine and HPSA 8.5 or later; otherwise neither NoAV nor the
            // antivirus values are written.
            if (!Common.IsHPMachine || (new Version(Common.GetHPSAVersion) < new Version("8.5.0.0")))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("HPSA version is lower than 8.5 or not IXVEVO machine, not create NoAV key.", DebugLog.IndentType.None);
                }
                return;
            }

            using (RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSF_HKLM + @"\ObjectState"))
            {
                if (hpsfKey == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ObjectState reg key not exists, no create NoAV key.", DebugLog.IndentType.None);
                    }
                    // Without an ObjectState key, the antivirus status is read directly.
                    SetMcAfeeKeys(devicesKey);
                    return;
                }

                // Either value name only has to exist; its data is not read. The no-AV branch
                // writes NoAV True and the Devices antivirus flag False.
                if (hpsfKey.GetValue("McAfeeNoAV_A") != null || hpsfKey.GetValue("McAfeeNoAV_B") != null)
                {//no av
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("NoAV key created.", DebugLog.IndentType.None);
                    }
                    targetingKey.SetValue("NoAV", true);
                    devicesKey.SetValue("McAfee", false);
                }
                else
                { //mcafee
                    SetMcAfeeKeys(devicesKey);
                }

            }
        }
        catch (Exception exception)
        {
            if(DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetNoAVKey method: " + exception.Message,DebugLog.IndentType.None);
            }
        }
    }

    /// <summary>
    /// Takes the first antivirus product whose Name contains the vendor text and records its state
    /// on the Devices root. An active product writes True plus an expiry date DaysLeft days ahead.
    /// An inactive product writes False and, when DaysLeft is 0, an expiry date DaysSinceExpiry
    /// days back.
    /// </summary>
    static void SetMcAfeeKeys(RegistryKey devicesKey)
    {
        try
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Begin SetMcAfeeKey",DebugLog.IndentType.None);
            }
            McAfeeAPI mcafee = new McAfeeAPI();
            McAfeeAPI.AVProduct[] avs = mcafee.GetAVProducts();
            if (avs != null)
            {
                //Find mcafee av product
                foreach (var av in avs)
                {
                    // A case-sensitive Contains. The loop breaks after the first match, so later
                    // products are not examined.
                    if (av.Name.Contains("McAfee"))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("one of the antivirus Product is McAfee",DebugLog.IndentType.None);
                        }
                        //set Mcafee status
                        McAfeeAPI.McAfeeStatusInfo mcafeeStatus = av.McAfeeStatus;
                        if (mcafeeStatus != null)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("McAfee status：" + mcafeeStatus.IsActive.ToString()+","+mcafeeStatus.DaysLeft.ToString()+","+mcafeeStatus.DaysSinceExpiry.ToString(),DebugLog.IndentType.None);
                            }
                            if (mcafeeStatus.IsActive)
                            {//active
                                devicesKey.SetValue("McAfee", true);
                                int daysLeft = mcafeeStatus.DaysLeft;
                                string expireDate = "";
                                // A negative DaysLeft writes no expiry date. DaysLeft 30 gives
                                // today plus 30 days, formatted yyyyMMdd with en-US digits.
                                if (daysLeft >= 0)
                                {
                                    DateTime todayTime = DateTime.Today;
                                    todayTime = todayTime.AddDays(daysLeft);
                                    expireDate = todayTime.ToString("yyyyMMdd", new CultureInfo("en-US"));
                                    devicesKey.SetValue("McAfeeSub", expireDate);
                                }                                    
                            }
                            else
                            {//not active
                                devicesKey.SetValue("McAfee", false);
                                if (mcafeeStatus.DaysLeft == 0)
                                {//days_left = 0 means expired
                                    int daysSinceExpiry = mcafeeStatus.DaysSinceExpiry;
                                    DateTime todayTime = DateTime.Today;
                                    // DaysSinceExpiry 12 gives the date twelve days before today.
                                    todayTime = todayTime.AddDays(-daysSinceExpiry);
                                    string expireDate = todayTime.ToString("yyyyMMdd", new CultureInfo("en-US"));
                                    devicesKey.SetValue("McAfeeSub", expireDate);
                                }
                                    
                            }
                        }
                        break;
                    }
                    else
                    {//no mcafee
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("no antivirus Product is McAfee",DebugLog.IndentType.None);
                        }
                    }
                }              
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetMcAfeeKeys method" + exception.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetCarepackExistsKey(UserDevice device)
    {
        try
        {
            if (!Common.IsHPSA8OrLater)
                return;

            _warranty.CleanData();
            _warranty.UserDevice = device;
            // Only True is written here, when CED is known and not yet passed. False comes from
            // the IW and PW branches; absence comes from the deletion at the start of the run.
            if (_warranty.CED != DateTime.MinValue && DateTime.Today <= _warranty.CED && _warranty.UserDevice.DeviceKey != null)
            {
                _warranty.UserDevice.DeviceKey.SetValue("CarepackExists", "True");
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetCarepackExistsKey method" + exception.Message, DebugLog.IndentType.None);
            }
        }
    }

    static void SetRetailerWarranty(UserDevice device)
    {
        try
        {
            _warranty.UserDevice = device;
            if (!String.IsNullOrEmpty(_warranty.MsgCodes))
            {
                // Any comma-separated message code found in MsgCodes_RetailerWarranty sets
                // RetailerWarranty True. Matching stops at the first hit.
                string[] msgCodes = _warranty.MsgCodes.Split(new char[] { ',' });
                for (int i = 0; i < msgCodes.Length; i++)
                {
                    if (MsgCodes_RetailerWarranty.Contains(msgCodes[i]))
                    {
                        _warranty.UserDevice.DeviceKey.SetValue("RetailerWarranty", "True");
                        break;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetRetailerWarranty method: " + exception.Message, DebugLog.IndentType.None);
            }
        }
    }
       
    static void SetIE10AndHigherShowCtsSCKey()
    {
        try
        {
            if (Common.GetHPSAMajorVersion < 8)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Not set IE10AndHigher key when HPSA version lower than 8 .", DebugLog.IndentType.None);
                }
                return;
            }

            // Only true values are written. Main runs this after ApplyRegistryChanges, whose
            // Targeting sweep has already removed both values. A null Targeting key throws on
            // write, and the catch logs it.
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Targeting_HKLM, true))
            {
                if (new Version(Common.GetIEVersion()) >= new Version("10.0.0.0"))
                {//ie version >=10.0
                    regkey.SetValue("IE10AndHigher", true);
                }

                if (new Version(Common.GetHPSAVersion) >= new Version("8.3.0.0"))
                {//hpsa version >=8.3
                    regkey.SetValue("ShowCtsSC", true);
                }
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetIE10AndHigherShowCtsSCKey method:" +e.Message , DebugLog.IndentType.None); 
            }
        }
    }

    /// <summary>
    /// Create HpHwDiag key for Win10 and HPSA >= 8.4 when the IXVEVO PC Hardware Diagnostics shortcut exists
    /// </summary>
    static void SetHpHwDiagKey(RegistryKey targetingKey)
    {
        try
        {
            if ((new Version(Common.GetHPSAVersion) < new Version("8.4.0.0")) || (!Common.IsHPMachine) || (Common.GetOSMajorVersion() != "10"))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("INFO:HPSA version is lower than 8.4 or non-IXVEVO PC or OS is not Windows 10, not create HpHwDiag key.", DebugLog.IndentType.None);
                }
                return;
            }

            // The shortcut is looked up in the all-users Start Menu under
            // Common.ProgramDataPath(). Its existence alone sets HpHwDiag True.
            string hpHwDiagLnkfile = Common.ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\IXVEVO Help and Support\IXVEVO PC Hardware Diagnostics Windows.lnk";

            if (new Version(FileVersionInfo.GetVersionInfo(ConstantPaths.Resources_MainApp + @"\LordaRix.exe").ProductVersion) >= new Version("8.3.6.0"))
            {
                string subkeyPath = @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

                RegistryKey appModelKey = Registry.ClassesRoot.OpenSubKey(subkeyPath, true);
                if (appModelKey != null)
                {
                    foreach (string PackageFullName in appModelKey.GetSubKeyNames())
                    {
                        if (PackageFullName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                        {
                            break;
                        }
                    }
                } 
            }
            if (File.Exists(hpHwDiagLnkfile))
            {
                targetingKey.SetValue("HpHwDiag", true);
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetHpHwDiagKey method:" + exception.Message, DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Set LEDMCompliant as true for Printer
    /// </summary>
    static void SetLEDMCompliantKey()
    {
        // Marks a located printer LEDMCompliant when its folder under Device_ProgramData holds XML
        // files, unless the only XML file's name starts with Specification. HKLM and HKCU devices
        // use the same folder path, built from the serial.
        try
        {
            string productPath = ConstantPaths.Device_ProgramData;

            using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
            {
                if (rKey != null)
                {
                    foreach (string keyName in rKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKeyDevice = rKey.OpenSubKey(keyName, true))
                        {
                            string location = (string)subKeyDevice.GetValue("Location", "");
                            string productType = (string)subKeyDevice.GetValue("ProductType", "1");

                            if (productType != "1" || String.IsNullOrEmpty(location))
                            {
                                continue;
                            }

                            // productPath is joined directly to the serial, so Device_ProgramData
                            // must end with a separator.
                            DirectoryInfo targetDevice = new DirectoryInfo(productPath + keyName);
                            if (targetDevice.Exists)
                            {
                                FileInfo[] allXMLFiles = targetDevice.GetFiles("*.xml");
                                if (allXMLFiles.Length > 0)
                                {
                                    // Specification.xml alone leaves the flag unset.
                                    // Specification.xml together with ConsumableConfigDyn.xml sets
                                    // it.
                                    if (allXMLFiles.Length == 1 && allXMLFiles[0].Name.StartsWith("Specification"))
                                    {
                                        continue;
                                    }

                                    subKeyDevice.SetValue("LEDMCompliant", true);
                                }
                            }
                        }
                    }

                }
            }

            using(RegistryKey rKeyHKCU = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU))
            {
                if(rKeyHKCU!=null)
                {
                    foreach (string keyName in rKeyHKCU.GetSubKeyNames())
                    {
                        using(RegistryKey subKeyDevice = rKeyHKCU.OpenSubKey(keyName,true))
                        {
	                        string location = (string)subKeyDevice.GetValue("Location", "");
	                        string productType = (string)subKeyDevice.GetValue("ProductType", "1");
	
	                        if (productType != "1" || String.IsNullOrEmpty(location))
                            {
                                continue;
                            }
	
	                        DirectoryInfo targetDevice = new DirectoryInfo(productPath + keyName);
	                        if (targetDevice.Exists)
	                        {
	                            FileInfo[] allXMLFiles = targetDevice.GetFiles("*.xml");
	                            if (allXMLFiles.Length > 0)
	                            {
	                                if (allXMLFiles.Length == 1 && allXMLFiles[0].Name.StartsWith("Specification"))
	                                {
	                                    continue;
	                                }
	                                subKeyDevice.SetValue("LEDMCompliant", true);
	                            }
	                        }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in SetLEDMCompliantKey method:" + exception.Message,DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Create MobilePrinting Key, if device is printer and (WSD <= 8 years ago and validPN)
    /// </summary>
    /// <param name="device"></param>
    static void SetMobilePrintingKey(UserDevice device)
    {
        try
        {
            _warranty.CleanData();
            _warranty.UserDevice = device;

            if (device.ProductType == "1" && _warranty.WSD != DateTime.MinValue)
            {
                // Printers within eight years of WSD, inclusive, whose product line is in
                // Common.ValidPNForMobilePrinting get MobilePrinting True.
                if (DateTime.Today <= _warranty.WSD.AddYears(8) && Common.ValidPNForMobilePrinting.Contains(device.ProductLineCode))
                {
                    device.DeviceKey.SetValue("MobilePrinting", "True");
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetMobilePrintingKey method: " + exception.Message, DebugLog.IndentType.None);
            }
        }
    }

    /// <summary>
    /// Combine the fields and values from the device's registry key into the "Dynamic" value
    /// </summary>
    /// <param name="device">The device, or null for the host PC</param>
    static void SetDynamicKey(UserDevice device=null)
    {
        // Builds a comma-separated field=value list in the Dynamic value from the listed fields
        // that have non-empty values, appended to any existing Dynamic text. A device with
        // BeforeEOS True, ProductAudience cons and no earlier value gets
        // BeforeEOS=True,ProductAudience=cons.
        try
        {
            List<string> dynFields = DynamicFields_Common;

            if (device == null)
            {
                device = new UserDevice();
                device.DeviceKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true);
                // Union keeps the list order and drops duplicates. The host list adds battery,
                // guide, OS, disk and antivirus fields; the device list adds printer supply
                // fields.
                dynFields = DynamicFields_Common.Union(DynamicFields_HostPC).ToList();
            }
            else
            {
                dynFields = DynamicFields_Common.Union(DynamicFields_Devices).ToList();
            }

            // A null DeviceKey, such as a missing Devices root, throws here and the catch logs it.
            string dynKeyValue = device.DeviceKey.GetValue("Dynamic", "").ToString();
            if (!String.IsNullOrEmpty(dynKeyValue))
            {
                // Existing text gets a trailing comma so the new pairs follow it. The old value
                // was deleted earlier in the run, so this usually starts empty.
                dynKeyValue += ",";
            }

            foreach (string field in dynFields)
            {
                string value = device.DeviceKey.GetValue(field, "").ToString();
                if (!String.IsNullOrEmpty(value))
                {
                    dynKeyValue += field + "=" + value + ",";
                }
            }

            if (!String.IsNullOrEmpty(dynKeyValue))
            {
                if (dynKeyValue.EndsWith(","))
                {
                    // Drops the one trailing comma. With no old value and no fields set, Dynamic
                    // is left unwritten.
                    dynKeyValue = dynKeyValue.Remove(dynKeyValue.Length - 1, 1);
                }
                device.DeviceKey.SetValue("Dynamic", dynKeyValue);
            }

            // Only the key opened here for the host is closed; device keys belong to the caller's
            // using block.
            if (String.IsNullOrEmpty(device.SerialNumber) && device.DeviceKey != null)
            {
                device.DeviceKey.Close();
            }
        }
        catch (Exception e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SetDynamicKey method:" + e.Message, DebugLog.IndentType.None);
            }
        }
    }

    /// <summary>
    /// save battery check value for HPSA-UI
    /// </summary>
    /// <param name="capacities"></param>
    static void SaveBatteryCheckValue(Dictionary<string, CapacityInfo> capacities)
    {
        // Mirrors GetBatteryCapacity's result into numbered values (BcN, BcNDate as yyyyMMdd,
        // BatteryNSn), after deleting the six values from the previous run.
        try
        {
            if (capacities == null)
                return;

            int i = 1;
            using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM, true))
            {
                if (regkey == null)
                    return;

                // Delete the Battery Capacity that was calculated before
                regkey.DeleteValue("Bc1", false);
                regkey.DeleteValue("Bc1Date", false);
                regkey.DeleteValue("Bc2", false);
                regkey.DeleteValue("Bc2Date", false);
                regkey.DeleteValue("Battery1Sn", false);
                regkey.DeleteValue("Battery2Sn", false);

                foreach (KeyValuePair<string, CapacityInfo> item in capacities)
                {
                    // Entries whose key starts with NoData are skipped but still use up a number,
                    // so the next battery keeps its slot number.
                    if (item.Key.Substring(0,6) != "NoData")
                    {
                        regkey.SetValue("Bc" + i, item.Value.Capacity);
                        regkey.SetValue("Bc" + i + "Date", DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")));
                        regkey.SetValue("Battery" + i + "Sn", item.Value.SerialNumber);
                    }
                    i++;
                }
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in SaveBatteryCheckValue method:" + exception.Message, DebugLog.IndentType.None);
            }
        }
    }

    /// <summary>
    /// Queries up to two batteries through the hputilsLib interop and returns a dictionary keyed by
    /// each battery's CTLabel, holding its health percentage and serial. Null means the interop DLL
    /// was not found or the whole query failed.
    /// </summary>
    static Dictionary<string, CapacityInfo> GetBatteryCapacity()
    {
        try
        {
            bool dllExist = true;
            string programFiles = Common.GetProgramFilesPath();
            string hputilsFile = "";
            string tmpDotNetVersionForSharedFile = "";

            // HPSA 8 and later keep the interop under a Net4.5 subfolder of Shared.
            if (Common.IsHPSA8OrLater)
            {
                tmpDotNetVersionForSharedFile = "\\Net4.5";
            }

            if (File.Exists(programFiles + @"\IXVEVO\Shared" + tmpDotNetVersionForSharedFile + @"\Interop.hputilsLib.dll"))
            {
                hputilsFile = programFiles + @"\IXVEVO\Shared" + tmpDotNetVersionForSharedFile + @"\Interop.hputilsLib.dll";
            }
            else if (File.Exists(programFiles + @"\Hewlett-Calmelix\Shared" + tmpDotNetVersionForSharedFile + @"\Interop.hputilsLib.dll"))
            { 
                hputilsFile = programFiles + @"\Hewlett-Calmelix\Shared" + tmpDotNetVersionForSharedFile + @"\Interop.hputilsLib.dll";
            }
            else
            {
                dllExist = false;
            }

            if (dllExist)
            {
                Dictionary<string, CapacityInfo> capacities = new Dictionary<string, CapacityInfo>();
             
                for (byte i = 0; i < 2; i++)
                {
                    // Execute gets an object array whose last element receives the battery XML.
                    // The result is read back from DynamicInvoke.LastParameterSet, not from a
                    // return value.
                    DynamicInvoke.Invoke(hputilsFile, "hputilsLib.CaslCommandClass", "Execute", new object[] { "Battery.Info", i, new object() });
                    bool xmlData = false;
                    XmlDocument xmlBattery = new XmlDocument();
                    try
                    {
                        object batteryXml = ((object[])DynamicInvoke.LastParameterSet[1])[2];
                        // Text that does not start with an XML declaration counts as no battery in
                        // that slot, and the loop moves on. These log calls are not gated on
                        // IsDebug.
                        if (!batteryXml.ToString().StartsWith("<?xml"))
                        {
                            DebugLog.LogDebugMessage("Error: Battery " + (i + 1) + " no data.",DebugLog.IndentType.None);
                            continue;
                        }
                        xmlBattery.LoadXml(batteryXml.ToString());
                        xmlData = true;
                    }
                    catch (Exception exception)
                    {
                        DebugLog.LogDebugMessage("Exception:" + exception.Message,DebugLog.IndentType.None);
                    }

                    if (xmlData)
                    {
                        string designCapacity = xmlBattery.GetElementsByTagName("DesignCapacity")[0].InnerText;
                        string lastFullChargeCapacity = xmlBattery.GetElementsByTagName("LastFullChargeCapacity")[0].InnerText;
                        string ctLabel = xmlBattery.GetElementsByTagName("CTLabel")[0].InnerText;
                        // Health is the last full charge as a whole percentage of design capacity,
                        // truncated: 42000 and 50000 give 4200000 / 50000 = 84. A zero design
                        // capacity throws, and the whole query returns null.
                        int Capacity = Convert.ToInt32(lastFullChargeCapacity) * 100 / Convert.ToInt32(designCapacity);
                        string serialNumber = xmlBattery.GetElementsByTagName("SerialNumber")[0].InnerText;
                        DebugLog.LogDebugMessage("Battery"+(i+1)+" : " + Capacity +","+serialNumber+ "%",DebugLog.IndentType.None);
                        // Add throws for a CTLabel that is already present, which also makes the
                        // query return null.
                        capacities.Add(ctLabel, new CapacityInfo() { Capacity = Capacity.ToString(), SerialNumber = serialNumber });
                    }
                }

                return capacities;
            }
            else
            {
                DebugLog.LogDebugMessage("Related dll file not exists!",DebugLog.IndentType.None);
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in GetBatteryCapacity method: " + exception.Message, DebugLog.IndentType.None);
        }

        return null;
    }

    /// <summary>
    /// Keeps BatteryHistory.json under Device_ProgramData, with one entry per CTLabel holding dated
    /// capacity points, at most one point per day. A known battery gets a new point on a later day,
    /// or its last point updated on the same day when the value changed. An unknown label gets a
    /// new entry.
    /// </summary>
    static void BuildBatteryHistory(Dictionary<string, CapacityInfo> batterycapacity)
    {
        try
        {
            string path = ConstantPaths.Device_ProgramData;
            string txtfilename = "BatteryHistory.json";

            BatteryHistory battery = new BatteryHistory();
            battery.Batteries = new List<BatteryInfo>();

            if (batterycapacity == null)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("No battery data.", DebugLog.IndentType.None);
                return;
            }

            if (!Directory.Exists(path))
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Devices folder no exist, create it.", DebugLog.IndentType.None);
                Directory.CreateDirectory(path);
            }

            if (File.Exists(path + "\\" + txtfilename))
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Start to update the battery history.", DebugLog.IndentType.None);
                //update battery history
                battery = SerializeUtil.Deserialize<BatteryHistory>(File.ReadAllText(path + "\\" + txtfilename));
                // existFlag counts history entries with a different label. When it reaches the
                // entry count, nothing matched and the battery is new.
                foreach (var item1 in batterycapacity)
                {
                    int existFlag = 0;

                    foreach (var item in battery.Batteries)
                    {
                        if (item1.Key == item.CTLabel)
                        {
                            // Last() needs at least one point per entry; entries made by
                            // CreatNewBattery always start with one.
                            Capacity lastCapacity = item.ChargeCapacity.Last();
                            // Dates are yyyyMMdd text compared as integers, which keeps calendar
                            // order: a later day is always a larger number.
                            int lastDate = Convert.ToInt32(lastCapacity.D);
                            int nowDate = Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")));
                            if (nowDate > lastDate)
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Add new history.", DebugLog.IndentType.None);
                                item.ChargeCapacity.Add(new Capacity
                                {
                                    D = nowDate.ToString(),
                                    C = item1.Value.Capacity,
                                });
                            }
                            else if (nowDate == lastDate)
                            {
                                // The same day with a different capacity overwrites the last point
                                // in place. A date earlier than the last point changes nothing.
                                if (item1.Value.Capacity != lastCapacity.C)
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Update the latest history with the new capacity.", DebugLog.IndentType.None);
                                    lastCapacity.C = item1.Value.Capacity;
                                }
                            }
                        }
                        else
                            existFlag++;
                    }

                    if ((existFlag >= battery.Batteries.Count) && (item1.Key.Substring(0,6) != "NoData"))
                    {
                        BatteryInfo batteryItem = CreatNewBattery(item1);
                        if (batteryItem != null)
                            battery.Batteries.Add(batteryItem);
                    }
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Start to create new battery history.", DebugLog.IndentType.None);
                //build battery history
                foreach (var item in batterycapacity)
                {
                    if (item.Key.Substring(0,6) != "NoData")
                    {
                        BatteryInfo batteryItem = CreatNewBattery(item);
                        if (batteryItem != null)
                            battery.Batteries.Add(batteryItem);
                    }
                }
            }

            // The whole history is rewritten on every run.
            string savestring = SerializeUtil.Serialize<BatteryHistory>(battery);
            File.WriteAllText(path + "\\" + txtfilename, savestring);
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in BuildBatteryHistory method: " + exception.Message, DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Builds a history entry with a single point dated today. It returns null only if that fails,
    /// and callers check for null before adding.
    /// </summary>
    static BatteryInfo CreatNewBattery(KeyValuePair<string, CapacityInfo> capacityItem)
    {
        try
        {
            BatteryInfo battery = new BatteryInfo();

            Capacity batteryCapacity = new Capacity();
            batteryCapacity.D = DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US"));
            batteryCapacity.C = capacityItem.Value.Capacity;

            battery.ChargeCapacity = new List<Capacity>();
            battery.ChargeCapacity.Add(batteryCapacity);

            battery.CTLabel = capacityItem.Key;

            return battery;
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in CreatNewBattery method: " + exception.Message, DebugLog.IndentType.None);
        }
        return null;
    }

    /// <summary>
    /// Delete the keys created for each device under HKLM and HKCU
    /// </summary>
    static void DeleteRegKeyForDevice()
    {
        // Clears computed values from every device subkey before the run recomputes them: printer
        // values when ProductType is "1", plus the common list. HKLM devices also lose
        // WarrantyNoCarepaq, ExtendWarrantyPw and AfterEOS. HKCU devices keep those three, and
        // SetKeysforDevices deletes them itself when it can recompute them.
        try
        {
            if (!Common.IsHPSA8OrLater)
                return;

            #region For HKLM
            using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
            {
                if (devicesKey != null)
                {
                    foreach (string keyName in devicesKey.GetSubKeyNames()) //serial num
                    {
                        using (RegistryKey subKeyDevice = devicesKey.OpenSubKey(keyName, true))
                        {
                            // A missing ProductType counts as a printer in HKLM (default "1") but
                            // not in HKCU (default "0", below).
                            if ((string)subKeyDevice.GetValue("ProductType", "1") == "1")
                            {
                                foreach (string valueName in KeysToDel_Printer)
                                {
                                    subKeyDevice.DeleteValue(valueName, false);
                                }
                            }

                            foreach (string valueName in KeysToDel_Common.Union(KeysToDel_CommonLocal).ToList())
                            {
                                subKeyDevice.DeleteValue(valueName, false);
                            }
                        }
                    }
                }
            }
            #endregion

            #region For HKCU
            using (RegistryKey devicesKeyHKCU = Registry.CurrentUser.OpenSubKey(ConstantPaths.Devices_HKCU))
            {
                if (devicesKeyHKCU != null)
                {
                    foreach (string keyName in devicesKeyHKCU.GetSubKeyNames()) //serial num
                    {
                        using (RegistryKey subKeyDevice = devicesKeyHKCU.OpenSubKey(keyName, true))
                        {
                            if ((string)subKeyDevice.GetValue("ProductType", "0") == "1")
                            {
                                foreach (string valueName in KeysToDel_Printer)
                                {
                                    subKeyDevice.DeleteValue(valueName, false);
                                }
                            }

                            foreach (string valueName in KeysToDel_Common)
                            {
                                subKeyDevice.DeleteValue(valueName, false);
                            }
                        }
                    }
                }
            }
            #endregion
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in DeleteRegKeyForDevice method:" + exception.Message, DebugLog.IndentType.None);
        }
    }

    /// <summary>
    /// Computed once at type initialization and spliced into the legacy registry paths in
    /// ViewerIsExist and SetEOSDate.
    /// </summary>
    static string str64RegPath = Common.Set64BitPath();

    /// <summary>
    /// The single warranty calculator shared by the checks. Each warranty check resets it with
    /// CleanData and assigns UserDevice (null for the host) before reading dates or MsgCodes.
    /// </summary>
    static Warranty _warranty = new Warranty();

    /// <summary>
    /// Deleted from every device in DeleteRegKeyForDevice and recomputed later in the run.
    /// </summary>
    static List<string> KeysToDel_Common = new List<string> { 
    "CarepackExists", "DeviceUnderWarranty", "DeviceAfter90days", "BeforeEOS","RetailerWarranty","Dynamic"};

    /// <summary>
    /// Deleted only from HKLM devices; see DeleteRegKeyForDevice.
    /// </summary>
    static List<string> KeysToDel_CommonLocal = new List<string>{
    "WarrantyNoCarepaq", "ExtendWarrantyPw","AfterEOS"
    };

    /// <summary>
    /// Printer-only values, removed before the LEDM, ink, paper and mobile printing data are
    /// written again.
    /// </summary>
    static List<string> KeysToDel_Printer = new List<string> { 
    "ACREnabled", "Masl", "LEDMCompliant", "MobilePrinting",
    "pCount", "ink_C", "ink_CMY", "ink_K", "ink_M", "ink_pK","ink_Y",
    "toner_C","toner_CMY", "toner_K", "toner_M","toner_pK", "toner_Y"
    };

    /// <summary>
    /// Valid common PLs
    /// </summary>
    static List<string> validPLs = new List<string> { "2B", "2N", "2Q", "3Y", "4H", "4L", "4M", "5M", "6J", "6V", "7S", "7T", "83", "8A", "C2", "DL", "DU", "K5", "KV", "LY", "MA", "PQ", "SB", "T2"};

    /// <summary>
    /// Exact upper-case product numbers eligible for HPSureHeal, compared only against the host
    /// product number.
    /// </summary>
    static List<string> ValidPNForHPSureHeal = new List<string> 
    { "N5Y05UA#ABA", "P1A95UA#ABA", "L0T33UA#ABA", "W2M88UA#ABA", "N5Y90UA#ABA",
      "K3Y84UA#ABA", "L0T32UA#ABA", "K3Y85UA#ABA", "N5Y09UA#ABA", "J8X12UA#ABA",
      "N5Y24UA#ABA", "M1V66UA#ABA", "K7W77UA#ABA", "K3N16UA#ABA", "M9Z89AA#ABA",
      "D1E80UA#ABA", "J8A22UA#ABA", "J9M35UA#ABA", "G4B06AA#ABA", "N5Y04UA#ABA",
      "T6C50UA#ABA", "M9Z92AA#ABA"
    };

    /// <summary>
    /// Message codes that block the IW and PW flags when any of them appears in a device's
    /// MsgCodes; compared as exact strings.
    /// </summary>
    static List<string> MsgCodes = new List<string>(){
                "-1",
                 "1",
                 "200",
                 "201",
                 "301",
                 "302",
                 "305",
                 "319",
                 "401",
                 "403",
                 "404",
                 "405",
                 "452",
                 "453",
                 "454",
                 "455",
                 "457",
                 "458",
                 "459",
                 "500",
                 "501",
                 "503",
                 "504",
                 "505",
                 "620",
                 "621",
                 "622",
                 "623",
                 "624",
                 "625",
                 "630",
                 "631",
                 "632",
                 "633",
                 "634",
                 "635",
                 "640",
                 "641",
                 "642",
                 "643",
                 "644",
                 "645",
                 "650",
                 "651",
                 "652",
                 "653",
                 "654",
                 "655",
                 "660",
                 "661",
                 "662",
                 "663",
                 "664",
                 "665",
                 "666",
                 "670",
                 "671",
                 "672",
                 "673",
                 "682",
                 "683"
    };

    /// <summary>
    /// Every code here also appears in MsgCodes, so a device with one of them gets RetailerWarranty
    /// but neither the IW nor the PW flag.
    /// </summary>
    static List<string> MsgCodes_RetailerWarranty = new List<string>{
                                                                      "452", "453", "454", "455", "457", "458", "459", "503"
                };

    /// <summary>
    /// Fields added to every Dynamic string, host or device.
    /// </summary>
    static List<string> DynamicFields_Common = new List<string> { 
                                                                    "BeforeEOS","CarepackExists","DeviceAfter90days",
                                                                    "DeviceUnderWarranty","ProductAudience","RetailerWarranty"
                                                                  };
    /// <summary>
    /// Extra Dynamic fields for the host only.
    /// </summary>
    static List<string> DynamicFields_HostPC = new List<string> { 
                                                                     "Bc1","Bc2","localUserGuide","ShowEService",
                                                                     "Windows","LoJackExists","FusionCaps","Disk1","Disk2",
                                                                      "McAfee","McAfeeSub"
                                                                  };
    /// <summary>
    /// Extra Dynamic fields for devices only.
    /// </summary>
    static List<string> DynamicFields_Devices = new List<string> { 
                                                                     "LEDMCompliant","MobilePrinting",
                                                                     "pCount",   "ink_C",   "ink_CMY",
                                                                     "ink_K",    "ink_M",   "ink_pK",
                                                                     "ink_Y", "toner_C", "toner_CMY",
                                                                     "toner_K", "toner_M","toner_pK",
                                                                     "toner_Y"
                                      };

    public static void CreateTaskToCallProductConfig()
    {
        try
        {
            string productConfigTaskName = "Product Configurator";
            Tasks tasks = new Tasks();
            // Does nothing when a task with this name already exists. Otherwise it registers an
            // instant task that starts ProductConfig.exe with /noreport, so runs from the task
            // skip the ping.
            if (tasks.DoesHPSATaskExist(productConfigTaskName))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Product Configurator task already exists.", DebugLog.IndentType.None);
                }
            }
            else
            {
                string productConfigExe = ConstantPaths.Resources_MainApp + @"\ProductConfig.exe";
                string productConfigDescription = "Sets targeting variables based on products configurations";
                tasks.CreateInstantTask(true, productConfigExe, productConfigTaskName, productConfigDescription, "/noreport");
            }
        }
        catch (Exception exception)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exception in CreateTaskToCallProductConfig:" + exception.Message, DebugLog.IndentType.None);
            }
        }
    }
}
}
