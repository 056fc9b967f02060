/*
 * Builds a snapshot of the local PC and of other devices recorded in the registry, such as product
 * identity, warranty dates, OS, network, disk, recovery and guide-session data, and serializes it
 * for a support request. The State getter reflects over a fresh instance's public string
 * properties and joins each non-empty one into name+value pairs separated by '|'. It then appends
 * the recent guide sessions. Most per-device lookups take a serial number and treat an empty one,
 * or one equal to GetLocalPCSn, as the local machine; any other serial is resolved through
 * GetValue's chain of machine-wide and per-user registry keys. Diagnostic tool names come from an
 * engine assembly reached through DynamicInvoke, and the log-parsing helpers pick recent failing
 * test elements from an XML payload and flatten their attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Management;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Net.NetworkInformation;
using IXVEVO.SupportFramework.Common;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;
using Action = System.Action;
namespace ContactTechnicalSupport.Model
{
    public class PCStateData
    {
        #region Private fields
        /// <summary>
        /// Caches written only by LoadProductInfo. An empty string means the value is not loaded or
        /// was not found, so the getters call LoadProductInfo again on every access while the value
        /// stays empty.
        /// </summary>
        string _serialNumber = "";
        string _productNumber = "";
        string _productName = "";
        /// <summary>
        /// Registry path prefix computed once, when the type is first used, by the shared library's
        /// Set64BitPath. GetValue, GetProductNameOID, GetWSD and OS use this field, while the other
        /// registry readers call the private Set64BitPath below. The two prefixes come from
        /// different sources.
        /// </summary>
        public static string Wow6432Node = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath").ToString();

        #endregion


        /// <summary>
        /// Win32 INI reader, used only by RcvrMedia. It copies the value of lpKeyName in section
        /// lpAppName of lpFilename into lpReturnString, up to nSize characters, and writes
        /// lpDefault when the key is absent.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);
        #region PCState
        public string State
        {
            get
            {
                try
                {
                    // The values are read from a new object, so each call loads product info and
                    // registry data again instead of reusing this instance's cached fields.
                    PCStateData o = new PCStateData();
                    PropertyInfo[] infos = o.GetType().GetProperties();
                    StringBuilder sb = new StringBuilder();
                    foreach (PropertyInfo info in infos)
                    {
                        // The single-session guide properties are excluded because
                        // GetGuideSessions appends up to five sessions under renumbered names at
                        // the end.
                        if (info.Name != "State" && info.Name != "dguidesession" && info.Name != "guidetitle")
                        {
                            // The cast assumes every included property returns string. A getter
                            // that throws aborts the whole walk, and the catch below returns an
                            // empty State rather than a partial one.
                            string value = (string)info.GetValue(o, null);
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Inside a pair, '+' splits name from value, so any '+' in a value
                                // becomes '#'. UEFIDiagResult is the exception: it keeps its '+'
                                // characters and is appended as a bare value without its name.
                                if (info.Name != "UEFIDiagResult")
                                    value = value.Replace('+', '#');
                                // A leading '|' is added only when something is already in the
                                // builder, so the result never starts with a separator.
                                if (!string.IsNullOrEmpty(sb.ToString()))
                                {
                                    if (info.Name != "UEFIDiagResult")
                                        sb.Append("|" + info.Name + "+" + value);
                                    else
                                        sb.Append("|" + value);
                                }
                                else
                                {
                                    if (info.Name != "UEFIDiagResult")
                                        sb.Append(info.Name + "+" + value);
                                    else
                                        sb.Append(value);
                                }
                            }
                        }
                    }
                    // The guide block already has the form "guidesession0+..|guidetitle0+..", so
                    // it joins the other pairs with the same '|' separator.
                    string guidestr = GetGuideSessions();
                    if (!string.IsNullOrEmpty(guidestr)) 
                    {
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            sb.Append("|" + guidestr);
                        }
                        else
                        {
                            sb.Append(guidestr);
                        }
                    }
                    return sb.ToString();
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, Get State with error: " + e.ToString(), DebugLog.IndentType.IndentOne);
                    }
                }
                // Reached only after an exception, which is logged when debugging is on.
                return "";
            }
        }

        /// <summary>
        /// For the local machine (empty serial, or one equal to GetLocalPCSn), the UUID comes from
        /// the shared library's UUID property. Any other serial is looked up with GetValue("UUID").
        /// Any exception leaves the empty string.
        /// </summary>
        internal string GetUUID(string serialNumber)
        {
            string UUID = "";
            try
            {
                // The serial is compared case-sensitively with the registry's local serial, so a
                // serial that differs only in letter case is treated as a remote device.
                if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    UUID = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "UUID").ToString();
                }
                else
                {
                    UUID = GetValue("UUID", serialNumber);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get UUID with error: " + e.ToString(), DebugLog.IndentType.IndentOne);
                }
            }
            return UUID;
        }



        /// <summary>
        /// Reports true when the per-user profile file exists under LocalApplicationData. The
        /// file's contents are not read, and a missing file gives false.
        /// </summary>
        internal bool IsUserLoggedIn()
        {
            bool rst = false;
            
            string identityPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Hewlett-Calmelix\HP Support Framework\Profile\Profile.json";
            //确认身份文件是否存在
            if (System.IO.File.Exists(identityPath))
            {
                rst = true;
            }
            return rst;
        }

        /// <summary>
        /// Returns true when the main application executable's file version is 8.5 or later. If the
        /// version has fewer than two dot-separated parts, major stays 0 and the result is false.
        /// Any exception, including a missing file, also gives false.
        /// </summary>
        internal bool IsHPSAHasNickProfile()
        {
            bool isHPSAHasNick = false;
            
            try
            {
                int major = 0;
                int minor = 0;

                string version = FileVersionInfo.GetVersionInfo(IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "HPSF.exe").FileVersion;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + version, DebugLog.IndentType.IndentOne);
                // A non-numeric major part falls back to 8 and a non-numeric minor part falls back
                // to 5. For example, "8.x.1" parses as 8.5 and passes the check below.
                string[] array = version.Split('.');
                if (array.Length >= 2)
                {
                    if (!int.TryParse(array[0], out major))
                        major = 8;
                    if (!int.TryParse(array[1], out minor))
                        minor = 5;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, The Major version of HPSA is " + major.ToString() + ", The Minor version of HPSA is " + minor.ToString(), DebugLog.IndentType.IndentOne);
                    }
                }
                // Worked cases: "9.0" gives true, "8.5" gives true and "8.4" gives false.
                if (major > 8 || (major == 8 && minor >= 5))
                    isHPSAHasNick = true;
            }
            catch { }

            return isHPSAHasNick;
        }


        /// <summary>
        /// Collects diagnostic tool names for the local machine and for each registered device,
        /// then returns them as one comma-separated list without duplicates or blanks. Which
        /// devices qualify depends on IsUserLoggedIn and IsHPSAHasNickProfile: in the older mode a
        /// device subkey needs a NickName value, otherwise it needs NickProfile.
        /// </summary>
        internal string GetAlldiags()
        {
            StringBuilder sb = new StringBuilder();
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
            }
            // Without a profile file or with a version older than 8.5, the local machine is always
            // included. Otherwise it is included only when the machine-wide Devices key holds a
            // NickProfile value.
            if (!IsUserLoggedIn() || !IsHPSAHasNickProfile())
            {
                sb.Append(Getdiags(""));
            }
            else
            {
                string keyname = @"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Devices";
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey subKey = localMachine.OpenSubKey(keyname);
                if (subKey != null && subKey.GetValue("NickProfile") != null)
                {
                    sb.Append(Getdiags(""));
                }
            }
            
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
            }
            // Every per-user device subkey that has a NickName is added, whatever the mode. Each
            // result is prefixed with ',' so the lists can be split again when the duplicates are
            // removed at the end.
            string keyName = @"Software\Velvito-Calmelix\HPSF\Devices\";
            RegistryKey devicesKey = null;
            try
            {
                devicesKey = Registry.CurrentUser.OpenSubKey(keyName);
                if (devicesKey != null)
                {
                    string[] subKeyNames2 = devicesKey.GetSubKeyNames();
                    if (subKeyNames2 != null && subKeyNames2.Length != 0)
                    {
                        for (int j = 0; j < subKeyNames2.Length; j++)
                        {
                            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(keyName + "\\" + subKeyNames2[j]);
                            if (subKey != null && subKey.GetValue("NickName") != null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                }
                                sb.Append("," + Getdiags(subKeyNames2[j]));
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                }
                            }
                        }
                    }
                }

                // Machine-wide device subkeys are scanned next. A device found here and also in
                // the per-user scan yields repeated names, which the Distinct step below removes.
                keyName = @"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Devices";
                devicesKey = Registry.LocalMachine.OpenSubKey(keyName);
                if (devicesKey != null)
                {
                    string[] subKeyNames2 = devicesKey.GetSubKeyNames();
                    if (subKeyNames2 != null && subKeyNames2.Length != 0)
                    {
                        for (int j = 0; j < subKeyNames2.Length; j++)
                        {
                            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(keyName + "\\" + subKeyNames2[j]);
                            // This check runs again for each subkey, so each iteration repeats the
                            // profile-file test and the version-file read.
                            if (!IsUserLoggedIn() || !IsHPSAHasNickProfile())
                            {
                                if (subKey != null && subKey.GetValue("NickName") != null)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                    }
                                    sb.Append("," + Getdiags(subKeyNames2[j]));
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                    }
                                }
                            }
                            else if (subKey != null && subKey.GetValue("NickProfile") != null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                }
                                sb.Append("," + Getdiags(subKeyNames2[j]));
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subKeyNames2[j] + " Time: " + DateTime.Now.ToLongTimeString(), DebugLog.IndentType.IndentOne);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + exception.ToString());
                }
            }
            finally
            {
                // Only the last key assigned to devicesKey is closed here.
                if (devicesKey != null)
                {
                    devicesKey.Close();
                }
            }
            // Nothing was collected, or every Getdiags call returned an empty string.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                return string.Empty;
            }
            // Splitting on ',' also removes the empty entries made by leading ',' prefixes. For
            // example, ",A,B,,A,C," gives A, B, "", C after Distinct, then "A,B,C" after the blank
            // filter. Distinct keeps the first occurrence, so the order of first appearance is
            // preserved.
            string newResult = string.Join(",", sb.ToString().Split(',').Distinct().Where(e => !string.IsNullOrEmpty(e.Trim())));
            // Strips any trailing commas still left after the join.
            while (newResult.Length > 0 && newResult[newResult.Length - 1] == ',')
            {
                newResult = newResult.Substring(0, newResult.Length - 1);
            }
            return newResult;
        }

        /// <summary>
        /// Loads the engine's ResourceMgr singleton by reflection and asks it for the diagnostic
        /// tools of one device. It returns their Name values joined by commas, or an empty string
        /// when there are none or any step throws. An empty or local serial means the local
        /// machine.
        /// </summary>
        internal string Getdiags(string SerialNumber)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In PCStateData, get diags for :" + SerialNumber);
            }
            string diags = String.Empty;
            try
            {
                // The engine assembly is found by its path under the main application folder, and
                // every call into it goes through DynamicInvoke.
                string AssemblyFile = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + @"\IXVEVO.SupportAssistant.Engine.dll";
                string ClassName = "IXVEVO.SupportAssistant.Engine.Resources.ResourceMgr";
                // Fetches the static Instance of ResourceMgr. That object is the target of the
                // instance calls below.
                object resourceMgrInstance = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(AssemblyFile, ClassName, "Instance", null, null, false, false);
                int major = 0;
                int minor = 0;

                string version = FileVersionInfo.GetVersionInfo(IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() +  "HPSF.exe").FileVersion;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + version);
                // Same version parsing as IsHPSAHasNickProfile, with the same fallback to 8 and 5
                // for non-numeric parts. The threshold below, however, is 8.4.
                string[] array = version.Split('.');
                if (array.Length >= 2)
                {
                    if (!int.TryParse(array[0], out major))
                        major = 8;
                    if (!int.TryParse(array[1], out minor))
                        minor = 5;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData's Getdiags, The Major version of HPSA is " + major.ToString() + ", The Minor version of HPSA is " + minor.ToString(), DebugLog.IndentType.IndentOne);
                    }
                }
                IList diagnosticTools = null;
                // Version 8.4 and later take the serial, product type and remote flag in one call.
                // Earlier versions expose a different LoadDiagnosticTools signature that takes
                // only a local-or-not flag.
                if (major > 8 || (major == 8 && minor >= 4))
                {
                    string productType = GetProductType(SerialNumber);
                    bool isRemote = IsDeviceRemote(SerialNumber);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags,The ProductType is " + productType + ", the IsRemote is " + isRemote.ToString(), DebugLog.IndentType.IndentOne);
                    }
                    diagnosticTools = (IList)IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(AssemblyFile, ClassName, "LoadDiagnosticTools", new object[] { SerialNumber, productType, isRemote }, resourceMgrInstance, true, false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.4+, diags count is " + diagnosticTools.Count, DebugLog.IndentType.IndentOne);
                    }
                }
                else
                {
                    bool IsLocalPC = string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags, IsLocalPC is " + IsLocalPC.ToString(), DebugLog.IndentType.IndentOne);
                    }
                    // On the older path the current device must be set through the property setter
                    // first, because the following LoadDiagnosticTools call receives no serial
                    // number.
                    IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(AssemblyFile, ClassName, "set_CurrentDeviceSN", new object[]{ SerialNumber }, resourceMgrInstance, true, false);
                    diagnosticTools = (IList)IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(AssemblyFile, ClassName, "LoadDiagnosticTools", new object[] { IsLocalPC }, resourceMgrInstance, true, false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.3-, diags count is " + diagnosticTools.Count, DebugLog.IndentType.IndentOne);
                    }
                }

                if (diagnosticTools != null)
                {
                    StringBuilder sb = new StringBuilder();
                    string result = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "IsHPMachine").ToString();
                    // Each tool is read through its Name property by reflection. Tools without
                    // that property, or whose name is blank or whitespace, are skipped.
                    foreach (object diagnostictool in diagnosticTools)
                    {
                        string resultName = "";
                        PropertyInfo ResultName = diagnostictool.GetType().GetProperty("Name");
                        if (ResultName != null && ResultName.GetValue(diagnostictool) != null)
                        {
                            resultName = ResultName.GetValue(diagnostictool).ToString();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("In PCStateData, the Resource name is " + resultName, DebugLog.IndentType.IndentOne);
                            }
                        }

                        if (!string.IsNullOrEmpty(resultName.Trim()))
                        {
                            sb.Append("," + resultName);
                        }
                    }
                    string result2 = sb.ToString();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, the Resource name list is: " + result2);
                    }
                    if (!string.IsNullOrEmpty(result2))
                    {
                        // Every name was appended with a leading ',', so dropping the first
                        // character gives "A,B" from ",A,B".
                        diags = result2.Substring(1);
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get diags of device:" + Environment.NewLine + e.ToString());
                }
            }
            return diags;
        }


        /// <summary>
        /// Returns true only for a non-local serial that matches, ignoring case, a subkey of the
        /// per-user Devices key. The local machine is never remote. Registry errors are logged and
        /// give false.
        /// </summary>
        internal bool IsDeviceRemote(string SerialNumber)
        {
            if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                return false;
            }

            //use current user registry to identify the remote device is or not by serial number, because the locked status if synchronous in current user side

            bool isRemote = false;
            string keyName = @"Software\Velvito-Calmelix\HPSF\Devices\";
            RegistryKey currentuser = null;
            try
            {
                currentuser = Registry.CurrentUser.OpenSubKey(keyName);
                if (currentuser != null)
                {
                    string[] deviceNames = currentuser.GetSubKeyNames();
                    if (deviceNames != null && deviceNames.Length != 0)
                    {                        
                        foreach(string deviceName in deviceNames)
                        {
                            // The loop does not stop at the first match, but the result is the
                            // same because the flag is only ever set to true.
                            if(deviceName.ToLower() == SerialNumber.ToLower())
                            {
                                isRemote = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when check if device is remote:" + Environment.NewLine + exception.ToString());
                }
            }
            finally
            {
                if (currentuser != null)
                {
                    currentuser.Close();
                }
            }

            return isRemote;
        }


        /// <summary>
        /// Returns "2" for the local machine. For another serial, it takes ProductType from the
        /// matching per-user device subkey, or else from the machine-wide Devices key. Absent
        /// values default to "1" in subkeys and to "2" at the machine-wide root. It returns "" when
        /// the serial is found nowhere or on error.
        /// </summary>
        internal string GetProductType(string SerialNumber)
        {
            if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                // The local check is case-sensitive, so a local serial in different letter case
                // continues to the registry search and can match the root SerialNumber below.
                return "2";
            }
            string productType = "";

            //use HKCU registry firstly, because if not , the result of current loadDiagnosticTools method maybe is not accurate
            string keyName = @"Software\Velvito-Calmelix\HPSF\Devices\";
            RegistryKey reg = null;
            try
            {
                reg = Registry.CurrentUser.OpenSubKey(keyName);
                if (reg != null)
                {
                    string[] deviceNames = reg.GetSubKeyNames();
                    if (deviceNames != null && deviceNames.Length != 0)
                    {
                        foreach (string deviceName in deviceNames)
                        {
                            if (deviceName.ToLower() == SerialNumber.ToLower())
                            {
                                // When several subkeys match ignoring case, the last one found
                                // wins. The value is trimmed of surrounding whitespace.
                                productType = reg.OpenSubKey(deviceName).GetValue("ProductType", "1").ToString().Trim();
                            }
                        }
                    }
                }
                // The machine-wide key is consulted only when the per-user search found nothing,
                // so a per-user value always takes precedence.
                if (string.IsNullOrEmpty(productType))
                {
                    keyName = @"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Devices";
                    reg = Registry.LocalMachine.OpenSubKey(keyName);

                    if (reg != null)
                    {
                        string sn = reg.GetValue("SerialNumber", "").ToString();
                        // The machine-wide Devices key itself describes the local machine: a
                        // serial equal to its SerialNumber uses the root's ProductType instead of
                        // a device subkey.
                        if (SerialNumber.ToLower() == sn.ToLower())
                        {
                            productType = reg.GetValue("ProductType", "2").ToString();
                        }
                        else
                        {
                            string[] deviceNames = reg.GetSubKeyNames();
                            if (deviceNames != null && deviceNames.Length != 0)
                            {
                                foreach (string deviceName in deviceNames)
                                {
                                    if (deviceName.ToLower() == SerialNumber.ToLower())
                                    {
                                        productType = reg.OpenSubKey(deviceName).GetValue("ProductType", "1").ToString().Trim();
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
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + exception.ToString());
                }
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
            // Stays empty when the serial appears in neither registry location.
            return productType;
        }
        /// <summary>
        /// Application version string reported by the shared library's ApplicationVersion property.
        /// </summary>
        public string HpsaVersion
        {
            get
            {
                return IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "ApplicationVersion").ToString();
            }
        }
        #endregion
        #region parse log file
        /// <summary>
        /// Parses a payload XML and returns, newest first, up to ResultNumber elements whose test
        /// failed, looking back only DayRangeBeforeLastCheckDate days from the last element's start
        /// time. Any parse error or missing attribute is logged and returns whatever was collected
        /// before the error.
        /// </summary>
        public List<XmlNode> GetEligibleElements(string originalXml, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {
            List<XmlNode> tmp = new List<XmlNode>();
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, external resources such as a DTD referenced by the payload are not
            // fetched while loading.
            xdoc.XmlResolver = null;
            try
            {
                xdoc.LoadXml(originalXml);
                //get end date
                XmlNodeList elements = xdoc.SelectNodes("payload/element");
                // The cutoff is measured from the last element, not from today. For example, if
                // the last element's p0 is day 200, the cutoff is day 100 and older elements end
                // the scan. An empty payload makes this step throw, which the catch turns into an
                // empty list.
                DateTime endDate = GetTestStartTimeForNode(elements[elements.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);
                //get failed elements within latest 100 days
                for (int i = elements.Count - 1; i >= 0; i--)
                {
                    XmlNode xn = elements[i];
                    // The elements are expected in ascending time order. The first element older
                    // than the cutoff stops the scan, even if still older elements would qualify.
                    if (GetTestStartTimeForNode(xn) < endDate)
                    {
                        break;
                    }
                    // An element qualifies on its first attribute named "d…" whose value ends in
                    // "3", or ends in "7" when the element's a0 names a HardDrive or ACAdapter
                    // test. For example, d2="13" qualifies, and d1="7" qualifies only for those
                    // two tests.
                    foreach (XmlNode attr in xn.SelectNodes("attribute"))
                    {
                        if (attr.Attributes["name"].Value == "d0" && attr.Attributes["value"].Value == "3")
                        {
                            tmp.Add(xn);
                            break;
                        }
                        else if (attr.Attributes["name"].Value.StartsWith("d") && attr.Attributes["value"].Value.EndsWith("3"))
                        {
                            tmp.Add(xn);
                            break;
                        }
                        else if (attr.Attributes["name"].Value.StartsWith("d") && attr.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(xn))
                        {
                            tmp.Add(xn);
                            break;
                        }
                    }
                    // Stops as soon as ResultNumber elements are collected. The default is the 5
                    // most recent qualifying elements.
                    if (tmp.Count >= ResultNumber) break;
                }
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw error when Try to get the elements from  the log files, The details is like following:" + Environment.NewLine + ex.ToString());
                }
            }
            return tmp;
        }
        /// <summary>
        /// Returns the time parsed from the element's last p0 attribute. Without p0 it returns one
        /// month before now, which can move the cutoff in GetEligibleElements. A p0 that
        /// DateTime.Parse cannot read throws to the caller.
        /// </summary>
        private static DateTime GetTestStartTimeForNode(XmlNode xn)
        {
            DateTime d = DateTime.Now.AddMonths(-1);//defaut is last month
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "p0")
                {
                    d = DateTime.Parse(attr.Attributes["value"].Value);
                }
            }
            return d;
        }
        /// <summary>
        /// Returns true when any a0 attribute's value contains "HardDrive" or "ACAdapter". The
        /// match is a case-sensitive substring check.
        /// </summary>
        public static bool IsElementHDOrAC(XmlNode xn)
        {
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "a0")
                {
                    if (attr.Attributes["value"].Value.Contains("HardDrive") || attr.Attributes["value"].Value.Contains("ACAdapter"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same selection as GetEligibleElements, but it works on an already loaded document and
        /// has no catch, so a malformed element or an empty payload throws to the caller.
        /// </summary>
        private static List<XmlNode> GetEligibleNodes(XmlDocument xdoc, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {
            List<XmlNode> tmp = new List<XmlNode>();
            //get end date
            XmlNodeList elements = xdoc.SelectNodes("payload/element");
            DateTime endDate = GetTestStartTimeForNode(elements[elements.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);
            //get failed elements within latest 100 days
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                XmlNode xn = elements[i];
                if (GetTestStartTimeForNode(xn) < endDate)
                {
                    break;
                }
                foreach (XmlNode attr in xn.SelectNodes("attribute"))
                {
                    if (attr.Attributes["name"].Value == "d0" && attr.Attributes["value"].Value == "3")
                    {
                        tmp.Add(xn);
                        break;
                    }
                    else if (attr.Attributes["name"].Value.StartsWith("d") && attr.Attributes["value"].Value.EndsWith("3"))
                    {
                        tmp.Add(xn);
                        break;
                    }
                    else if (attr.Attributes["name"].Value.StartsWith("d") && attr.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(xn))
                    {
                        tmp.Add(xn);
                        break;
                    }
                }
                if (tmp.Count >= ResultNumber) break;
            }
            return tmp;
        }
        /// <summary>
        /// Returns the value of the first a0 attribute, or "" when the element has none.
        /// </summary>
        private static string GetTestNameForNode(XmlNode xn)
        {
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "a0")
                {
                    return attr.Attributes["value"].Value;
                }
            }
            return "";
        }
        /// <summary>
        /// Flattens one battery test element into "|index-name+value" segments. It keeps a0, a1,
        /// p0, p12, z0, z70, z105 and every attribute whose name starts with "d", in the element's
        /// own attribute order.
        /// </summary>
        private static string GetBatteryProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z70")
                {
                    sb.Append(GetSeparateValue("z70", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z105")
                {
                    sb.Append(GetSeparateValue("z105", index, attr));
                }
                else if (attr.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(attr.Attributes["name"].Value, index, attr));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds one segment. For example, index 2, name "p0" and value "a+b" give "|2-p0+a#b",
        /// with '+' replaced so it stays the name/value separator.
        /// </summary>
        private static string GetSeparateValue(string name, int index, XmlNode xn)
        {
            return "|" + index.ToString() + "-" + name + "+" + xn.Attributes["value"].Value.Replace('+', '#');
        }
        /// <summary>
        /// Hard-drive counterpart of GetBatteryProperties. It keeps the same base attributes, but
        /// z30 through z34 replace the battery's z70 and z105.
        /// </summary>
        private static string GetHardDriveProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z30")
                {
                    sb.Append(GetSeparateValue("z30", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z31")
                {
                    sb.Append(GetSeparateValue("z31", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z32")
                {
                    sb.Append(GetSeparateValue("z32", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z33")
                {
                    sb.Append(GetSeparateValue("z33", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z34")
                {
                    sb.Append(GetSeparateValue("z34", index, attr));
                }
                else if (attr.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(attr.Attributes["name"].Value, index, attr));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Keeps only the base set a0, a1, p0, p12 and z0 plus the "d…" attributes, for tests that
        /// are neither battery nor hard drive.
        /// </summary>
        private static string GetNormalProperties(XmlNode xn, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode attr in xn.SelectNodes("attribute"))
            {
                if (attr.Attributes["name"].Value == "a0")
                {
                    sb.Append(GetSeparateValue("a0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "a1")
                {
                    sb.Append(GetSeparateValue("a1", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p0")
                {
                    sb.Append(GetSeparateValue("p0", index, attr));
                }
                else if (attr.Attributes["name"].Value == "p12")
                {
                    sb.Append(GetSeparateValue("p12", index, attr));
                }
                else if (attr.Attributes["name"].Value == "z0")
                {
                    sb.Append(GetSeparateValue("z0", index, attr));
                }
                else if (attr.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(GetSeparateValue(attr.Attributes["name"].Value, index, attr));
                }
            }
            return sb.ToString();
        }
        #endregion
        #region HPSA update
        /// <summary>
        /// Returns the machine-wide Install value only when it is all digits, and "" otherwise or
        /// when the key is absent.
        /// </summary>
        public string HpsaUpdateMode
        {
            get
            {
                string str = string.Empty;
                using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPHC"))
                {
                    if (registryKey != null)
                    {
                        string text = (string)registryKey.GetValue("Install", "");
                        if (System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9]+$"))
                        {
                            str = text;
                        }
                    }
                }
                return str;
            }
        }
        /// <summary>
        /// Converts a LastRun value of the form M+D+YYYY… into YYYYMMDD. Only digits and '+' are
        /// accepted. A value that cannot be split this way makes Convert or Substring throw, and
        /// the empty string is returned.
        /// </summary>
        public string HpsaLastRun
        {
            get
            {
                string str = string.Empty;
                using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPHC"))
                {
                    if (registryKey != null)
                    {
                        string text = (string)registryKey.GetValue("LastRun", "");
                        if (!string.IsNullOrEmpty(text) && System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9+]+$"))
                        {
                            try
                            {
                                // With the text "M+D+YYYY", index is the first '+' and num the
                                // second. Month is the text before index, day is the text between
                                // them, and year is the four characters after num.
                                int index = text.IndexOf('+');
                                int num = text.IndexOf('+', index + 1);
                                int month = Convert.ToInt32(text.Substring(0, index));
                                int day = Convert.ToInt32(text.Substring(index + 1, num - index - 1));
                                int year = Convert.ToInt32(text.Substring(num + 1, 4));
                                // D4 and D2 pad with zeros, so month 3, day 7 and year YYYY become
                                // "YYYY0307".
                                str = string.Format("{0:D4}{1:D2}{2:D2}", year, month, day);
                                return str;
                            }
                            catch (Exception) { }
                        }
                    }
                }
                return str;
            }
        }
        /// <summary>
        /// Active check count from ActionItemHelper. Any exception gives an empty string.
        /// </summary>
        public string HpsaUpdateNb
        {
            get
            {
                try
                {
                    return ActionItemHelper.GetActiveCheckCount();
                }
                catch
                {
                }
                return "";
            }
        }
        #endregion
        #region productinformation
        /// <summary>
        /// Returns the two characters at positions 9 and 10 of the shared library's ProductLine
        /// string. Strings shorter than 11 characters give "".
        /// </summary>
        public string PL
        {
            get
            {
                string text = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "ProductLine").ToString();

                if (!string.IsNullOrEmpty(text) && text.Length >= 11)
                {
                    // For example, "ABCDEFGHIJK" yields "JK".
                    return text.Substring(9, 2);
                }
                return "";
            }
        }

        /// <summary>
        /// For the local machine, it applies the same two-character slice as PL. For another
        /// serial, it reads ProductLineCode through GetValue. Exceptions are logged and give "".
        /// </summary>
        internal string GetProductLineCode(string serialNumber = "")
        {
            string productLineCode = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    string text = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "ProductLine").ToString();
                    if (!string.IsNullOrEmpty(text) && text.Length >= 11)
                    {
                        productLineCode = text.Substring(9, 2);
                    }
                }
                else
                {
                    productLineCode = GetValue("ProductLineCode", serialNumber);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when getting Productlinecode for " + serialNumber + ", The details is:" + e.ToString());
                }
            }
            return productLineCode;
        }

        /// <summary>
        /// Sums the Capacity of every physical memory module and scales the total to the largest
        /// unit that keeps it below 1024. Any WMI failure gives "".
        /// </summary>
        public string Memory
        {
            get
            {
                try
                {
                    ObjectQuery query;
                    ManagementObjectSearcher searcher;
                    double capacity = 0;
                    query = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
                    searcher = new ManagementObjectSearcher(query);
                    foreach (ManagementObject SingleObject in searcher.Get())
                    {
                        capacity += Convert.ToDouble(SingleObject.Properties["Capacity"].Value);
                    }
                    string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
                    double result = capacity;
                    int j = 0;
                    // Each pass divides by 1024 and moves one suffix up. For example, 17179869184
                    // bytes gives 16777216 then 16384 then 16, so j ends at 3 and the result is
                    // "16GB". A total of 0 gives "0B".
                    for (; j < sizeSuffixes.Length && capacity >= 1024; j++, capacity /= 1024)
                        result = capacity / 1024;
                    searcher.Dispose();

                    return String.Format("{0:0}{1}", result, sizeSuffixes[j]);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Loaded lazily. An empty result makes each later read query the registry and WMI again.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    LoadProductInfo();
                }
                return _serialNumber;
            }
        }
        /// <summary>
        /// Same lazy loading as SerialNumber. LoadProductInfo fills all three cached fields at
        /// once.
        /// </summary>
        public string ProductNumber
        {
            get
            {
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();

                }
                return _productNumber;

            }
        }

        /// <summary>
        /// Returns the product number of the local machine from the cache, or of another device
        /// through GetValue. Anything from the first '#' on is removed.
        /// </summary>
        internal string GetProductNumber(string serialNumber = "")
        {
            string productName = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();

                }
                productName = _productNumber;
            }
            else
            {
                productName = GetValue("ProductNumber", serialNumber);
            }
            // For example, "ABC12#XYZ" becomes "ABC12". A '#' at position 0 leaves the string
            // unchanged, because the check needs index > 0.
            int index = productName.IndexOf("#");
            if (index > 0)
            {
                productName = productName.Substring(0, index);
            }
            return productName;
        }
        /// <summary>
        /// Looks up a named value for a device serial number, and the first non-empty value found
        /// wins. For the local machine, it reads only the Warranty key itself. For another serial,
        /// it tries the Warranty\&lt;serial&gt; subkey, then the machine-wide and per-user
        /// Devices\&lt;serial&gt; subkeys. WSD, WED and CED first try the warranty entry of the
        /// device's full serial number.
        /// </summary>
        internal string GetValue(string type, string serialNumber)
        {
            string str = string.Empty;
            if (!(string.IsNullOrEmpty(serialNumber) || serialNumber == GetLocalPCSn()))
            {
                RegistryKey registryKey = null;
                try
                {
                    string strSN = string.Empty;
                    string strUFS = string.Empty;
                    // Warranty dates may be stored under a device's full serial number. When its
                    // Devices subkey has UseFullSerial equal to "true" (case-insensitive),
                    // FullSerialNumber names the Warranty subkey to read.
                    if (type == "WSD" || type == "WED" || type == "CED")
                    {
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\Devices\\" + serialNumber);
                        if (registryKey != null)
                        {
                            strSN = (string)registryKey.GetValue("UseFullSerial", "");
                        }
                        if (strSN.ToLowerInvariant() == "True".ToLowerInvariant())
                        {
                            strUFS = (string)registryKey.GetValue("FullSerialNumber", "");
                        }
                        if ((!string.IsNullOrEmpty(strUFS)))
                        {
                            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty\\" + strUFS);
                            if (registryKey != null)
                            {
                                str = (string)registryKey.GetValue(type, "");
                            }
                        }
                        // The machine-wide entry gave nothing, so the same full-serial redirect is
                        // tried from the per-user device entry.
                        if (string.IsNullOrEmpty(str))
                        {
                            registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Devices\" + serialNumber);
                            if (registryKey != null)
                            {
                                strSN = (string)registryKey.GetValue("UseFullSerial", "");
                            }
                            if (registryKey != null && strSN.ToLowerInvariant() == "True".ToLowerInvariant())
                            {
                                strUFS = (string)registryKey.GetValue("FullSerialNumber", "");
                            }
                            if (!string.IsNullOrEmpty(strUFS))
                            {
                                registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty\\" + strUFS);
                                if (registryKey != null)
                                {
                                    str = (string)registryKey.GetValue(type, "");
                                }
                            }
                        }
                        // The fallback order here matches the branch for other value types below.
                        if (string.IsNullOrEmpty(str))
                        {
                            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty\\" + serialNumber);
                            if (registryKey != null)
                            {
                                str = (string)registryKey.GetValue(type, "");
                            }
                            if (string.IsNullOrEmpty(str))
                            {
                                registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\Devices\\" + serialNumber);
                                if (registryKey != null)
                                {
                                    str = (string)registryKey.GetValue(type, "");
                                }
                            }
                            if (string.IsNullOrEmpty(str))
                            {
                                registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Devices\" + serialNumber);
                                if (registryKey != null)
                                {
                                    str = (string)registryKey.GetValue(type, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other value types: the Warranty\<serial> subkey first, then the
                        // machine-wide device entry, then the per-user device entry.
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty\\" + serialNumber);
                        if (registryKey != null)
                        {
                            str = (string)registryKey.GetValue(type, "");
                        }
                        if (string.IsNullOrEmpty(str))
                        {
                            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\Devices\\" + serialNumber);
                            if (registryKey != null)
                            {
                                str = (string)registryKey.GetValue(type, "");
                            }
                        }
                        if (string.IsNullOrEmpty(str))
                        {
                            registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Devices\" + serialNumber);
                            if (registryKey != null)
                            {
                                str = (string)registryKey.GetValue(type, "");
                            }
                        }
                    }
                }
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCState.cs of LordaRix, exception in Getvalue of device:" + type);
                    }
                }
                finally
                {
                    if (registryKey != null)
                    {
                        registryKey.Close();
                    }
                }
            }
            else
            {
                // For the local machine, the value is read from the Warranty key itself, not from
                // a per-serial subkey.
                using (RegistryKey warrantyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty"))
                {
                    if (warrantyKey != null)
                    {
                        str = (string)warrantyKey.GetValue(type, "");
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Lazily loaded like SerialNumber and ProductNumber.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
        }

        /// <summary>
        /// For the local machine, it returns the cached WMI product name and loads it first when
        /// empty. For another serial, it reads ProductName through GetValue.
        /// </summary>
        internal string GetProductName(string serialNumber = "")
        {
            string productName = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
            else
            {
                productName = GetValue("ProductName", serialNumber);
            }
            return productName;
        }
        /// <summary>
        /// Prefers an all-digit ProductOID from the resources key, then an all-digit ProductNameOid
        /// from the machine-wide Devices key. Otherwise it returns "".
        /// </summary>
        public string ProductNameOID
        {
            get
            {
                string text = "";
                RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Resources\\SydaRo");
                if (registryKey != null)
                {
                    text = (string)registryKey.GetValue("ProductOID", "");
                    if (!string.IsNullOrEmpty(text) && System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9]+$"))
                    {
                        return text;
                    }
                }
                RegistryKey registryKey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Devices");
                if (registryKey2 != null)
                {
                    text = (string)registryKey2.GetValue("ProductNameOid", "");
                    if (!string.IsNullOrEmpty(text) && System.Text.RegularExpressions.Regex.Match(text, "^[0-9]+$").Success)
                    {
                        return text;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Reads the local machine's serial from the machine-wide Devices key, using the shared
        /// library's 64-bit path prefix. Many methods compare a serial with this value,
        /// case-sensitively, to choose the local or remote path. A missing key or any error gives
        /// "".
        /// </summary>
        public string GetLocalPCSn()
        {
            string localPCSn = string.Empty;
            try
            {
                string sixtyfourbitpath = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath").ToString();
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + sixtyfourbitpath + "Velvito-Calmelix\\HPActiveSupport\\Devices\\");
                if (key != null)
                {
                    localPCSn = (string)key.GetValue("SerialNumber", string.Empty);
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when get the local pc serial number:" + exception.ToString());
                }
            }
            return localPCSn;
        }

        /// <summary>
        /// For the local machine, it uses the same two-step digit-only lookup as ProductNameOID,
        /// but with the Wow6432Node prefix. Any other serial goes through
        /// GetValue("ProductNameOid").
        /// </summary>
        internal string GetProductNameOID(string serialNumber = "")
        {
            string productNameOID = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey reg = null;
                try
                {
                    string text = "";
                    reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\Resources\\SydaRo");
                    if (reg != null)
                    {
                        text = (string)reg.GetValue("ProductOID", "");
                        if (!string.IsNullOrEmpty(text) && System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9]+$"))
                        {
                            return text;
                        }
                    }
                    reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\Devices");
                    if (reg != null)
                    {
                        text = (string)reg.GetValue("ProductNameOid", "");
                        if (!string.IsNullOrEmpty(text) && System.Text.RegularExpressions.Regex.Match(text, "^[0-9]+$").Success)
                        {
                            return text;
                        }
                    }
                }
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In The Parser of LordaRix, Exception when Get the productNameOID");
                    }
                }
                finally
                {
                    if (reg != null)
                    {
                        reg.Close();
                    }
                }
            }
            else
            {
                productNameOID = GetValue("ProductNameOid", serialNumber);
            }
            return productNameOID;
        }
        #endregion
        #region Location
        /// <summary>
        /// Name of the current UI culture, for example "en-US", or "" for the invariant culture.
        /// </summary>
        public string LC
        {
            get
            {
                return CultureInfo.CurrentUICulture.Name;
            }
        }
        /// <summary>
        /// User location as reported by the shared library's UserLocation property.
        /// </summary>
        public string CC
        {
            get
            {
                return IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SharedCommon", "UserLocation").ToString();
            }
        }
        #endregion
        #region warranty
        /// <summary>
        /// Returns the local warranty start value only when both WED and WSD are all digits. If
        /// either is missing or non-numeric, it returns "".
        /// </summary>
        public string WSD
        {
            get
            {
                RegistryKey warKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty");
                if (warKey != null)
                {
                    string wedValue = (string)warKey.GetValue("WED", "");
                    if (!string.IsNullOrEmpty(wedValue) && System.Text.RegularExpressions.Regex.IsMatch(wedValue, "^[0-9]+$"))
                    {
                        string wsdValue = (string)warKey.GetValue("WSD", "");
                        if (System.Text.RegularExpressions.Regex.IsMatch(wsdValue, "^[0-9]+$"))
                        {
                            return wsdValue;
                        }
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// For the local machine, it returns WSD only when it is all digits, without the WED check
        /// that the WSD property makes. Another serial goes through GetValue("WSD"), including its
        /// full-serial redirect.
        /// </summary>
        internal string GetWSD(string serialNumber)
        {
            string wsd = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey registryKey = null;
                try
                {
                    registryKey= Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Warranty");
                    if (registryKey != null)
                    {
                        string text2 = (string)registryKey.GetValue("WSD", "");
                        if (System.Text.RegularExpressions.Regex.IsMatch(text2, "^[0-9]+$"))
                        {
                            wsd= text2;
                        }
                    }
                }
                catch { }
                finally
                {
                    if (registryKey != null)
                        registryKey.Close();
                }
            }
            else
            {
                wsd = GetValue("WSD", serialNumber);
            }
            return wsd;
        }
        #endregion
        #region OS
        /// <summary>
        /// Encodes the OS as "version.edition.architecture.servicePack". For the newest version
        /// band, the last field is the registry ReleaseId instead. Each field that cannot be read
        /// becomes 99, and a WMI failure gives an empty string.
        /// </summary>
        public string OS
        {
            get
            {
                string result = string.Empty;
                try
                {
                    string edition = "";
                    string architecture = "";
                    string sp = "";
                    string version = "";
                    // With several results, the last object's values are kept. If wmiCall returns
                    // null, the loop throws and the outer catch leaves result empty.
                    foreach (ManagementObject os in wmiCall("cimv2", "Select * from Win32_OperatingSystem"))
                    {
                        edition = os["OperatingSystemSKU"].ToString();
                        architecture = os["OSArchitecture"].ToString();
                        sp = os["ServicePackMajorVersion"].ToString();
                        version = os["Version"].ToString();
                    }
                    int nOSver = 99;
                    int nOScsd = 99;
                    int nOSedition = 99;
                    int nOSArchitecture = 99;
                    int major = Environment.OSVersion.Version.Major;
                    int minor = Environment.OSVersion.Version.Minor;
                    // The WMI Version string overrides Environment.OSVersion when it parses.
                    // Otherwise the environment values stay.
                    try
                    {
                        string[] versions = version.Split('.');
                        major = Convert.ToInt32(versions[0]);
                        minor = Convert.ToInt32(versions[1]);
                    }
                    catch (Exception) { }
                    // Version bands: anything below 6 is 0, 6.0 is 1, 6.1 is 2, 6.2 is 3, 6.3 is
                    // 4, and every later version (including 10.x) is 5.
                    if (major < 6)
                    {
                        nOSver = 0;
                    }
                    else if ((6 == major) && (0 == minor))
                    {
                        nOSver = 1;
                    }
                    else if ((6 == major) && (1 == minor))
                    {
                        nOSver = 2;
                    }
                    else if ((6 == major) && (2 == minor))
                    {
                        nOSver = 3;
                    }
                    else if ((6 == major) && (3 == minor))
                    {
                        nOSver = 4;
                    }
                    else
                    {
                        nOSver = 5;
                    }
                    // Architecture is taken by substring test, so "64-bit" gives 64 and "32-bit"
                    // gives 32. Any other text gives 99.
                    if (architecture.Contains("32"))
                    {
                        nOSArchitecture = 32;
                    }
                    else if (architecture.Contains("64"))
                    {
                        nOSArchitecture = 64;
                    }
                    else
                    {
                        nOSArchitecture = 99;
                    }
                    try
                    {
                        nOScsd = Convert.ToInt32(sp);
                    }
                    catch
                    {
                        nOScsd = 99;
                    }
                    try
                    {
                        nOSedition = Convert.ToInt32(edition);
                    }
                    catch
                    {
                        nOSedition = 99;
                    }
                    // For example, version 10.0, SKU 48 and "64-bit" give the prefix "5.48.64.".
                    // The ReleaseId value is then appended, or "0" when the value or key is
                    // missing.
                    result = nOSver + "." + nOSedition + "." + nOSArchitecture + ".";
                    if (nOSver.ToString().Trim() == "5")
                    {
                        string SPValue = "0";
                        using (RegistryKey getSP = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Wow6432Node + "Microsoft\\Windows NT\\CurrentVersion"))
                        {
                            if (getSP != null)
                            {
                                SPValue = getSP.GetValue("ReleaseId", "0").ToString();
                            }
                        }
                        result += SPValue;
                    }
                    else
                    {
                        result += nOScsd.ToString();
                    }
                }
                catch
                {
                }
                return result;
            }
        }
        #endregion
        #region client
        /// <summary>
        /// Both values are produced entirely by SecCenter.
        /// </summary>
        public string OSUpdateMode
        {
            get
            {
                return SecCenter.GetOSUpdateStatus();
            }
        }
        public string UAC
        {
            get
            {
                return SecCenter.GetUACStatus();
            }
        }
        /// <summary>
        /// Returns "1" when any wireless adapter that is not down, not loopback and has IPv4
        /// properties exists. Statuses other than Down, such as Dormant, still count. In all other
        /// cases, including errors, it returns "0".
        /// </summary>
        public string WifiStatus
        {
            get
            {
                try
                {
                    NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                    if (null == nics || nics.Length < 1)
                    {
                        return "0";
                    }
                    foreach (NetworkInterface adapter in nics)
                    {
                        if (adapter.OperationalStatus != OperationalStatus.Down
                            && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            && adapter.Supports(NetworkInterfaceComponent.IPv4)
                            && adapter.GetIPProperties().GetIPv4Properties() != null
                            && adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "0";
            }
        }
        /// <summary>
        /// Returns the signal quality of a connected wireless network with a non-empty SSID, as a
        /// decimal string. It returns "" when none is connected, the handle cannot be opened, or an
        /// error occurs.
        /// </summary>
        public string WifiStrength
        {
            get
            {
                string wifiStrength = "";
                try
                {
                    ManagedWlan wlan = new ManagedWlan();
                    if (wlan.OpenHandle())
                    {
                        Wlan.WlanInterfaceInfo[] wlanInterfaces = wlan.EnumInterfaces();
                        if (wlanInterfaces != null && wlanInterfaces.Length >= 1)
                        {
                            foreach (Wlan.WlanInterfaceInfo wlanIface in wlanInterfaces)
                            {
                                bool isUpToDate = false;
                                Wlan.WlanAvailableNetwork[] wlanAvailableNetworks = wlan.GetAvailableNetworkList(wlanIface.interfaceGuid, ref isUpToDate);
                                if (wlanAvailableNetworks != null && wlanAvailableNetworks.Length >= 1)
                                {
                                    foreach (Wlan.WlanAvailableNetwork wlanAvailableNetwork in wlanAvailableNetworks)
                                    {
                                        // SSID bytes may be padded with NUL characters, so these
                                        // are removed before testing for an empty name.
                                        bool ssidAL = !string.IsNullOrEmpty(ManagedWlan.GetStringForSSID(wlanAvailableNetwork.dot11Ssid).Replace("\0", ""));
                                        bool connectedFL = (wlanAvailableNetwork.flags & Wlan.WlanAvailableNetworkFlags.Connected) == Wlan.WlanAvailableNetworkFlags.Connected;
                                        if (ssidAL && connectedFL)
                                        {
                                            uint wifiStrengthInt = wlanAvailableNetwork.wlanSignalQuality;
                                            wifiStrength = wifiStrengthInt.ToString();
                                            // This break leaves only the network loop. With
                                            // several interfaces, the last connected network found
                                            // sets the value.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    wlan.CloseHandle();
                }
                catch (Exception)
                {
                }

                return wifiStrength;
            }
        }
        /// <summary>
        /// Returns "1" when the Bluetooth service's State value is 1, or when any network
        /// connection name contains "bluetooth" (case-insensitive). Otherwise it returns "0".
        /// </summary>
        public string BluetoothStatus
        {
            get
            {
                RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\bthserv\Parameters\BluetoothControlPanelTasks");
                if (registryKey != null)
                {
                    object value = registryKey.GetValue("State");
                    if (value != null)
                    {
                        int num2 = (int)value;
                        if (num2 == 1)
                        {
                            return "1";
                        }
                    }
                }
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL"));
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        if (((string)queryObj["NetConnectionId"]).ToLowerInvariant().Contains("bluetooth"))
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "0";
            }
        }
        /// <summary>
        /// Returns the total size of all ready fixed drives, scaled to one unit, and the percentage
        /// of that space that is free, as "size-percent". Any error returns "".
        /// </summary>
        public string HDUsage
        {
            get
            {
                try
                {
                    long totalsize = 0;
                    long totalavailablefreespace = 0;
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                        {
                            totalsize += drive.TotalSize;
                            totalavailablefreespace += drive.TotalFreeSpace;
                        }
                    }
                    // Integer arithmetic truncates. For example, 100 free of 300 gives 33. With no
                    // ready fixed drive, the total is 0 and the percentage is forced to 0 instead
                    // of dividing by zero.
                    long leftPercentage = totalsize!=0?totalavailablefreespace * 100 / totalsize:0;
                    string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
                    double result = totalsize;
                    int j = 0;
                    // For example, 512110190592 bytes gives 500107608 then 488386.33 then 476.94,
                    // so the text is "477GB". With 50% free, the result is "477GB-50".
                    for (; j < sizeSuffixes.Length && totalsize >= 1024; j++, totalsize /= 1024)
                        result = (double)totalsize / 1024;
                    return string.Format("{0:0}{1}-{2:0}", result, sizeSuffixes[j], leftPercentage);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Lists the WMI Status of each disk drive that has a non-empty Model, as comma-separated
        /// values such as "OK,OK". A missing Status becomes "NA", and a WMI error keeps the
        /// statuses read before it.
        /// </summary>
        public string HDSmartStatus
        {
            get
            {
                string strStatus = string.Empty;
                StringBuilder sb = new StringBuilder();
                try
                {
                    ManagementObjectSearcher wmi = new ManagementObjectSearcher("Select * from Win32_Diskdrive");
                    foreach (ManagementObject device in wmi.Get())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In HDSmartStatus, model is:" + (device["Model"] == null ? "" : device["Model"].ToString()));
                            DebugLog.LogDebugMessage("In HDSmartStatus, Status is:" + (device["Status"] == null ? "" : device["Status"].ToString()));
                        }
                        object objModel = device["Model"];
                        if (objModel != null && !string.IsNullOrEmpty(objModel.ToString()))
                        {
                            sb.Append("," + (device["Status"] == null ? "NA" : device["Status"].ToString()));
                        }
                    }
                    wmi.Dispose();
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in HDSmartStatus:" + exception.ToString());
                    }
                }
                string tmp = sb.ToString();
                // Every status was added with a leading ',', so removing the first character
                // yields the list. A builder with nothing in it gives "".
                if (tmp.Length > 1)
                {
                    strStatus = tmp.Substring(1);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("At last, the HDSmartStatus is:" + strStatus);
                }
                return strStatus;
            }
        }
        /// <summary>
        /// Returns "1" when the marker file exists under System32, or when the recovery manager INI
        /// reports MediaCreated as "yes". In every other case, including errors, it returns "0".
        /// </summary>
        public string RcvrMedia
        {
            get
            {
                string result = "0";

                try
                {
                    // method 1: via searching Rebecca.dat file existence
                    string rebeccaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32\\Rebecca.dat");
                    if (File.Exists(rebeccaPath))
                    {
                        return "1";
                    }

                    // method 2: via Recovery Manager ini
                    string CommonProgramFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    // An empty prefix means Set64BitPath found no syswow64 notepad, so the path is
                    // built from ProgramFiles with any " (x86)" suffix removed.
                    if (string.IsNullOrEmpty(Set64BitPath()))
                    {
                        // if 32-bit version app, has to get the common files from none x86 path
                        CommonProgramFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        if (CommonProgramFile.IndexOf(" (x86)") > 0)
                        {
                            CommonProgramFile = CommonProgramFile.Replace(" (x86)", "");
                        }
                    }
                    string RecoveryManagerDir = Path.Combine(CommonProgramFile, "Velvito-Calmelix\\Recovery");
                    string recoveryManagerInfoPath = Path.Combine(RecoveryManagerDir, "RM.ini");
                    if (File.Exists(recoveryManagerInfoPath))
                    {
                        // The buffer starts as 128 spaces. Only the text before the first NUL
                        // character is compared, case-insensitively, with "yes".
                        string buffer = new string(' ', 128);
                        GetPrivateProfileString("RMCreator", "MediaCreated", "", buffer, 128, recoveryManagerInfoPath);
                        if (!string.IsNullOrEmpty(buffer))
                        {
                            string strMediaCreated = buffer.Split('\0')[0];
                            if (!string.IsNullOrEmpty(strMediaCreated) && strMediaCreated.ToLowerInvariant() == "yes")
                            {
                                result = "1";
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return result;
            }
        }
        /// <summary>
        /// Returns "1" when any volume label contains "RECOVERY" or equals "FACTORY_IMAGE",
        /// compared in upper case. Otherwise it returns "0".
        /// </summary>
        public string RcvrPart
        {
            get
            {
                try
                {
                    ManagementObjectSearcher wmi = new ManagementObjectSearcher("Select * from Win32_Volume");
                    foreach (ManagementObject volume in wmi.Get())
                    {
                        string label = (string)volume["Label"];
                        if (!string.IsNullOrEmpty(label))
                        {
                            if (label.ToUpper().Contains("RECOVERY") || label.ToUpper() == "FACTORY_IMAGE")
                            {
                                return "1";
                            }
                        }
                    }
                    wmi.Dispose();
                }
                catch (Exception)
                {
                }
                return "0";
            }
        }
        /// <summary>
        /// Reads the first TotalImpressions count from a device's ProductUsageDyn.xml file under
        /// the common log path. The local machine uses Devices\ and other serials use
        /// Devices\&lt;serial&gt;\. A missing file, missing node or unparsable text returns "0".
        /// </summary>
        public string Getpcount(string SerialNumber)
        {
            int pcount = 0;
            try
            {
                string hpsafolderpath = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("IXVEVO.SupportFramework.Common", "IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon", "CommonLogPath").ToString();
                string productUsageDynFile = string.Empty;
                if ( string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
                {
                    productUsageDynFile = hpsafolderpath + @"Devices\ProductUsageDyn.xml";
                }                
                else
                {
                    productUsageDynFile = hpsafolderpath + @"Devices\" + SerialNumber + @"\ProductUsageDyn.xml";
                }
                if (!string.IsNullOrEmpty(productUsageDynFile))
                {
                    if (File.Exists(productUsageDynFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(productUsageDynFile);
                        XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(doc.NameTable);
                        // The two prefixes bound here are the ones used in the XPath below. Nodes
                        // in other namespaces are not matched.
                        xmlNSManager.AddNamespace("pudyn", @"http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11");
                        xmlNSManager.AddNamespace("dd", @"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
                        XmlNodeList TotalImpressions = doc.SelectNodes("pudyn:ProductUsageDyn/pudyn:PrinterSubunit/dd:TotalImpressions", xmlNSManager);
                        if (TotalImpressions != null && TotalImpressions.Count > 0)
                        {
                            int.TryParse(TotalImpressions[0].InnerText, out pcount);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw exception when Try to get the pcount information:" + Environment.NewLine + e.ToString());
                }
            }
            return pcount.ToString();
        }
        /// <summary>
        /// Guide session identifier for the current sessionnumber only. It returns "" when there is
        /// no session counter or key. State excludes it in favor of GetGuideSessions.
        /// </summary>
        public string dguidesession
        {
            get
            {
                int iSessionNumber = SessionNumber;
                if (iSessionNumber < 0)
                    return "";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Dezide");
                if (key != null)
                {
                    return (string)key.GetValue("dguidesession" + iSessionNumber, "");
                }
                else
                    return "";

            }
        }
        /// <summary>
        /// Guide title for the current sessionnumber, returned under the same conditions as
        /// dguidesession.
        /// </summary>
        public string guidetitle
        {
            get
            {
                int iSessionNumber = SessionNumber;
                if (iSessionNumber < 0)
                    return "";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Dezide");
                if (key != null)
                {
                    return (string)key.GetValue("guidetitle" + iSessionNumber, "");
                }
                else
                    return "";

            }
        }

        /// <summary>
        /// Emits up to five guide sessions, newest first, renumbered from 0 as guidesessionN and
        /// guidetitleN pairs. It returns "" when there is no session counter or registry key.
        /// </summary>
        private string GetGuideSessions()
        {
            int iSessionNumber = SessionNumber;
            if (iSessionNumber < 0)
            {
                return "";
            }

            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Dezide");
            if (key == null)
            {
                return "";      
            }

            StringBuilder sb = new StringBuilder();
            // For example, a sessionnumber of 7 reads entries 7, 6, 5, 4 and 3 as sessions 0
            // through 4. A sessionnumber of 1 gives only two pairs. Missing entries still produce
            // pairs with empty values.
            for (int i = iSessionNumber,j = 0; i >=0 && j < 5 ; i--, j++)
            {
                string sessionNumber = (string)key.GetValue("dguidesession" + i, "");
                string guideTitle = (string)key.GetValue("guidetitle" + i, "");
                sessionNumber = sessionNumber.Replace('+', '#');
                guideTitle = guideTitle.Replace('+', '#');
                if (j == 0)
                {
                    sb.Append("guidesession" + j.ToString()+ "+" + sessionNumber);
                    sb.Append("|guidetitle" + j.ToString() + "+" + guideTitle);
                }
                else
                {
                    sb.Append("|guidesession" + j.ToString() + "+" + sessionNumber);
                    sb.Append("|guidetitle" + j.ToString() + "+" + guideTitle);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Current guide session counter, or -1 when the key or value is absent. A value of any
        /// other type than a DWORD makes the cast throw.
        /// </summary>
        private int SessionNumber
        {
            get
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Velvito-Calmelix\HPSF\Dezide");
                if (key != null)
                {
                    return (int)key.GetValue("sessionnumber", -1);
                }
                else
                    return -1;
            }
        }
        #endregion
        /// <summary>
        /// Checks if PC is 64-bit system.
        /// </summary>
        /// <returns>True if 64-bit, false if 32-bit.</returns>
        private bool Is64BitSystem
        {
            get
            {
                // The presence of notepad.exe under syswow64 is the only test, so a system without
                // that file counts as 32-bit.
                return System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\syswow64\notepad.exe");
            }
        }


        /// <summary>
        /// Returns the registry path prefix to use on a 64-bit system.
        /// </summary>
        private string Set64BitPath()
        {
            try
            {
                // Inserted after "Software\" so that lookups reach the 32-bit registry view under
                // Wow6432Node on 64-bit Windows.
                return Is64BitSystem ? @"Wow6432Node\" : "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Fills all three product caches. The serial comes from SimulateSerial, then the registry
        /// SerialNumber, then the WMI IdentifyingNumber, then the BIOS serial. The name comes from
        /// the WMI product Name. The product number comes from SKUNumber, or else the SystemSKU of
        /// MS_SystemInformation.
        /// </summary>
        private void LoadProductInfo()
        {
            RegistryKey key = null;
            ManagementObjectSearcher searcher;
            try
            {
                string keyName = @"Software\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\Devices";
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);

                if (key != null)
                {
                    // A non-empty SimulateSerial takes precedence over every other serial source.
                    object simulateSerial = key.GetValue("SimulateSerial");
                    if (simulateSerial != null && !string.IsNullOrEmpty(simulateSerial.ToString()))
                    {
                        this._serialNumber = simulateSerial.ToString();
                    }
                }
                if (string.IsNullOrEmpty(this._serialNumber))
                {
                    object serialNumber = key.GetValue("SerialNumber");
                    if (serialNumber != null && !string.IsNullOrEmpty(serialNumber.ToString()))
                    {
                        this._serialNumber = serialNumber.ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber with error: " + exception.ToString());
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            // If the registry supplied the serial, WMI only fills the name and product number
            // here. Otherwise it also supplies the serial.
            searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");
            try
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Name"] != null)
                    {
                        _productName = queryObj["Name"].ToString();
                    }
                    if (string.IsNullOrEmpty(_serialNumber))
                    {
                        if (queryObj["IdentifyingNumber"] != null && !string.IsNullOrEmpty(queryObj["IdentifyingNumber"].ToString()))
                        {
                            _serialNumber = queryObj["IdentifyingNumber"].ToString();
                        }
                        else
                        {
                            // BIOS fallback, used when the product's IdentifyingNumber is empty.
                            // With several BIOS objects, the last one wins.
                            ManagementObjectSearcher _mSearcher = new ManagementObjectSearcher("Select * from Win32_BIOS");
                            foreach (ManagementObject obj in _mSearcher.Get())
                            {
                                _serialNumber = obj["SerialNumber"].ToString();
                            }
                            _mSearcher.Dispose();
                        }
                    }
                    if (queryObj["SKUNumber"] != null && !string.IsNullOrEmpty(queryObj["SKUNumber"].ToString()))
                    {
                        _productNumber = queryObj["SKUNumber"].ToString();
                    }
                    else
                    {
                        // SKU fallback from the root\wmi namespace. With several objects, the last
                        // SystemSKU wins.
                        ManagementObjectSearcher _mSearcher = new ManagementObjectSearcher(@"root\wmi", "Select * from MS_SystemInformation");
                        foreach (ManagementObject obj in _mSearcher.Get())
                        {
                            _productNumber = obj["SystemSKU"].ToString();
                        }
                        _mSearcher.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber/ProductName/ProductNumber with error: " + exception.ToString());
                }
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                }
            }
        }
        /// <summary>
        /// Runs a WQL query in root\&lt;nSpace&gt; on the local machine, for example "cimv2" for
        /// root\cimv2. It returns null if setting up or running the query throws, so callers must
        /// handle a null collection.
        /// </summary>
        private ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope ms = new ManagementScope(@"\\localhost\root\" + nSpace);
                ObjectQuery oq = new ObjectQuery(query);
                ManagementObjectSearcher search = new ManagementObjectSearcher(ms, oq);
                return search.Get();
            }
            catch
            {
                return null;
            }
        }

    }
}
