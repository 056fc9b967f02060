// Stand-in for the vendor's printer detection (DetectionInterop.DeviceDetectionClass and its
// collection and device classes). DetectSync finds the printers of the <printers> section of the
// machine file named by STANDIN_MACHINE: those connected by "usb" when USB is on, the others when
// one of the network methods (SNMP, SLP, WSD, HTTP) is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DetectionInterop
{
    public class DeviceDetectionClass
    {
        public bool SystemBios { get; set; }
        public bool EnumPrinter { get; set; }
        public bool USB { get; set; }
        public bool SNMP { get; set; }
        public bool SLP { get; set; }
        public bool WSD { get; set; }
        public bool HTTP { get; set; }
        public int MaximumTimeOut { get; set; }

        public DeviceCollectionClass DetectSync()
        {
            bool network = SNMP || SLP || WSD || HTTP;
            return new DeviceCollectionClass(XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE")).Root
                .Elements("printers").Elements("printer")
                .Where(p => EnumPrinter && ((string)p.Attribute("connection") == "usb" ? USB : network))
                .Select(p => new DeviceClass { SerialNumber = (string)p.Attribute("serialNumber"), IpAddress = (string)p.Attribute("ipAddress") })
                .ToList());
        }
    }

    public class DeviceCollectionClass
    {
        readonly List<DeviceClass> devices;

        internal DeviceCollectionClass(List<DeviceClass> devices)
        {
            this.devices = devices;
        }

        public int Count { get { return devices.Count; } }

        /// <summary>1-based, as the detection's collections are.</summary>
        public DeviceClass this[int index] { get { return devices[index - 1]; } }
    }

    public class DeviceClass
    {
        public string SerialNumber { get; internal set; }
        public string IpAddress { get; internal set; }
    }
}
