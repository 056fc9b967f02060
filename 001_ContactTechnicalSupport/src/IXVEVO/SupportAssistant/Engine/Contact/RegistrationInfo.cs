using System;
using System.IO;
using System.Xml.Serialization;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>
    /// What the Support Assistant hands the contact program: the user, the device and the contact
    /// option chosen, and the problem. It is read from the user's
    /// %LOCALAPPDATA%\MellaDor\IXVEVO Support Framework\RegistrationInfo.xml (this class as
    /// XmlSerializer writes it) when first asked for; without the file every value is empty.
    /// </summary>
    public class RegistrationInfo
    {
        static RegistrationInfo _instance;

        public static string FilePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\IXVEVO Support Framework\\RegistrationInfo.xml"; }
        }

        public static RegistrationInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (File.Exists(FilePath))
                    {
                        using (var stream = File.OpenRead(FilePath))
                            _instance = (RegistrationInfo)new XmlSerializer(typeof(RegistrationInfo)).Deserialize(stream);
                    }
                    else
                    {
                        _instance = new RegistrationInfo();
                    }
                }
                return _instance;
            }
        }

        /// <summary>Product number and serial number of this PC, e.g. "1A2B3CD5CD1234XYZ".</summary>
        public string SystemID { get; set; }

        /// <summary>The device the contact is for; empty for this PC.</summary>
        public string SelectDeviceSN { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string ProblemDescription { get; set; }

        /// <summary>The contact option chosen.</summary>
        public ContactOption OptionSelect { get; set; } = new ContactOption();
    }
}
