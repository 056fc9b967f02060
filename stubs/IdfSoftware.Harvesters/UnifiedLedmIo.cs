// Stand-in for IdfSoftware.Harvesters.UnifiedLedmIo, which reads a printer's LEDM pages
// (e.g. /DevMgmt/ConsumableConfigDyn.xml) from its address. The printer at that address is the one
// with that ipAddress in the <printers> section of the machine file named by STANDIN_MACHINE; its
// <ledm path="..."> children hold the pages.
using System;
using System.Linq;
using System.Xml.Linq;
using IdfSoftware.Contracts;

namespace IdfSoftware.Harvesters
{
    public class UnifiedLedmIo
    {
        readonly string address;

        public UnifiedLedmIo(UnifiedLedmSource source, string address)
        {
            this.address = address;
        }

        /// <summary>The page's XML text; "" when the printer or page is not there.</summary>
        public string GetLedmData(string path)
        {
            XElement page = XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE")).Root
                .Elements("printers").Elements("printer").Where(p => (string)p.Attribute("ipAddress") == address)
                .Elements("ledm").FirstOrDefault(l => (string)l.Attribute("path") == path);
            return page == null ? "" : page.Elements().First().ToString();
        }
    }
}
