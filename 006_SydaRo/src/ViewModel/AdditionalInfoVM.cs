/*
 * Holds the texts that an additional-information view shows: two disclaimer strings and the
 * product's name, number, number caption and serial, each stored through the inherited
 * SetProperty.
 */
using SydaRo.Utils;
using SydaRo.Models;

namespace SydaRo.ViewModel
{
    public class AdditionalInfoVM : BindableBase
    {
        private string _txtDisclaimer;
        private string _txtDisclaimerBold;

        /// <summary>
        /// Nothing is assigned here, so every text stays null until a caller sets it.
        /// </summary>
        public AdditionalInfoVM()
        {
        }
        /// <summary>
        /// As with every property in this class, the setter stores through SetProperty from
        /// BindableBase instead of writing the field directly.
        /// </summary>
        public string TxtDisclaimer
        {
            get { return _txtDisclaimer; }
            set { SetProperty(ref _txtDisclaimer, value); }
        }
        public string TxtDisclaimerBold
        {
            get { return _txtDisclaimerBold; }
            set { SetProperty(ref _txtDisclaimerBold, value); }
        }
        private string _ProductName;
        private string _ProductNumberCaption;
        private string _ProductNumber;
        private string _SerialNumber;

        public string ProductName
        {
            get { return _ProductName; }
            set { SetProperty(ref _ProductName, value); }
        }

        /// <summary>
        /// The caption and the number are separate properties, so the label and the value can be
        /// set independently.
        /// </summary>
        public string ProductNumberCaption
        {
            get { return _ProductNumberCaption; }
            set { SetProperty(ref _ProductNumberCaption, value); }
        }

        public string ProductNumber
        {
            get { return _ProductNumber; }
            set { SetProperty(ref _ProductNumber, value); }
        }
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { SetProperty(ref _SerialNumber, value); }
        }

    }
}
