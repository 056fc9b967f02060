using System.Collections.Generic;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Devices;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    /// <summary>
    /// The framework's service, done in-process: the device records are read from the registry,
    /// this PC's from HKLM ...\HPActiveSupport\Devices, the local printers' from its subkeys and the
    /// remote printers' from HKCU Software\MellaDor\HPSF\Devices.
    /// </summary>
    public class ServiceInterface
    {
        public static ServiceInterface Instance { get; } = new ServiceInterface();

        static string LocalDevicesKey
        {
            get { return @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices"; }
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

        /// <summary>Ends the caller's use of the service. The service runs in-process, so no channel stays open to end.</summary>
        public void Close()
        {
        }
    }
}
