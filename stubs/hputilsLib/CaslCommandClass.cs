// Stand-in for the vendor's battery interface (hputilsLib.CaslCommandClass in Interop.hputilsLib.dll).
// "Battery.Info" for a slot answers the battery of that slot from the <batteries> section of the
// machine file named by STANDIN_MACHINE, as an XML document; a slot without a battery gets an
// error text instead.
using System;
using System.Linq;
using System.Xml.Linq;

namespace hputilsLib
{
    public class CaslCommandClass
    {
        public void Execute(string command, object parameter, ref object result)
        {
            if (command != "Battery.Info")
                throw new ArgumentException("Unknown command: " + command);
            XElement battery = XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE")).Root
                .Elements("batteries").Elements("battery")
                .FirstOrDefault(b => (string)b.Attribute("slot") == Convert.ToInt32(parameter).ToString());
            if (battery == null)
            {
                result = "Error: no battery in slot " + parameter;
                return;
            }
            var info = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("Battery",
                new XElement("DesignCapacity", (string)battery.Attribute("designCapacity")),
                new XElement("LastFullChargeCapacity", (string)battery.Attribute("lastFullChargeCapacity")),
                new XElement("CTLabel", (string)battery.Attribute("ctLabel")),
                new XElement("SerialNumber", (string)battery.Attribute("serialNumber"))));
            result = info.Declaration + Environment.NewLine + info.Root;
        }
    }
}
