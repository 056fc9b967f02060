/*
 * Encrypts and decrypts strings with the Windows Data Protection API at machine scope. Both
 * directions use the same fixed entropy bytes, so data protected by EncryptString can only be
 * unprotected by DecryptString or by code passing identical entropy. Failures never throw:
 * encryption yields null and decryption yields an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.SupportFramework.Common.Utilities;


namespace SydaRo.Models
{
    static public class EncryptUtil
    {
        /// <summary>
        /// Encodes the text as UTF-16 before protecting it. Null input or a protection error is
        /// logged, and the method returns null.
        /// </summary>
        public static byte[] EncryptString(string value)
        {
            try
            {
                byte[] rawValueBytes = Encoding.Unicode.GetBytes(value);
                // LocalMachine scope ties the ciphertext to this computer, not to one user
                // account, so it will not unprotect on another machine.
                return ProtectedData.Protect(rawValueBytes, GetRandomEntropy(), DataProtectionScope.LocalMachine);
            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in EncryptString: " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns String.Empty for null or empty input, for any unprotect failure and for an empty
        /// plaintext. An encrypted empty string therefore reads back the same as a failure.
        /// </summary>
        public static string DecryptString(byte[] data)
        {
            try
            {
                byte[] rawValueBytes = data;
                byte[] decryptedBytes = null;
                if (rawValueBytes != null && rawValueBytes.Length > 0)
                {
                    decryptedBytes = ProtectedData.Unprotect(rawValueBytes, GetRandomEntropy(), DataProtectionScope.LocalMachine);
                }

                if (decryptedBytes != null && decryptedBytes.Length > 0)
                {
                    return Encoding.Unicode.GetString(decryptedBytes);
                }
            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in DecryptString: " + e.Message);
                }

            }
            return String.Empty;
        }


        /// <summary>
        /// Returns the same ASCII bytes on every call, whatever the name says. Changing them would
        /// stop all previously stored data from decrypting.
        /// </summary>
        private static byte[] GetRandomEntropy()
        {
            return Encoding.ASCII.GetBytes("HPWCDPKey");
        }
    }
}
