using Microsoft.Win32;

namespace ProductConfig
{
    /// <summary>A registered device; one without a serial number stands for the host PC.</summary>
    class UserDevice
    {
        public string SerialNumber { get; set; }
        public string FullSerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string ProductType { get; set; }
        public string ProductLineCode { get; set; }
        public string ProductAudience { get; set; }
        public string Location { get; set; }
        public bool IsRemote { get; set; }
        /// <summary>The device's registry key (the Devices key itself for the host PC).</summary>
        public RegistryKey DeviceKey { get; set; }
    }
}
