/*
 * Filled from the extended lookup reply by field name. The serializer skips initializers, so
 * absent members leave Status null and BaseWarrantyPeriod 0.
 */
using System;

namespace SydaRo.Models
{
    // Extended product information returned by CREST
    public class ProductLookupEx
    {
        public string ProductNumber;
        public int HwFamilyCode;
        public string ProductLineCode;
        public DateTime LiveDate;
        public DateTime ObsoleteDate;
        public DateTime EOSDate;
        public int BaseWarrantyPeriod = 1;
        public string Status = "OK";
    }
}
