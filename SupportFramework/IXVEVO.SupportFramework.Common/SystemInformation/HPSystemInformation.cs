using System.Linq;
using System.Management;

namespace IXVEVO.SupportFramework.Common.SystemInformation
{
    /// <summary>
    /// This PC's product as WMI reports it (Win32_ComputerSystemProduct Name, SKUNumber,
    /// IdentifyingNumber), read when the object is made; "" for what WMI does not give.
    /// </summary>
    public class HPSystemInformation
    {
        public HPSystemInformation()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Name, SKUNumber, IdentifyingNumber FROM Win32_ComputerSystemProduct"))
            {
                ManagementBaseObject product = searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
                if (product == null)
                    return;
                ProductName = (product["Name"] ?? "").ToString().Trim();
                ProductNumber = (product["SKUNumber"] ?? "").ToString().Trim();
                SerialNumber = (product["IdentifyingNumber"] ?? "").ToString().Trim();
            }
        }

        public string ProductName { get; private set; } = "";

        public string ProductNumber { get; private set; } = "";

        public string SerialNumber { get; private set; } = "";
    }
}
