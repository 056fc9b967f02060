/*
 * Drives a reminder options view: which user choices to show, the remind-me-later and no-thanks
 * texts, and the upgrade-or-extend call to action. Assigning UserChoices derives the visibility
 * flags and the remind text from the list. Refresh reloads the texts for a product, and
 * HideControls clears them. Refresh reads UserChoices, so the choices must be assigned first for
 * the call-to-action text to appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRo.Utils;
using SydaRo.Models;
using static SydaRo.Models.warrantyInfo;

namespace SydaRo.ViewModel
{
    public class ReminderStatusVM : BindableBase
    {
        private List<UserOptions> _userChoices;
        private string _txtNoThanksClose;
        private string _txtRemindMeLater;
        private string _UpgradeOrExtend;
        private bool _showIDontUsePrinter;
        private bool _showUserOptions;
        private bool _showRemindMeLater;

        /// <summary>
        /// Loads the no-thanks text at construction; Refresh loads it again using the same key.
        /// </summary>
        public ReminderStatusVM()
        {
            _txtNoThanksClose = Localization.GetLocalizedEntry("txtNoThanksNotInterested");
        }
        public List<UserOptions> UserChoices
        {
            get
            {
                return _userChoices;
            }
            set
            {
                // The list field is written directly, without SetProperty; the flags derived below
                // are set through their own properties.
                _userChoices = value;


                if (_userChoices != null)
                {
                    ShowUserOptions = true;
                    // Shows the no-longer-use-this-printer option only when that choice is in the
                    // list.
                    ShowIDontUsePrinter = _userChoices.Contains(UserOptions.INoLongerUseThisPrinter);

                    for (int i = 0; i < _userChoices.Count; i++)
                    {
                        // Matches on the enum member's name, so any choice whose name starts with
                        // RemindMe counts, and only the first one found sets the text. If none
                        // matches, TxtRemindMeLater and ShowRemindMeLater keep their earlier
                        // values.
                        if (_userChoices[i].ToString().StartsWith("RemindMe"))
                        {
                            TxtRemindMeLater = Localization.GetLocalizedEntry(Localization.GetTranslationKeyForUserChoice(_userChoices[i]));
                            // A choice with no translated text leaves the remind-me-later option
                            // hidden.
                            ShowRemindMeLater = (string.IsNullOrEmpty(TxtRemindMeLater) ? false : true);
                            break; 
                        }
                    }

                   
                }
                else
                {
                    // This branch does not change ShowRemindMeLater, which is why HideControls
                    // clears it separately.
                    ShowUserOptions = false;
                    ShowIDontUsePrinter = false;
                }
            }
        }
        public string TxtNoThanksClose
        {
            get { return _txtNoThanksClose; }
            set { SetProperty(ref _txtNoThanksClose, value); }
        }
        public string TxtRemindMeLater
        {
            get { return _txtRemindMeLater; }
            set { SetProperty(ref _txtRemindMeLater, value); }
        }

        public string UpgradeOrExtend
        {
            get { return _UpgradeOrExtend; }
            set { SetProperty(ref _UpgradeOrExtend, value); }
        }

        /// <summary>
        /// Read from Common on every get; there is no setter.
        /// </summary>
        public bool ShowFeedback
        {
            get
            {
                return Common.IsNewHPCFAvailable;
            }
        }

        public bool ShowIDontUsePrinter
        {
            get { return _showIDontUsePrinter; }
            set { SetProperty(ref _showIDontUsePrinter, value); }
        }

        public bool ShowUserOptions
        {
            get { return _showUserOptions; }
            set { SetProperty(ref _showUserOptions, value); }
        }
  
        public bool ShowRemindMeLater
        {
            get { return _showRemindMeLater; }
            set { SetProperty(ref _showRemindMeLater, value); }
        }

        /// <summary>
        /// product is read only when UserChoices is non-null, and in that case it must not be null.
        /// </summary>
        public void Refresh(GenericProductBase product)
        {
            TxtNoThanksClose = Localization.GetLocalizedEntry("txtNoThanksNotInterested");

            // UserChoices may be null so don't need to worry about ShowRemindMeLater and ShowIDntUseYourPrinter
            if (UserChoices != null)
            {
                UpgradeOrExtend = product.CTAText;
            }
            else
            {
                UpgradeOrExtend = string.Empty;
            }
        }

        /// <summary>
        /// Setting UserChoices to null already hides the option list and the printer option.
        /// Remind-me-later and the call-to-action text are cleared here because that path leaves
        /// them as they were. TxtRemindMeLater keeps its last text.
        /// </summary>
        public void HideControls()
        {
            UserChoices = null;
            ShowIDontUsePrinter = false;
            UpgradeOrExtend = string.Empty;
            ShowRemindMeLater = false;
        }
    }
}
