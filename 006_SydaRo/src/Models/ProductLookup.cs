namespace SydaRo.Models
{
    // Product family information returned by CREST
    public class ProductLookup
    {
        public string ProductNumber;
        public int HwFamilyCode;
        public string ProductLineCode;
        /// <summary>
        /// Status is "OK" on success and holds an error code otherwise. The deserializer fills
        /// fields by name.
        /// </summary>
        public string Status = "OK";
    }
}
