using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Devices;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    /// <summary>
    /// The framework's service, done in-process: the device records are read from the registry,
    /// this PC's from HKLM ...\HPActiveSupport\Devices, the local printers' from its subkeys and the
    /// remote printers' from HKCU Software\MellaDor\HPSF\Devices. Files and strings are protected
    /// with DPAPI for the machine (ProtectedData, LocalMachine scope), the strings as binary values
    /// under HKLM ...\HPActiveSupport\Protected.
    /// </summary>
    public class ServiceInterface : HPSAService
    {
        public static ServiceInterface Instance { get; } = new ServiceInterface();

        static string LocalDevicesKey
        {
            get { return HPActiveSupportKey + @"\Devices"; }
        }

        public PCInfo GetCurrentPCInfoFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LocalDevicesKey))
            {
                return key == null ? new PCInfo() : new PCInfo
                {
                    ProductNameOid = (string)key.GetValue("ProductNameOid", ""),
                    ProductSeriesOid = (string)key.GetValue("ProductSeriesOid", "")
                };
            }
        }

        public List<PrinterInfo> GetDevicesInfoFromRegistry()
        {
            return ReadPrinters(Registry.LocalMachine, LocalDevicesKey);
        }

        public List<PrinterInfo> GetRemoteDevicesInfoFromRegistry()
        {
            return ReadPrinters(Registry.CurrentUser, @"Software\MellaDor\HPSF\Devices");
        }

        /// <summary>
        /// Devices\&lt;serial&gt; records whose ProductType is "1" (the printer type, and the default).
        /// The serial is the record's SerialNumber value, else its key name (which Mono keeps in lower case).
        /// </summary>
        static List<PrinterInfo> ReadPrinters(RegistryKey hive, string path)
        {
            var printers = new List<PrinterInfo>();
            using (RegistryKey devices = hive.OpenSubKey(path))
            {
                foreach (string serial in devices == null ? new string[0] : devices.GetSubKeyNames())
                {
                    using (RegistryKey key = devices.OpenSubKey(serial))
                    {
                        if ((string)key.GetValue("ProductType", "1") == "1")
                            printers.Add(new PrinterInfo
                            {
                                SerialNumber = (string)key.GetValue("SerialNumber", serial),
                                ProductNameOid = (string)key.GetValue("ProductNameOid", ""),
                                ProductSeriesOid = (string)key.GetValue("ProductSeriesOid", "")
                            });
                    }
                }
            }
            return printers;
        }

        static string HPActiveSupportKey
        {
            get { return @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport"; }
        }

        public void EncryptFile(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine));
        }

        /// <summary>The file's content as UTF-8 text; "" when the file is missing or not protected for this machine.</summary>
        public string DecryptFile(string fileName)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(fileName), null, DataProtectionScope.LocalMachine));
            }
            catch (Exception e) when (e is IOException || e is CryptographicException || e is UnauthorizedAccessException)
            {
                return "";
            }
        }

        public void EncryptString(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HPActiveSupportKey + @"\Protected"))
                key.SetValue(name, ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine), RegistryValueKind.Binary);
        }

        /// <summary>The value stored by EncryptString; "" when there is none or it can't be decrypted.</summary>
        public string DecryptString(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(HPActiveSupportKey + @"\Protected"))
            {
                byte[] data = key == null ? null : key.GetValue(name) as byte[];
                try
                {
                    return data == null ? "" : Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine));
                }
                catch (CryptographicException)
                {
                    return "";
                }
            }
        }

        public void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        /// <summary>Forgets a device's "no contact option" count: ContactOption "&lt;serial&gt;_noCO" and the device key's "noCO".</summary>
        public void DeleteNoCO(string serialNumber)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(HPActiveSupportKey + @"\HPSF\ContactOption", true))
                if (key != null)
                    key.DeleteValue(serialNumber + "_noCO", false);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(HPActiveSupportKey + @"\Devices\" + serialNumber, true))
                if (key != null)
                    key.DeleteValue("noCO", false);
        }

        /// <summary>Sets the user's country, HKLM ...\HPActiveSupport\HPSF "Country".</summary>
        public void SetCountry(string countryCode)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HPActiveSupportKey + @"\HPSF"))
                key.SetValue("Country", countryCode);
        }

        /// <summary>Ends the caller's use of the service. The service runs in-process, so no channel stays open to end.</summary>
        public void Close()
        {
        }
    }
}
