/*
 * Holds one serial number and the parent SKUs it should be matched against, in a form
 * XmlSerializer can read and write, with each list entry written as a MatchParentSKU element.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SydaRo.Models
{
    [XmlRoot("MatchAttachedDevice")]
    public class MatchAttachedDevice
    {
        public MatchAttachedDevice()
        {
            ListOfParentSKUsToMatch = new List<MatchParentSKU>();
        }
        /// <summary>
        /// Starts the list with exactly one parent SKU, so a device built this way always has one
        /// entry to match.
        /// </summary>
        public MatchAttachedDevice(string serialNumber, string parentSKU)
        {
            SerialNumberToMatch = serialNumber;
            ListOfParentSKUsToMatch = new List<MatchParentSKU>();
            ListOfParentSKUsToMatch.Add(new MatchParentSKU(parentSKU));
        }

        [XmlElement("SerialNumberToMatch")]
        public string SerialNumberToMatch { get; set; }

        [XmlArray("ListOfParentSKUsToMatch"), XmlArrayItem("MatchParentSKU")]
        public List<MatchParentSKU> ListOfParentSKUsToMatch { get; set; }
    }
}
