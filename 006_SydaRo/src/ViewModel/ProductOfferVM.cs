/*
 * Holds the texts and switches of a product offer view: titles, care pack items, a video toggle,
 * and disclaimer and phone-offer strings read from localization. Two texts depend on other state.
 * The printer discount disclaimer changes when a refurbished title is set for a printer, and the
 * phone offer text is chosen from the system country code the first time it is read. IsPrinter
 * must be set before OfferTitle is assigned and before PhoneOfferPC_Ow is first read, or those
 * choices will not see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRo.Utils;
using SydaRo.Models;

namespace SydaRo.ViewModel
{
    public class ProductOfferVM : BindableBase
    {
        private bool _ShowVideo;
        /// <summary>
        /// The care pack plan starts visible and the offer title starts as an empty string rather
        /// than null.
        /// </summary>
        private bool _ShowCarePackPlan = true;
        private string _OfferTitle = string.Empty;
        private string _OfferDesc;
        private string _CarePackPlanTitle;
        private List<string> _CarePackItems = new List<string>();
        private string _CarepackInfo;
        public ProductOfferVM()
        {
        }
        /// <summary>
        /// A plain auto-property that does not go through SetProperty; it only feeds the choices
        /// made in OfferTitle and PhoneOfferPC_Ow.
        /// </summary>
        public bool IsPrinter { get; set; }
        public bool ShowVideo
        {
            get { return _ShowVideo; }
            set { SetProperty(ref _ShowVideo, value); }
        }
        public bool ShowCarePackPlan
        {
            get { return _ShowCarePackPlan; }
            set { SetProperty(ref _ShowCarePackPlan, value); }
        }

        public string OfferTitle
        {
            get { return _OfferTitle; }
            set {
                SetProperty(ref _OfferTitle, value);

                // The match ignores case, so a title such as "Refurbished Offer" on a printer
                // swaps in the refurbished disclaimer. If IsPrinter is still false at this point,
                // the default disclaimer stays.
                if (OfferTitle.ToLowerInvariant().Contains("refurbished") && IsPrinter)
                {
                    DiscountDisclaimerPrinterOw = Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter1_Ow_Refurbished");
                }
            }

        }
        public string OfferDesc
        {
            get { return _OfferDesc; }
            set { SetProperty(ref _OfferDesc, value); }
        }
        public string CarePackPlanTitle
        {
            get { return _CarePackPlanTitle; }
            set { SetProperty(ref _CarePackPlanTitle, value); }
        }
        public List<string> CarePackItems
        {
            get { return _CarePackItems; }
            set { SetProperty(ref _CarePackItems, value); }
        }

        public string CarepackInfo
        {
            get { return _CarepackInfo; }
            set { SetProperty(ref _CarepackInfo, value); }
        }
        public string WatchVideo
        {
            get
            {
                return Localization.GetLocalizedEntry("txtWatchVideo");
            }
        }

        /// <summary>
        /// Loaded with the default printer disclaimer when the object is built; its setter writes
        /// the field directly instead of using SetProperty.
        /// </summary>
        private string _DiscountDisclaimerPrinterOw = Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter1_Ow");
        public string DiscountDisclaimerPrinterOw
        {
            get
            {
                return _DiscountDisclaimerPrinterOw;
            }
            set
            {
                _DiscountDisclaimerPrinterOw = value;
            }
        }
        public string DiscountDisclaimerPrinterOw2
        {
            get
            {
                return Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter2_Ow");
            }
        }


        private string _PhoneOfferPC_Ow;

        public string PhoneOfferPC_Ow
        {
            get
            {
                // The looked-up text is cached in the field. An empty result is looked up again on
                // the next read, and assigning null or empty through the setter forces a new
                // lookup.
                if (string.IsNullOrEmpty(_PhoneOfferPC_Ow))
                {
                    // US printers get their own key, and there is no fallback if that key has no
                    // text.
                    if (IsPrinter && _countryCodeMark == "_US")
                    {
                        _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow_Printer_US");
                    }
                    else
                    {
                        // Appends the country mark to the key, so country code "de" gives the key
                        // "txtPhoneOfferPC_Ow_DE".
                        _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow" + _countryCodeMark);
                        // Load generic text
                        if (string.IsNullOrEmpty(_PhoneOfferPC_Ow))
                        {
                            // Falls back to the key without a country suffix when the country has
                            // no text of its own.
                            _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow");
                        }
                    }
                }
                    
                return _PhoneOfferPC_Ow;
            }
            set { _PhoneOfferPC_Ow = value; }
        }
        /// <summary>
        /// Built once per instance from SystemInfo.CountryCode, upper-cased and prefixed with an
        /// underscore, so "us" becomes "_US".
        /// </summary>
        string _countryCodeMark = "_" + SystemInfo.CountryCode.ToUpper();
  
    }
}
