/*
 * Models one tracked product for warranty and offer handling, keeping its state in a per-product
 * registry key and mirroring that state in fields. PopulateFromRegistry loads the fields from
 * ProductRegistryKey. Most property setters write each change straight back, and many delete the
 * value when it is set to an empty string, zero or DateTime.MinValue.
 * InitWarrantyAndProductDetails drives the online flow: it validates the serial, which also
 * derives MFGDate, and creates the warrantyInfo. It then decides eligibility and refreshes product
 * dates, carepack offer data, name identifiers and the product image through ProductQuery.
 * BornOnDate picks a start date from a stored WSD value, service-id or serial decoding, or the
 * manufacturing date; the simulation members overwrite warranty dates, and ResetProduct,
 * ClearCLMCache, ResetWSD and RemoveTasks undo the cached state.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Resources.Controls;
using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// ComputerProduct is the subclass treated as a PC; every other subclass counts as an attached
    /// product. Subclasses supply AssumedBaseWarrantyPeriod. ProductRegistryKey must be assigned
    /// before PopulateFromRegistry or most setters are used, because those setters write through it
    /// without a null check.
    /// </summary>
    public abstract class GenericProductBase
    {
        #region Constructor

        /// <summary>
        /// Makes sure Common's registry paths exist before any product reads or writes registry
        /// state. SetRegKeyPaths runs only while WarrantyCheckerRegKeyPath is still null, so later
        /// products reuse the paths set by the first one.
        /// </summary>
        public GenericProductBase()
        {
            if (Common.WarrantyCheckerRegKeyPath == null)
            {
                Common.SetRegKeyPaths(false, string.Empty, false);
            }
        }

        #endregion Constructor
        #region Fields/Properties

        /// <summary>
        /// Per-product registry key behind nearly every property below. Values are written as text
        /// unless a setter passes an int, a byte array or an explicit RegistryValueKind.
        /// </summary>
        protected RegistryKey ProductRegistryKey;
        private bool m_IsValidSerial;
        /// <summary>
        /// 0 means eligible; 1 to 10 are the reasons spelled out by IneligibilityReason.
        /// IsValidSerial and IsEligbleForOffers set it, and IsEligbleForOffers first resets it to
        /// 0.
        /// </summary>
        private int m_IneligibilityCode;
        private bool m_IsIneligibilityCodePosted;
        private bool m_CountryCodePosted;
        /// <summary>
        /// Year 1 (DateTime.MinValue) means unknown. IsValidSerial fills it from the serial, and
        /// BornOnDate adds 90 days to it when no better date exists.
        /// </summary>
        protected DateTime m_MFGDate;
        protected string m_ProductNumber;
        /// <summary>
        /// The first serial assigned while ProductRegistryKey was set. RemoveBackupTask uses it to
        /// remove a backup task registered under that serial after SerialNumber has changed.
        /// </summary>
        private string m_OriginalSerial;
        protected string m_SerialNumber;
        protected string m_ProductName;
        protected string m_ProductLineCode;
        protected string m_ProductLineGroup;
        protected string m_ProducNametOID;
        private string m_ProductSeriesOID;
        protected string m_SupportNameOID;
        protected int m_HardwareFamilyCode;
        protected DateTime m_LiveDate;
        protected DateTime m_ObsoleteDate;
        protected DateTime m_EOSDate;
        protected DateTime m_ProductCheckDate;
        private bool m_IsObsolete;
        private int m_BaseWarrantyPeriod;
        /// <summary>
        /// True when PopulateFromRegistry found no stored base warranty and fell back to
        /// AssumedBaseWarrantyPeriod; a successful product lookup clears it. While it is true,
        /// IsEligbleForOffers skips the past-eligibility-period check.
        /// </summary>
        public bool UsingAssumedBaseWarranty;
        protected string m_ProductImageFile;
        private string m_CarepackLink;
        private bool m_Video;
        private string m_OfferTitle;
        private string m_EOLPromo;
        private string m_CTAText;
        private string m_DiscountText;
        protected DateTime m_DiscountExpiryDate;
        private int m_CoverageYears;
        protected DateTime m_CarepackCheckDate;
        protected DateTime m_CarepackPostponeDate;
        /// <summary>
        /// Defaults to true to match the CarepackEnabled setter, which stores only false and
        /// deletes the value for true, and PopulateFromRegistry's default of True.
        /// </summary>
        protected bool m_CarepackEnabled = true;
        private int m_CarepackCategoryIndex;
        private int m_Throttle;
        private int m_ThrottlePeriod;
        protected bool m_IsTerminated;
        private int m_TerminationCode;
        protected string m_TerminationReason;
        private string m_TerminationDate;
        private string m_PostponeDate;
        private int m_TempPostponeCode;
        private int m_PostponeCode;
        protected bool m_IsFinalReminder;
        protected string m_CurrentScheduledTask;
        protected string m_PostponeReason;
        protected int m_ReminderCount;
        protected int m_ESCount;
        protected int m_RecheckCount;
        protected int m_HPSAPostponeCount;
        private int m_LastCampaign;
        protected int m_LastDialog;
        private DateTime m_LastDialogDate;
        private string m_LastDialogVersion;
        protected bool m_IsUserScheduledReminder;
        private string m_ResurrectionCode;
        private int m_LastPostedResurrectionCode;
        /// <summary>
        /// Null until InitWarrantyAndProductDetails sees a valid serial. It is dropped again when a
        /// printer serial fails revalidation or ResetProduct runs, so callers test Warranty for
        /// null.
        /// </summary>
        protected warrantyInfo m_warrantyInfo;
        private bool m_IsRemoveInHPSA;
        /// <summary>
        /// Simulation values are kept as strings. The date-valued ones go through DateTime.Parse
        /// when applied, so they must be text the current culture can parse.
        /// </summary>
        private string m_SimulatedBOD;
        private string m_SimulatedWSD;
        private string m_SimulatedWED;
        private string m_SimulatedEOSDate;
        private string m_SimulatedDiscountText;
        private string m_SimulatedDiscountExpiryDate;
        private bool m_SimulateCarePack;
        private int m_SimulateUIType;
        private int m_SimulateBwPeriod;
        /// <summary>
        /// Fallback base warranty period used when the registry holds none or holds 0.
        /// PopulateFromRegistry copies it into m_BaseWarrantyPeriod and sets
        /// UsingAssumedBaseWarranty.
        /// </summary>
        public abstract int AssumedBaseWarrantyPeriod { get; }

        public bool IsPCProduct
        {
            // This is a type test, not a product-line test: a ComputerProduct is a PC whatever its
            // ProductLineGroup. IsAttachedProduct is its exact negation.
            get { return (this is ComputerProduct); }
        }

        /// <summary>
        /// The group properties below compare m_ProductLineGroup with fixed three-letter codes. NPC
        /// and CPC are consumer, BNB and BPC are commercial, NPC and BNB are notebooks, and CPC and
        /// BPC are desktops. An empty or unrecognised group makes each of them false.
        /// </summary>
        public bool IsConsumerPC
        {
            get { return m_ProductLineGroup == "NPC" || m_ProductLineGroup == "CPC"; }
        }

        public bool IsCommercialPC
        {
            get { return m_ProductLineGroup == "BNB" || m_ProductLineGroup == "BPC"; }
        }

        public bool IsNotebook
        {
            get { return m_ProductLineGroup == "NPC" || m_ProductLineGroup == "BNB"; }
        }

        public bool IsDesktop
        {
            get { return m_ProductLineGroup == "CPC" || m_ProductLineGroup == "BPC"; }
        }

        public bool IsConsumerNotebook
        {
            get { return m_ProductLineGroup == "NPC"; }
        }

        public bool IsConsumerDesktop
        {
            get { return m_ProductLineGroup == "CPC"; }
        }

        public bool IsCommercialNotebook
        {
            get { return m_ProductLineGroup == "BNB"; }
        }

        public bool IsCommercialDesktop
        {
            get { return m_ProductLineGroup == "BPC"; }
        }

        public bool IsPrinter
        {
            get { return m_ProductLineGroup == "PRN"; }
        }

        /// <summary>
        /// Needs both the PRN group and a ProductLineCode that ProductLines.IsConsumerPrinter
        /// rejects. Any PRN product whose line code is not listed as consumer therefore counts as
        /// commercial.
        /// </summary>
        public bool IsCommercialPrinter
        {
            get { return m_ProductLineGroup == "PRN" && !ProductLines.IsConsumerPrinter(ProductLineCode); }
        }

        public bool IsMonitor
        {
            get { return m_ProductLineGroup == "MON"; }
        }

        public bool IsAttachedProduct
        {
            get { return !(this is ComputerProduct); }
        }

        /// <summary>
        /// Builds the born-on date in stages, with Year 1 meaning not found so far. It first reads
        /// WSD from Common.HPSFWarrantyRegKey: the key itself for PCs, or the subkey named by the
        /// serial for attached products. A WSD that warrantyInfo.IsValidWSDStr accepts is read as
        /// characters 0-3 for the year, 4-5 for the month and the rest for the day.
        /// </summary>
        public DateTime BornOnDate
        {
            get
            {
                DateTime bodDate = DateTime.MinValue;

                if (Common.HPSFWarrantyRegKey != null)
                {
                    RegistryKey hpsfRegKey = IsPCProduct ? Common.HPSFWarrantyRegKey : Common.HPSFWarrantyRegKey.OpenSubKey(m_SerialNumber);
                    if (hpsfRegKey != null)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Getting wsd from registry");
                        string wsdStr = (string)hpsfRegKey.GetValue("WSD", string.Empty);
                        if (warrantyInfo.IsValidWSDStr(wsdStr))
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("wsd date is valid");
                            bodDate = new DateTime(Convert.ToInt32(wsdStr.Substring(0, 4)), Convert.ToInt32(wsdStr.Substring(4, 2)), Convert.ToInt32(wsdStr.Substring(6)));
                        }
                    }
                }
                // No usable registry date. PCs decode one from the service id or serial, and other
                // products take MFGDate plus 90 days. An attached product with no MFGDate returns
                // MinValue.
                if (bodDate.Year == 1)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("wsd is not available in HPSF or invalid, getting it from MFG date");
                    if (IsPCProduct)
                    {
                        bodDate = ((ComputerProduct)this).GetBODFromServiceIdOrSerialDecode(false);
                    }
                    else if (m_MFGDate.Year != 1)
                    {
                        bodDate = m_MFGDate.AddDays(90);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("HPSF BOD is " + bodDate.ToString());
                    // A registry date alone is not trusted for desktops. A service-id date
                    // replaces it when one is available; otherwise it is compared with the
                    // manufacturing date below.
                    if (IsDesktop)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BOD from HPSF is " + bodDate.ToString() + "; For desktop, attempting to get BOD from service id");
                        DateTime desktopBOD = ((ComputerProduct)this).GetBODFromServiceIdOrSerialDecode(true);
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("desktopBOD from service id: " + desktopBOD.ToString());
                        if (desktopBOD.Year == 1)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Service id is not available");
                            if (m_MFGDate.Year != 1)
                            {
                                DateTime mfgBOD = m_MFGDate.AddDays(90);
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("mfgBOD is " + mfgBOD.ToString() + " Checking HPSF BOD is 6 months or later than mfgBOD");
                                // Example: an MFGDate of 1 January gives an mfgBOD of 1 April and
                                // a threshold of 1 October. A registry date in November is
                                // replaced by 1 April, while one in September is kept. Without an
                                // MFGDate the registry date stands.
                                if (bodDate > mfgBOD.AddMonths(6))
                                {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("HPSF BOD was possibly reset, so using MFG BOD instead");
                                    bodDate = mfgBOD;
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using service id based BOD for desktops: " + desktopBOD.ToString());
                            bodDate = desktopBOD;
                        }
                    }
                }
                return bodDate;
            }
        }
        #endregion Fields/Properties

        #region Public Methods

        /// <summary>
        /// Validates the serial and, as a side effect, sets MFGDate (persisted) from date
        /// characters inside it. On failure it sets m_IneligibilityCode to 1 (length outside
        /// 10-14), 2 (non-alphanumeric, or any exception such as a null serial) or 3 (product line
        /// not eligible). Other failures return false and leave the code untouched for the caller.
        /// </summary>
        public bool IsValidSerial()
        {
            try
            {
                if (m_SerialNumber.Length >= 10 && m_SerialNumber.Length <= 14)
                {
                    if (Common.IsAlphaNumeric(m_SerialNumber))
                    {
                        // PCs and monitors pass only with a 10-character serial that has a digit
                        // at index 3 and a week number at indexes 4-5. Serials of 11 to 14
                        // characters for these products fall through to false.
                        if (IsPCProduct || ProductLineGroup == "MON")
                        {
                            if (m_SerialNumber.Length == 10 && Information.IsNumeric(m_SerialNumber.Substring(3, 1)))
                            {
                                // Index 3 holds a single year digit, which GetYear turns into a
                                // full year.
                                int year = GetYear(m_SerialNumber.Substring(3, 1));
                                if (Information.IsNumeric(m_SerialNumber.Substring(4, 2)))
                                {
                                    int weeks = Convert.ToInt32(m_SerialNumber.Substring(4, 2));
                                    // Weeks above 52 are rejected; 00 is accepted and gives 1
                                    // January.
                                    if (weeks <= 52)
                                    {
                                        // An existing MFGDate is kept, so the serial is decoded
                                        // only while the date is unknown, for example after
                                        // ResetProduct clears it.
                                        if (m_MFGDate.Year == 1)
                                        {
                                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("PC/Mon MFGDate: year=" + year.ToString() + " weeks=" + weeks.ToString());
                                            try
                                            {
                                                // Example: the serial ABC5120XYZ has year digit 5
                                                // and week 12. MFGDate becomes 1 January of
                                                // GetYear("5") plus 84 days.
                                                MFGDate = new DateTime(year, 1, 1).AddDays(weeks * 7);
                                                return true;
                                            }
                                            catch (Exception ex)
                                            {
                                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception calculating MFG date: " + ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (string.IsNullOrEmpty(m_ProductLineCode))
                        {
                            // Attached products without a known product line are accepted without
                            // any date decoding, and MFGDate stays as it was.
                            return true;
                        }
                        else if (warrantyInfo.IsProductLineEligible(m_ProductLineCode, HardwareFamilyCode))
                        {
                            // Product lines flagged NoYMD carry no date in the serial. They pass
                            // without setting MFGDate.
                            if (warrantyInfo.IsConsumerPrinterNoYMD(m_ProductLineCode) || warrantyInfo.IsCommercialPrinterNoYMD(m_ProductLineCode))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("NoYMD pl : " + m_ProductLineCode);
                                return true;
                            }
                            else
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("YMD pl : " + m_ProductLineCode);
                                // ymd
                                int yearOffset = 2; // position of "Y" in YMD
                                if (ProductLineCode == "2Q" || ProductLineCode == "K5")
                                {
                                    yearOffset = 4;
                                }
                                else if (ProductLines.IsCommercialPrinter(ProductLineCode))
                                {
                                    yearOffset = 4;
                                }

                                string YChar = m_SerialNumber.Substring(yearOffset, 1).ToLowerInvariant();
                                string MChar = m_SerialNumber.Substring(yearOffset + 1, 1).ToLowerInvariant();
                                string DChar = m_SerialNumber.Substring(yearOffset + 2, 1).ToLowerInvariant();

                                bool validY = false;
                                bool validM = false;
                                // Year letters for the index-4 layout. A letter's position in this
                                // list is added to 2010, so b gives 2010, c gives 2011 and y gives
                                // 2029; a, e, i, o, u and z are not in the list.
                                List<string> specialYChars = new List<string>(new[] { "b", "c", "d", "f", "g", "h", "j", "k", "l", "m", "n", "p", "q", "r", "s", "t", "v", "w", "x", "y" });
                                // Index-2 layout: the year must be a digit, and the month a digit
                                // or a, b or c.
                                if (yearOffset == 2 )
                                {
                                    if (Information.IsNumeric(YChar))
                                    {
                                        validY = true;
                                    }

                                    if (Information.IsNumeric(MChar) || MChar == "a" || MChar == "b" || MChar == "c")
                                    {
                                        validM = true;
                                    }

                                }
                                else
                                {
                                    // Index-4 layout: the year is a digit or a listed letter, and
                                    // the month is a digit other than 0 or one of b, c or d. &&
                                    // binds tighter than ||, so the digit test and the non-zero
                                    // test apply together.
                                    if (Information.IsNumeric(YChar) || specialYChars.Contains(YChar))
                                    {
                                        validY = true;
                                    }

                                    if (Information.IsNumeric(MChar) && MChar != "0" || MChar == "b" || MChar == "c" || MChar == "d")
                                    {
                                        validM = true;
                                    }
                                }

                                int year = 0;
                                int month = 0;
                                int day = 0;

                                // If either character is invalid, this block is skipped and the
                                // method ends with false without setting an ineligibility code.
                                if (validY && validM)
                                {
                                    if (yearOffset == 2)
                                    {
                                        // Index-2 years go through the same ten-year window as PC
                                        // serials.
                                        year = GetYear(YChar);
                                        // computes to 10, 11 or 12 for 'a', 'b' and 'c', else 0 through 9
                                        month = Information.IsNumeric(MChar) ? Convert.ToInt32(MChar) : MChar == "a" ? 10 : MChar == "b" ? 11 : 12 ;
                                        //Issue if month was 0
                                        if (month == 0) month = 10;
                                    }
                                    else
                                    {
                                        // Index-4 years: a digit d gives 2000 + d, so 7 gives
                                        // 2007. A listed letter gives 2010 plus its list index, so
                                        // c gives 2011.
                                        if (Information.IsNumeric(YChar)) year = 2000 + Convert.ToInt32(YChar);
                                        else if (specialYChars.Contains(YChar)) year = 2010 + specialYChars.IndexOf(YChar);

                                        // Month letters count from b: b is 10, c is 11 and d is
                                        // 12. Digits 1 to 9 are used as they are.
                                        month = Information.IsNumeric(MChar) ? Convert.ToInt32(MChar) : 10 + Strings.Asc(MChar) - Strings.Asc("b");
                                    }
                                    // A day digit d becomes d + 1, so 0 is day 1 and 9 is day 10.
                                    // A letter becomes 11 plus its distance from b, so b is 11, c
                                    // is 12 and z is 35.
                                    day = Information.IsNumeric(DChar) ? Convert.ToInt32(DChar) + 1 : 11 + Strings.Asc(DChar) - Strings.Asc("b");
                                    if (day <= 0) day = 1;
                                    // The day is clamped to 1..28 so that every month accepts it;
                                    // z's 35 becomes 28.
                                    if (day > 28) day = 28;

                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("printer MFGDate: year=" + year.ToString() + " month=" + month.ToString() + " day=" + day.ToString());
                                    try
                                    {
                                        // A date that DateTime cannot build is only logged, and
                                        // MFGDate keeps its previous value.
                                        MFGDate = new DateTime(year, month, day);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception calculating MFG date: " + ex.Message);
                                    }
                                    // Succeeds whenever MFGDate holds a known date. After a failed
                                    // construction, that is whatever value it already had.
                                    return !(m_MFGDate.Year == 1);
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("PL not eligible: " + m_ProductLineCode);
                            m_IneligibilityCode = 3;
                        }
                    }
                    else
                    {
                        m_IneligibilityCode = 2;
                    }
                }
                else
                {
                    m_IneligibilityCode = 1;

                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception validating serial number: " + ex.Message + "\r\n");
                // Any exception, including one caused by a null serial, is reported as code 2.
                m_IneligibilityCode = 2;
            }
            // Every failed path ends here. Callers tell the reasons apart through
            // m_IneligibilityCode, where a remaining 0 means a date could not be decoded.
            return false;
        }

        /// <summary>
        /// Accepts 5 to 8 alphanumeric characters. PopulateFromRegistry has already cut any '#'
        /// suffix, so AB123A#XYZ arrives as AB123A and passes.
        /// </summary>
        public bool IsValidProductNumber()
        {
            if (string.IsNullOrEmpty(m_ProductNumber)) return false;
            if (m_ProductNumber.Length < 5 || m_ProductNumber.Length > 8) return false;
            if (!Common.IsAlphaNumeric(m_ProductNumber)) return false;
            return true;
        }

        /// <summary>
        /// Runs the checks in a fixed order and keeps the code of the first failure. Each later
        /// check runs only while the code is still 0, so the order decides which reason is
        /// reported. It also refreshes m_IsValidSerial and, through IsValidSerial, may set MFGDate.
        /// </summary>
        public bool IsEligbleForOffers()
        {
            m_IneligibilityCode = 0;

            // Invalid Serial/Product
            m_IsValidSerial = IsValidSerial();
            // IsValidSerial can fail without setting a code, for example on an undecodable date.
            // That case is reported as 6, Invalid serial number.
            if (!m_IsValidSerial && m_IneligibilityCode == 0) m_IneligibilityCode = 6;

            // Invalid Serial
            if (m_IneligibilityCode == 0)
            {
                // Example: the serial 0000123456 passes the length, alphanumeric and week checks
                // in IsValidSerial but is rejected here with code 4.
                if (m_SerialNumber.StartsWith("0000") || m_SerialNumber.StartsWith("XXXX"))
                {
                    m_IneligibilityCode = 4;
                }
            }

            if (m_IneligibilityCode == 0 && !IsValidProductNumber()) m_IneligibilityCode = 10;

            // Obsolete product
            if (m_IneligibilityCode == 0 && m_IsObsolete) m_IneligibilityCode = 5;

            // No warranty available for the product
            if (m_IneligibilityCode == 0)
            {
                // A missing warrantyInfo is reported with code 6, the same code as an invalid
                // serial.
                if (Warranty == null)
                {
                    m_IneligibilityCode = 6; // to trigger poster
                }
                else if (!UsingAssumedBaseWarranty && Warranty.IsPastEligibilityPeriod())
                {
                    // The past-eligibility check applies only when the base warranty came from a
                    // lookup or the registry, not from the assumed default.
                    m_IneligibilityCode = 7;
                }
            }

            // Carepack link not found for the PC in OOW
            if (m_IneligibilityCode == 0 && !Common.IsSimulatedForSampleUI && IsCarepackNotFound)
            {
                // A NotFound carepack link (see IsCarepackNotFound) is tolerated only when the
                // warranty qualifies for PC upgrade offers. Sample-UI simulation skips this check
                // entirely.
                if (Warranty == null || !Warranty.IsPCForUpgradeOffers())
                {
                    m_IneligibilityCode = 8;
                }
            }

            // attached product but not supported country
            if (m_IneligibilityCode == 0 && IsAttachedProduct && !warrantyInfo.IsCountryForR6())
            {
                // The country check applies only to attached products; PCs are not limited by
                // IsCountryForR6.
                m_IneligibilityCode = 9;
            }

            // Repeats the product line check for every product that has a line code. This covers
            // PCs and monitors, because IsValidSerial checks line eligibility only for other
            // products.
            if (m_IneligibilityCode == 0 && !string.IsNullOrEmpty(m_ProductLineCode) && !warrantyInfo.IsProductLineEligible(m_ProductLineCode, HardwareFamilyCode))
            {
                m_IneligibilityCode = 3;
            }

            return m_IneligibilityCode == 0;
        }

        public int IneligibilityCode
        {
            get { return m_IneligibilityCode; }
            set { m_IneligibilityCode = value; }
        }

        /// <summary>
        /// Gives the text for codes 1 to 10 in the sense IsValidSerial and IsEligbleForOffers
        /// assign them. Code 0 and any other value give Unknown.
        /// </summary>
        public string IneligibilityReason
        {
            get
            {
                switch (m_IneligibilityCode)
                {
                    case 1:
                        return "Serial number length not within valid range of 10 to 14: actual length=" + m_SerialNumber.Length;
                    case 2:
                        return "Serial number contains non-alphanumeric characters: '" + m_SerialNumber + "'";
                    case 3:
                        return "Product line not eligible: " + m_ProductLineCode;
                    case 4:
                        return "Serial number starts with 0000/xxxx: " + m_SerialNumber;
                    case 5:
                        return "Product Obsolete (not found in crest)";
                    case 6:
                        return "Invalid serial number";
                    case 7:
                        return "Product past eligibility period";
                    case 8:
                        return "Carepack link not assigned";
                    case 9:
                        return "Country not eligible: " + SystemInfo.CountryCode;
                    case 10:
                        return "Product number is empty or invalid";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Stored as True/False text so that PopulateFromRegistry can read it back with
        /// Convert.ToBoolean; CountryCodePosted uses the same format.
        /// </summary>
        public bool IsIneligibilityCodePosted
        {
            get { return m_IsIneligibilityCodePosted; }
            set
            {
                m_IsIneligibilityCodePosted = value;
                ProductRegistryKey.SetValue("IsIneligibilityCodePosted", value.ToString());
            }
        }

        public bool CountryCodePosted
        {
            get { return m_CountryCodePosted; }
            set
            {
                m_CountryCodePosted = value;
                ProductRegistryKey.SetValue("CountryCodePosted", value.ToString());
            }
        }

        /// <summary>
        /// Turns a single year digit into a full year within a ten-year window. Today.Year - 2000
        /// is reduced by 10 once if it is above 10. Digits up to that limit map into the 2010s,
        /// larger digits into the 2000s. Example: with Today.Year - 2000 equal to 17, the limit is
        /// 7, so 5 gives 2015 and 8 gives 2008. A non-digit makes Convert.ToInt32 throw, which
        /// IsValidSerial catches.
        /// </summary>
        private int GetYear(string YChar)
        {
            int year = 0;
            year = Convert.ToInt32(YChar);
            int currentYear = DateTime.Today.Year - 2000;
            if (currentYear > 10) currentYear -= 10;

            if (year <= currentYear)
            {
                year += 2010;
            }
            else
            {
                year += 2000;
            }

            return year;
        }

        /// <summary>
        /// Persisted as a culture-formatted short date string, which GetDateValueFromRegistry
        /// parses back with Convert.ToDateTime.
        /// </summary>
        public DateTime MFGDate
        {
            get { return m_MFGDate; }
            set
            {
                m_MFGDate = value;
                if (m_MFGDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("MFGDate", false);

                }
                ProductRegistryKey.SetValue("MFGDate", m_MFGDate.ToShortDateString());
            }
        }

        /// <summary>
        /// Accessor for product number
        /// </summary>
        public string ProductNumber
        {
            get { return m_ProductNumber; }
            set
            {
                m_ProductNumber = value;
                ProductRegistryKey.SetValue("ProductNumber", m_ProductNumber);
            }
        }

        /// <summary>
        /// Accessor for 11 char serial number that is used for BoD calculations.
        /// 
        /// </summary>
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set
            {

                // Only the first value assigned while ProductRegistryKey exists is recorded as
                // m_OriginalSerial. A later, different value, such as a longer serial, is logged
                // but does not replace it. Assignments made before the key is set are not recorded
                // at all.
                if (ProductRegistryKey != null)
                {
                    // save original serial number found on the product.  We will need to clear registry entries etc using original serial number
                    if (m_SerialNumber == null)
                    {
                        m_OriginalSerial = value;
                    }
                    else if (m_SerialNumber != value)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Use long serial number from " + m_SerialNumber + " to " + value);
                    }
                }

                m_SerialNumber = value;
            }
        }

        /// <summary>
        /// Accessor to pick correct serial to use for warranty checks
        /// Use FullSerialNumber when UseFullSerial flag is set
        /// Otherwise use SerialNum
        /// </summary>
        public string SerialNumberForWarranty
        {
            get
            {
                // Whether to use the full serial is re-read from the registry on every call rather
                // than cached.
                if (UseFullSerial)
                {
                    return FullSerialNumber;
                }
                return m_SerialNumber;
            }
        }

        /// <summary>
        /// Flag to indicate whether the serial number being used is the full
        /// 14-digit printer serial number
        /// </summary>
        public bool UseFullSerial
        {
            private get
            {
                // Compares the stored text with true, ignoring case. A missing value or a null key
                // means false.
                return ProductRegistryKey != null &&
                    String.Compare(ProductRegistryKey.GetValue("UseFullSerial", String.Empty).ToString(), "true", true) == 0;
            }
            set
            {
                // Only true is ever written, so assigning false does not clear a true stored
                // earlier.
                if (value && ProductRegistryKey != null)
                {
                    ProductRegistryKey.SetValue("UseFullSerial", "true");
                }
            }
        }

        /// <summary>
        /// Returns the full 14-digit serial number that may be stored in the
        /// HardwareID tag in HPSF XML for printers.
        /// </summary>
        public string FullSerialNumber
        {
            get
            {
                if (ProductRegistryKey != null)
                {
                    // Not cached in a field: each read goes to the registry. When no
                    // FullSerialNumber value exists, it falls back to the short serial.
                    return ProductRegistryKey.GetValue("FullSerialNumber", m_SerialNumber).ToString();
                }
                return m_SerialNumber;
            }
            set
            {
                if (ProductRegistryKey != null)
                {
                    ProductRegistryKey.SetValue("FullSerialNumber", value);
                }
            }
        }

        /// <summary>
        /// Accessor for product name
        /// </summary>
        public string ProductName
        {
            get { return m_ProductName; }
            set
            {
                m_ProductName = value;
                ProductRegistryKey.SetValue("ProductName", value);
            }
        }

        public string ProductNameCaption
        {
            get
            {
                // Names of three characters or fewer are treated as missing.
                // PerformProductIDLookup clears such names for the same reason.
                if (m_ProductName.Length > 3) return m_ProductName;
                return m_ProductNumber; // prefer just the product number, if a name is not available
            }
        }

        public string ProductNameToolTip
        {
            get
            {
                if (m_ProductName.Length > 3) return m_ProductName + "(" + m_ProductNumber + ")";
                return m_ProductNumber; // prefer just the product number, if a name is not available
            }
        }

        /// <summary>
        /// Product line card as supplied to crest productlookup.aspx
        /// </summary>
        public string ProductLineCode
        {
            get { return m_ProductLineCode; }
            set
            {
                m_ProductLineCode = value;
                try
                {
                    // Failures, including a null ProductRegistryKey, are swallowed, so the line
                    // code can be set before the key exists. The field is updated either way;
                    // ProductLineGroup below behaves the same.
                    ProductRegistryKey.SetValue("ProductLineCode", value);
                }
                catch
                {
                    // do nothing
                }
            }
        }
        /// <summary>
        /// Stores the ProductLineGroup of the product.  Always a 3-letter acronym.
        /// This is derived from the first ProductLineCode that was parsed successfully 
        /// </summary>
        public string ProductLineGroup
        {
            get { return m_ProductLineGroup; }
            set
            {
                m_ProductLineGroup = value;
                try
                {
                    ProductRegistryKey.SetValue("ProductLineGroup", value);
                }
                catch
                {
                    // do nothing
                }
            }
        }
        /// <summary>
        /// Returns following string based on value of ProductLineGroup
        ///   for BPC and CPC returns: Desktop
        ///   for BNB and NPC returns: Notebook
        ///   for PRN returns: Printer
        ///   for MON returns: Monitor
        /// </summary>
        public string ProductType
        {
            get
            {
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "BPC":
                        return "Desktop";
                    case "NPC":
                    case "BNB":
                        return "Notebook";
                    case "PRN":
                        return "Printer";
                    case "MON":
                        return "Monitor";
                    default:
                        return "Other";
                }
            }
        }
        /// <summary>
        /// Returns following value
        ///   for CPC and NPC returns: 0
        ///   for PRN returns: 10
        ///   for MON returns: 20
        ///   otherwise returns: 30
        /// </summary>
        public int ProductBaseMetricsIndex
        {
            // The commercial groups BPC and BNB are not listed, so they return 30 along with empty
            // and unknown groups.
            get
            {
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "NPC":
                        return 0;
                    case "PRN":
                        return 10;
                    case "MON":
                        return 20;
                    default:
                        return 30;
                }
            }
        }
        /// <summary>
        /// Product name oid for the product returned by PIDS.  This is saved so that we can pass the info to Hub and retrieve the product image
        /// </summary>
        public string ProductNameOID
        {
            get { return m_ProducNametOID; }
            set
            {
                m_ProducNametOID = value;

                // Written under ProductNameOID. PopulateFromRegistry reads ProductOID first and
                // uses this name only when ProductOID is empty.
                ProductRegistryKey.SetValue("ProductNameOID", value);
            }
        }

        /// <summary>
        /// Product series oid for the product returned by PIDS.
        /// </summary>
        public string ProductSeriesOID
        {
            get { return m_ProductSeriesOID; }
            set
            {
                m_ProductSeriesOID = value;

                ProductRegistryKey.SetValue("ProductSeriesOID", value);
            }
        }

        /// <summary>
        /// Support name oid for the product returned by PIDS.
        /// </summary>
        public string SupportNameOID
        {
            get { return m_SupportNameOID; }
            set
            {
                m_SupportNameOID = value;

                ProductRegistryKey.SetValue("SupportNameOID", value);
            }
        }

        public int HardwareFamilyCode
        {
            get { return m_HardwareFamilyCode; }
            set
            {
                m_HardwareFamilyCode = value;
                ProductRegistryKey.SetValue("HardwareFamilyCode", value.ToString());
            }
        }
        /// <summary>
        /// Accessor for product introduction date
        /// </summary>
        public DateTime LiveDate
        {
            get
            {
                // An unset live date falls back to the warranty start date, or to today when there
                // is no warranty. The fallback is computed on each read and never stored.
                if (m_LiveDate.Year == 1)
                {
                    if (Warranty == null) return DateTime.Today;
                    return Warranty.WarrantyStartDate;
                }
                return m_LiveDate;
            }
            set
            {
                m_LiveDate = value;
                if (m_LiveDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("LiveDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("LiveDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Accessor for obsolete date
        /// </summary>
        public DateTime ObsoleteDate
        {
            get
            {
                // An unset obsolete date is derived as one year after LiveDate, which may itself
                // be derived. With nothing stored, it ends up one year after the warranty start.
                if (m_ObsoleteDate.Year == 1)
                {
                    return LiveDate.AddYears(1);
                }

                return m_ObsoleteDate;
            }
            set
            {
                m_ObsoleteDate = value;
                if (m_ObsoleteDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("ObsoleteDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("ObsoleteDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Accessor for end of support.  This is useful when figuring out whether or not to display ES when a cclm_sstv code is returned
        /// </summary>
        public DateTime EOSDate
        {
            get { return m_EOSDate; }
            set
            {
                m_EOSDate = value;
                if (m_EOSDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("EOSDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("EOSDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Routine to set current EOS date to default value if it has not yet been populated (either from crest lookup or simulation)
        /// </summary>
        public void SetDefaultEOSDate(DateTime? wsd = null)
        {
            // HPSA 8 sets wsd for notebook
            bool eosDateRecalculated = false;
            // An explicit wsd seeds the live date only when it is unset, and only in the field. It
            // is not persisted, but it does feed ObsoleteDate below.
            if (wsd.HasValue && m_LiveDate.Year == 1) m_LiveDate = wsd.Value;
            // Commercial PCs and commercial printers get five years after the obsolete date; every
            // other product gets three.
            int eosOffset = IsCommercialPC || IsCommercialPrinter ? 5 : 3;
            // EOS only ever moves later: an unset date, or one earlier than ObsoleteDate plus the
            // offset, is raised to that minimum. Example: a consumer product with live date L and
            // no stored obsolete date gets ObsoleteDate L+1y and EOS L+4y, while a stored EOS of
            // L+6y is kept.
            if (m_EOSDate.Year == 1 || m_EOSDate < ObsoleteDate.AddYears(eosOffset))
            {
                if (Warranty == null)
                {
                    // Used by Battery Poster which is dependent of UI and hence temporary
                    m_EOSDate = ObsoleteDate.AddYears(eosOffset);
                }
                else
                {
                    // With a warranty the new date is persisted through the setter, and the
                    // warranty period states are resynced after logging.
                    EOSDate = ObsoleteDate.AddYears(eosOffset);
                    eosDateRecalculated = true;
                }
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SetDefaultEOSDate: WSD=" + (Warranty == null ? (wsd.HasValue ? wsd.Value.ToShortDateString() : "warranty null") : Warranty.WarrantyStartDate.ToShortDateString())
                + "; livedate=" + LiveDate.ToShortDateString()
                + "; obsdate=" + ObsoleteDate.ToShortDateString()
                + "; EOSdate=" + m_EOSDate.ToShortDateString());

            // resync UI states
            if (eosDateRecalculated && Warranty != null)
            {
                Warranty.SetWarrantyPeriodStates();
            }
        }
        /// <summary>
        /// Date when the product was last checked for update
        /// </summary>
        public DateTime ProductCheckDate
        {
            get { return m_ProductCheckDate; }
            set
            {
                m_ProductCheckDate = value;
                // MinValue deletes the value. InitWarrantyAndProductDetails then treats the
                // product as not looked up for over three months and queries again.
                if (m_ProductCheckDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("ProductCheckDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("ProductCheckDate", value.ToShortDateString());
                }

            }
        }

        /// <summary>
        /// Indicates whether this product is Obsolete
        /// </summary>
        public bool IsObsolete
        {
            get { return m_IsObsolete; }
            set
            {
                m_IsObsolete = value;
                ProductRegistryKey.SetValue("IsObsolete", value.ToString());
            }
        }

        /// <summary>
        /// Accessor for base warranty
        /// </summary>
        public int BaseWarrantyPeriod
        {
            get
            {
                return m_BaseWarrantyPeriod;
            }
            set
            {
                m_BaseWarrantyPeriod = value;
                // Unlike most setters, this one tolerates a null key. Storing 0 deletes the value,
                // so the next PopulateFromRegistry falls back to AssumedBaseWarrantyPeriod.
                if (ProductRegistryKey != null)
                {
                    if (value == 0)
                    {
                        ProductRegistryKey.DeleteValue("BaseWarrantyPeriod", false);
                    }
                    else
                    {
                        ProductRegistryKey.SetValue("BaseWarrantyPeriod", value.ToString());
                    }
                }
            }
        }

        public string ProductImageFile
        {
            get { return m_ProductImageFile; }
            set
            {
                m_ProductImageFile = value;
                ProductRegistryKey.SetValue("ProductImageFile", value);
            }
        }

        /// <summary>
        /// The carepack link returned by CRest CLM Powerwash calls.  It is used to check whether or not to launch upgrade warranty dialog
        /// </summary>
        public string CarepackLink
        {
            get { return m_CarepackLink; }
            set
            {
                m_CarepackLink = value;
                // An empty link deletes the value. It then reads back as empty, which
                // NeedToPullCarepackLink treats as a reason to query again.
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("CarepackLink", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CarepackLink", value);
                }

            }
        }

        public bool Video
        {
            get { return m_Video; }
            set
            {
                m_Video = value;
                if (!m_Video)
                {
                    ProductRegistryKey.DeleteValue("Video", false);
                }
                ProductRegistryKey.SetValue("Video", value);
            }
        }
        public string OfferTitle
        {
            get { return m_OfferTitle; }
            set
            {
                m_OfferTitle = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("OfferTitle", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("OfferTitle", value);
                }

            }
        }

        public string EOLPromo
        {
            get { return m_EOLPromo; }
            set
            {
                m_EOLPromo = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("EOLPromo", false);
                }
                else
                {
                    // Stored as encrypted binary when EncryptUtil returns bytes, otherwise as
                    // plain text. PopulateFromRegistry decrypts the binary form with
                    // DecryptString.
                    byte[] arr = EncryptUtil.EncryptString(value);
                    if (arr != null)
                    {
                        ProductRegistryKey.SetValue("EOLPromo", arr, RegistryValueKind.Binary);
                    }
                    else
                    {
                        ProductRegistryKey.SetValue("EOLPromo", value);
                    }
                }

            }
        }
        public string CTAText
        {
            get { return m_CTAText; }
            set
            {
                m_CTAText = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("CTAText", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CTAText", value);
                }

            }
        }


        public string DiscountText
        {
            get { return m_DiscountText; }
            set
            {
                m_DiscountText = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("DiscountText", false);
                }
                else
                {
                    // Same storage as EOLPromo: encrypted binary, with plain text used only when
                    // encryption yields null.
                    byte[] arr = EncryptUtil.EncryptString(value);
                    if (arr != null)
                    {
                        ProductRegistryKey.SetValue("DiscountText", arr, RegistryValueKind.Binary);
                    }
                    else
                    {
                        ProductRegistryKey.SetValue("DiscountText", value);
                    }
                }

            }
        }
        /// <summary>
        /// Date/time when the discount text expires
        /// </summary>
        public DateTime DiscountExpiryDate
        {
            get { return m_DiscountExpiryDate; }
            set
            {
                m_DiscountExpiryDate = value;
                // MinValue deletes the value. UpdateCarepackInfo recomputes warranty states only
                // when this date has a year after 1.
                if (m_DiscountExpiryDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("DiscountExpiryDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("DiscountExpiryDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Accessor for CoverageYears.  Used by solAccess orders API to return coverageyears from offers for printers
        /// </summary>
        public int CoverageYears
        {
            get { return m_CoverageYears; }
            set
            {
                m_CoverageYears = value;
                // 0 deletes the value. UpdateCarepackInfo replaces a 0 coming from the server with
                // 2 or 1, depending on the warranty UI state.
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("CoverageYears", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CoverageYears", value.ToString());
                }
            }
        }

        /// <summary>
        /// Last date/time CLMPowerwash service was called to check for carepack links
        /// </summary>
        public DateTime CarepackCheckDate
        {
            get { return m_CarepackCheckDate; }
            set
            {
                m_CarepackCheckDate = value;
                // NeedToPullCarepackLink and UpdateDiscountIfNeeded refresh once this date is more
                // than a day old. MinValue, as set by ClearCLMCache, forces the next refresh.
                if (m_CarepackCheckDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("CarepackCheckDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CarepackCheckDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Accessor for postpone date returned by CRest.  If current date is prior to this date, do not return any carepack links
        /// </summary>
        public DateTime CarepackPostponeDate
        {
            get { return m_CarepackPostponeDate; }
            set
            {
                m_CarepackPostponeDate = value;
                // MinValue deletes the value. NeedToPullCarepackLink asks for a refresh while a
                // stored postpone date is now or later.
                if (m_CarepackPostponeDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("CarepackPostponeDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CarepackPostponeDate", value.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Accessor for CarepackEnabled flag returned by CRest.  Used to quit or continue
        /// </summary>
        public bool CarepackEnabled
        {
            get { return m_CarepackEnabled; }
            set
            {
                m_CarepackEnabled = value;
                if (m_CarepackEnabled)
                {
                    ProductRegistryKey.DeleteValue("CarepackEnabled", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CarepackEnabled", value);
                }
            }
        }

        /// <summary>
        /// Accessor for CoPackCategoryIndex flag returned by CRest.  Used to determine link used for URL
        /// </summary>
        public int CarepackCategoryIndex
        {
            get { return m_CarepackCategoryIndex; }
            set
            {
                m_CarepackCategoryIndex = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("CarepackCategoryIndex", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("CarepackCategoryIndex", value.ToString());
                }
            }
        }

        public int Throttle
        {
            get { return m_Throttle; }
            set
            {
                m_Throttle = value;
                // ThrottleEnable compares this with a random number from 1 to 99. 0 deletes the
                // value, and ThrottleEnable then returns false without drawing.
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("Throttle", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("Throttle", value.ToString());
                }
            }
        }

        public int ThrottlePeriod
        {
            get { return m_ThrottlePeriod; }
            set
            {
                m_ThrottlePeriod = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("ThrottlePeriod", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("ThrottlePeriod", value.ToString());
                }
            }
        }

        /// <summary>
        /// Carepack link is wrong
        /// </summary>
        public bool IsCarepackNotFound
        {
            get
            {
                // A stored link of exactly NotFound counts only while MustPullCarepackLink is
                // false. Once the product is out of warranty, the link is due for a refresh
                // instead.
                return !MustPullCarepackLink() && m_CarepackLink == "NotFound";
            }
        }

        public bool MustPullCarepackLink()
        {
            // True only when a warranty exists and reports the product as out of warranty.
            return (Warranty != null && Warranty.IsProductInOOW());
        }
        /// <summary>
        /// Used for BI purpose. Tracks if the last CLM Call ended in error
        /// </summary>
        public bool CLMError { get; set; }
        /// <summary>
        /// Method used by various parts of the application to check whether or not to request carepack info
        /// </summary>
        /// <returns>true means web call should be made to rest service to refresh carepack info that we have </returns>
        public bool NeedToPullCarepackLink()
        {
            // A refresh needs all of the following: a country valid for offers, a warranty, and
            // stale cached data (an empty link, a check more than a day old, or an active postpone
            // date). The product state must also call for it. PCs qualify in or post warranty, out
            // of warranty, or with an online OOW link. Printers qualify below BatteryWarrantyValid
            // when the warranty's printer link check agrees. Other products never qualify.
            bool retVal = false;

            if (warrantyInfo.IsValidCountryForOffers(String.Empty) && Warranty != null)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("NeedToPullCarepackLink: m_CarepackCheckDate=" + m_CarepackCheckDate.ToShortDateString()
                + "; m_CarepackPostponeDate=" + m_CarepackPostponeDate.ToShortDateString());
                // Call for refresh only when licensed data is nonexistent or if checkdate is more than a day before
                if (string.IsNullOrEmpty(m_CarepackLink) || m_CarepackCheckDate.AddDays(1) < DateTime.Now ||
                    (m_CarepackPostponeDate.Year > 1 && m_CarepackPostponeDate >= DateTime.Now))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("date check passed. IsPCProduct=" + IsPCProduct.ToString() + "; IsPrinter=" + IsPrinter.ToString());

                    // in warranty/post warranty
                    if (IsPCProduct && (Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarranty || Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarranty || MustPullCarepackLink() || Warranty.OnlineLinkForOOW()))
                    {
                        retVal = true;
                    }
                    else
                    {
// if battery warranty is valid, do not refresh careLink
// Issue: Offers from fullscreen kiosk were not getting refreshed and in turn causing repeated CLM calls on every kiosk iteration
                        if (IsPrinter && Warranty.CurrentUIType < WarrantyWindow.StatusType.BatteryWarrantyValid)
                        {
                            // The < comparison relies on the numeric order of the
                            // WarrantyWindow.StatusType values.
                            retVal = Warranty.IsOnlineHPLinkForPrinter();
                        }
                    }
                }
            }

            DebugLog.LogDebugMessage("NeedToPullCarepackLink: returning " + retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Stored under the name Terminated, which is the name PopulateFromRegistry reads.
        /// </summary>
        public bool IsTerminated
        {
            get { return m_IsTerminated; }
            set
            {
                m_IsTerminated = value;
                ProductRegistryKey.SetValue("Terminated", value.ToString());
            }
        }
        /// <summary>
        /// Kept in memory only. Unlike TerminationReason, it is never written to or read from the
        /// registry.
        /// </summary>
        public int TerminationCode
        {
            get { return m_TerminationCode; }
            set { m_TerminationCode = value; }
        }

        public string TerminationReason
        {
            get { return m_TerminationReason; }
            set
            {
                m_TerminationReason = value;
                ProductRegistryKey.SetValue("TerminationReason", value);
            }
        }

        public string TerminationDate
        {
            get { return m_TerminationDate; }
            set
            {
                m_TerminationDate = value;
                ProductRegistryKey.SetValue("TerminationDate", value);
            }
        }

        public string PostponeDate
        {
            get { return m_PostponeDate; }
            set
            {
                m_PostponeDate = value;
                ProductRegistryKey.SetValue("PostponeDate", value);
            }
        }

        // Temp storage only
        public int TempPostponeCode
        {
            get { return m_TempPostponeCode; }
            set { m_TempPostponeCode = value; }
        }

        /// <summary>
        /// Memory only, like TempPostponeCode; nothing here loads or saves it.
        /// </summary>
        public int PostponeCode
        {
            get { return m_PostponeCode; }
            set { m_PostponeCode = value; }
        }

        public bool IsFinalReminder
        {
            get { return m_IsFinalReminder; }
            set
            {
                m_IsFinalReminder = value;
                ProductRegistryKey.SetValue("IsFinalReminder", value.ToString());
            }
        }

        public string CurrentScheduledTask
        {
            get { return m_CurrentScheduledTask; }
            set
            {
                m_CurrentScheduledTask = value;
                // Stored under ScheduledTask. Initialize sets it to InitialTask, and RemoveTasks
                // clears it.
                ProductRegistryKey.SetValue("ScheduledTask", value);
            }
        }

        public string PostponeReason
        {
            get { return m_PostponeReason; }
            set
            {
                m_PostponeReason = value;
                ProductRegistryKey.SetValue("PostponeReason", value);
            }
        }

        public int ReminderCount
        {
            get { return m_ReminderCount; }
            set
            {
                m_ReminderCount = value;
                // Passing an int stores a DWORD value. PopulateFromRegistry reads it with
                // Convert.ToInt32, which accepts either a number or numeric text; the counters
                // below work the same way.
                ProductRegistryKey.SetValue("ReminderCount", value);
            }
        }

        public int ESCount
        {
            get { return m_ESCount; }
            set
            {
                m_ESCount = value;
                ProductRegistryKey.SetValue("ESCount", value);
            }
        }

        public int RecheckCount
        {
            get { return m_RecheckCount; }
            set
            {
                m_RecheckCount = value;
                ProductRegistryKey.SetValue("RecheckCount", value);
            }
        }

        public int HPSAPostponeCount
        {
            get { return m_HPSAPostponeCount; }
            set
            {
                // Accepts only a reset to 0 or an increase of exactly one; any other value is
                // ignored without error. Example: at 2, setting 3 stores it, while setting 5
                // leaves 2.
                if (value == 0 || value == m_HPSAPostponeCount + 1)
                {
                    m_HPSAPostponeCount = value;
                    ProductRegistryKey.SetValue("HPSAPostponeCount", value);
                }
            }
        }

        public int LastCampaign
        {
            get { return m_LastCampaign; }
            set
            {
                m_LastCampaign = value;
                ProductRegistryKey.SetValue("LastCampaign", value);
            }
        }

        public int LastDialog
        {
            get { return m_LastDialog; }
            set
            {
                m_LastDialog = value;
                ProductRegistryKey.SetValue("LastDialog", value);
            }
        }

        public DateTime LastDialogDate
        {
            get { return m_LastDialogDate; }
            set
            {
                m_LastDialogDate = value;
                // A DateTime object is stored as its text form, which GetDateValueFromRegistry
                // parses back.
                ProductRegistryKey.SetValue("LastDialogDate", value);
            }
        }

        public string LastDialogVersion
        {
            get { return m_LastDialogVersion; }
            set
            {
                m_LastDialogVersion = value;
                ProductRegistryKey.SetValue("LastDialogVersion", value);
            }
        }

        public DateTime NextScheduledTaskDate
        {
            get
            {
                // baseline is bogus
                DateTime lastSchedTaskDate = DateTime.MinValue;

                // get warranty tasks
                var warTasks = TaskCreator.GetWarrantyTasks(this, "WarrantyChecker");

                // if at least one task exists
                if (warTasks.Count > 0)
                {
                    // Reads the DateTime stored as the Value of a task list entry. Years of 1900
                    // or earlier count as unset, and MinValue is returned instead.
                    DateTime schedDate = (DateTime)((DictionaryEntry)warTasks[1]).Value;
                    if (schedDate.Year > 1900)
                    {
                        lastSchedTaskDate = schedDate;
                    }
                }
                return lastSchedTaskDate;
            }
        }

        public bool IsUserScheduledReminder
        {
            get { return m_IsUserScheduledReminder; }
            set
            {
                m_IsUserScheduledReminder = value;
                ProductRegistryKey.SetValue("IsUserScheduledReminder", value.ToString());
            }
        }

        /// <summary>
        /// Stores the string that represents a resurrection/notification/tls code
        /// This is saved in registry for reference/debug purposes only
        /// </summary>
        public string ResurrectionCode
        {
            get { return m_ResurrectionCode; }
            set
            {
                m_ResurrectionCode = value;
                ProductRegistryKey.SetValue("ResurrectionCode", value);
            }
        }

        public int LastPostedResurrectionCode
        {
            get { return m_LastPostedResurrectionCode; }
            set
            {
                m_LastPostedResurrectionCode = value;
                ProductRegistryKey.SetValue("LastPostedResurrectionCode", value);
            }
        }

        /// <summary>
        /// returns a number from 0-7 based on the resurrection code
        /// </summary>
        public int ResurrectionCodeValue
        {
            get
            {
                // Matching is exact and case-sensitive. An empty or unrecognised code, including
                // PopulateFromRegistry's empty default, gives 0.
                switch (m_ResurrectionCode)
                {
                    case "X60":
                        return 1;
                    case "Int":
                        return 2;
                    case "Unk":
                        return 3;
                    case "Usp":
                        return 4;
                    case "Obj":
                        return 5;
                    case "Wsd":
                        return 6;
                    case "Usr":
                        return 7;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Public accessor to underlying warrantyInfo objectCT
        /// </summary>
        public warrantyInfo Warranty
        {
            // Read-only. Only InitWarrantyAndProductDetails and ResetProduct replace or clear the
            // underlying object.
            get
            {
                return m_warrantyInfo;
            }
        }

        /// <summary>
        /// Accessor for Entitlement
        /// </summary>
        public bool IsEntitlementAvailable
        {
            // Sample-UI simulation always reports an entitlement. Otherwise, with Common.UseOSWSD,
            // the answer is whether an obligations XML named after SerialNumberForWarranty exists
            // under the local application data folder. Without UseOSWSD, the warranty's validity
            // flag is used only when it names an entitlement file. No warranty means false.
            get
            {
                if (Common.IsSimulatedForSampleUI) return true; // Cool off while screenshots/video are taken
                // Return false if Entitlement is expired

                if (Warranty != null)
                {
                    if (Common.UseOSWSD)
                    {
                        return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Common.CompanyName + @"\HP Support Framework\Obligations\" + SerialNumberForWarranty + ".xml");
                    }
                    else if (Warranty.EntitlementXmlFile != String.Empty)
                    {
                        return Warranty.IsValidEntitlement;
                    }
                }
                return false;
            }
        }

        public bool IsRemoveInHPSA
        {
            // Read-only. PopulateFromRegistry loads it for attached products only, so for PCs it
            // is always false.
            get { return m_IsRemoveInHPSA; }
        }

        #endregion Public methods/properties

        #region Simulation related Routines

        public string SimulatedBOD
        {
            get
            {
                return m_SimulatedBOD;
            }
            set
            {
                m_SimulatedBOD = value;
                ProductRegistryKey.SetValue("SimulatedBOD", value);
            }
        }

        public string SimulatedWSD
        {
            get
            {
                return m_SimulatedWSD;
            }
            set
            {
                m_SimulatedWSD = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedWSD", false);
                }
                else
                {
                    // A non-empty value is applied to the warranty at once, so it must parse with
                    // DateTime.Parse. If it does not, the setter throws before the registry is
                    // written.
                    if (Warranty != null) Warranty.WarrantyStartDate = DateTime.Parse(m_SimulatedWSD);
                    ProductRegistryKey.SetValue("SimulatedWSD", value);
                }
            }
        }

        public string SimulatedWED
        {
            get
            {
                return m_SimulatedWED;
            }
            set
            {
                m_SimulatedWED = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedWED", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("SimulatedWED", value);
                }
            }
        }

        public string SimulatedEOSDate
        {
            get
            {
                return m_SimulatedEOSDate;
            }
            set
            {
                m_SimulatedEOSDate = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedEOSDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("SimulatedEOSDate", value);
                }

            }
        }

        public string SimulatedDiscountText
        {
            get
            {
                return m_SimulatedDiscountText;
            }
            set
            {
                m_SimulatedDiscountText = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedDiscountText", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("SimulatedDiscountText", value);
                }
            }
        }

        public string SimulatedDiscountExpiryDate
        {
            get
            {
                return m_SimulatedDiscountExpiryDate;
            }
            set
            {
                m_SimulatedDiscountExpiryDate = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedDiscountExpiryDate", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("SimulatedDiscountExpiryDate", value);
                }
            }
        }

        public bool SimulateCarePack
        {
            get { return m_SimulateCarePack; }
            set
            {
                m_SimulateCarePack = value;
                // Pushed into the warranty immediately as well as persisted; false removes the
                // registry value.
                if (Warranty != null) Warranty.carePackFound = value;
                if (m_SimulateCarePack)
                {
                    ProductRegistryKey.SetValue("SimulateCarePack", value);
                }
                else
                {
                    ProductRegistryKey.DeleteValue("SimulateCarePack", false);
                }
            }
        }

        public int SimulateUIType
        {
            get { return m_SimulateUIType; }
            set
            {
                m_SimulateUIType = value;
                if (m_SimulateUIType == 0)
                {
                    ProductRegistryKey.DeleteValue("SimulateUIType", false);
                }
                else
                {
                    // Written as a DWORD because ReadSimulatedValuesFromRegistry unboxes it with
                    // an (int) cast, which a string value would not survive; SimulateBwPeriod
                    // below does the same.
                    ProductRegistryKey.SetValue("SimulateUIType", value, RegistryValueKind.DWord);
                }
            }
        }
        public int SimulateBwPeriod
        {
            get { return m_SimulateBwPeriod; }
            set
            {
                m_SimulateBwPeriod = value;
                if (m_SimulateBwPeriod == 0)
                {
                    ProductRegistryKey.DeleteValue("SimulateBwPeriod", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("SimulateBwPeriod", value, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Loads the simulation values that PopulateFromRegistry does not read, then applies them
        /// with SimulateWarrantyStates. When absent, SimulateUIType defaults to NotYetInitialized
        /// and SimulateBwPeriod to 0.
        /// </summary>
        public void ReadSimulatedValuesFromRegistry()
        {
            m_SimulatedWSD = (string)ProductRegistryKey.GetValue("SimulatedWSD", string.Empty);
            m_SimulatedWED = (string)ProductRegistryKey.GetValue("SimulatedWED", string.Empty);
            m_SimulatedEOSDate = (string)ProductRegistryKey.GetValue("SimulatedEOSDate", string.Empty);
            m_SimulatedDiscountText = (string)ProductRegistryKey.GetValue("SimulatedDiscountText", string.Empty);
            m_SimulatedDiscountExpiryDate = (string)ProductRegistryKey.GetValue("SimulatedDiscountExpiryDate", string.Empty);
            m_SimulateCarePack = Convert.ToBoolean(ProductRegistryKey.GetValue("SimulateCarePack", "False"));
            m_SimulateUIType = (int)ProductRegistryKey.GetValue("SimulateUIType", (int)WarrantyWindow.StatusType.NotYetInitialized);
            m_SimulateBwPeriod = (int)ProductRegistryKey.GetValue("SimulateBwPeriod", 0);

            SimulateWarrantyStates();
        }

        /// <summary>
        /// Routine to simulate warrantyInfo.  This is used for screen grabs before welcome pack is shipped with valid license
        /// </summary>
        public void SimulateWarrantyStates()
        {
            // Runs only with a simulated WSD and an existing warranty; otherwise the real values
            // stay untouched. Example: a base period of 1 with SimulateCarePack set gives a
            // warranty end one year after the simulated start and an overall end two years after
            // it.
            if (!string.IsNullOrEmpty(m_SimulatedWSD) && Warranty != null)
            {
                m_BaseWarrantyPeriod = m_SimulateBwPeriod;
                Warranty.carePackFound = m_SimulateCarePack;
                Warranty.WarrantyStartDate = DateTime.Parse(m_SimulatedWSD);
                m_LiveDate = Warranty.WarrantyStartDate;
                if (m_SimulatedEOSDate != string.Empty)
                {
                    m_EOSDate = DateTime.Parse(m_SimulatedEOSDate);
                }
                else
                {
                    // Without a simulated EOS date, EOS is placed four years after the simulated
                    // start.
                    m_EOSDate = m_LiveDate.AddYears(4);
                }
                Warranty.WarrantyEndDate = Warranty.WarrantyStartDate.AddYears(m_BaseWarrantyPeriod);
                Warranty.overallWarrantyEndDate = Warranty.WarrantyEndDate.AddYears(m_SimulateCarePack ? 1 : 0);

                // NotYetInitialized recomputes the states from the simulated dates. The wait and
                // error values force that UI state, and any other value leaves the current state
                // unchanged.
                switch (m_SimulateUIType)
                {
                    case (int)WarrantyWindow.StatusType.NotYetInitialized:
                        Warranty.SetWarrantyPeriodStates();
                        break;
                    case (int)WarrantyWindow.StatusType.WaitLoading:
                        Warranty.CurrentUIType = WarrantyWindow.StatusType.WaitLoading;
                        break;
                    case (int)WarrantyWindow.StatusType.WaitInternet:
                        Warranty.CurrentUIType = WarrantyWindow.StatusType.WaitInternet;
                        break;
                    case (int)WarrantyWindow.StatusType.ErrorMessage:
                        Warranty.CurrentUIType = WarrantyWindow.StatusType.ErrorMessage;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion Methods related to simulation

        #region Private Methods
        /// <summary>
        /// Returns default(DateTime), whose Year is 1, when the value is missing, empty or not
        /// parseable by Convert.ToDateTime in the current culture. The rest of the class uses Year
        /// == 1 as its not-set marker.
        /// </summary>
        private DateTime GetDateValueFromRegistry(string regName)
        {
            DateTime regVal = new DateTime();

            string regValStr = (string)ProductRegistryKey.GetValue(regName, string.Empty);
            if (regValStr != string.Empty)
            {
                try
                {
                    regVal = Convert.ToDateTime(regValStr);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetDateValueFromRegistry getting " + regName + ": " + ex.Message);
                }
            }
            return regVal;
        }

        /// <summary>
        /// Routine to create/modify registry entries
        /// </summary>
        protected virtual void PopulateFromRegistry()
        {
            // Does nothing when ProductRegistryKey is null. All reads share one try block, so an
            // exception stops loading and leaves the later fields at their previous values, with
            // only a debug log.
            if (ProductRegistryKey != null)
            {
                try
                {
                    m_ProductNumber = ((string)ProductRegistryKey.GetValue("ProductNumber", string.Empty)).ToUpper();
                    // Product numbers are upper-cased and cut at the first '#' after position 0,
                    // so ab123a#xyz becomes AB123A. A leading '#' is left in place.
                    int pos = m_ProductNumber.IndexOf("#");
                    if (pos > 0)
                    {
                        m_ProductNumber = m_ProductNumber.Substring(0, pos);
                    }
                    m_ProductLineCode = (string)ProductRegistryKey.GetValue("ProductLineCode", string.Empty);
                    m_ProductLineGroup = (string)ProductRegistryKey.GetValue("ProductLineGroup", string.Empty);
                    m_ProductName = (string)ProductRegistryKey.GetValue("ProductName", string.Empty);
                    // The OID is read from ProductOID first. The ProductNameOID value, the name
                    // the setter writes, is used only when ProductOID is empty.
                    m_ProducNametOID = (string)ProductRegistryKey.GetValue("ProductOID", string.Empty);
                    if (m_ProducNametOID == string.Empty)
                    {
                        m_ProducNametOID = (string)ProductRegistryKey.GetValue("ProductNameOID", string.Empty);
                    }

                    m_ProductSeriesOID = (string)ProductRegistryKey.GetValue("ProductSeriesOID", string.Empty);
                    m_SupportNameOID = (string)ProductRegistryKey.GetValue("SupportNameOID", string.Empty);
                    m_ProductImageFile = (string)ProductRegistryKey.GetValue("ProductImageFile", string.Empty);
                    m_HardwareFamilyCode = Convert.ToInt32(ProductRegistryKey.GetValue("HardwareFamilyCode", "0"));

                    m_LiveDate = GetDateValueFromRegistry("LiveDate");
                    m_ObsoleteDate = GetDateValueFromRegistry("ObsoleteDate");
                    m_EOSDate = GetDateValueFromRegistry("EOSDate");
                    m_ProductCheckDate = GetDateValueFromRegistry("ProductCheckDate");
                    m_IsObsolete = Convert.ToBoolean(ProductRegistryKey.GetValue("IsObsolete", "False"));
                    m_BaseWarrantyPeriod = Convert.ToInt32(ProductRegistryKey.GetValue("BaseWarrantyPeriod", "0"));
                    // A stored 0 or a missing period means the assumed period is used and flagged.
                    if (m_BaseWarrantyPeriod == 0)
                    {
                        m_BaseWarrantyPeriod = AssumedBaseWarrantyPeriod;
                        UsingAssumedBaseWarranty = true;
                    }
                    m_IsIneligibilityCodePosted = Convert.ToBoolean(ProductRegistryKey.GetValue("IsIneligibilityCodePosted", "False"));
                    m_CountryCodePosted = Convert.ToBoolean(ProductRegistryKey.GetValue("CountryCodePosted", "False"));

                    m_CarepackLink = (string)ProductRegistryKey.GetValue("CarepackLink", string.Empty);
                    m_CoverageYears = Convert.ToInt32(ProductRegistryKey.GetValue("CoverageYears", "0"));
                    m_CarepackCheckDate = GetDateValueFromRegistry("CarepackCheckDate");
                    m_CarepackPostponeDate = GetDateValueFromRegistry("CarepackPostponeDate");
                    m_CarepackEnabled = Convert.ToBoolean(ProductRegistryKey.GetValue("CarepackEnabled", "True"));
                    m_CarepackCategoryIndex = Convert.ToInt32(ProductRegistryKey.GetValue("CarepackCategoryIndex", "0"));
                    // Their setters store these two as encrypted binary, so they are read as byte
                    // arrays, with null passed when absent.
                    m_DiscountText = EncryptUtil.DecryptString((byte[])ProductRegistryKey.GetValue("DiscountText", null));
                    m_DiscountExpiryDate = GetDateValueFromRegistry("DiscountExpiryDate");
                    m_Throttle = Convert.ToInt32(ProductRegistryKey.GetValue("Throttle", "0"));
                    m_ThrottlePeriod = Convert.ToInt32(ProductRegistryKey.GetValue("ThrottlePeriod", "0"));
                    m_Video = Convert.ToBoolean(ProductRegistryKey.GetValue("Video", "False"));
                    m_CTAText = (string)ProductRegistryKey.GetValue("CTAText", string.Empty);
                    m_EOLPromo = EncryptUtil.DecryptString((byte[])ProductRegistryKey.GetValue("EOLPromo", null));
                    m_OfferTitle = (string)ProductRegistryKey.GetValue("OfferTitle", string.Empty);
                    m_IsTerminated = Convert.ToBoolean(ProductRegistryKey.GetValue("Terminated", "False"));
                    m_TerminationReason = (string)ProductRegistryKey.GetValue("TerminationReason", string.Empty);
                    m_PostponeReason = (string)ProductRegistryKey.GetValue("PostponeReason", string.Empty);
                    m_TerminationDate = (string)ProductRegistryKey.GetValue("TerminationDate", string.Empty);
                    m_PostponeDate = (string)ProductRegistryKey.GetValue("PostponeDate", string.Empty);
                    m_IsFinalReminder = Convert.ToBoolean(ProductRegistryKey.GetValue("IsFinalReminder", "False"));
                    m_CurrentScheduledTask = (string)ProductRegistryKey.GetValue("ScheduledTask", string.Empty);
                    m_ReminderCount = Convert.ToInt32(ProductRegistryKey.GetValue("ReminderCount", "0"));
                    m_ESCount = Convert.ToInt32(ProductRegistryKey.GetValue("ESCount", "0"));
                    m_RecheckCount = Convert.ToInt32(ProductRegistryKey.GetValue("RecheckCount", "0"));
                    m_HPSAPostponeCount = Convert.ToInt32(ProductRegistryKey.GetValue("HPSAPostponeCount", "0"));
                    m_LastCampaign = Convert.ToInt32(ProductRegistryKey.GetValue("LastCampaign", "0"));
                    m_LastDialog = Convert.ToInt32(ProductRegistryKey.GetValue("LastDialog", "0"));
                    m_LastDialogVersion = (string)ProductRegistryKey.GetValue("LastDialogVersion", string.Empty);
                    m_IsUserScheduledReminder = Convert.ToBoolean(ProductRegistryKey.GetValue("IsUserScheduledReminder", "False"));
                    m_LastDialogDate = GetDateValueFromRegistry("LastDialogDate");
                    m_MFGDate = GetDateValueFromRegistry("MFGDate");
                    m_ResurrectionCode = (string)ProductRegistryKey.GetValue("ResurrectionCode", string.Empty);
                    m_LastPostedResurrectionCode = Convert.ToInt32(ProductRegistryKey.GetValue("LastPostedResurrectionCode", "0"));
                    m_SimulatedBOD = (string)ProductRegistryKey.GetValue("SimulatedBOD", string.Empty);
                    // Only attached products read this flag; PCs always get false.
                    m_IsRemoveInHPSA = IsAttachedProduct ? Convert.ToBoolean(ProductRegistryKey.GetValue("IsRemoveInHPSA", "False")) : false;
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in PopulateFromRegistry: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Routine to initialize registry stuff
        /// </summary>
        public void Initialize()
        {
            //// For first time, do not query CLM API to get warranty and carepack information. This quickens initial display response time, espectially when odd network conditions are present
            CurrentScheduledTask = "InitialTask";
            // Each assignment goes through a setter, so these starting values are written to the
            // registry, and ProductRegistryKey must already be set.
            ReminderCount = 0;
            LastCampaign = 0;
            LastDialog = 0;
            ESCount = 0;
            IsFinalReminder = false;
        }

        /// <summary>
        /// Routine to query WarrantyWS and crest productlookup for various things accordingly
        /// </summary>
        public void InitWarrantyAndProductDetails()
        {
            // The steps run in order because each feeds the next. Serial validation decides
            // whether a warrantyInfo exists, and eligibility gates every web call. The product
            // lookup supplies the dates and line code that the later carepack and eligibility
            // checks use. Everything sits in one try, so a failure anywhere skips the remaining
            // steps and is only logged.
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered InitWarrantyAndProductDetails", DebugLog.IndentType.Indent);

            try
            {
                m_IsValidSerial = IsValidSerial();
                // The warranty object is created once and then reused across calls.
                if (m_IsValidSerial && m_warrantyInfo == null)
                {
                    m_warrantyInfo = new warrantyInfo(this, false); // false - dynamic
                }

                // Check if product is eligible. if it is, invoke webservices
                bool isEligible = IsEligbleForOffers() || CommandLineOptions.IsForHPSA;
                // With IsForHPSA the web steps run even for ineligible products, though the
                // product and carepack lookups below still exclude that mode.
                if (isEligible)
                {
                    // Crest ProdLkpEx service will determine base warranty,  live,obs,eos dates
                    if (m_ProductCheckDate.AddMonths(3) < DateTime.Now && IsValidProductNumber() && !CommandLineOptions.IsForHPSA)
                    {
                        // The product lookup runs at most once every three months per product, and
                        // only for a well-formed product number. ResetProduct clears
                        // ProductCheckDate to force it.
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: performing product lookup");
                        ProductLookupEx lookupEx = ProductQuery.GetCrestProductLookupExForProduct(m_ProductNumber);
                        if (lookupEx != null)
                        {
                            if (lookupEx.Status == "OK")
                            {
                                // A response for a different product number is ignored entirely.
                                // ProductCheckDate stays unchanged, so the lookup is retried next
                                // time.
                                if (lookupEx.ProductNumber == m_ProductNumber)
                                {
                                    HardwareFamilyCode = lookupEx.HwFamilyCode;
                                    if (IsAttachedProduct)
                                    {
                                        // Only attached products take the line code from the
                                        // lookup; PCs keep their own.
                                        ProductLineCode = lookupEx.ProductLineCode;
                                    }
                                    LiveDate = lookupEx.LiveDate;
                                    ObsoleteDate = lookupEx.ObsoleteDate;
                                    EOSDate = lookupEx.EOSDate;
                                    // Called after EOSDate so that a server EOS earlier than
                                    // ObsoleteDate plus three or five years is raised to that
                                    // minimum.
                                    SetDefaultEOSDate();
                                    BaseWarrantyPeriod = lookupEx.BaseWarrantyPeriod;
                                    UsingAssumedBaseWarranty = false;
                                    ProductCheckDate = DateTime.Now;

                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: product lookup found.  m_HardwareFamilyCode="
                                        + m_HardwareFamilyCode.ToString() + " m_ProductLineCode=" + m_ProductLineCode);

                                    // Calculate Warranty Period Dates if serial is valid.
                                    if (ProductLineGroup == "PRN")
                                    {
                                        // Printer serial decoding depends on ProductLineCode,
                                        // which may have just changed. The serial is therefore
                                        // validated again, and MFGDate may be derived now.
                                        m_IsValidSerial = IsValidSerial();
                                    }
                                    if (m_IsValidSerial)
                                    {
                                        // The dates are set first, and the period states are
                                        // computed after them.
                                        Warranty.SetWarrantyDates();

                                        Warranty.SetWarrantyPeriodStates();
                                    }
                                    else
                                    {
                                        // A serial that no longer validates drops the warranty, so
                                        // Warranty reads null afterwards.
                                        m_warrantyInfo = null;
                                    }
                                }
                            }
                            else if (lookupEx.Status == "NotFound")
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Product is obsolete");
                                // The obsolete flag makes the eligibility re-check below report
                                // code 5.
                                IsObsolete = true;
                            }
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Not performing crest product lookup because HardwareFamilyCode is already found OR is not valid p# or is for HPSA");
                    }

                    // Crest CLM powerwash will determine carepack link
                    isEligible = IsEligbleForOffers();
                    // Eligibility is recomputed because the lookup may have changed obsolescence,
                    // the line code or the warranty object.
                    if (isEligible && (NeedToPullCarepackLink() || MustPullCarepackLink()) && CommandLineOptions.IsForHPSA == false)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: checking existence of care pack links");
                        UpdateCarepackInfo();
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: m_CarepackLink=" + m_CarepackLink);
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Not performing carepack lookup either because " + (IsEligbleForOffers() ? (CommandLineOptions.IsForHPSA ? " isForHPSA=true" : "NeedToPullCarepackLink is false") : "IsEligbleForOffers is false"));
                    }

                    // ProductId lookup
                    if (m_ProducNametOID == string.Empty || m_ProductName == string.Empty)
                    {
                        // Name and OID lookups use the refreshed eligibility, or run anyway under
                        // IsForHPSA.
                        if (isEligible || CommandLineOptions.IsForHPSA)
                        {
                            PerformProductIDLookup();
                        }
                    }

                    // An image is fetched only when none is recorded. Outside IsForHPSA, a
                    // successful PerformProductIDLookup has already cleared the record and fetched
                    // one.
                    if (m_ProductImageFile == string.Empty &&
                        (isEligible || (CommandLineOptions.IsForHPSA && Common.IsHPSA8)))
                    {
                        GetProductBitmapImage();
                    }
                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Not performing any web service queries, because product is not eligible: " + IneligibilityReason);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in InitWarrantyAndProductDetails : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting InitWarrantyAndProductDetails for + " + ToString() + " : IsObsolete=" + m_IsObsolete.ToString()
                + " m_HardwareFamilyCode=" + m_HardwareFamilyCode.ToString()
                + " m_CarepackLink=" + m_CarepackLink
                + "; isValidSerialNum=" + m_IsValidSerial.ToString()
                + "; LiveDate=" + LiveDate.ToString()
                + "; ObsoleteDate=" + ObsoleteDate.ToString()
                + "; EOSDate=" + EOSDate.ToString(), DebugLog.IndentType.Outdent);
        }

        /// <summary>
        /// Refreshes offer data only for products whose warranty uses dynamic discounts. It calls
        /// at most once a day, unless CampaignCode differs from InitialCampaignCode. In sample-UI
        /// simulation, the error, unset and loading states return false without a call. Otherwise
        /// it returns UpdateCarepackInfo's result, or false when no call is made.
        /// </summary>
        public bool UpdateDiscountIfNeeded()
        {
            if (Warranty != null && Warranty.IsForDynamicDiscount())
            {
                if (Common.IsSimulatedForSampleUI)
                {
                    if (Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage ||
                        Warranty.CurrentUIType == 0 ||
                        Warranty.CurrentUIType == WarrantyWindow.StatusType.WaitLoading)
                    {
                        return false;
                    }
                }

                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("dynamicdiscount or MustPullCarepackLink");

                // request update from server only if more than a day has elapsed since last update
                if (this.CarepackCheckDate.AddDays(1) < DateTime.Now || Warranty.InitialCampaignCode != Warranty.CampaignCode)
                {
                    return UpdateCarepackInfo();
                }
            }
            return false;
        }

        /// <summary>
        /// Queries carepack offer data and copies every returned field through its setter, so each
        /// one is persisted and empty or zero values delete their registry entries. It returns
        /// false only when the service returns null, after clearing the link and postpone date and
        /// setting CLMError. Any exception is logged, and true is still returned.
        /// </summary>
        public bool UpdateCarepackInfo()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("UpdateCarepackInfo: Entered", DebugLog.IndentType.Indent);

            try
            {
                // Call carepack web service
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Calling GetCarepackInfoForProduct: ProductNumber=" + m_ProductNumber
                    + "; ProductLineGroup=" + m_ProductLineGroup
                    + "; CampaignCode=" + Warranty.CampaignCode);

                bool modified;
                CarepackDetails carepackDetails = ProductQuery.GetCarepackInfoForProduct(m_ProductNumber,
                    m_SerialNumber,
                    m_ProductLineGroup,
                    SystemInfo.CountryCode,
                    SystemInfo.LanguageCode,
                    Warranty.CampaignCode,
                    out modified);

                if (carepackDetails == null)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("UpdateCarepackInfo: CarepackDetails object is null", DebugLog.IndentType.Outdent);
                    CLMError = true;
                    CarepackLink = string.Empty;
                    CarepackPostponeDate = DateTime.MinValue;
                    return !CLMError;
                }
                CLMError = false;

                // populate offer data from crest returned value
                CarepackLink = carepackDetails.CarepackLink;
                CoverageYears = carepackDetails.CoverageYears;
                DiscountText = carepackDetails.DiscountText;
                // .Date drops the time part, so the stored short date round-trips to the same
                // value.
                DiscountExpiryDate = carepackDetails.DiscountExpiry.Date;
                CarepackEnabled = carepackDetails.Enabled;
                CarepackPostponeDate = carepackDetails.PostponeTill;
                CarepackCategoryIndex = carepackDetails.CategoryIndex;
                Throttle = carepackDetails.Throttle;
                ThrottlePeriod = carepackDetails.ThrottlePeriod;
                OfferTitle = carepackDetails.OfferTitle;
                EOLPromo = carepackDetails.EOLPromo;
                CTAText = carepackDetails.CTAText;
                Video = carepackDetails.Video;

                if (DiscountExpiryDate.Year == 1 && DebugLog.IsDebug) DebugLog.LogDebugMessage("No discount expiry date on server");

                // Warranty states are recomputed only when the server supplied an expiry date.
                if (DiscountExpiryDate.Year > 1)
                {
                    Warranty.SetWarrantyPeriodStates();
                }

                // The check date is stamped only after a non-null response, which starts the
                // one-day wait used by NeedToPullCarepackLink and UpdateDiscountIfNeeded.
                CarepackCheckDate = DateTime.Now;
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage(carepackDetails.ToString());
                // A zero coverage from the server is replaced based on the UI state: 2 years in
                // warranty, 1 year post warranty, otherwise left at 0.
                if (m_CoverageYears == 0)
                {
                    if (Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarranty || Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly)
                    {
                        CoverageYears = 2;
                    }
                    else if (Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarranty || Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarrantyStatusOnly)
                    {
                        CoverageYears = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in UpdateCarepackInfo : " + ex.Message);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("UpdateCarepackInfo: Exiting", DebugLog.IndentType.Outdent);
            return true;
        }

        /// <summary>
        /// To throttle, return false if <= throttleValue
        /// </summary>
        public bool ThrottleEnable()
        {
            // Draws from 1 to 99, because Random.Next excludes its upper bound, and returns false
            // when the draw is at or below Throttle. Example: Throttle 30 returns false for 30 of
            // the 99 outcomes. Throttle 99 or more always returns false, and 0 or less returns
            // false without drawing.
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ThrottleEnable: Throttle=" + Throttle.ToString());
            if (Throttle > 0)
            {
                Random rand = new Random();
                int randNum = rand.Next(1, 100);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Random Number: " + randNum.ToString());
                if (randNum <= Throttle)
                    return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Routine to return product name associated with the true P/N product
        /// </summary>
        public void PerformProductIDLookup()
        {
            // Sends the serial only when Common.OptedIn, and the source name passed depends on
            // IsForHPSA. A non-null result overwrites the product number (except under
            // Common.IsHPSA8) and all three OIDs, each persisted by its setter. It then re-fetches
            // the image: the large URL under IsHPSA8, otherwise the small one when present.
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered PerformProductIDLookup for " + m_ProductNumber, DebugLog.IndentType.Indent);

            try
            {
                ProductIDServiceResult ret = ProductQuery.GetProductIDLookup(CommandLineOptions.IsForHPSA ? "HPSF" : "HPWC",
                    Common.OptedIn ? m_SerialNumber : string.Empty,
                    string.Empty,
                    m_ProductNumber);

                if (ret != null)
                {
                    // HPSA 8 sends empty product number.  No need to overwite the productnumber
                    if (!Common.IsHPSA8) ProductNumber = ret.ProductNumber;

                    // A name of one character is not saved, and the existing name is kept.
                    if (ret.ProductName.Length > 1)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Saving following product name from productId service to registry: " + ret.ProductName);
                        ProductName = ret.ProductName;
                    }

                    ProductNameOID = ret.ProductNameOid.ToString();
                    ProductSeriesOID = ret.ProductSeriesOid.ToString();
                    SupportNameOID = ret.SupportNameOid.ToString();

                    // set this to empty to trigger call to get latest image
                    ProductImageFile = string.Empty;

                    // Get product image url from result and retrieve its bitmap
                    if (!CommandLineOptions.IsForHPSA)
                    GetProductBitmapImage(null, Common.IsHPSA8 ? ret.LgImgUri : (string.IsNullOrEmpty(ret.SmImgUri) ? ret.LgImgUri : ret.SmImgUri));
                }

                // clear product name if <= 3 chars
                if (m_ProductName.Length <= 3)
                {
                    // These checks run even when the service returned nothing, so a short name
                    // loaded from the registry is cleared too. The following check also clears any
                    // name containing error in any letter case.
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ProductName is less than 4 characters: " + m_ProductName);
                    ProductName = string.Empty;
                }

                // Clear product name anyway if it contains the word error in it
                if (m_ProductName.ToLower().Contains("error"))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ProductName contains 'error': " + m_ProductName);
                    ProductName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in PerformProductIDLookup: " + ex.Message);
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting PerformProductIDLookup for " + m_ProductNumber, DebugLog.IndentType.Outdent);
        }

        /// <summary>
        /// Returns null on any failure, network or image decoding. The caller uses null to fall
        /// back to the next image source.
        /// </summary>
        private Image GetImageFromUrl(string imageUrl)
        {
            Image img = null;
            try
            {
                using (HttpWebResponse response = ProductQuery.GetWebResponse(imageUrl, "GET", "", ""))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        img = System.Drawing.Image.FromStream(stream);
                        stream.Close();
                    }
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in GetProductBitmapImage getting product image from hub: " + ex.Message);
            }

            return img;
        }

        /// <summary>
        /// Routine to return Bitmap Image associated with the product number
        /// </summary>
        public BitmapImage GetProductBitmapImage(System.Drawing.Color? backColor = null, string imageUrl = null)
        {
            // Image sources are tried in this order: the cached file, a download (only when a
            // product name OID is known), the bundled image for the line code and hardware family,
            // then a generic image chosen by ProductType, such as Printer or Other. The path
            // actually used, or an empty string after an exception, is stored in ProductImageFile.
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("GetProductBitmapImage: imageUrl=" + (string.IsNullOrEmpty(imageUrl) ? "null" : imageUrl));

            // Cached images live directly in ProductImagesFolder for PCs and in a subfolder named
            // by the serial for attached products, one PNG per product number.
            string imageFolder = IsPCProduct ? Common.ProductImagesFolder : (Common.ProductImagesFolder + m_SerialNumber);
            string imageFile = imageFolder + "\\" + m_ProductNumber + ".png";

            BitmapImage bitmapImg = null;

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("GetProductBitmapImage: SerialNumber=" + m_SerialNumber + " ProductNumber=" + m_ProductNumber);


            try
            {
                if (File.Exists(imageFile))
                {
                    bitmapImg = Common.GetBitMapImageFrom(imageFile, backColor);
                }
                else
                {

                    System.Drawing.Image img = null;
                    if (m_ProducNametOID != String.Empty)
                    {
                        // Via productid_svc and number.com url url returned by productid
                        if (imageUrl == null)
                        {
                            // return URL performs a 302 temp. redirect to the actual image url.  So we need to force httpwebrequest to not auto redirect when trying to get the image
                            img = GetImageFromUrl(ProductQuery.GetProductImageURL(ProductNameOID, Common.IsHPSA8));
                        }
                        else
                        {
                            // image url returned by webservice
                            img = GetImageFromUrl(imageUrl);

                            // picture not found for the supplied picture url. try old method now
                            if (img == null)
                                img = GetImageFromUrl(ProductQuery.GetProductImageURL(ProductNameOID, Common.IsHPSA8));
                        }
                    }

                    // No downloaded image. For example, line code K5 with family 12 looks for
                    // ProductLines\K5\12.png under the application path before using the generic
                    // image.
                    if (img == null)
                    {
                        // lookup image for each ProductLineCode / HardwareFamilyCode
                        imageFile = Common.AppPath + "\\Resources\\Images\\ProductLines\\" + m_ProductLineCode + @"\" + m_HardwareFamilyCode.ToString() + ".png";
                        if (File.Exists(imageFile))
                        {
                            bitmapImg = Common.GetBitMapImageFrom(imageFile, backColor);
                        }
                        else
                        {
                            // Final Fallback : Generic Notebook/Desktop image
                            imageFile = Common.AppPath + "\\Resources\\Images\\GenericProducts\\" + ProductType + ".png";
                            bitmapImg = Common.GetBitMapImageFrom(imageFile, backColor);
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(imageFolder))
                        {
                            Directory.CreateDirectory(imageFolder);
                        }

                        // Downloaded images are saved as PNG into the cache, so later calls find
                        // them through File.Exists above.
                        img.Save(imageFile, System.Drawing.Imaging.ImageFormat.Png);
                        bitmapImg = Common.GetBitMapImageFrom(imageFile, backColor);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in GetProductBitmapImage: " + ex.Message);
                // After an exception the stored image path is cleared, so
                // InitWarrantyAndProductDetails sees an empty ProductImageFile and tries again.
                imageFile = string.Empty;
            }

            ProductImageFile = imageFile;
            return bitmapImg;
        }

        /// <summary>
        /// Removes the main and backup scheduled tasks, then clears the stored task name through
        /// its setter.
        /// </summary>
        public void RemoveTasks()
        {
            TaskCreator.RemoveTask(Common.WarrantyTaskName(this));
            RemoveBackupTask();
            CurrentScheduledTask = string.Empty;
        }
        public void RemoveBackupTask()
        {
            TaskCreator.RemoveTask(Common.WarrantyBackupTaskName(this));
            // When the serial has changed since its first assignment, the backup task named with
            // the original serial is removed too.
            if (m_OriginalSerial != m_SerialNumber)
            {
                TaskCreator.RemoveTask(Common.WarrantyTaskName() + "_" + m_OriginalSerial + "_backup");
            }
        }

        /// <summary>
        /// Each reset value is the one its setter treats as absent (empty, 0, MinValue, or true for
        /// CarepackEnabled), so most registry entries are deleted rather than overwritten. The next
        /// NeedToPullCarepackLink then sees an empty link and a stale check date.
        /// </summary>
        public void ClearCLMCache()
        {
            CarepackLink = string.Empty;
            CarepackCheckDate = DateTime.MinValue;
            CarepackPostponeDate = DateTime.MinValue;
            CoverageYears = 0;
            CarepackCategoryIndex = 0;
            CarepackEnabled = true;
            Throttle = 0;
            ThrottlePeriod = 0;
            DiscountText = string.Empty;
            DiscountExpiryDate = DateTime.MinValue;
            OfferTitle = string.Empty;
            EOLPromo = string.Empty;
            CTAText = string.Empty;
            Video = false;
        }

        /// <summary>
        /// Routine to perform common resets/cleanups for a product
        /// </summary>
        public void ResetProduct()
        {
            // Clears looked-up and cached state so that the next InitWarrantyAndProductDetails
            // starts over. This covers the CLM cache, product lookup data, MFGDate, the cached
            // image, tasks, termination and WSD data, and the warranty object.
            IsObsolete = false;

            ClearCLMCache();

            ProductCheckDate = DateTime.MinValue;
            BaseWarrantyPeriod = 0;
            MFGDate = DateTime.MinValue;

            ProductNameOID = string.Empty;
            ProductSeriesOID = string.Empty;
            SupportNameOID = string.Empty;
            HardwareFamilyCode = 0;
            LiveDate = DateTime.MinValue;
            ObsoleteDate = DateTime.MinValue;
            EOSDate = DateTime.MinValue;
            ProductLineCode = string.Empty;
            ESCount = 0;
            ReminderCount = 0;
            IsIneligibilityCodePosted = false;

            // delete cached product image, if it is not found in resources folder
            if (m_ProductImageFile != null && File.Exists(m_ProductImageFile) && m_ProductImageFile.Contains("ProgramData"))
            {
                try
                {
                    // Only a cached copy whose path contains ProgramData is deleted, so bundled
                    // images under the application path survive. A failed delete is ignored.
                    File.Delete(m_ProductImageFile);
                }
                catch // if the file cannot be deleted, ignore the exception
                {
                }
            }

            ProductImageFile = string.Empty;
            CurrentScheduledTask = string.Empty;

            m_warrantyInfo = null; // set to null, so new object is created

            ResetWSD();

            RemoveTasks();

            ResetTermination();

            // IsValidSerial runs again, which re-derives MFGDate from the serial now that it was
            // cleared above.
            if (IsValidSerial() && Warranty != null)
            {
                Warranty.SetWarrantyDates();

                Warranty.SetWarrantyPeriodStates();
            }
        }

        /// <summary>
        /// Routine to reset WSD
        /// </summary>
        public void ResetWSD()
        {
            // Removes stored warranty start data: the entitlement XML, the serial-named subkey
            // under Common.HPSFWarrantyRegKey, and warLog.xml in the warranty data folder.
            // DeleteSubKey with false does not throw when the subkey is missing. For attached
            // products, that subkey is where BornOnDate reads WSD.
            if (Warranty != null)
            {
                try
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ResetWSD: deleting Warranty.EntitlementXmlFile: " + this.Warranty.EntitlementXmlFile);
                    if (File.Exists(Warranty.EntitlementXmlFile))
                    {
                        File.Delete(Warranty.EntitlementXmlFile);
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception deleting Warranty.EntitlementXmlFile: " + ex.Message);
                }
            }

            // only perform SF cleanup when launched standalone and not via POST
            if (Common.HPSFWarrantyRegKey != null)
            {
                Common.HPSFWarrantyRegKey.DeleteSubKey(m_SerialNumber, false);
            }

            if (File.Exists(Common.WarrantyDataFolder + "warLog.xml"))
            {
                File.Delete(Common.WarrantyDataFolder + "warLog.xml");
            }
        }

        /// <summary>
        /// Clears registry value that does not participate in BoD calculation so that stale values do not stay around for too long
        /// </summary>
        public void ResetTermination()
        {
            // Each setter persists its value, so the registry ends up holding Terminated as False
            // and empty strings rather than deleted values.
            this.IsTerminated = false;
            this.TerminationReason = string.Empty;
            this.TerminationDate = string.Empty;
            this.PostponeReason = string.Empty;
            this.PostponeDate = string.Empty;
        }

        /// <summary>
        /// Used in debug logs. Unset or missing warranty dates print as Not available, while the
        /// discount expiry always prints in the MMM dd, yyyy pattern, even when unset.
        /// </summary>
        public override string ToString()
        {
            return ProductType + ": " + m_ProductName + " (" + m_SerialNumber + " : " + m_ProductNumber + " : " + m_ProductLineCode + ") WSD: " + (Warranty == null ? "Not available" : (Warranty.WarrantyStartDate.Year == 1 ? "Not available" : Warranty.WarrantyStartDate.ToShortDateString()))
                + " WED: " + (Warranty == null ? "Not available" : (Warranty.overallWarrantyEndDate.Year == 1 ? "Not available" : Warranty.overallWarrantyEndDate.ToShortDateString()))
                + " DiscountExpiryDate=" + this.DiscountExpiryDate.ToString("MMM dd, yyyy");
        }
        #endregion Private Methods
    }
}
