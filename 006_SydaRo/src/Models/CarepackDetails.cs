/*
 * Holds the settings of one care-pack offer as public fields. ToString joins a subset of them into
 * a semicolon-separated line, which suits debug logging.
 */
using System;

namespace SydaRo.Models
{
    public class CarepackDetails
    {
        public string CarepackLink;
        public string CarepackTitle;
        public string DiscountText;
        public DateTime DiscountExpiry;
        public string OfferTitle;
        public string EOLPromo;
        public string CTAText;
        public bool Video;
        public int OfferRank;
        public int BaseWarrantyPeriod;
        public int CoverageYears;
        public int CategoryIndex;
        public DateTime PostponeTill;
        public int Throttle;
        public int ThrottlePeriod;
        /// <summary>
        /// Starts as true, so a newly constructed offer counts as enabled until a caller clears it.
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// Builds the text by plain concatenation. Dates go through ToShortDateString, so they
        /// follow the current culture and drop the time of day. An unassigned DateTime prints as
        /// its default year-1 date.
        /// </summary>
        public override string ToString()
        {
            return "CarepackLink=" + CarepackLink
                + "; CarepackTitle=" + CarepackTitle
                + "; DiscountText=" + DiscountText
                + "; DiscountExpiry=" + DiscountExpiry.ToShortDateString()
                + ";PostponeTill=" + PostponeTill.ToShortDateString()
                + "; OfferRank=" + OfferRank.ToString()
                + "; CoverageYears=" + CoverageYears.ToString()
                + "; CategoryIndex=" + CategoryIndex.ToString()
                + "; Enabled=" + Enabled.ToString()
                + "; PostponeTill=" + PostponeTill.ToShortDateString()
                + "; Throttle=" + Throttle.ToString()
                + "; ThrottlePeriod=" + ThrottlePeriod.ToString();
        }
    }
}
