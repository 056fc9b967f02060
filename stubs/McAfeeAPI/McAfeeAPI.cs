// Stand-in for the antivirus product's own interface (McAfeeAPI), which 007 asks for the installed
// antivirus products and their subscription. Each <product> of the <antivirus> section of the machine
// file named by STANDIN_MACHINE is one product: its name, whether it is active, the days left and the
// days since the subscription expired.
using System;
using System.Linq;
using System.Xml.Linq;

namespace ProductConfig
{
    public class McAfeeAPI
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

        public AVProduct[] GetAVProducts()
        {
            return XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE")).Root
                .Elements("antivirus").Elements("product")
                .Select(p => new AVProduct
                {
                    Name = (string)p.Attribute("name"),
                    McAfeeStatus = new McAfeeStatusInfo
                    {
                        IsActive = (bool)p.Attribute("active"),
                        DaysLeft = (int)p.Attribute("daysLeft"),
                        DaysSinceExpiry = (int)p.Attribute("daysSinceExpiry")
                    }
                }).ToArray();
        }
    }
}
