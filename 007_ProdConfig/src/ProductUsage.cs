using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace ProductConfig
{
    /// <summary>
    /// A printer's ink levels and page count, from the LEDM files saved in its folder under
    /// ConstantPaths.Device_ProgramData (ConsumableConfigDyn.xml, ProductUsageDyn.xml).
    /// </summary>
    static class ProductUsage
    {
        const string DictionaryNs = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";

        /// <summary>The ConsumableInfo nodes of ConsumableConfigDyn.xml ("dd" prefix set in nsmgr); null without the file.</summary>
        public static XmlNodeList GetNodeListFromDynFile(string serialNumber, ref XmlNamespaceManager nsmgr)
        {
            string file = ConstantPaths.Device_ProgramData + serialNumber + @"\ConsumableConfigDyn.xml";
            if (!File.Exists(file))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("ccdyn", "http://www.hp.com/schemas/imaging/con/ledm/consumableconfigdyn/2007/11/19");
            nsmgr.AddNamespace("dd", DictionaryNs);
            return doc.SelectNodes("ccdyn:ConsumableConfigDyn/ccdyn:ConsumableInfo", nsmgr);
        }

        /// <summary>
        /// Writes each ink or toner's remaining percentage as ink_&lt;color&gt; / toner_&lt;color&gt;,
        /// the color being the consumable's label code (C, M, Y, K, CMY, pK).
        /// </summary>
        public static void SetInkLevel(string serialNumber, RegistryKey deviceKey)
        {
            XmlNamespaceManager nsmgr = null;
            XmlNodeList consumables = GetNodeListFromDynFile(serialNumber, ref nsmgr);
            if (consumables == null)
                return;
            foreach (XmlNode consumable in consumables)
            {
                XmlNode type = consumable.SelectSingleNode("dd:ConsumableTypeEnum", nsmgr);
                XmlNode color = consumable.SelectSingleNode("dd:ConsumableLabelCode", nsmgr);
                XmlNode level = consumable.SelectSingleNode("dd:ConsumablePercentageLevelRemaining", nsmgr);
                if (type != null && color != null && level != null && (type.InnerText == "ink" || type.InnerText == "toner"))
                    deviceKey.SetValue(type.InnerText + "_" + color.InnerText, level.InnerText);
            }
        }

        /// <summary>Writes the printer's total impressions from ProductUsageDyn.xml as pCount.</summary>
        public static void SetPaperCount(string serialNumber, RegistryKey deviceKey)
        {
            string file = ConstantPaths.Device_ProgramData + serialNumber + @"\ProductUsageDyn.xml";
            if (!File.Exists(file))
                return;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("pudyn", "http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11");
            nsmgr.AddNamespace("dd", DictionaryNs);
            XmlNode impressions = doc.SelectSingleNode("pudyn:ProductUsageDyn/pudyn:PrinterSubunit/dd:TotalImpressions", nsmgr);
            if (impressions != null)
                deviceKey.SetValue("pCount", impressions.InnerText);
        }
    }
}
