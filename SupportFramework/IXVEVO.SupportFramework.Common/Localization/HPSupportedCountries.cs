using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// The countries the product supports, from the HPSFCountry section of the product's translation
    /// file (&lt;MainAppPath&gt;Resources\Translations\&lt;UI language&gt;\localize_&lt;UI language&gt;.xml,
    /// else the en-US one): one element per region, named "Rg_..." and holding the region's name,
    /// and one per country, named by its ISO code, holding its name, its region in a "region" attribute:
    /// &lt;LOCALIZATION&gt;&lt;HPSFCountry&gt;&lt;Rg_AMS&gt;Americas&lt;/Rg_AMS&gt;&lt;US region="Rg_AMS"&gt;United States&lt;/US&gt;...
    /// </summary>
    public class HPSupportedCountries
    {
        /// <summary>The HPSFCountry element; null when no translation file holds one.</summary>
        public XmlNode CountrySection { get; private set; }

        public HPSupportedCountries()
        {
            foreach (string language in new[] { SupportAssistantCommon.UILanguage, "en-US" })
            {
                string file = SupportAssistantCommon.MainAppPath + @"Resources\Translations\" + language + @"\localize_" + language + ".xml";
                if (string.IsNullOrEmpty(language) || !File.Exists(file))
                    continue;
                var document = new XmlDocument();
                document.Load(file);
                CountrySection = document.SelectSingleNode("/LOCALIZATION/HPSFCountry");
                if (CountrySection != null)
                    return;
            }
        }

        /// <summary>The region element names in file order; null without a country section.</summary>
        public List<string> GetRegionList()
        {
            return CountrySection == null ? null : Elements().Select(e => e.Name).Where(n => n.StartsWith("Rg_")).ToList();
        }

        /// <summary>The ISO codes of the region's countries in file order; null without a country section.</summary>
        public List<string> GetLocationList(string regionName)
        {
            return CountrySection == null ? null : Elements().Where(e => e.GetAttribute("region") == regionName).Select(e => e.Name).ToList();
        }

        IEnumerable<XmlElement> Elements()
        {
            return CountrySection.ChildNodes.OfType<XmlElement>();
        }
    }
}
