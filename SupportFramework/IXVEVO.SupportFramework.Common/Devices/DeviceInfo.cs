namespace IXVEVO.SupportFramework.Common.Devices
{
    /// <summary>A device record of the registry (HKLM ...\HPActiveSupport\Devices, HKCU ...\HPSF\Devices).</summary>
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string ProductNameOid { get; set; }
        public string ProductSeriesOid { get; set; }
    }

    /// <summary>This PC, kept on the Devices key itself.</summary>
    public class PCInfo : DeviceInfo
    {
    }

    /// <summary>A printer, kept as Devices\&lt;serial number&gt;.</summary>
    public class PrinterInfo : DeviceInfo
    {
    }
}
