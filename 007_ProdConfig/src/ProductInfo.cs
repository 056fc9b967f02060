using System.Collections.Generic;

namespace ProductConfig
{
    /// <summary>What the host PC's product line says about it.</summary>
    class ProductInfo
    {
        // the premium notebook lines, as 006 groups them
        static readonly List<string> PremiumProductLines = new List<string> { "KV", "7S", "4T", "7F", "DG", "GA" };

        public bool IsPremiumProduct
        {
            get { return PremiumProductLines.Contains(Common.GetTwoCodeProuctLineFromRegistry()); }
        }
    }
}
