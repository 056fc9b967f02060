/*
 * Holds one entry of the identification service's JSON reply. DataContractJsonSerializer fills
 * these public fields by name, so each JSON member name must match a field exactly. URLType pairs
 * a link's text with its address.
 */
namespace SydaRo.Models
{
    // Response of the product identification service
    public class ProductIDServiceResult
    {
        public string LgImgUri;
        public string SmImgUri;
        public URLType FaqLink;
        public URLType ManualLink;
        public URLType SupportLink;
        public URLType SoftwareLink;
        public string ProductLineCode;
        public int IdMethod;
        public string ProductNumber;
        public int ProductNameOid;
        public int SupportNameOid;
        public int ProductSeriesOid;
        public string ProductName;
        public string SerialNumber;
        public int DetectMethod;

        public class URLType
        {
            public string Text;
            public string Uri;
        }
    }
}
