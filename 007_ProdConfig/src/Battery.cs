using System.Collections.Generic;

namespace ProductConfig
{
    /// <summary>One battery's health now: last full charge as a percentage of design capacity.</summary>
    class CapacityInfo
    {
        public string Capacity { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>The content of BatteryHistory.json.</summary>
    class BatteryHistory
    {
        public List<BatteryInfo> Batteries { get; set; }
    }

    class BatteryInfo
    {
        public string CTLabel { get; set; }
        public List<Capacity> ChargeCapacity { get; set; }
    }

    /// <summary>One reading: D the day (yyyyMMdd), C the capacity percentage.</summary>
    class Capacity
    {
        public string D { get; set; }
        public string C { get; set; }
    }
}
