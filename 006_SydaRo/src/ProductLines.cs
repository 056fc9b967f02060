/*
 * Classifies product-line codes into printer groups by exact, case-sensitive matching against
 * fixed code sets; the methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaRo
{
    public static class ProductLines
    {
        public static bool IsConsumerPrinter(string plCode)
        {
            var consumerPrinterProductLines = new List<string>() { "T4", "2N", "5M", "7T", "DU", "83", "K5", "4H", "2Q", "DL", "1N", "2A", "GC", "KN", "MB" };
            // Also accepts the NoYMD codes, so "2B" returns true; a null code matches nothing and
            // yields false.
            return consumerPrinterProductLines.Contains(plCode) || IsConsumerPrinterNoYMD(plCode);
        }

        public static bool IsConsumerPrinterNoYMD(string plCode)
        {
            return plCode == "2B" || plCode == "SB";
        }

        public static bool IsCommercialPrinter(string plCode)
        {
            var commercialPrinterProductLines = new List<string>() { "30", "4L", "1D", "8A", "MA", "AK", "PQ" };
            // Does not fold in IsCommercialPrinterNoYMD: "C5" returns false here, while "MA"
            // passes both.
            return commercialPrinterProductLines.Contains(plCode);
        }

        public static bool IsCommercialPrinterNoYMD(string plCode)
        {
            return plCode == "C5" || plCode == "ST" || plCode == "4M" || plCode == "MA";
        }
    }
}
