/*
 * Builds JSON POST requests to a support web API, signs each one in the AWS Signature Version 4
 * style, sends it and returns the reply text. The static constructor turns off HTTP caching and
 * makes sure the protected registry store holds the expected API key, encrypted through the
 * service interface. WebPost hashes the body and stores its UTF-8 byte length in the shared
 * ContentLength field. It then picks the host (a test-mode registry value overrides the default
 * and replaces webHost) and calls Sign, which reads ContentLength, so that field must be set
 * first. Any failure in WebPost comes back as an empty string.
 */
using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Net;
using System.Net.Cache;
using System.IO;
using Microsoft.Win32;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using IXVEVO.SupportFramework.Common;
using AppProperties = IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using IXVEVO.SupportFramework.ServiceManager.Utilities;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// All members are static, so webHost and ContentLength are shared by every caller of WebPost.
    /// </summary>
    public static class AWSUtil
    {
        #region Fields
        /// <summary>
        /// Region and service name go into both the credential scope and the signing-key chain, so
        /// changing either changes every signature.
        /// </summary>
        private const string RegionName = @"us-west-2";
        private const string ServiceName = @"apigateway";
        /// <summary>
        /// Default host and path prefix; WebPost overwrites it with the test-mode host when one is
        /// set, and the new value stays for every later call in the process.
        /// </summary>
        private static string webHost = @"api.support-gateway.example/v3";
        /// <summary>
        /// Written by WebPost just before each Sign call and read into the signed content-length
        /// header as a decimal string.
        /// </summary>
        private static string ContentLength;
        private const string ContentType = @"application/json";
        private const string Algorithm = @"AWS4-HMAC-SHA256";
        /// <summary>
        /// Sent in the Authorization header; Sign writes the same list inline into the canonical
        /// request, so the two must change together.
        /// </summary>
        private const string SignedHeaders = @"content-type;host;x-amz-date;x-api-key";
        /// <summary>
        /// Value name under which the API key is stored and read back through EncryptString and
        /// DecryptString.
        /// </summary>
        private static string ApiKeyRegName = @"ApiKey";
        #endregion

        #region Construct
        static AWSUtil()
        {
            // Any exception here is swallowed, so a missing registry key or a failing service call
            // still leaves the class usable; WebPost and Sign fall back to the built-in key when
            // decryption gives nothing.
            try
            {
                //Make sure no cache
                HttpWebRequest.DefaultCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                // Opened only to check that the protected store exists; when it is null both
                // branches are skipped and nothing is written.
                RegistryKey apiKeySecureDataStore = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + AppProperties.SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Protected");
                string ApiKeyStr = "YOUR_API_KEY";
                // No stored ApiKey value yet, so the key is written encrypted.
                if (apiKeySecureDataStore != null && apiKeySecureDataStore.GetValue(ApiKeyRegName) == null)
                {
                    ServiceInterface.Instance.EncryptString(ApiKeyRegName, ApiKeyStr);
                }
                else if (apiKeySecureDataStore != null && ServiceInterface.Instance.DecryptString(ApiKeyRegName) != ApiKeyStr)
                {
                    // The stored value decrypts to something other than the expected key, so it is
                    // overwritten; each start thus brings the store back in line.
                    ServiceInterface.Instance.EncryptString(ApiKeyRegName, ApiKeyStr);
                }


            }
            catch
            {
                //non-critical, non-user-visible, safe to swallow exception
            }
        }
        #endregion

        #region HelpMethod

        /// <summary>
        /// Get a test profile URL.
        /// </summary>
        /// <param name="keyName">KeyName Value</param>
        /// <returns>Value got from registry</returns>
        private static string GetTestProfileURL(string keyName)
        {
            // Returns the named value under the test registry key, or an empty string when the key
            // or value is missing or reading throws; finally closes the key on every path.
            RegistryKey rk = null;
            string rkName = @"Software\" + AppProperties.SharedCommon.Set64BitPath() + @"MellaDor\HPSATest";

            try
            {
                rk = Registry.LocalMachine.OpenSubKey(rkName);

                if (rk != null)
                {
                    // The string.Empty default makes a missing value come back empty, which
                    // WebPost reads as test mode being off.
                    return rk.GetValue(keyName, string.Empty).ToString();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when get Registry value: " + ex.Message);
                }
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                    rk = null;
                }
            }
            return string.Empty;
        }        
        #endregion

        #region Methods
        /// <summary>
        /// Returns the response body, or string.Empty when anything throws; an HTTP error status
        /// also lands in the catch, because GetResponse raises it as a WebException.
        /// </summary>
        public static string WebPost(string requestData, string apiName)
        {
            HttpWebResponse response = null;
            Stream responseStream = null;
            try
            {
                // Lowercase hex SHA-256 of the UTF-8 body, used both in the canonical request and
                // in the x-amz-content-sha256 header.
                string hashedRequestPayload = CreateRequestPayload(requestData);
                // Counts UTF-8 bytes, so the signed content-length matches the length actually
                // sent below.
                ContentLength = Encoding.UTF8.GetByteCount(requestData).ToString();

                // Same yyyyMMddTHHmmss plus Z form that Sign puts into x-amz-date: eight date
                // digits, T, six time digits, Z.
                string date = DateTime.UtcNow.ToString(@"yyyyMMddTHHmmss") + @"Z";
                string url = @"https://" + webHost + @"/" + apiName;
                // A non-empty test-mode value replaces both the URL host and webHost, so the
                // signed host header names the host actually contacted.
                string profileURL = GetTestProfileURL(@"TestMode-SFDCProxy");
                if (!string.IsNullOrEmpty(profileURL))
                {
                    url = @"https://" + profileURL + @"/" + apiName;
                    webHost = profileURL;
                }

                // Sign reads ContentLength, set just above, and returns null if signing throws.
                string awsHeader = Sign(hashedRequestPayload, @"POST", apiName, string.Empty, webHost);
                HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                // Certificate checks for this request are handed to
                // ServerCertificateValidationScope.
                httpWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return new ServerCertificateValidationScope().ValidateSSLCertificate(sender, certificate, chain, sslPolicyErrors);
                };

                // With KeepAlive off, each call opens and closes its own connection.
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                httpWebRequest.Method = @"POST";
                // 60000 ms, that is 60 seconds, for getting the request stream and the response.
                httpWebRequest.Timeout = 60000;
                httpWebRequest.ContentType = @"application/json; charset=utf-8";
                httpWebRequest.Headers.Add(@"X-Amz-date", date);

                // Decrypted again on each call; an empty result falls back to the built-in key,
                // the same fallback Sign uses, so the header matches the signed x-api-key value.
                string APIKey = ServiceInterface.Instance.DecryptString(ApiKeyRegName);
                if (String.IsNullOrEmpty(APIKey))
                {
                    APIKey = @"YOUR_API_KEY";
                }
                httpWebRequest.Headers.Add(@"x-api-key", APIKey);
                httpWebRequest.Headers.Add(@"Authorization", awsHeader);
                httpWebRequest.Headers.Add(@"x-amz-content-sha256", hashedRequestPayload);
                httpWebRequest.ContentLength = requestData.Length;
                byte[] paramBytes = Encoding.UTF8.GetBytes(requestData);
                // Byte count of the UTF-8 body, which for non-ASCII text is larger than the
                // character count set on the line above; this later value is the one sent.
                httpWebRequest.ContentLength = paramBytes.Length;
                Stream stream = httpWebRequest.GetRequestStream();
                stream.Write(paramBytes, 0, paramBytes.Length);
                stream.Close();
                //fire POST request
                response = httpWebRequest.GetResponse() as HttpWebResponse;

                if (DebugLog.IsDebug && response == null)
                {
                    DebugLog.LogDebugMessage(@"In AWSUtil.cs WebPost, the response of webrequest is null");
                }
                responseStream = response.GetResponseStream();
                if (DebugLog.IsDebug && responseStream == null)
                {
                    DebugLog.LogDebugMessage(@"In AWSUtil.cs WebPost, the response's stream is null");
                }
                StreamReader reader = new StreamReader(responseStream);
                if (DebugLog.IsDebug && reader == null)
                {
                    DebugLog.LogDebugMessage(@"In AWSUtil.cs WebPost, the streamreader is null");
                }

                // Reads the whole body as text; the streams are closed in finally.
                return (reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and error statuses all end here, so callers see the
                // same empty string as for an empty reply.
                if (DebugLog.IsDebug == true)
                {
                    DebugLog.LogDebugMessage(@"In AWSUtil.cs, Exception in WebPost: " + ex.Message);
                    DebugLog.LogDebugMessage(@"In AWSUtil.cs, Exception in WebPost: " + ex.StackTrace);
                }
                return String.Empty;
            }
            finally
            {
                // Runs on success and failure alike, closing the stream before the response that
                // owns it.
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(@"====================In AWSUtil.cs, The request end time:" + DateTime.Now.ToString());
                }
            }
        }

        /// <summary>
        /// UTF-8 bytes, then SHA-256, then 64 lowercase hex characters.
        /// </summary>
        private static string CreateRequestPayload(string jsonString)
        {
            return HexEncode(Hash(ToBytes(jsonString)));
        }

        /// <summary>
        /// Builds the Authorization header in three steps: a canonical request, a string to sign
        /// built from its hash, and an HMAC of that string under a key derived from date, region
        /// and service. Returns null on any exception.
        /// </summary>
        private static string Sign(string hashedRequestPayload
            , string requestMethod
            , string apiName
            , string canonicalQueryString
            , string Host)
        {
            try
            {
                // Takes its own UTC time for the date stamp, x-amz-date and the credential scope.
                DateTime currentDateTime = DateTime.UtcNow;

                //CCS APIs don't have URI paramers
                string NA = "";
                string dateStamp = currentDateTime.ToString(@"yyyyMMdd");
                string requestDateTime = currentDateTime.ToString(@"yyyyMMddTHHmmss") + @"Z";
                // Eight date digits, then region, then service, then aws4_request, joined by
                // slashes.
                string credentialScope = String.Format(@"{0}/{1}/{2}/aws4_request", dateStamp, RegionName, ServiceName);

                //send API key in header. No more preshared key in token
                string ApiKeyStr = ServiceInterface.Instance.DecryptString(ApiKeyRegName);
                if (String.IsNullOrEmpty(ApiKeyStr))
                {
                    ApiKeyStr = @"YOUR_API_KEY";
                }               


                //sort dictionary by key asc
                SortedDictionary<string, string> _headers = new SortedDictionary<string, string>()
                {
                    {@"content-length", ContentLength}
                    ,{@"content-type", ContentType}
                    ,{@"host", Host}
                    ,{@"x-amz-date", requestDateTime}
                    ,{ @"x-api-key", ApiKeyStr }
                };

                // Each header becomes name:value with the value trimmed, joined by newlines and
                // ending with a newline; SortedDictionary fixes the order as content-length,
                // content-type, host, x-amz-date, x-api-key.
                var canonicalHeaders = string.Join("\n", _headers.Select(x => x.Key.ToLowerInvariant() + ":" + x.Value.Trim())) + "\n";

                //Canonicalization
                string canonicalRequest = requestMethod + "\n" + apiName + "\n" + canonicalQueryString + "\n" + canonicalHeaders + "\ncontent-type;host;x-amz-date;x-api-key\n" + hashedRequestPayload;

                // Construct String to Sign
                string hashedCanonicalString = HexEncode(Hash(ToBytes(canonicalRequest)));
                // Algorithm, timestamp, credential scope and the hex SHA-256 of the canonical
                // request, one per line.
                string stringToSign = Algorithm + "\n" + requestDateTime + "\n" + credentialScope + "\n" + hashedCanonicalString;

                // Calculate Signature
                byte[] signingKey = GetSignatureKey(NA, dateStamp, RegionName, ServiceName);
                // Lowercase hex HMAC-SHA256 of the string to sign under the derived key, 64
                // characters.
                string signature = HexEncode(HmacSha256(stringToSign, signingKey));

                // Credential begins with a slash followed by the scope, then the fixed
                // signed-header list and the signature.
                return string.Format(@"{0} Credential=/{1}/{2}/{3}/aws4_request, SignedHeaders={4}, Signature={5}", Algorithm, dateStamp, RegionName, ServiceName, SignedHeaders, signature);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug == true)
                {
                    DebugLog.LogDebugMessage(@"Exception in Sign method of WebPost in AWSUtil.cs: " + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Chains HMAC-SHA256 four times: AWS4 plus key keys the date stamp, and each 32-byte
        /// result keys the next step with region, service and aws4_request in turn.
        /// </summary>
        private static byte[] GetSignatureKey(string key, string dateStamp, string regionName, string serviceName)
        {
            byte[] kDate = HmacSha256(dateStamp, ToBytes(@"AWS4" + key));
            byte[] kReg = HmacSha256(regionName, kDate);
            byte[] kSrv = HmacSha256(serviceName, kReg);
            byte[] kSig = HmacSha256(@"aws4_request", kSrv);
            return kSig;
        }

        private static byte[] ToBytes(string str)
        {
            // UTF-8 bytes of the string's characters; a null string throws.
            return Encoding.UTF8.GetBytes(str.ToCharArray());
        }

        private static string HexEncode(byte[] bytes)
        {
            // BitConverter gives pairs such as AB-CD; removing the dashes and lowering the case
            // gives abcd, two hex digits per byte.
            return BitConverter.ToString(bytes).Replace(@"-", string.Empty).ToLowerInvariant();
        }

        private static byte[] Hash(byte[] bytes)
        {
            // A new SHA-256 instance on each call.
            var hashAlgorithm = SHA256.Create();
            return hashAlgorithm.ComputeHash(bytes);
        }

        private static byte[] HmacSha256(string data, byte[] key)
        {
            // HMAC of the UTF-8 bytes of data under key, with a new instance per call.
            return new HMACSHA256(key).ComputeHash(ToBytes(data));
        }

        /// <summary>
        /// Uppercase hex MD5, 32 characters; the input is ASCII-encoded, so any non-ASCII character
        /// is hashed as a question mark.
        /// </summary>
        private static string CreateMD5(string input)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(@"In AWSUtil.cs, the cryptography method is: MD5.Create");
            }
            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.ASCII.GetBytes(input);
                var hashBytes = md5.ComputeHash(inputBytes);
                var sb = new StringBuilder();

                // Use X2 to force hex
                for (var i = 0; i < hashBytes.Length; ++i)
                {
                    sb.Append(hashBytes[i].ToString(@"X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Uppercase hex SHA-1 of the UTF-8 bytes, 40 characters, unlike the lowercase output of
        /// HexEncode.
        /// </summary>
        private static string CreateSHA1(string strSource)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(@"In AWSUtil.cs, the cryptography method is: SHA1.Create");
            }
            System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
            StringBuilder builder = new StringBuilder();
            foreach (byte bytes in sha1.ComputeHash(Encoding.UTF8.GetBytes(strSource), 0, Encoding.UTF8.GetByteCount(strSource)))
            {
                builder.Append(bytes.ToString(@"X2"));
            }
            return builder.ToString();
        }
        #endregion
    }
}
