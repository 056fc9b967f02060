/*
 * Holds one service center's display data as bindable properties, plus a command that flips the
 * item between expanded and collapsed. Every property follows one pattern: a private backing
 * field, a getter, and a setter. The setter stores a differing value and then raises
 * PropertyChanged with the property's own name, so bindings refresh on every assignment, even when
 * the value is unchanged. No code here loads, validates or formats the data. The IsShow flags,
 * gridWidth and IsExpand are plain state for the view to read, and IsExpand changes through
 * ExpandCollapseCmd or direct assignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.UI.ViewModel;

namespace ContactTechnicalSupport.ViewModel
{
    public class ServiceCenterItemVM : ViewModelBase
    {
        /// <summary>
        /// Gives the item its only non-default starting value; every other field keeps its language
        /// default (null strings, 0.0 coordinates, false flags).
        /// </summary>
        public ServiceCenterItemVM()
        {
            // Writes the backing field directly, so the 320 default is in place before any binding
            // attaches and no PropertyChanged is raised during construction.
            _gridWidth = 320;
        }

        /// <summary>
        /// Null until ExpandCollapseCmd is first read; created lazily and then reused, so every
        /// binding that reads the property gets the same command instance.
        /// </summary>
        RelayCommand _ExpandCollapseCmd;
        public RelayCommand ExpandCollapseCmd
        {
            get
            {

                if (_ExpandCollapseCmd == null)
                {
                    // Wraps ExpandCollapse, which ignores its argument, so any command parameter,
                    // including null, just toggles the state.
                    _ExpandCollapseCmd = new RelayCommand(new Action<object>(ExpandCollapse));
                }
                return _ExpandCollapseCmd;
            }
        }

        /// <summary>
        /// Inverts IsExpand through the property setter, so each call raises PropertyChanged for
        /// IsExpand. Two calls in a row return the item to its starting state, for example false to
        /// true and back to false.
        /// </summary>
        private void ExpandCollapse(object obj)
        {

            if (IsExpand)
            {
                IsExpand = false;
            }
            else
            {
                IsExpand = true;
            }
        }

        private string _name;
        public string name
        {
            get { return _name; }
            set
            {
                // The inequality check only guards the store. The notification below sits outside
                // it, so assigning the same name again still refreshes any binding on it.
                if (_name != value)
                {
                    _name = value;
                }
                OnPropertyChanged("name");
            }
        }

        /// <summary>
        /// Can stay null if never assigned; the getter returns whatever was last stored, with no
        /// substitution for null or empty text.
        /// </summary>
        private string _note;

        public string note
        {
            get { return _note; }
            set
            {
                if (_note != value)
                {
                    _note = value;
                }
                OnPropertyChanged("note");
            }
        }

        private string _street1;
        public string street1
        {
            get { return _street1; }
            set
            {
                if (_street1 != value)
                {
                    _street1 = value;
                }
                OnPropertyChanged("street1");
            }
        }

        private string _street2;
        public string street2
        {
            get { return _street2; }
            set
            {
                if (_street2 != value)
                {
                    _street2 = value;
                }
                OnPropertyChanged("street2");
            }
        }

        private string _city;
        public string city
        {
            get { return _city; }
            set
            {
                if (_city != value)
                {
                    _city = value;
                }
                OnPropertyChanged("city");
            }
        }
       
        /// <summary>
        /// Kept as text rather than a number, so the value is stored exactly as assigned, with no
        /// parsing, trimming or padding here.
        /// </summary>
        private string _zipCd;
        public string zipCd
        {
            get { return _zipCd; }
            set
            {
                if (_zipCd != value)
                {
                    _zipCd = value;
                }
                OnPropertyChanged("zipCd");
            }
        }

        private string _state;
        public string state
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                }
                OnPropertyChanged("state");
            }
        }

        /// <summary>
        /// countryCd and country are independent fields. Setting one never updates the other, so
        /// the caller must keep them consistent.
        /// </summary>
        private string _countryCd;
        public string countryCd
        {
            get { return _countryCd; }
            set
            {
                if (_countryCd != value)
                {
                    _countryCd = value;
                }
                OnPropertyChanged("countryCd");
            }
        }

        private string _country;
        public string country
        {
            get { return _country; }
            set
            {
                if (_country != value)
                {
                    _country = value;
                }
                OnPropertyChanged("country");
            }
        }

        /// <summary>
        /// Whatever text is assigned is stored as given. This class adds no placeholder for an
        /// empty phone number.
        /// </summary>
        private string _phone;
        public string phone
        {
            get { return _phone; }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                }
                OnPropertyChanged("phone");
            }
        }

        private string _url;
        public string url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                }
                OnPropertyChanged("url");
            }
        }

        private string _email;
        public string email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                }
                OnPropertyChanged("email");
            }
        }

        private string _whDesc;
        public string whDesc
        {
            get { return _whDesc; }
            set
            {
                if (_whDesc != value)
                {
                    _whDesc = value;
                }
                OnPropertyChanged("whDesc");
            }
        }

        /// <summary>
        /// Despite its name this is a string, compared by value; ordering or numbering, if any,
        /// comes from whoever assigns it.
        /// </summary>
        private string _index;
        public string index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                }
                OnPropertyChanged("index");
            }
        }

        private string _unit;
        public string unit
        {
            get { return _unit; }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                }
                OnPropertyChanged("unit");
            }
        }

        /// <summary>
        /// Compared with != before storing, so a NaN value always counts as different; the setter
        /// notifies in every case regardless.
        /// </summary>
        private double _latitude;
        public double latitude
        {
            get { return _latitude; }
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                }
                OnPropertyChanged("latitude");
            }
        }
        
        private double _longitude;
        public double longitude
        {
            get { return _longitude; }
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                }
                OnPropertyChanged("longitude");
            }
        }
        /// <summary>
        /// Stored as text while latitude and longitude are doubles, so this class does no
        /// arithmetic on positions and keeps any units inside the string.
        /// </summary>
        private string _distance;
        public string distance
        {
            get { return _distance; }
            set
            {
                if (_distance != value)
                {
                    _distance = value;
                }
                OnPropertyChanged("distance");
            }
        }

        /// <summary>
        /// Starts false like every IsShow flag here, since the constructor leaves these fields at
        /// their default.
        /// </summary>
        private bool _IsShowPhone;
        public bool IsShowPhone
        {
            get { return _IsShowPhone; }
            set
            {
                if (_IsShowPhone != value)
                {
                    _IsShowPhone = value;
                }
                OnPropertyChanged("IsShowPhone");
            }
        }


        /// <summary>
        /// Set to 320 by the constructor; later changes go through gridWidth and raise a
        /// notification.
        /// </summary>
        private int _gridWidth;

        public int gridWidth
        {
            get { return _gridWidth; }
            set
            {
                if (_gridWidth != value)
                {
                    _gridWidth = value;
                }
                OnPropertyChanged("gridWidth");
            }
        }


        private bool _IsShowZip;
        public bool IsShowZip
        {
            get { return _IsShowZip; }
            set
            {
                if (_IsShowZip != value)
                {
                    _IsShowZip = value;
                }
                OnPropertyChanged("IsShowZip");
            }
        }


        private bool _IsShowEmail;
        public bool IsShowEmail
        {
            get { return _IsShowEmail; }
            set
            {
                if (_IsShowEmail != value)
                {
                    _IsShowEmail = value;
                }
                OnPropertyChanged("IsShowEmail");
            }
        }

        private bool _IsShowWebSite;
        public bool IsShowWebSite
        {
            get { return _IsShowWebSite; }
            set
            {
                if (_IsShowWebSite != value)
                {
                    _IsShowWebSite = value;
                }
                OnPropertyChanged("IsShowWebSite");
            }
        }

        private bool _IsShowWorkingHour;
        public bool IsShowWorkingHour
        {
            get { return _IsShowWorkingHour; }
            set
            {
                if (_IsShowWorkingHour != value)
                {
                    _IsShowWorkingHour = value;
                }
                OnPropertyChanged("IsShowWorkingHour");
            }
        }

        /// <summary>
        /// Starts false. ExpandCollapse is the command-driven way to change it; the setter can also
        /// be called directly.
        /// </summary>
        private bool _IsExpand;
        public bool IsExpand
        {
            get { return _IsExpand; }
            set
            {
                if (_IsExpand != value)
                {
                    _IsExpand = value;
                }
                OnPropertyChanged("IsExpand");
            }
        }
    }
}
