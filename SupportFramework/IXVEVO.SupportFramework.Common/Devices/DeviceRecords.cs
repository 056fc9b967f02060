namespace IXVEVO.SupportFramework.Common.Devices
{
    /// <summary>This PC's record, kept on HKLM ...\HPActiveSupport\Devices itself.</summary>
    public class PCInfo
    {
        public string ProductNameOid { get; set; }
        public string ProductSeriesOid { get; set; }
    }

    /// <summary>A printer's record, kept as Devices\&lt;serial number&gt; (HKLM ...\HPActiveSupport, HKCU ...\HPSF).</summary>
    public class PrinterInfo
    {
        public string SerialNumber { get; set; }
        public string ProductNameOid { get; set; }
        public string ProductSeriesOid { get; set; }
    }
}
