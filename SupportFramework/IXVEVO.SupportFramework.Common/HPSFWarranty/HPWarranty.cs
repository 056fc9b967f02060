using System;
using System.Globalization;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.HPSFWarranty
{
    /// <summary>
    /// Warranty dates as the framework stores them (007 writes them, 006 reads them): yyyyMMdd
    /// values under HKLM ...\Velvito-Calmelix\HPActiveSupport\HPSF\Warranty, this PC's on the key,
    /// a device's on the subkey of its serial number. WED ends the standard warranty, CED the care
    /// pack (contract), which stands for both the extended warranty and the extended coverage.
    /// </summary>
    public static class HPWarranty
    {
        public enum WarrantyCategory
        {
            StandardWarranty,
            ExtendedWarranty,
            ExtendedCoverage
        }

        /// <summary>The end date of that warranty; DateTime.MinValue when none is stored.</summary>
        public static DateTime GetWarrantyDate(WarrantyCategory category, string serialNumber)
        {
            string key = @"HKEY_LOCAL_MACHINE\Software\" + SharedCommon.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Warranty"
                + (string.IsNullOrEmpty(serialNumber) ? "" : @"\" + serialNumber);
            string value = (string)Registry.GetValue(key, category == WarrantyCategory.StandardWarranty ? "WED" : "CED", "") ?? "";
            DateTime date;
            return DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
