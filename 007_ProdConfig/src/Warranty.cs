using System;
using System.Globalization;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace ProductConfig
{
    /// <summary>
    /// The warranty of one device (or, without a serial number, of the host PC) as the framework
    /// stores it: WSD, WED, CED (yyyyMMdd) and MsgCodes under HKLM ...\HPSF\Warranty (the host's
    /// on the key, a device's on the subkey of its serial number, else on its device key), and the
    /// EOSDate on the device key. Values are read once and kept until CleanData.
    /// </summary>
    class Warranty
    {
        // where 001 and 006 read the same values
        static readonly string WarrantyKey = @"Software\" + SharedCommon.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Warranty";

        UserDevice userDevice = new UserDevice();
        bool loaded;
        DateTime wsd, wed, ced, eos;
        string msgCodes;

        /// <summary>The device the values are for; null means the host PC.</summary>
        public UserDevice UserDevice
        {
            get { return userDevice; }
            set { userDevice = value ?? new UserDevice(); }
        }

        /// <summary>Warranty start date; DateTime.MinValue when unknown.</summary>
        public DateTime WSD { get { Load(); return wsd; } }
        /// <summary>Warranty end date.</summary>
        public DateTime WED { get { Load(); return wed; } }
        /// <summary>Care pack (contract) end date.</summary>
        public DateTime CED { get { Load(); return ced; } }
        /// <summary>Overall end date: the later of WED and CED.</summary>
        public DateTime OED { get { Load(); return wed > ced ? wed : ced; } }
        /// <summary>End of support: the stored EOSDate, else the default one.</summary>
        public DateTime EOS { get { Load(); return eos; } }
        /// <summary>The warranty service's message codes, comma-separated.</summary>
        public string MsgCodes { get { Load(); return msgCodes; } }

        public void CleanData()
        {
            loaded = false;
        }

        /// <summary>
        /// End of support by default, as 006 reckons it: a year after the warranty start (the
        /// product's obsolete date), then 5 more years for commercial products, else 3.
        /// MinValue without a warranty start.
        /// </summary>
        public DateTime GetDefaultEOS()
        {
            if (WSD == DateTime.MinValue)
                return DateTime.MinValue;
            string audience = string.IsNullOrEmpty(UserDevice.SerialNumber)
                ? (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ConstantPaths.HPSA_HKLM, "ProductAudience", "")
                : UserDevice.ProductAudience;
            return WSD.AddYears(audience == "comm" ? 6 : 4);
        }

        void Load()
        {
            if (loaded)
                return;
            loaded = true;
            bool isHost = string.IsNullOrEmpty(UserDevice.SerialNumber);
            using (RegistryKey warrantyKey = Registry.LocalMachine.OpenSubKey(WarrantyKey
                + (isHost ? "" : @"\" + (UserDevice.FullSerialNumber ?? UserDevice.SerialNumber))))
            using (RegistryKey hostKey = isHost && UserDevice.DeviceKey == null ? Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM) : null)
            {
                RegistryKey deviceKey = UserDevice.DeviceKey ?? hostKey;
                Func<string, string> value = name => (string)(warrantyKey == null ? null : warrantyKey.GetValue(name))
                    ?? (string)(deviceKey == null || isHost ? null : deviceKey.GetValue(name)) ?? "";
                wsd = ParseDate(value("WSD"));
                wed = ParseDate(value("WED"));
                ced = ParseDate(value("CED"));
                msgCodes = value("MsgCodes");
                DateTime stored;
                eos = deviceKey != null && DateTime.TryParse((string)deviceKey.GetValue("EOSDate", ""), out stored) ? stored : GetDefaultEOS();
            }
        }

        static DateTime ParseDate(string yyyyMMdd)
        {
            DateTime date;
            return DateTime.TryParseExact(yyyyMMdd, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
