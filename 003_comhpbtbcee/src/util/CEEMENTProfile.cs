/*
 * Gathers the client identity values that go into requests: a UUID read from the HKLM registry, a
 * country code, a language-country code and a TAPI country id from the native CeeUtil library, and
 * an OS description string. The native lookups return the string "0" when they report failure
 * instead of throwing; only getUUID throws, wrapping any registry error in a ProfileException.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;
using System.Text;
using com.hp.btb.cee.configurator;

namespace com.hp.btb.cee.util
{
	public class CEEMENTProfile
    {
		#region Data member

        /// <summary>
        /// Native buffers are sized as the code length plus one for the terminator: 3 characters
        /// for the country code and 6 for the language-country code.
        /// </summary>
        private const int COUNTRY_CODE_LENGTH = 2;
        private const int LANGCOUNTRY_CODE_LENGTH = 5;

        [DllImport("CeeUtil.Dll")]
        private static extern bool getTAPICountryId(ref UInt32 countryId);

        [DllImport("CeeUtil.Dll")]
        private static extern bool getUserCountryCode(StringBuilder buf, int bufSize);

        [DllImport("CeeUtil.Dll")]
        private static extern bool getUserLangCountryCode(StringBuilder buf, int bufSize);

		private const string UUID_KEY_NAME = "UUID";
		private const string SOFTWARE_KEY = "Software";
		private const string HP_KEY = "Velvito-Calmelix";
		private const string SYSTEM_PROPERTIES_KEY = "System Properties";

		#endregion

		#region Public method

		/// <summary>
		/// Default Constructor
		/// </summary>
        public CEEMENTProfile()
        {

        }
        
        /// ------------------------------------
        /// Member function of class CEEMENTProfile
        /// 
        /// This method get system UUID value
        /// 
        /// @parm	No parm
        /// @return	string
        public string getUUID()
		{
			string uuid = null;

			try
			{
				string objKeyName = Path.Combine(SOFTWARE_KEY, HP_KEY, SYSTEM_PROPERTIES_KEY);

				// Yields null both when the key is missing and when the value is missing; a
				// non-string value fails the cast and is rethrown as ProfileException.
				uuid = (string) Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + objKeyName, UUID_KEY_NAME, null);
			}
			catch(Exception ex)
			{
				throw new ProfileException("Error getting UUID: " + ex.Message);
			}

			return uuid;
		}

        public string getUserCountryCode()
        {
                StringBuilder sbUserCountryCode = new StringBuilder(COUNTRY_CODE_LENGTH + 1);
                // Capacity is passed as the buffer size so the native call knows how much it may
                // write.
                if (getUserCountryCode(sbUserCountryCode, sbUserCountryCode.Capacity))
                 {
                    return sbUserCountryCode.ToString();
                 }
                 else
                        return "0";
        }

        public string getUserLangCountryCode()
        {
            StringBuilder sbUserLangCountryCode = new StringBuilder(LANGCOUNTRY_CODE_LENGTH + 1);
            if (getUserLangCountryCode(sbUserLangCountryCode, sbUserLangCountryCode.Capacity))
            {
                return sbUserLangCountryCode.ToString();
            }
            else
                return "0";
        }


        public string getTAPICountryId()
        {
            UInt32 countryId = 0;
            // On failure the result is "0", which cannot be told apart from a real id of 0.
            if (getTAPICountryId(ref countryId))
            {
                return countryId.ToString();
            }
            else
                return "0";
        }

        public static string getOperationSystem()
        {
            string sOSInfo;// Info: platform:major:minor:service pack
            string osName = System.Environment.OSVersion.Platform.ToString();
            int osMajor = (System.Environment.OSVersion.Version.Major);
            int osMinor = (System.Environment.OSVersion.Version.Minor);
            string osSP = (System.Environment.OSVersion.ServicePack);
            // Joins platform, major, minor and service pack with colons; for Win32NT 10.0 with no
            // service pack this gives "Win32NT:10:0:".
            sOSInfo= osName + ":" + osMajor + ":" + osMinor + ":" + osSP;
            return sOSInfo;
        }
        

        #endregion
    }

}
