using IXVEVO.SupportFramework.Common.Utilities;
using static SydaRo.Resources.Controls.WarrantyWindow;
using SydaRo.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace SydaRo.Models
{
    /// <summary>
    /// Both constructors assign AssociatedProduct before anything else runs, because the
    /// WarrantyStartDate setter and nearly every predicate dereference it without a null check.
    /// </summary>
    public class warrantyInfo
    {
        /// <summary>
        /// Day thresholds counted from WarrantyStartDate: SetWarrantyPeriodStates reports
        /// DayBefore2ndAfterBOD below 2 days and Day2AfterBOD below 12, and it checks these before
        /// any end-date rule.
        /// </summary>
        public int DaysAfterBODFor1stReminder = 2;
        public int DaysAfterBODFor2ndReminder = 12;

        /// <summary>
        /// We set each of these durations per product
        /// </summary>
        public int EligibilityPeriodDaysAfterExpiryForPW = 0;
        /// <summary>
        /// Like every limit in this group, this is a count of days past overallWarrantyEndDate and
        /// is reset to 0 at the start of SetReminderLimitsForCurrentCountry; a limit left at 0
        /// makes SetWarrantyPeriodStates skip the matching AfterLastReminderDay stage.
        /// </summary>
        public int LastReminderStartDayAfterExpiryForPW = 0;

        public int EligibilityPeriodDaysAfterExpiryForSecondCP = 0;
        public int LastReminderStartDayAfterExpiryForSecondCP = 0;
        /// <summary>
        /// Days from overallWarrantyEndDate to the start of the OOW stage;
        /// SetReminderLimitsForCurrentCountry adds 395 and 150 to it to get the two OOW limits.
        /// </summary>
        public int OOWStartDay = 0;
        public int EligibilityPeriodDaysAfterExpiryForOOW = 0;
        public int LastReminderStartDayAfterExpiryForOOW = 0;

        /// <summary>
        /// Filled from the registry Countries value, cut to two characters, or from the XML
        /// ShipToCountry node; the ship-from code and the product description come only from the
        /// XML.
        /// </summary>
        public string ShipToCountryCode = string.Empty;
        public string ShipFromCountryCode = string.Empty;
        public string ProductDescFromEntitlement = string.Empty; 
	
        private DateTime m_WarrantyStartDate;
        /// <summary>
        /// Setting the start date also asks AssociatedProduct to set its default EOS date from it,
        /// so any logic that reads EOSDate must run after the start date is assigned.
        /// </summary>
        public DateTime WarrantyStartDate
        {
            get { return m_WarrantyStartDate; }
            set
            {
                m_WarrantyStartDate = value;
                AssociatedProduct.SetDefaultEOSDate(value);
            }
        }
        /// <summary>
        /// WarrantyEndDate is the base end date. After a valid entitlement, overallWarrantyEndDate
        /// is the later of it and ContractEndDate; on the fallback paths it copies WarrantyEndDate.
        /// All day counts past expiry use overallWarrantyEndDate.
        /// </summary>
        public DateTime WarrantyEndDate;
        public DateTime overallWarrantyEndDate;
        /// <summary>
        /// A year of 1 (DateTime.MinValue) means no date was found; parseEntitlement and its
        /// callers treat year 1 as missing for all three dates.
        /// </summary>
        public DateTime ContractEndDate;

        /// <summary>
        /// Filled by ParseWarningNode; ErrorIds holds the same IDs joined with commas and is the
        /// string that ESReplyState classifies.
        /// </summary>
        public List<warning> Warnings = new List<warning>();
        public string ErrorIds = string.Empty;

        #region Xml File name

        /// <summary>
        /// Builds the default entitlement path under the user's local application data folder. The
        /// subfolder depends on Common.UseOSWSD, and the file is named after
        /// SerialNumberForWarranty, except that a non-simulated PC without UseOSWSD uses the fixed
        /// Entitlement.xml.
        /// </summary>
        public string EntitlementXmlFileName
        {
            get
            {
                //MUST follow regex form: @[\\/:*?"<>|]+ to be valid file path string
                string entitlement =
                  Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" +
                       Common.CompanyName + "\\HP Support Framework\\";

                if (Common.UseOSWSD)
                    entitlement += "Obligations\\";
                else
                    entitlement += "Warranty\\";

                // The cast to ComputerProduct is reached only when IsPCProduct is true, because &&
                // short-circuits.
                if (Common.UseOSWSD)
                    entitlement += AssociatedProduct.SerialNumberForWarranty + ".xml"; //Miles 1.9 or HPWSD version 4.x
                else if (AssociatedProduct.IsPCProduct && !((ComputerProduct)AssociatedProduct).IsSimulatedSKU)
                    entitlement += "Entitlement.xml";
                else
                    entitlement += AssociatedProduct.SerialNumberForWarranty + ".xml"; //Printer or Simulated SKU PC

                return entitlement;
            }
        }

        /// <summary>
        /// Path used by the last parse. parseEntitlement sets it, and parseESXml may replace it
        /// with a fallback log path when the first file is missing, or with an empty string when
        /// neither file exists.
        /// </summary>
        public string EntitlementXmlFile = string.Empty;

        #endregion

        /// <summary>
        /// The setter copies every type other than ErrorMessage, WaitLoading and None into
        /// BackupWarrantyType, so BackupWarrantyType keeps the last warranty state while a
        /// transient error or loading state is shown.
        /// </summary>
        public StatusType CurrentUIType
        {
            get { return _currentUIType; }
            set
            {
                _currentUIType = value;
                if (_currentUIType != StatusType.ErrorMessage
                    && _currentUIType != StatusType.WaitLoading
                    && _currentUIType != StatusType.None)
                {
                    BackupWarrantyType = _currentUIType;
                }
            }
        }

        StatusType _currentUIType;
        /// <summary>
        /// Stage values written by SetWarrantyPeriodStates; SetReminderLimitsForCurrentCountry
        /// resets all four to None before each state computation.
        /// </summary>
        public InWarrantyStatus CurrentInWarrantyStatus;
        public PostWarrantyStatus CurrentPostWarrantyStatus;
        public SecondCPStatus CurrentSecondCPtatus;
        public OOWWStatus CurrentOOWStatus;
        public StatusType BackupWarrantyType = StatusType.None;

        /// <summary>
        /// Derived from CurrentUIType on every read. Both PostWarranty types give Pw, both SecondCP
        /// types give 2w, both OOW types give Ow, and every other type, such as InWarranty,
        /// InWarrantyStatusOnly or an error state, gives Iw.
        /// </summary>
        public string CampaignCode
        {
            get
            {
                switch (CurrentUIType)
                {
                    case StatusType.PostWarranty:
                    case StatusType.PostWarrantyStatusOnly: return "Pw";
                    case StatusType.SecondCP:
                    case StatusType.SecondCPStatusOnly: return "2w";
                    case StatusType.OutOfWarranty:
                    case StatusType.OOWStatusOnly: return "Ow";
                    default: return "Iw";
                }
            }
        }
        /// <summary>
        /// Captured once in Initialize right after the first state computation, so it keeps the
        /// starting code when CurrentUIType later changes; it stays empty for instances built in
        /// parsing mode.
        /// </summary>
        public string InitialCampaignCode = string.Empty;
        /// <summary>
        /// The product whose dates, codes and flags drive every instance predicate here.
        /// </summary>
        public GenericProductBase AssociatedProduct;

        /// <summary>
        /// Set by parseEntitlement, and true only when both a start date and an end date were
        /// found; IsEMEAForPCHwUpgrade_Consumer also reads it for CH.
        /// </summary>
        public bool IsValidEntitlement;
        /// <summary>
        /// True only while RunESQuery is executing; it is cleared on both the success path and the
        /// failure path.
        /// </summary>
        public bool ESRunning;
        public int CategoryNumber;
        /// <summary>
        /// Set by a valid registry CED or by the XML care-pack checks. When true, parseEntitlement
        /// keeps the product's current BaseWarrantyPeriod, and SetWarrantyPeriodStates turns
        /// InWarranty and PostWarranty into their status-only types.
        /// </summary>
        public bool carePackFound;

        /// <summary>
        /// Product line test whose code list depends on the current country: MX and CO use three
        /// codes and every other country uses six. The same code can therefore give different
        /// answers by country; for example 6V is in the list only outside MX and CO.
        /// </summary>
        public static bool IsConsumerPC(string plCode)
        {
            List<string> nonConsumerPCPLs = new List<string>();
            if (SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO")
            {
                nonConsumerPCPLs = new List<string> { "1M", "KV", "6J" };
            }
            else
            {
                nonConsumerPCPLs = new List<string> { "1M", "6J", "KV", "6V", "7S", "4T" };
            }
            return (nonConsumerPCPLs.Contains(plCode));
        }

        /// <summary>
        /// Country-independent list of six codes; IsUSCommercialPC and IsEMEACommercialPC use these
        /// six plus four more, but only inside their own countries.
        /// </summary>
        public static bool IsCommercialPC(string plCode)
        {
            List<string> commercialPCPLs = new List<string> { "AN", "7F", "6U", "5U", "TA", "8J" };
            return (commercialPCPLs.Contains(plCode));
        }

        /// <summary>
        /// True when any one of nine tests holds: an IsConsumerPrinter code in US, CA or the EMEA
        /// region; an APJ printer; an LA printer; a commercial EOL printer in an EOL printer
        /// country; a consumer printer (2B and SB included) in a consumer EOL country; an
        /// IsConsumerPC code outside IN, HK and TH; an IsCommercialPC code in JP, AU or MY; or a US
        /// or EMEA commercial PC code.
        /// </summary>
        public static bool IsProductLineEligible(string plCode, int HardwareFamilyCode = 0)
        {
            string row1 = LangCountry.GetRegion(SystemInfo.CountryCode);
            // && binds tighter than ||, so the US, CA and EMEA condition limits only the first
            // printer test; HardwareFamilyCode is passed on only to IsAPJPrinter.
            return (IsConsumerPrinter(plCode) && (SystemInfo.CountryCode == "US" ||
                                                 SystemInfo.CountryCode == "CA" ||
                                                 row1 == "EMEA") ||
                    IsAPJPrinter(plCode, HardwareFamilyCode) ||
                    IsLAPrinter(plCode) ||
                    (IsPrinterCountry_EOL(false) && IsCommercialPrinter_EOL(plCode)) ||
                    (IsPrinterCountry_EOL(true) && IsConsumerPrinter(plCode, true)) ||
                    (IsConsumerPC(plCode) && SystemInfo.CountryCode != "IN" && SystemInfo.CountryCode != "HK" && SystemInfo.CountryCode != "TH") ||
                    (IsCommercialPC(plCode) && (SystemInfo.CountryCode == "JP" || SystemInfo.CountryCode == "AU" || SystemInfo.CountryCode == "MY"))) ||
                     IsUSCommercialPC(plCode)||
                    IsEMEACommercialPC(plCode);
        }

        /// <summary>
        /// Only MX, CO and PE can give true. There, seven codes always count, and 2B counts only
        /// while Common.R6OptedIn is set.
        /// </summary>
        public static bool IsLAPrinter(string plCode)
        {
            if (SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO" || SystemInfo.CountryCode == "PE")
            {
                List<string> LAPrinters = new List<string> { "2N", "2Q", "4H", "5M", "7T", "DU", "GC" };
                return (LAPrinters.Contains(plCode) || (plCode == "2B" && Common.R6OptedIn));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Nine codes always count. 2B and SB, the two codes of IsConsumerPrinterNoYMD, count only
        /// when Common.R6OptedIn is set or the caller passes isEOL true, as the EOL term of
        /// IsProductLineEligible and IsConsumerPrinterForHwUpgrade do.
        /// </summary>
        public static bool IsConsumerPrinter(string plCode, bool isEOL = false)
        {
            List<string> consumerPrinters = new List<string> { "T4", "2N", "5M", "7T", "DU", "K5", "4H", "2Q", "DL" };
            return (consumerPrinters.Contains(plCode) || (IsConsumerPrinterNoYMD(plCode) && (Common.R6OptedIn || isEOL)));
        }

        public static bool IsConsumerPrinterNoYMD(string plCode)
        {
            return (plCode == "2B" || plCode == "SB");
        }

        /// <summary>
        /// Five fixed codes with no country check; callers add the country condition themselves.
        /// </summary>
        public static bool IsCommercialPrinter_EOL(string plCode)
        {
            List<string> commercialPrinters = new List<string> { "30", "4L", "MA", "AK", "PQ" };
            // 30 - Enterprise LaserJet Series, 4L - LaserJet Printers, MA - LaserJet Solutions, AK - DesignJet Printers, PQ - LaserJet Enterprise Solutions
            return (commercialPrinters.Contains(plCode));
        }

        /// <summary>
        /// Four fixed codes; MA is also one of the five in IsCommercialPrinter_EOL.
        /// </summary>
        public static bool IsCommercialPrinterNoYMD(string plCode)
        {
            return (plCode == "C5" || plCode == "ST" || plCode == "4M" || plCode == "MA");
        }

        /// <summary>
        /// In CN, the IsConsumerPrinter list without its R6 codes unless opted in, minus T4 and 83.
        /// In KR, the seven codes of IsAPJPrinterForIwPw. In any other country, false.
        /// </summary>
        public static bool IsAPJPrinter(string plCode, int HardwareFamilyCode)
        {
            return ((SystemInfo.CountryCode == "CN" && IsConsumerPrinter(plCode, false) && plCode != "T4" && plCode != "83") ||
                IsAPJPrinterForIwPw(plCode, HardwareFamilyCode));
        }

        public static bool IsAPJPrinterForIwPw(string plCode, int HardwareFamilyCode)
        {
            return (SystemInfo.CountryCode == "KR" && (plCode == "4H" || plCode == "5M" || plCode == "7T" || plCode == "PQ" ||   plCode == "2Q"  || plCode == "8A"||plCode=="DU"));
        }

        /// <summary>
        /// An empty countryCode means the current country. Offers apply when that country's region
        /// is NA, EMEA or LA, or when IsAPJCountry finds APJ for the same country code.
        /// </summary>
        public static bool IsValidCountryForOffers(string countryCode = "")
        {
            if (countryCode == string.Empty)
                countryCode = SystemInfo.CountryCode;

            string row2 = LangCountry.GetRegion(countryCode);
            //show Offers for all countries except ROW2
            if (row2 == "NA" || row2 == "EMEA" || IsAPJCountry(row2, countryCode) || row2 == "LA")
                return true;

            return false;
        }

        /// <summary>
        /// The same six codes as IsCommercialPC, limited to JP and read from the associated
        /// product.
        /// </summary>
        public bool IsJapanCommercialPC()
        {
            return (IsCommercialPC(AssociatedProduct.ProductLineCode) && (SystemInfo.CountryCode == "JP"));
        }

        //Commercial PLs for US Country
        public static bool IsUSCommercialPC(string plCode)
        {
            if (SystemInfo.CountryCode == "US")
            {
                List<string> commercialPCPLs = new List<string> { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ", "GA" };
                return (commercialPCPLs.Contains(plCode));
            }
            return false;
        }

        //Commercial PLs for EMEA
        public static bool IsEMEACommercialPC(string plCode)
        {
            // The same eight countries as IsEMEACommercialPC_IW; only the code list differs, ten
            // codes here against two there.
            if (SystemInfo.CountryCode == "GB" ||
                SystemInfo.CountryCode == "DE" ||
                SystemInfo.CountryCode == "NL" ||
                SystemInfo.CountryCode == "SE" ||
                SystemInfo.CountryCode == "FR" ||
                SystemInfo.CountryCode == "ES" ||
                SystemInfo.CountryCode == "IT" ||
                SystemInfo.CountryCode == "CH"
                )
            {
                List<string> commercialPCPLs = new List<string> { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ", "GA" };
                return (commercialPCPLs.Contains(plCode));
            }
            return false;
        }

        //Commercial PLs for EMEA - In Warranty only
        public static bool IsEMEACommercialPC_IW(string plCode)
        {
            if (SystemInfo.CountryCode == "GB" ||
               SystemInfo.CountryCode == "DE" ||
               SystemInfo.CountryCode == "NL" ||
               SystemInfo.CountryCode == "SE" ||
               SystemInfo.CountryCode == "FR" ||
               SystemInfo.CountryCode == "ES" ||
               SystemInfo.CountryCode == "IT" ||
               SystemInfo.CountryCode == "CH"
               )
            {
                List<string> commercialPCPLs = new List<string> { "AN", "7F" };
                return (commercialPCPLs.Contains(plCode));
            }
            return false;
        }

        /// <summary>
        /// Nine fixed countries, with US added for the consumer variant. A new list is built on
        /// every call, so the Add never accumulates between calls.
        /// </summary>
        public static bool IsPrinterCountry_EOL(bool isConsumer)
        {
            List<string> printerEOLCountries = new List<string>() {"FR", "DE", "NL", "ES", "SE", "CH", "GB", "CA", "IT"};
            if (isConsumer)
                printerEOLCountries.Add("US");
            return (printerEOLCountries.Contains(SystemInfo.CountryCode.ToUpperInvariant()));
        }

        /// <summary>
        /// Returns false for every product, so IsPastEligibilityPeriod never uses the SecondCP
        /// limit.
        /// </summary>
        public bool IsPrinterFor2ndCP()
        {
            return false;
        }

        /// <summary>
        /// For printers in US and CA the answer is the IsConsumerPrinter test, except that a
        /// printer with no product line code and hardware family 0 counts as eligible. Every other
        /// case, including non-printers and printers in other countries, falls through to the KR
        /// list of IsAPJPrinterForIwPw.
        /// </summary>
        public bool IsPrinterForPostWarranty()
        {
            if (AssociatedProduct.IsPrinter)
            {
                if (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA")
                {
                    if (string.IsNullOrEmpty(AssociatedProduct.ProductLineCode) &&
                        AssociatedProduct.HardwareFamilyCode == 0)
                        //unknown but not NoMatch - show the drivers and offers
                        return true;
                    return IsConsumerPrinter(AssociatedProduct.ProductLineCode);
                }
            }
            return IsAPJPrinterForIwPw(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode);
        }

        /// <summary>
        /// Only the offer-showing types count; the status-only variants and OutOfWarranty do not.
        /// </summary>
        public bool IsProductInIwPw()
        {
            return (CurrentUIType == StatusType.InWarranty || CurrentUIType == StatusType.PostWarranty || CurrentUIType == StatusType.SecondCP);
        }

        //This function is used to populate links in ES and not for UI boxes creation, long name/dirty name
        public bool IsPrinterInPw2ndCPOrOOW()
        {
            // True only when the product passes IsPrinterForPostWarranty and the type is
            // PostWarranty, SecondCP or OutOfWarranty; status-only types never count.
            return (IsPrinterForPostWarranty() && (CurrentUIType == StatusType.PostWarranty ||
                 CurrentUIType == StatusType.SecondCP || CurrentUIType == StatusType.OutOfWarranty));
        }

        /// <summary>
        /// Picks the country rule by ProductLineGroup. PRN uses the consumer EOL printer countries,
        /// BPC and BNB need a US or EMEA commercial PC code, and CPC and NPC accept US, CA and the
        /// EMEA and APJ consumer lists. Any other group, including null, gives false.
        /// </summary>
        public bool IsCountryGBUForHwUpgrade()
        {
            switch (AssociatedProduct.ProductLineGroup)
            {
                case "PRN": return IsPrinterCountry_EOL(true);
                case "BPC":
                case "BNB":
                    return (IsEMEACommercialPC(AssociatedProduct.ProductLineCode) || IsUSCommercialPC(AssociatedProduct.ProductLineCode));
                case "CPC":
                case "NPC":
                    return (((SystemInfo.CountryCode == "US") || IsEMEAForPCHwUpgrade_Consumer() ||
                            (SystemInfo.CountryCode == "CA")) || IsAPJForPCHwUpgrade_Consumer());
                default:
                    return false;
            }
        }
        /// <summary>
        /// Five fixed countries, with no product check.
        /// </summary>
        public bool IsAPJForPCHwUpgrade_Consumer()
        {
            return ((SystemInfo.CountryCode == "CN" || SystemInfo.CountryCode == "KR" || SystemInfo.CountryCode == "MY" ||
                SystemInfo.CountryCode == "SG" || SystemInfo.CountryCode == "AU"));
        }
        /// <summary>
        /// Six countries qualify outright; CH qualifies only after a valid entitlement was parsed
        /// and while Common.OptedIn is set.
        /// </summary>
        public bool IsEMEAForPCHwUpgrade_Consumer()
        {
            return (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" ||
                SystemInfo.CountryCode == "SE" || SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || (SystemInfo.CountryCode=="CH" && IsValidEntitlement && Common.OptedIn));
        }

        /// <summary>
        /// PCs qualify through IsPCForUpgradeOffers. The printer part depends on ProductLineGroup
        /// and the product line code, not on IsPrinter.
        /// </summary>
        public bool IsProductForHwUpgrade()
        {
            if ((AssociatedProduct.IsPCProduct && IsPCForUpgradeOffers()) || IsPrinterForHwUpgrade())
                return true;
            return false;
        }

        /// <summary>
        /// Common.SimulatePCUpgrade lets any PC qualify regardless of country; a product that is
        /// not a PC fails both terms.
        /// </summary>
        public bool IsPCForUpgradeOffers()
        {
            if ((AssociatedProduct.IsPCProduct && IsCountryGBUForHwUpgrade()) || (AssociatedProduct.IsPCProduct && Common.SimulatePCUpgrade))
                return true;
            else
                return false;
        }

        public bool IsConsumerPrinterForHwUpgrade()
        {
            // Needs IsCountryGBUForHwUpgrade, whose answer depends on ProductLineGroup, plus a
            // consumer printer code with 2B and SB always counted.
            return IsCountryGBUForHwUpgrade() && IsConsumerPrinter(AssociatedProduct.ProductLineCode, true);
        }
        public bool IsCommercialPrinterForHwUpgrade()
        {
            // Same group-based country rule, but with the five commercial EOL codes.
            return IsCountryGBUForHwUpgrade() && IsCommercialPrinter_EOL(AssociatedProduct.ProductLineCode);
        }
        public bool IsPrinterForHwUpgrade()
        {
            return ((IsCommercialPrinterForHwUpgrade() || IsConsumerPrinterForHwUpgrade()));
        }

        /// <summary>
        /// True only in the OutOfWarranty type for a product that qualifies for upgrade offers;
        /// SetWarrantyPeriodStates calls it right after setting OutOfWarranty to choose the OOW
        /// stages.
        /// </summary>
        public bool IsProductInOOW()
        {
            return (CurrentUIType == StatusType.OutOfWarranty && (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade()));
        }

        public bool IsOnlineHPLinkForPrinter()
        {
            // Delegates to IsProductLineEligible with this product's codes and the current
            // country; nothing here checks that the product is a printer.
            return IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode);
        }

        public bool OnlineLinkForOOW()
        {
            // Only in the OutOfWarranty type. There, any consumer upgrade country (EMEA and APJ
            // lists, CA, US) or a US or EMEA commercial PC code is enough; the EMEA list includes
            // CH only with a valid entitlement and opt-in.
            return ((CurrentUIType == StatusType.OutOfWarranty) && (IsEMEAForPCHwUpgrade_Consumer() || IsAPJForPCHwUpgrade_Consumer() || (SystemInfo.CountryCode == "CA") || (SystemInfo.CountryCode == "US")
              || IsEMEACommercialPC(AssociatedProduct.ProductLineCode) || IsUSCommercialPC(AssociatedProduct.ProductLineCode)));
        }

        public bool EOSHeaderForOOW()
        {
            // Same type check as IsProductInOOW, but it uses IsProductForHwUpgrade.
            return CurrentUIType == StatusType.OutOfWarranty && IsProductForHwUpgrade();
        }

        public bool IsCountryForPostWarranty()
        {
            // The region must first be NA, an APJ country that is not in-warranty-only, or EMEA
            // without FI, CH and TR. Then a PC needs an IsConsumerPC code, and any other product
            // must pass IsPrinterForPostWarranty.
            if ((SystemInfo.Region == "NA") || IsAPJCountryForPostWarranty() || IsEMEACountryForPostWarranty())
            {
                if (AssociatedProduct.IsPCProduct)
                {
                    return IsConsumerPC(AssociatedProduct.ProductLineCode);
                }
                return IsPrinterForPostWarranty();
            }
            return false;
        }

        public static bool IsEMEACountryForPostWarranty()
        {
            return SystemInfo.Region == "EMEA" && SystemInfo.CountryCode != "FI" && SystemInfo.CountryCode != "CH" && SystemInfo.CountryCode != "TR";
        }

        /// <summary>
        /// Looks up the region of countryCode, or of the current country when it is empty, and
        /// compares it with APJ.
        /// </summary>
        public static bool IsAPJCountry(string region = "", string countryCode = "")
        {
            if (string.IsNullOrEmpty(region))
                region = SystemInfo.Region;
            if (countryCode == "")
                countryCode = SystemInfo.CountryCode;

            return LangCountry.GetRegion(countryCode) == "APJ";
        }
        public bool IsAPJCountryForPostWarranty()
        {
            // APJ countries minus those of IsInwarrantyOnlyAPJCountry, so for MY the result
            // depends on whether the product has an IsCommercialPC code.
            return IsAPJCountry() && !IsInwarrantyOnlyAPJCountry();
        }
        public bool IsInwarrantyOnlyAPJCountry()
        {
            // CN, JP and AU for every product; MY only for the six IsCommercialPC codes.
            return SystemInfo.CountryCode == "CN" || SystemInfo.CountryCode == "JP" || SystemInfo.CountryCode == "AU" ||
                (SystemInfo.CountryCode == "MY" && IsCommercialPC(AssociatedProduct.ProductLineCode));
        }
        public bool IsInwarrantyOnlyLACountry()
        {
            return SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO" || SystemInfo.CountryCode == "PE";
        }

        //need to remove very limited commercial printer line codes for EMEA temporarily in case of IW
        public bool IsInwarrantyExcludedCountry()
        {
            // True for CH, TR and IN; for EMEA commercial PC codes other than the two in-warranty
            // ones; and for commercial printers, as ProductLines.IsCommercialPrinter judges them,
            // in the nine EOL printer countries.
            return (SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "TR" || SystemInfo.CountryCode == "IN" || (IsEMEACommercialPC(AssociatedProduct.ProductLineCode) && !IsEMEACommercialPC_IW(AssociatedProduct.ProductLineCode)) || (ProductLines.IsCommercialPrinter(AssociatedProduct.ProductLineCode) && IsPrinterCountry_EOL(false)));
        }

        public bool IsPostwarrantyExcludedCountry()
        {
            // Unlike the in-warranty check, every EMEA commercial PC code and every
            // in-warranty-only case is excluded. && binds tighter than ||, so
            // IsPrinterCountry_EOL(false) limits only the commercial printer term.
            return (SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "TR" || SystemInfo.CountryCode == "IN" ||
                IsInwarrantyOnlyCountry() || IsEMEACommercialPC(AssociatedProduct.ProductLineCode) || ProductLines.IsCommercialPrinter(AssociatedProduct.ProductLineCode) &&
                IsPrinterCountry_EOL(false));
        }

        public bool IsInwarrantyOnlyCountry()
        {
            // The IsInwarrantyOnlyAPJCountry cases, MX, CO, PE and FI are in-warranty-only for
            // every product. Otherwise a PC is in-warranty-only when its code is a US commercial
            // PC or one of the two EMEA in-warranty codes, and any other product is when it fails
            // IsPrinterForPostWarranty.
            if (IsInwarrantyOnlyAPJCountry() || IsInwarrantyOnlyLACountry() || SystemInfo.CountryCode == "FI")
                return true;
            if (AssociatedProduct.IsPCProduct)
                return (IsUSCommercialPC(AssociatedProduct.ProductLineCode) || IsEMEACommercialPC_IW(AssociatedProduct.ProductLineCode));
            return !IsPrinterForPostWarranty();
        }

        public bool IsPostWarrantyOnlyCountry()
        {
            // Only BR; SetWarrantyPeriodStates uses it to show early in-warranty stages as status
            // only.
            return SystemInfo.CountryCode == "BR";
        }

        public static bool IsCountryForR6()
        {
            // The condition lists where the answer is false, so true covers US, CA, any country
            // whose SystemInfo.Region is EMEA except TR, CN, KR, MX, CO and PE, plus every country
            // while Common.SimulateR6 is set. For example TR gives false unless simulated.
            if (SystemInfo.CountryCode != "US" && SystemInfo.CountryCode != "CA" && (SystemInfo.Region != "EMEA" || SystemInfo.CountryCode == "TR") &&
                SystemInfo.CountryCode != "CN" && SystemInfo.CountryCode != "KR" &&
                SystemInfo.CountryCode != "MX" && SystemInfo.CountryCode != "CO" && SystemInfo.CountryCode != "PE" && !Common.SimulateR6)
            {
                return false;
            }

            return true;
        }
        public bool IsPhoneOfferOnly()
        {
            // True for printers in the PW, SecondCP or OutOfWarranty types that are not APJ
            // printers, and for any product in the OOW stage; in its PW branch, GetUserChoices
            // still offers UpgradeOrExtend when OnlineLinkForOOW allows it.
            return (IsPrinterInPw2ndCPOrOOW() && !IsAPJPrinter(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode)) || IsProductInOOW();
        }
        public bool IsForDynamicDiscount()
        {
            // Returns true for every product, so the discount check in IsFinalReminderPeriod
            // depends only on IsProductInOOW and the discount expiry date.
            return true;
        }

        /// <summary>
        /// Accepts an eight-character yyyyMMdd string whose three parts are numeric and whose year
        /// is 2000 to 2059. A null string throws on Length inside the try and gives false.
        /// </summary>
        public static bool IsValidWSDStr(string dateStr)
        {
            try
            {
                if (dateStr.Length != 8)
                    return false;

                string yearStr = dateStr.Substring(0, 4);
                string monthStr = dateStr.Substring(4, 2);
                string dayStr = dateStr.Substring(6);
                if (!Microsoft.VisualBasic.Information.IsNumeric(yearStr) ||
                    !Microsoft.VisualBasic.Information.IsNumeric(monthStr) ||
                    !Microsoft.VisualBasic.Information.IsNumeric(dayStr))
                    return false;

                int year = Convert.ToInt32(yearStr);
                if (year < 2000 || year > 2059)
                    return false;

                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Splits the string at the same positions as IsValidWSDStr; parseEntitlement validates
        /// first, and text that fails conversion or names an impossible month or day throws here.
        /// </summary>
        public static DateTime ConvertWSDStrToDate(string dateStr)
        {
            return new DateTime(Convert.ToInt32(dateStr.Substring(0, 4)), Convert.ToInt32(dateStr.Substring(4, 2)), Convert.ToInt32(dateStr.Substring(6)));
        }

        #region INITIALIZE

        /// <summary>
        /// Creates its own ComputerProduct bound to this instance. A non-empty pLine both sets the
        /// product line group and puts Initialize into parsing mode, so dates and states are
        /// computed only when pLine is empty.
        /// </summary>
        public warrantyInfo(string HPSAWarrantyRegKeyPath, ref RegistryKey wcKeyPassed, string pLine = "", bool isSimulated = false)
        {
            AssociatedProduct = new ComputerProduct(this);
            if (pLine != string.Empty)
                AssociatedProduct.ProductLineGroup = pLine;

            Initialize(pLine != string.Empty);
        }
        /// <summary>
        /// Uses the given product. With isForParsing true no dates or states are computed;
        /// parseEntitlement builds its second-serial instance this way and then calls
        /// parseEntitlement on it directly.
        /// </summary>
        public warrantyInfo(GenericProductBase attachedProductRef, bool isForParsing = false)
        {
            AssociatedProduct = attachedProductRef;
            Initialize(isForParsing);
        }

        /// <summary>
        /// Makes sure Common's registry key paths exist. Unless parsing, it then sets the dates
        /// before the states, because SetWarrantyPeriodStates reads the start and end dates and the
        /// EOS date that the start-date setter refreshes.
        /// </summary>
        private void Initialize(bool isForParsing)
        {
            if (Common.WarrantyCheckerRegKeyPath == null)
                Common.SetRegKeyPaths(false, "", false);

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered warrantyInfo.Initialize", DebugLog.IndentType.Indent);

            if (!isForParsing)
            {
                SetWarrantyDates();
                SetWarrantyPeriodStates(); //also sets reminder limits and UIType
                InitialCampaignCode = CampaignCode;
            }


            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting warrantyInfo.Initialize", DebugLog.IndentType.Outdent);
        }
        #endregion

        public override string ToString()
        {
            // Builds a multi-line key=value dump for logging; the entitlement file line appears
            // only when Common.UseOSWSD is off, and ProductNumber and SerialNumber are read from
            // AssociatedProduct.
            string toret = string.Empty;
            toret += "carePackFound=" + carePackFound.ToString() + "\r\n";
            toret += "contractEndDate=" + ContractEndDate.ToString() + "\r\n";
            if (!Common.UseOSWSD)
                toret += "entitlementXmlFile=" + EntitlementXmlFile.ToString() + "\r\n";
            toret += "errorIds=" + ErrorIds.ToString() + "\r\n";
            toret += "optedIn=" + Common.OptedIn.ToString() + "\r\n";
            toret += "overallWarrantyEndDate=" + overallWarrantyEndDate.ToString() + "\r\n";
            toret += "productDesc=" + ProductDescFromEntitlement.ToString() + "\r\n";
            toret += "productNumber=" + AssociatedProduct.ProductNumber.ToString() + "\r\n";
            toret += "serialNumber=" + AssociatedProduct.SerialNumber.ToString() + "\r\n";
            toret += "warrantyEndDate=" + WarrantyEndDate.ToString() + "\r\n";
            toret += "warrantyStartDate=" + WarrantyStartDate.ToString() + "\r\n";
            return toret;
        }

        /// <summary>
        /// Tries three sources in order: a parsed entitlement, then AssociatedProduct.SimulatedBOD,
        /// then AssociatedProduct.BornOnDate. On both fallback paths the end date is the start plus
        /// BaseWarrantyPeriod years and overallWarrantyEndDate copies it, so no contract date takes
        /// part.
        /// </summary>
        public void SetWarrantyDates()
        {

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SetWarrantyDates, parsing entitlement if available", DebugLog.IndentType.None);

            if (parseEntitlement(""))
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ES xml was parsed in warrantyInfo new object", DebugLog.IndentType.None);
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entitlement is not available, looking for SimulatedBOD=" + AssociatedProduct.SimulatedBOD, DebugLog.IndentType.None);

                //In interactive case, or fork case with Force BOD 
                if (AssociatedProduct.SimulatedBOD != string.Empty)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using SimulatedBOD of " + AssociatedProduct.SimulatedBOD + " as WSD", DebugLog.IndentType.None);

                    // DateTime.Parse uses the current culture and throws on text it cannot read;
                    // this method does not catch that.
                    WarrantyStartDate = DateTime.Parse(AssociatedProduct.SimulatedBOD);
                    WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);
                    overallWarrantyEndDate = WarrantyEndDate;
                }
                //fork case w/o ES running. 
                else
                {
                    // A BornOnDate with year 1 means unknown. The end date is then left at
                    // MinValue, so GetDaysFromExpiryDate returns a very large count and
                    // IsPastEligibilityPeriod returns false.
                    WarrantyStartDate = AssociatedProduct.BornOnDate;

                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using BOD of the product: " + WarrantyStartDate + " as WSD", DebugLog.IndentType.None);

                    //Set warranty end date
                    //We don't have a base period yet, just going to use carepacks period or base one yr
                    if (WarrantyStartDate.Year == 1)
                        WarrantyEndDate = DateTime.MinValue;
                    else
                        WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);
                    overallWarrantyEndDate = WarrantyEndDate;

                }
            }
        }
        /// <summary>
        /// Runs the external entitlement program whose path Common holds and waits for it to exit;
        /// parseEntitlement reads its results later from the registry or the XML file. Returns true
        /// whenever the program started and exited without an exception here; its exit code is not
        /// read.
        /// </summary>
        public bool RunESQuery(string otherProductsSKUList = "")
        {
            ESRunning = true;
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("About to run HPWSD", DebugLog.IndentType.None);

            string simTimeStr = string.Empty;
            DateTime currentTime = DateTime.Now;
            Stopwatch timer = new Stopwatch();
            // Captured before the try so the catch can restore Common.OptedIn; it is read again
            // just before the program starts.
            bool isOptedIn = Common.OptedIn;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(Common.HPWSDPath);
                psi.Arguments = string.Empty;

                // Simulated-SKU PCs and attached products get a temporary input file of serial and
                // product number pairs; && binds tighter than ||, so attached products qualify
                // regardless of the PC test.
                if (AssociatedProduct.IsPCProduct && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU ||
                    AssociatedProduct.IsAttachedProduct)
                {
                    string inputFile = System.IO.Path.GetTempPath() + "\\wcSimPnSn.txt";
                    psi.Arguments += "/f \"" + inputFile + "\"";

                    StreamWriter sw = new StreamWriter(inputFile);
                    if (AssociatedProduct.ProductNumber != string.Empty)
                    {
                        // Each line is a serial, a space, then the product number; simulated PCs
                        // under Common.UseOSWSD get _root after the serial. A second line with
                        // FullSerialNumber follows only when it is over 10 characters, differs
                        // from SerialNumberForWarranty and UseOSWSDFullSN is off.
                        sw.WriteLine(AssociatedProduct.SerialNumberForWarranty + (AssociatedProduct.IsPCProduct &&
                            Common.UseOSWSD && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU ? "_root " : " ") + AssociatedProduct.ProductNumber);
                        //For printers in Miles only - if there is more we will do a second entry so we can prioritize and skip dups
                        if (!Common.UseOSWSDFullSN &&
                            AssociatedProduct.FullSerialNumber.Length > 10 &&
                            !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                            sw.WriteLine(AssociatedProduct.FullSerialNumber + " " + AssociatedProduct.ProductNumber);
                    }
                    // The list is written with Write rather than WriteLine, so the caller supplies
                    // its own line breaks.
                    if (otherProductsSKUList != string.Empty)
                        sw.Write(otherProductsSKUList);
                    sw.Flush();
                    sw.Close();


                }

                // Only the first character of Common's version string is read as the major
                // version; a non-digit or empty string throws, and the catch returns false.
                // Version 4 or lower adds /u only when no input file argument was given.
                if (Convert.ToInt32(Common.HPWSDVersion.Substring(0, 1)) <= 4)
                {
                    if (psi.Arguments == string.Empty)
                    {
                        psi.Arguments += "/u";
                    }
                }
                else //HPWSD 5+ has a requirement for OS Cert 
                    psi.Arguments += " /u HPWC";

                simTimeStr = Common.SavedTimeForSimulation;
                currentTime = DateTime.Now;
                // With a saved simulation time, the system clock is moved before the run and the
                // stopwatch measures the run, so the clock can later be set to the captured start
                // time plus the elapsed time; Common's time-lock flag stays true until then.
                if (simTimeStr != string.Empty)
                {
                    timer.Start();
                    Common.TimeLockForHPWSD = true;
                    SetDateTime.UpdateSystemTime(DateTime.Parse(simTimeStr));
                    //Do this twice before running HPWSD, otherwise the entitlement will fail
                    SetDateTime.UpdateSystemTime(DateTime.Parse(simTimeStr));
                }

                isOptedIn = Common.OptedIn;
                // The program always runs with Common.OptedIn on; the original value is restored
                // after exit and also in the catch.
                if (!isOptedIn)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("temporarily setting Optin before running HPWSD", DebugLog.IndentType.None);
                    Common.OptedIn = true;
                }
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Running " + psi.FileName + " " + psi.Arguments + " ...", DebugLog.IndentType.None);
                Process p = Process.Start(psi);
                // Polls every 100 ms and pumps the Windows Forms message queue with
                // Application.DoEvents, so UI events are still handled on this thread while
                // waiting.
                while (!p.HasExited)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }

                if (!isOptedIn)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Resetting Optin after running HPWSD to " + isOptedIn.ToString(), DebugLog.IndentType.None);
                    Common.OptedIn = isOptedIn;
                }

                if (simTimeStr != string.Empty)
                {
                    // Sets the clock back to the captured start time plus the run's duration,
                    // twice, as was done before the run.
                    SetDateTime.UpdateSystemTime(currentTime + timer.Elapsed);
                    SetDateTime.UpdateSystemTime(currentTime + timer.Elapsed);

                    //## This is all so the YMD W1 tooltip doesn't break.  If the query went fast and the date
                    //## for Date.Now changed back within 1 second, the tooltip would break.
                    Common.yieldedDelay(3000);

                    Common.TimeLockForHPWSD = false;
                }
            }
            catch (Exception e)
            {
                // On any failure the opt-in flag is restored, the clock is restored only if the
                // stopwatch was started, and ESRunning is cleared before returning false.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error running HPWSD: " + e.Message, DebugLog.IndentType.None);
                if (!isOptedIn)
                    Common.OptedIn = isOptedIn;
                if (timer.IsRunning)
                {
                    SetDateTime.UpdateSystemTime(currentTime + timer.Elapsed);
                    SetDateTime.UpdateSystemTime(currentTime + timer.Elapsed);
                    Common.TimeLockForHPWSD = false;
                }
                ESRunning = false;
                return false;
            }

            ESRunning = false;
            return true;
        }
        /// <summary>
        /// One warning from an entitlement XML, holding the level, ID and text as strings;
        /// ParseWarningNode creates it.
        /// </summary>
        public class warning
        {
            public string errorLevel;
            public string errorID;
            public string errorText;
        }

        /// <summary>
        /// Reads the ErrorID, ErrorLevel and ErrorText child elements. If any is missing,
        /// SelectSingleNode returns null, the InnerText access throws, the exception is logged, and
        /// neither Warnings nor ErrorIds changes; otherwise the ID is appended to ErrorIds with a
        /// comma separator.
        /// </summary>
        void ParseWarningNode(XmlNode warningNode)
        {
            try
            {
                warning w = new warning();
                w.errorID = warningNode.SelectSingleNode("ErrorID").InnerText;
                w.errorLevel = warningNode.SelectSingleNode("ErrorLevel").InnerText;
                w.errorText = warningNode.SelectSingleNode("ErrorText").InnerText;

                Warnings.Add(w);

                if (ErrorIds != string.Empty)
                    ErrorIds += ",";
                ErrorIds += w.errorID;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in ParseWarningNode: " + e.Message, DebugLog.IndentType.None);
            }
        }
        /// <summary>
        /// Fills the dates from registry values when Common.UseOSWSD is set, falling back to the
        /// XML when the start or end date is missing, or from the XML alone otherwise. The
        /// entitlement is valid only when both start and end were found; a ten-character serial may
        /// then be compared with the entitlement of a longer full serial and the better one kept.
        /// Returns IsValidEntitlement and, when valid, sets the date fields and possibly
        /// BaseWarrantyPeriod.
        /// </summary>
        public bool parseEntitlement(string xmlFile = "")
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered parseEntitlement for " + AssociatedProduct.ToString() +
                " xmlFile=" + xmlFile, DebugLog.IndentType.Indent);

            // Each call starts invalid with no error IDs, and all three local dates start at
            // MinValue, whose year of 1 marks a missing date below.
            IsValidEntitlement = false;
            ErrorIds = string.Empty;
            DateTime warrantyStartDateFromXml = DateTime.MinValue;
            DateTime warrantyEndDateFromXml = DateTime.MinValue;
            DateTime contractEndDateFromXml = DateTime.MinValue;

            // An empty xmlFile means the default path from EntitlementXmlFileName.
            if (xmlFile == string.Empty)
                EntitlementXmlFile = EntitlementXmlFileName;
            else
                EntitlementXmlFile = xmlFile;

            //Fetch the data from ES registry keys
            if (Common.UseOSWSD)
            {
                //Parse the ES values from the registry
                try
                {
                    // PCs read values directly from the shared warranty key in Common; other
                    // products read a subkey named after SerialNumberForWarranty. OpenSubKey
                    // returns null when that subkey is absent, which skips all registry parsing
                    // and leaves the entitlement invalid.
                    RegistryKey subkeyForThisDevice = AssociatedProduct.IsPCProduct ? Common.HPSFWarrantyRegKey :
                        Common.HPSFWarrantyRegKey.OpenSubKey(AssociatedProduct.SerialNumberForWarranty);

                    if (subkeyForThisDevice != null)
                    {
                        // When SimulateMsgCodes is present it replaces MsgCodes as the error ID
                        // list.
                        object errval = subkeyForThisDevice.GetValue("SimulateMsgCodes");//Added for Warranty Checker as response msg codes should be as same as ofline mode
                        if (errval != null)
                        {
                            ErrorIds = errval.ToString();
                        }
                        else
                        {
                            ErrorIds = ((string)subkeyForThisDevice.GetValue("MsgCodes", string.Empty)).Trim();

                        }
                        // WSD, WED and CED are read as yyyyMMdd strings; an absent or invalid
                        // value leaves its date at MinValue.
                        string warranty_start_date_from_registry = (string)subkeyForThisDevice.GetValue("WSD", string.Empty);
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Getting wsd from registry", DebugLog.IndentType.None);
                            if (IsValidWSDStr(warranty_start_date_from_registry))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("wsd date is valid", DebugLog.IndentType.None);
                                warrantyStartDateFromXml = ConvertWSDStrToDate(warranty_start_date_from_registry);
                            }
                        string warranty_end_date_from_registry = (string)subkeyForThisDevice.GetValue("WED", string.Empty);
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Getting wed from registry", DebugLog.IndentType.None);
                            if (IsValidWSDStr(warranty_end_date_from_registry))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("wed date is valid", DebugLog.IndentType.None);
                                warrantyEndDateFromXml = ConvertWSDStrToDate(warranty_end_date_from_registry);
                            }
                        string contract_end_date_from_registry = (string)subkeyForThisDevice.GetValue("CED", string.Empty);
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Getting ced from registry", DebugLog.IndentType.None);
                            if (IsValidWSDStr(contract_end_date_from_registry))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("wed date is valid", DebugLog.IndentType.None);
                                contractEndDateFromXml = ConvertWSDStrToDate(contract_end_date_from_registry);
                            }
                        // Any valid CED marks a care pack, which later makes parseEntitlement skip
                        // SetBaseWarranty.
                        if (contractEndDateFromXml.Year > 1)
                            carePackFound = true; //This checkbox means only "carepack has been found" 

                        ShipToCountryCode = (string)subkeyForThisDevice.GetValue("Countries", string.Empty);
                        if (ShipToCountryCode.Length > 2)
                            ShipToCountryCode = ShipToCountryCode.Substring(0, 2);

                        // The XML then overwrites registry dates only where it provides them,
                        // because parseESXml assigns each ref only when its node exists.
                        if (warrantyStartDateFromXml.Year == 1 || warrantyEndDateFromXml.Year == 1) //Everything should be initialized - just in case there is some bit missing here
                            parseESXml(xmlFile, ref warrantyStartDateFromXml, ref warrantyEndDateFromXml, ref contractEndDateFromXml);
                    }

                }
                catch (Exception e)
                {
                    // A registry failure is only logged; dates read before it still count in the
                    // checks below.
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in registry parseEntitlement: " + e.Message, DebugLog.IndentType.None);
                }

            }
            else
                parseESXml(xmlFile, ref warrantyStartDateFromXml, ref warrantyEndDateFromXml, ref contractEndDateFromXml);

            // Both start and end must be present for a valid entitlement; the contract date is
            // optional.
            if (warrantyStartDateFromXml.Year != 1 && warrantyEndDateFromXml.Year != 1)
            {
                // The second-serial comparison runs only when SerialNumberForWarranty has exactly
                // 10 characters, FullSerialNumber is longer and different, and
                // Common.UseOSWSDFullSN is off.
                if (!Common.UseOSWSDFullSN && AssociatedProduct.SerialNumberForWarranty.Length == 10 &&
                    AssociatedProduct.FullSerialNumber.Length > 10 &&
                    !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Serial number is greater than 10, entering Miles logic", DebugLog.IndentType.None);

                    string fileUsed = AssociatedProduct.FullSerialNumber;
                    // The second file sits in the same folder as EntitlementXmlFile and is named
                    // after the full serial; if EntitlementXmlFile is empty, LastIndexOf returns
                    // -1 and the name has no folder part.
                    string WSDFile = EntitlementXmlFile.Substring(0, EntitlementXmlFile.LastIndexOf(@"\") + 1) + fileUsed + ".xml";

                    //We aren't actually setting any data in this AttachedDevice object, they are stack based
                    //We just need to store the resulting values per ES call
                    warrantyInfo secondWarranty = new warrantyInfo(new AttachedDevice(AssociatedProduct.ProductLineGroup,
                                AssociatedProduct.ProductNumber, fileUsed, string.Empty, false, true), true);


                    // The second instance is in parsing mode, so only this call fills its dates,
                    // ErrorIds and overallWarrantyEndDate.
                    if (secondWarranty.parseEntitlement(WSDFile))
                    {
                        bool useFullSerial = false;
                        string prioritizationReason = string.Empty;


                        // The full serial wins outright when this entitlement is Severe and the
                        // full serial's is Success.
                        if (ESReplyState == ESErrorType.Severe && secondWarranty.ESReplyState == ESErrorType.Success)
                        {
                            useFullSerial = true;
                            prioritizationReason = "Full serial ES errors";
                        }
                        else
                        {
                            // A Severe or Recheck reply for the full serial keeps the partial
                            // serial's dates.
                            if (secondWarranty.ESReplyState == ESErrorType.Severe || secondWarranty.ESReplyState == ESErrorType.Recheck)
                            {
                                prioritizationReason = "Partial serial ES errors";
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting parseEntitlement, returning true from Miles logic", DebugLog.IndentType.None);
                                IsValidEntitlement = true;
                            }
                            else
                            {
                                // The partial serial's farthest end is the later of its WED and
                                // CED; with no CED (MinValue) it is simply the WED.
                                DateTime farthestOverallwed = warrantyEndDateFromXml > contractEndDateFromXml ?
                                    warrantyEndDateFromXml : contractEndDateFromXml;

                                //If there are no dates in the full SN dataset and there are dates in the partial SN one
                                if (contractEndDateFromXml.Year == 1 && secondWarranty.ContractEndDate.Year == 1)
                                {
                                    // When neither side has a contract date, the full serial's
                                    // overall end, then equal to its WED, is compared with the
                                    // partial WED; a tie keeps the partial serial.
                                    if (secondWarranty.overallWarrantyEndDate > warrantyEndDateFromXml)
                                    {
                                        useFullSerial = true;
                                        prioritizationReason = "Both no contract dates, full serial has farther WED";
                                    }
                                    else
                                    {
                                        prioritizationReason = "Both no contract dates, partial serial has farther WED";
                                    }
                                }
                                //##: Full sn has contract dates while partial does not
                                else if (secondWarranty.ContractEndDate.Year != 1 && contractEndDateFromXml.Year == 1)
                                {
                                    // Compares the same dates as the final else-if and differs
                                    // from it only in the logged reason; only a strictly later
                                    // full-serial end switches over.
                                    if (secondWarranty.overallWarrantyEndDate > farthestOverallwed)
                                    {
                                        useFullSerial = true;
                                        prioritizationReason = "full serial has contract dates and farther end date";
                                    }
                                    else
                                    {
                                        prioritizationReason = "full serial has contract dates, but has not farther end date";
                                    }
                                }
                                else if (secondWarranty.overallWarrantyEndDate > farthestOverallwed)
                                {
                                    useFullSerial = true;
                                    prioritizationReason = "Full serial has farther end date";
                                }
                                else
                                {
                                    prioritizationReason = "Partial serial has farther end date";
                                }
                            }


                        }

                        // Switching sets AssociatedProduct.UseFullSerial and replaces all three
                        // dates with the full serial's; its ContractEndDate stays MinValue when it
                        // had none.
                        if (useFullSerial)
                        {
                            //When the flag above is enabled, then that means we did a very successful Miles Prioritization calculation
                            AssociatedProduct.UseFullSerial = true;

                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting parseEntitlement, returning result of 14 digit serial parsing from Miles logic with PrioritizationReason: " + prioritizationReason, DebugLog.IndentType.None);
                            IsValidEntitlement = true;
                            warrantyStartDateFromXml = secondWarranty.WarrantyStartDate;
                            warrantyEndDateFromXml = secondWarranty.WarrantyEndDate;
                            contractEndDateFromXml = secondWarranty.ContractEndDate;
                        }
                    }

                    secondWarranty = null;

                }
                // Reached whether or not the comparison ran, so a found start and end date always
                // make the entitlement valid.
                IsValidEntitlement = true;
            }

            if (IsValidEntitlement)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Calculating base warranty", DebugLog.IndentType.None);
                // Assigning WarrantyStartDate runs its setter, which refreshes the product's
                // default EOS date from the new start.
                WarrantyStartDate = warrantyStartDateFromXml;
                WarrantyEndDate = warrantyEndDateFromXml;

                // Without a care pack the base period comes from the span between the two dates;
                // for example an end date 1095 days after the start exceeds 913 and sets a base of
                // 3 years.
                if (!carePackFound)
                    SetBaseWarranty(warrantyStartDateFromXml);

                // overallWarrantyEndDate becomes the later of the end date and the contract end
                // date; a missing contract date (MinValue) never wins.
                overallWarrantyEndDate = WarrantyEndDate;
                ContractEndDate = contractEndDateFromXml;
                if (ContractEndDate > overallWarrantyEndDate)
                    overallWarrantyEndDate = ContractEndDate;

            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting parseEntitlement returning " + IsValidEntitlement.ToString(), DebugLog.IndentType.Outdent);

            return IsValidEntitlement;
        }

        /// <summary>
        /// Loads the entitlement XML and writes into the caller's date refs only for nodes it
        /// finds. Every exception is logged and swallowed, so values set before a failure are kept.
        /// </summary>
        private void parseESXml(string xmlFile, ref DateTime warrantyStartDateFromXml, ref DateTime warrantyEndDateFromXml,
            ref DateTime contractEndDateFromXml)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered parseESXml for " + AssociatedProduct.ToString() +
                    " xmlFile=" + xmlFile, DebugLog.IndentType.Indent);

            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Looking for EntitlementXmlFile, " + EntitlementXmlFile, DebugLog.IndentType.None);

                bool fileExists = false;
                bool xmlFileExists = false;

                // EntitlementXmlFile is tried first, then a fallback file named after SerialNumber
                // in a fixed log folder; afterwards the field names the file that was used, or is
                // empty.
                if (File.Exists(EntitlementXmlFile))
                    fileExists = true;
                else
                {
                    EntitlementXmlFile = "C:\\HPWSDLogs\\" + AssociatedProduct.SerialNumber + ".xml";
                    if (File.Exists(EntitlementXmlFile))
                        fileExists = true;
                    else
                    {
                        EntitlementXmlFile = string.Empty;
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("entitlementXmlFile, " + EntitlementXmlFile + " doesn't exist", DebugLog.IndentType.None);
                    }
                }

                if (fileExists)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null XmlResolver keeps XmlDocument from fetching external resources that
                    // the file refers to.
                    xmlDoc.XmlResolver = null;
                    //Test for readability
                    try
                    {
                        // A load failure only logs and leaves xmlFileExists false, so nothing in
                        // the file is parsed.
                        xmlDoc.Load(EntitlementXmlFile);
                        xmlFileExists = true;
                    }
                    catch (Exception e1)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("error loading entitlementXmlFile, " + EntitlementXmlFile + ": " + e1.Message, DebugLog.IndentType.None);
                    }
                    if (xmlFileExists)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("parsing entitlementXmlFile, " + EntitlementXmlFile, DebugLog.IndentType.None);

                        //warnings
                        XmlNode warningsNode = xmlDoc.DocumentElement.SelectSingleNode("EsHeader/Warnings");
                        // Warnings are collected before the root check, so they are recorded for
                        // both error replies and normal replies.
                        if (warningsNode != null)
                        {
                            foreach (XmlNode warning in warningsNode.ChildNodes)
                            {
                                ParseWarningNode(warning);
                            }
                        }

                        // An EIAError root is itself one warning node and carries no dates.
                        if (xmlDoc.DocumentElement.Name == "EIAError")
                        {
                            ParseWarningNode(xmlDoc.DocumentElement);
                        }
                        else
                        {
                            XmlNode overallWarrantyStartDate = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OverallWarrantyStartDate");
                            // Without the start date node nothing else is read from the file,
                            // including the end dates and ship countries.
                            if (overallWarrantyStartDate == null)
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("OverallwarrantyStartDate doesn't exist", DebugLog.IndentType.None);
                            }
                            else
                            {
                                warrantyStartDateFromXml = GetDateFromESString(overallWarrantyStartDate.InnerText);

                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Looking for carepacks", DebugLog.IndentType.None);

                                // Care pack detection has three tiers: a WarrantyComment not
                                // containing refurbish, compared case-insensitively; else an HS
                                // contract with ActiveContractEntitlement equal to true; else an
                                // HS contract plus a care-pack serial element under any Contract.
                                // The tiers can only set the flag, never clear it.
                                XmlNode carePackCheck = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/Warranty/WarrantyComment");
                                if (carePackCheck != null && !carePackCheck.InnerText.ToLower().Contains("refurbish"))
                                    carePackFound = true;

                                if (!carePackFound)
                                {
                                    XmlNode rowHasCarePack = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/Contract[SvcProductType='HS']");
                                    XmlNode checkActiveContractEntitlement = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/ActiveContractEntitlement");
                                    if (checkActiveContractEntitlement != null && checkActiveContractEntitlement.InnerText.ToLower() == "true" && rowHasCarePack != null)
                                        carePackFound = true;

                                    if (!carePackFound)
                                    {
                                        XmlNode carePackEntitlement = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/Contract/HPCarePackSerialNumber");
                                        if (carePackEntitlement != null && rowHasCarePack != null)
                                            carePackFound = true;
                                    }
                                }
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("carePackFound = " + carePackFound.ToString(), DebugLog.IndentType.None);

                                XmlNode overallWarrantyEndDate = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OverallWarrantyEndDate");
                                // End and contract dates are optional; a missing node leaves the
                                // ref as it was passed in, which may be a value from the registry.
                                if (overallWarrantyEndDate != null)
                                    warrantyEndDateFromXml = GetDateFromESString(overallWarrantyEndDate.InnerText);

                                XmlNode overallContractEndDate = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OverallContractEndDate");
                                if (overallContractEndDate != null)
                                    contractEndDateFromXml = GetDateFromESString(overallContractEndDate.InnerText);

                                XmlNode shipToCountry = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OOS/ShipToCountry");
                                // Ship-to and ship-from codes are taken as written, without the
                                // two-character cut used on the registry path.
                                if (shipToCountry != null)
                                    ShipToCountryCode = shipToCountry.InnerText;

                                XmlNode shipFromCountry = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OOS/ShipFromCountry");
                                if (shipFromCountry != null)
                                    ShipFromCountryCode = shipFromCountry.InnerText;

                                XmlNode origProdDesc = xmlDoc.DocumentElement.SelectSingleNode("CombinedUnitEntitlement/OOS/Product/ProductDescription");
                                if (origProdDesc != null)
                                {
                                    ProductDescFromEntitlement = origProdDesc.InnerText;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in parseESXml: " + e.Message, DebugLog.IndentType.None);

            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting parseESXml", DebugLog.IndentType.Outdent);
        }

        /// <summary>
        /// Base years from the span between start and end: over 913 days gives 3, over 548 days
        /// gives 2, anything else 1. For example 730 days gives 2. WarrantyEndDate is read here
        /// after it is set from the new entitlement.
        /// </summary>
        private void SetBaseWarranty(DateTime warrantyStartDateFromXml)
        {
            //base warranty, 1 year base + 2 year bonus = 3 year
            long totalDayDiff = (WarrantyEndDate - warrantyStartDateFromXml).Days;

            //ConsumerPlus2
            if (totalDayDiff > 365 + 365 + 183)
                AssociatedProduct.BaseWarrantyPeriod = 3;
            //ConsumerPlus1
            else if (totalDayDiff > 365 + 183)
                AssociatedProduct.BaseWarrantyPeriod = 2;
            //ConsumerPlus0
            else
                AssociatedProduct.BaseWarrantyPeriod = 1;

            // The fallback paths in SetWarrantyDates do not change this flag; only a valid
            // entitlement without a care pack clears it here.
            AssociatedProduct.UsingAssumedBaseWarranty = false;
        }

        /// <summary>
        /// Expects the year at positions 0 to 3, the month at 5 and 6, and the day from position 8
        /// to the end, as in yyyy-MM-dd; the separators are not checked. Anything after the day
        /// digits makes the conversion fail, and a failure returns MinValue, which callers read as
        /// a missing date.
        /// </summary>
        public DateTime GetDateFromESString(string dateStr)
        {
            DateTime retDate = DateTime.MinValue;
            try
            {
                int year = Convert.ToInt32(dateStr.Substring(0, 4));
                int month = Convert.ToInt32(dateStr.Substring(5, 2));
                int day = Convert.ToInt32(dateStr.Substring(8));
                retDate = new DateTime(year, month, day);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetDateFromESString converting datetime for " + dateStr + " : " + e.Message, DebugLog.IndentType.None);
            }
            return retDate;
        }

        /// <summary>
        /// Resets every limit and stage, then sets the PW limits for PCs and post-warranty
        /// printers, capped by the EOS date, and the OOW limits for products that qualify for
        /// upgrade offers. SetWarrantyPeriodStates and IsPastEligibilityPeriod read these limits.
        /// </summary>
        public void SetReminderLimitsForCurrentCountry()
        {
            //We reset to 0 and set what is relevant for currently displayed offer

            EligibilityPeriodDaysAfterExpiryForPW = 0;
            LastReminderStartDayAfterExpiryForPW = 0;
            EligibilityPeriodDaysAfterExpiryForOOW = 0;
            LastReminderStartDayAfterExpiryForOOW = 0;
            EligibilityPeriodDaysAfterExpiryForSecondCP = 0;
            LastReminderStartDayAfterExpiryForSecondCP = 0;
            CurrentInWarrantyStatus = InWarrantyStatus.None;
            CurrentPostWarrantyStatus = PostWarrantyStatus.None;
            CurrentSecondCPtatus = SecondCPStatus.None;
            CurrentOOWStatus = OOWWStatus.None;

            if (AssociatedProduct.IsPCProduct || IsPrinterForPostWarranty())
            {
                //Printers are showing PW3 offers in the closed country list
                if (IsCountryForPostWarranty() || IsPrinterForPostWarranty())
                {
                        EligibilityPeriodDaysAfterExpiryForPW = 395;//365+30
                        LastReminderStartDayAfterExpiryForPW = 180;
                }

                //PW scenario: For each Serial Number:
                //1) If EOS - [Expiration Date] < 30 days, eligibility will be TOSD + 30 days (it means the EOS date is within the first 30 days past WED)

                int toShow;
                // toShow counts days from overallWarrantyEndDate to one month after the date one
                // year before EOS. If it is below the current PW limit, the limit becomes toShow
                // but at least 30, and the last reminder start is pulled to 30 days before it.
                // Example: toShow 100 gives limit 100 and start 70 instead of 180; toShow 20 gives
                // limit 30 and start 0.
                DateTime EOSDate = AssociatedProduct.EOSDate;
                EOSDate = EOSDate.AddYears(-1);
                toShow = (EOSDate.AddMonths(1) - overallWarrantyEndDate).Days;

                // With a starting limit of 0, only a negative toShow passes this check, and the
                // limit then becomes 30.
                if (toShow < EligibilityPeriodDaysAfterExpiryForPW)
                {
                    EligibilityPeriodDaysAfterExpiryForPW = ((toShow) > 30 ? toShow : 30);
                    if ((EligibilityPeriodDaysAfterExpiryForPW - 30) < LastReminderStartDayAfterExpiryForPW)
                        LastReminderStartDayAfterExpiryForPW = EligibilityPeriodDaysAfterExpiryForPW - 30;
                }
            }

            //OOW scenario: For each Serial Number:
            //1)If EOS - [Expiration Date] < 30 days, eligibility will be EOS + 30 days - okay
            //2)If EOS - [Expiration Date] > 30 days, eligibility will be EOS + 1 days
            //3)If EOS date is on or after today, eligibility will be EOS +11 days
            if (IsPrinterForHwUpgrade() || IsPCForUpgradeOffers())
            {
                // The OOW stage starts on the EOS day when EOS is more than a month after
                // overallWarrantyEndDate, otherwise on day 30. Example: EOS 90 days after the end
                // gives start 90, eligibility 485 and last reminder 240; EOS 20 days after gives
                // start 30, eligibility 425 and last reminder 180.
                OOWStartDay = (AssociatedProduct.EOSDate > overallWarrantyEndDate.AddMonths(1)) ?
                    (AssociatedProduct.EOSDate - overallWarrantyEndDate).Days : 30;

                EligibilityPeriodDaysAfterExpiryForOOW = OOWStartDay + (395);
                LastReminderStartDayAfterExpiryForOOW = OOWStartDay + (150);
            }


            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SetReminderLimitsForCurrentCountry: BaseWarrantyPeriod=" + AssociatedProduct.BaseWarrantyPeriod.ToString() + "; EligibilityPeriodDaysAfterExpiryForPW=" + EligibilityPeriodDaysAfterExpiryForPW.ToString() + "; LastReminderStartDayAfterExpiryForPW=" + LastReminderStartDayAfterExpiryForPW.ToString(), DebugLog.IndentType.None);
        }

        /// <summary>
        /// The classification that ESReplyState returns and that parseEntitlement compares between
        /// the partial and full serial replies.
        /// </summary>
        public enum ESErrorType { Success = 0, Recheck = 1, Severe = 2 }

        /// <summary>
        /// Values rise in the order the stages are reached, with None below all of them;
        /// SetWarrantyPeriodStates compares these values with &lt;, so their order matters.
        /// </summary>
        public enum InWarrantyStatus
        {
            None = -1,
            DayBefore2ndAfterBOD = 0,
            Day2AfterBOD = 1,
            Day12AfterBOD = 2,
            Day90BeforeED = 3,
            Day60BeforeED = 4,
            Day45BeforeED = 5
        }

        public enum OOWWStatus
        {
            None = 0,
            AfterEOS = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3
        }

        /// <summary>
        /// Only this stage enum has Day45BeforeED, which SetWarrantyPeriodStates sets together with
        /// the in-warranty value of the same name.
        /// </summary>
        public enum PostWarrantyStatus
        {
            None = 0,
            AfterExpiry = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3,
            Day45BeforeED = 4
        }

        public enum SecondCPStatus
        {
            None = 0,
            AfterExpiry = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3
        }

        /// <summary>
        /// No error IDs means Success. With Common.UseOSWSD, each comma-separated ID is checked in
        /// order, first against the severe list and then against the recheck list, and the first
        /// match decides; non-numeric and unlisted IDs are skipped, so a list of only unlisted IDs
        /// gives Success. Example: IDs 1,200 give Recheck, because 1 is reached before 200.
        /// </summary>
        public ESErrorType ESReplyState
        {
            get
            {
                if (ErrorIds == String.Empty)
                    return ESErrorType.Success;

                if (Common.UseOSWSD)
                {
                    int[] errCodes = new int[] { 200, 201, 301, 302, 305, 319, 401, 403, 404, 405, 452, 453, 454, 455, 457, 620, 621, 622, 623, 624, 625, 630, 631, 632, 633, 634, 635, 640, 641, 642, 643, 644, 645, 650, 651, 652, 653, 654, 655, 660, 661, 662, 663, 664, 665, 666, 670, 671, 672, 673, 682, 683 }; 

                    int[] recheckErrCodes = new int[] { -1, 1, 500, 501, 503, 504, 505 };
                    foreach (string code in ErrorIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        //Severe first pass
                        foreach (int errCode in errCodes)
                        {
                            if (Microsoft.VisualBasic.Information.IsNumeric(code) && Convert.ToInt32(code) == errCode)
                                return ESErrorType.Severe;
                        }

                        //Recheck first pass
                        foreach (int recheckErrCode in recheckErrCodes)
                        {
                            if (Microsoft.VisualBasic.Information.IsNumeric(code) && Convert.ToInt32(code) == recheckErrCode)
                                return ESErrorType.Recheck;
                        }
                    }

                    return ESErrorType.Success;

                }
                else
                {
                    // Without UseOSWSD the whole ErrorIds string is searched for substrings, the
                    // severe ones first; && binds tighter than ||, so 400 counts only when 402 is
                    // also present.
                    if (ErrorIds.Contains("416") || ErrorIds.Contains("418") || ErrorIds.Contains("214"))
                        return ESErrorType.Severe;
                    if (ErrorIds.Contains("8000") || ErrorIds.Contains("236") || ErrorIds.Contains("400") && ErrorIds.Contains("402"))
                        return ESErrorType.Recheck;

                    return ESErrorType.Success;
                }
            }
        }

        /// <summary>
        /// A default toDate (year 1) means now. TimeSpan.Days truncates toward zero, so any moment
        /// less than a day before the end gives 0, and the minute check turns that into -1 so the
        /// last day still counts as before expiry. Example: 12 hours before the end, Days is 0 and
        /// TotalMinutes is -720, so -1 is returned; 12 hours after the end gives 0.
        /// </summary>
        public int GetDaysFromExpiryDate(DateTime toDate = default(DateTime))
        {
            if (toDate.Year == 1)
                toDate = DateTime.Now;

            int daysPastEndDate = (toDate - overallWarrantyEndDate).Days;
            //fires on exact time
            //so we ensure that, at least on the last day we return -1 instead of 0
            if (daysPastEndDate == 0)
            {
                if ((toDate - overallWarrantyEndDate).TotalMinutes < 0)
                    daysPastEndDate = -1;
            }
            return daysPastEndDate;
        }
        /// <summary>
        /// Must run after the dates are set. It refreshes the limits, walks a ladder of days since
        /// the start and days past the end, then demotes offer types to status-only ones by country
        /// and product-line rules; GetUserChoices, IsFinalReminderPeriod and CampaignCode depend on
        /// the CurrentUIType and stage fields it leaves.
        /// </summary>
        public void SetWarrantyPeriodStates()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered SetWarrantyPeriodStates for " + AssociatedProduct.ToString(), DebugLog.IndentType.Indent);


            SetReminderLimitsForCurrentCountry();

            // Days since WarrantyStartDate, truncated; a MinValue start gives a very large count,
            // so the early stages are skipped.
            int daysAfterBOD = (DateTime.Now - WarrantyStartDate).Days;
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("daysAfterBOD=" + daysAfterBOD.ToString(), DebugLog.IndentType.None);


            int daysPastEndDate = GetDaysFromExpiryDate();
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("daysPastEndDate=" + daysPastEndDate.ToString(), DebugLog.IndentType.None);

            CurrentUIType = StatusType.InWarranty;
            // The start-date checks come first, so a product in its first 12 days gets an early
            // stage even if its end date has already passed.
            if (daysAfterBOD < DaysAfterBODFor1stReminder)
            {
                CurrentInWarrantyStatus = InWarrantyStatus.DayBefore2ndAfterBOD;
            }
            else if (daysAfterBOD < DaysAfterBODFor2ndReminder)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("days from BOD is between " + DaysAfterBODFor1stReminder.ToString() + " and " + DaysAfterBODFor2ndReminder.ToString(), DebugLog.IndentType.None);
                CurrentInWarrantyStatus = InWarrantyStatus.Day2AfterBOD;
            }
            else if (daysPastEndDate < -90)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("setting CurrentInWarrantyStatus to Day22AfterBOD", DebugLog.IndentType.None);
                CurrentInWarrantyStatus = InWarrantyStatus.Day12AfterBOD;
            }
            else if (daysPastEndDate < -60)
            {
                // Example: 70 days before the end, daysPastEndDate is -70, which fails < -90 and
                // passes < -60, giving Day90BeforeED.
                CurrentInWarrantyStatus = InWarrantyStatus.Day90BeforeED;
            }
            else if (daysPastEndDate < -45)
            {
                CurrentInWarrantyStatus = InWarrantyStatus.Day60BeforeED;
            }
            else
            {
                CurrentUIType = StatusType.PostWarranty;
                if (IsInwarrantyOnlyCountry() || IsPostwarrantyExcludedCountry())
                {
                    //With EMEA changes to suppress there was no place for this status only page to show in EMEA.
                    CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
                // Within the last 45 days before the end, both stage fields get Day45BeforeED and
                // the type is InWarrantyStatusOnly.
                if (daysPastEndDate < 0)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Between ED-45 and ED", DebugLog.IndentType.None);
                    CurrentInWarrantyStatus = InWarrantyStatus.Day45BeforeED;
                    CurrentPostWarrantyStatus = PostWarrantyStatus.Day45BeforeED;
                    CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
                else
                {
                    //##: Handling EMEA
                    if (IsPostwarrantyExcludedCountry())
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + EligibilityPeriodDaysAfterExpiryForPW + " days past expiry date",DebugLog.IndentType.None);
                        CurrentUIType = StatusType.PostWarrantyStatusOnly;
                    }
                    else
                    {
                        CurrentUIType = StatusType.PostWarranty;
                    }

                    // After the end date the stage follows the PW limits; with limits 395 and 180,
                    // day 100 gives AfterExpiry, day 200 AfterLastReminderDay and day 400
                    // AfterGracePeriod. An eligibility limit of 0 skips AfterLastReminderDay.
                    if (daysPastEndDate < LastReminderStartDayAfterExpiryForPW)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Between ED and ED+" + LastReminderStartDayAfterExpiryForPW.ToString(), DebugLog.IndentType.None);
                        CurrentPostWarrantyStatus = PostWarrantyStatus.AfterExpiry;
                    }
                    else if ((EligibilityPeriodDaysAfterExpiryForPW > 0) && (daysPastEndDate < (EligibilityPeriodDaysAfterExpiryForPW)))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Between ED+" + LastReminderStartDayAfterExpiryForPW.ToString() + " and ED+" + EligibilityPeriodDaysAfterExpiryForPW.ToString(), DebugLog.IndentType.None);
                        CurrentPostWarrantyStatus = PostWarrantyStatus.AfterLastReminderDay;
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + EligibilityPeriodDaysAfterExpiryForPW.ToString() + " days past expiry date", DebugLog.IndentType.None);
                        CurrentPostWarrantyStatus = PostWarrantyStatus.AfterGracePeriod;

                        // Past the PW window, the product moves to the OOW stages once today
                        // reaches the EOS date, and otherwise to SecondCPStatusOnly.
                        if (DateTime.Today >= AssociatedProduct.EOSDate)
                        {
                            CurrentUIType = StatusType.OutOfWarranty;
                            // Products without upgrade offers go straight to OOWStatusOnly; the
                            // others step through the OOW limits the same way as the PW ones and
                            // end in OOWStatusOnly.
                            if (IsProductInOOW())
                            {
                                if (daysPastEndDate < LastReminderStartDayAfterExpiryForOOW)
                                {
                                    CurrentOOWStatus = OOWWStatus.AfterEOS;
                                }
                                else if ((EligibilityPeriodDaysAfterExpiryForOOW > 0) && (daysPastEndDate < (EligibilityPeriodDaysAfterExpiryForOOW)))
                                {
                                    CurrentOOWStatus = OOWWStatus.AfterLastReminderDay;
                                }
                                else
                                {
                                    CurrentOOWStatus = OOWWStatus.AfterGracePeriod;
                                    CurrentUIType = StatusType.OOWStatusOnly;
                                }
                            }
                            else
                            {
                                CurrentOOWStatus = OOWWStatus.AfterGracePeriod;
                                CurrentUIType = StatusType.OOWStatusOnly;
                            }
                        }
                        else
                        {
                            CurrentSecondCPtatus = SecondCPStatus.AfterGracePeriod;
                            CurrentUIType = StatusType.SecondCPStatusOnly;
                        }
                    }
                }
            }

            //filter UIType as necessary
            if (carePackFound || !IsValidCountryForOffers() ||
                ((!AssociatedProduct.IsPCProduct && !IsCountryForR6()) ||
                !IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode)))
            {
                // A care pack, a country without offers, a non-PC outside the R6 countries or an
                // ineligible product line turns InWarranty into InWarrantyStatusOnly and
                // PostWarranty into PostWarrantyStatusOnly; other types are left as they are.
                if (CurrentUIType == StatusType.InWarranty || CurrentUIType == StatusType.PostWarranty)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Setting status only type", DebugLog.IndentType.None);
                    CurrentUIType = (CurrentUIType == StatusType.InWarranty) ? StatusType.InWarrantyStatusOnly : StatusType.PostWarrantyStatusOnly;
                }
            }
            else if (CurrentUIType == StatusType.InWarranty)
            {
                //Swap status only here
                if (IsInwarrantyExcludedCountry())
                {
                    // Otherwise an InWarranty type becomes status-only in in-warranty-excluded
                    // cases, and in BR before the Day45BeforeED stage.
                    CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
                else if (CurrentInWarrantyStatus < InWarrantyStatus.Day45BeforeED && IsPostWarrantyOnlyCountry())
                {
                    CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting SetWarrantyPeriodStates with CurrentUIType=" + CurrentUIType.ToString(), DebugLog.IndentType.Outdent);
        }

        /// <summary>
        /// True in the last reminder stretch: a PW, SecondCP or OOW stage at AfterLastReminderDay;
        /// an OOW-stage product whose discount expires within 30 days, where an already expired
        /// discount also counts because the difference is negative; or InWarranty at Day60BeforeED.
        /// Example: a discount ending 10 days from today gives 10 &lt; 30, so true.
        /// </summary>
        public bool IsFinalReminderPeriod()
        {
            if (CurrentUIType == StatusType.PostWarranty || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW())
            {
                if (IsProductInOOW() && IsForDynamicDiscount())
                {
                    if (AssociatedProduct.DiscountExpiryDate.Year > 1)
                    {
                        if ((AssociatedProduct.DiscountExpiryDate - DateTime.Today).TotalDays < 30)
                            return true;
                    }
                }
                if (CurrentPostWarrantyStatus == PostWarrantyStatus.AfterLastReminderDay || CurrentOOWStatus == OOWWStatus.AfterLastReminderDay ||
                    CurrentSecondCPtatus == SecondCPStatus.AfterLastReminderDay)
                    return true;
            }
            if (CurrentUIType == StatusType.InWarranty && CurrentInWarrantyStatus == InWarrantyStatus.Day60BeforeED)
                return true;
            return false;
        }

        /// <summary>
        /// Explicit numeric values for each choice that GetUserChoices can return.
        /// </summary>
        public enum UserOptions
        {
            UpgradeOrExtend = 1,
            RemindMeIn10 = 2,
            RemindMeCloserToED = 3,
            RemindMe90BeforeED = 4,
            RemindMeAfterED = 5,
            NoThanksDontRemindMe = 6,
            RemindMeIn30 = 7,
            NoThanksDontRemindMeAtAll = 8,
            INoLongerUseThisPrinter = 9
        }

        /// <summary>
        /// Returns null, not an empty list, for InWarrantyStatusOnly and for PostWarranty past its
        /// grace period, so callers must check for null. Otherwise it builds the in-warranty or
        /// PW/OOW choices; NoThanksDontRemindMe is always added on the reminder screen, and
        /// elsewhere only when some other choice exists.
        /// </summary>
        public List<UserOptions> GetUserChoices(bool forReminderScreen)
        {
            if (CurrentUIType == StatusType.InWarrantyStatusOnly || (CurrentUIType == StatusType.PostWarranty && CurrentPostWarrantyStatus == PostWarrantyStatus.AfterGracePeriod))
                return null;

            List<UserOptions> userChoices = new List<UserOptions>();

            //Inwarranty options
            if (CurrentUIType == StatusType.InWarranty)
            {
                if (!IsPhoneOfferOnly())
                {
                    if (forReminderScreen)
                        userChoices.Add(UserOptions.UpgradeOrExtend);
                }
                // The two earliest stages offer a 10-day reminder, Day12AfterBOD a reminder 90
                // days before the end, and Day90BeforeED a reminder in 30 days; Day60BeforeED adds
                // none.
                if (CurrentInWarrantyStatus == InWarrantyStatus.Day2AfterBOD || CurrentInWarrantyStatus == InWarrantyStatus.DayBefore2ndAfterBOD)
                    userChoices.Add(UserOptions.RemindMeIn10);
                if (CurrentInWarrantyStatus == InWarrantyStatus.Day12AfterBOD)
                    userChoices.Add(UserOptions.RemindMe90BeforeED);
                else if (CurrentInWarrantyStatus == InWarrantyStatus.Day90BeforeED)
                    userChoices.Add(UserOptions.RemindMeIn30);
            }
                //PW ones
            else if ((CurrentUIType == StatusType.PostWarranty || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW()))
            {
                // In this branch OnlineLinkForOOW can bring back UpgradeOrExtend even when the
                // offer is phone-only.
                if (!IsPhoneOfferOnly() || OnlineLinkForOOW())
                {
                    if (forReminderScreen)
                        userChoices.Add(UserOptions.UpgradeOrExtend);
                }

                //Remind after ED
                if (IsCountryForPostWarranty())
                {
                    if (CurrentPostWarrantyStatus == PostWarrantyStatus.AfterExpiry)
                    {
                        userChoices.Add(UserOptions.RemindMeIn30);
                    }
                }
                //Remind after EOS
                if (CurrentUIType == StatusType.OutOfWarranty)
                {
                    if (CurrentOOWStatus == OOWWStatus.AfterEOS)
                        userChoices.Add(UserOptions.RemindMeIn30);
                }

                // If any printerIW screen and not 2yMD or OOW
                if (IsPrinterForPostWarranty() && !IsProductInOOW())
                    userChoices.Add(UserOptions.INoLongerUseThisPrinter);
            }

            if (forReminderScreen)
                userChoices.Add(UserOptions.NoThanksDontRemindMe);
            else if (userChoices.Count > 0)
                userChoices.Add(UserOptions.NoThanksDontRemindMe);

            // When the only choices are the printer one and NoThanksDontRemindMe, they are swapped
            // so NoThanksDontRemindMe comes first. Example: a post-warranty printer at
            // AfterLastReminderDay that is not an APJ printer, off the reminder screen, gets
            // INoLongerUseThisPrinter and then NoThanksDontRemindMe, and this reorders them.
            if (userChoices.Count == 2 && userChoices[0] == UserOptions.INoLongerUseThisPrinter && userChoices[1] == UserOptions.NoThanksDontRemindMe)
            {
                userChoices.Clear();
                userChoices.Add(UserOptions.NoThanksDontRemindMe);
                userChoices.Add(UserOptions.INoLongerUseThisPrinter);
            }

            return userChoices;
        }

        public bool WithinDiscountPeriod()
        {
            // No discount expiry date (year 1) counts as within the period. DateTime.Today is
            // midnight of the current date, so an expiry set later on the same day still
            // qualifies.
            if (AssociatedProduct.DiscountExpiryDate.Year == 1 || DateTime.Today <= AssociatedProduct.DiscountExpiryDate)
                return true;
            return false;
        }
        /// <summary>
        /// False when there is no end date or the end has not been reached. From day 0 on,
        /// upgrade-offer products use the OOW limit and others the PW limit, and reaching the limit
        /// counts as past; a limit still at 0 makes every day from expiry onward past. Example: a
        /// PW limit of 395 gives false on day 394 and true on day 395.
        /// </summary>
        public bool IsPastEligibilityPeriod()
        {
            if (overallWarrantyEndDate.Year == 1)
                return false;

            int daysPastEndDate = GetDaysFromExpiryDate();

            if (daysPastEndDate >= 0)
            {
                if (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade())
                    return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForOOW);

                if (IsPrinterFor2ndCP())
                    return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForSecondCP);

                return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForPW);
            }
            return false;
        }
    }
}
