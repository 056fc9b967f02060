using System;
using System.Collections.Generic;
using System.Management;

namespace ProductConfig
{
    /// <summary>The antivirus products Windows Security Center knows (WMI root\SecurityCenter2 AntiVirusProduct).</summary>
    class McAfeeAPI
    {
        public class AVProduct
        {
            public string Name { get; set; }
            public McAfeeStatusInfo McAfeeStatus { get; set; }
        }

        public class McAfeeStatusInfo
        {
            public bool IsActive { get; set; }
            public int DaysLeft { get; set; }
            public int DaysSinceExpiry { get; set; }
        }

        /// <summary>
        /// Each product with its state: the scanner is on when bits 12-15 of productState are 1.
        /// The subscription's days are not reported there: DaysLeft is -1 (unknown), so no expiry
        /// date is derived from them.
        /// </summary>
        public AVProduct[] GetAVProducts()
        {
            var products = new List<AVProduct>();
            foreach (ManagementObject av in new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct").Get())
            {
                int state = Convert.ToInt32(av["productState"] ?? 0);
                products.Add(new AVProduct
                {
                    Name = (string)av["displayName"] ?? "",
                    McAfeeStatus = new McAfeeStatusInfo { IsActive = ((state >> 12) & 0xF) == 1, DaysLeft = -1 }
                });
            }
            return products.ToArray();
        }
    }
}
