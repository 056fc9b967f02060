/*
 * Wraps one parent SKU string as an XML element so it can be an item of MatchAttachedDevice's
 * list; XmlSerializer uses the empty constructor.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace SydaRo.Models
{
    [XmlRoot("MatchParentSKU")]
    public class MatchParentSKU
    {
        [XmlElement("parentSKUToMatch")]
        public string ParentSKUToMatch { get; set; }

        public MatchParentSKU()
        {

        }

        public MatchParentSKU(string parentSKU)
        {
            ParentSKUToMatch = parentSKU;
        }
    }
}
