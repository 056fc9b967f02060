/*
 * Queries remote web services for product data. A broker returns XML with name and category OIDs,
 * three CrestInfo.svc endpoints return JSON lookup and carepack records, and an identification
 * endpoint takes a JSON post. Every network call goes through GetWebResponse, which hands back the
 * raw HttpWebResponse, error responses included. The public methods read that stream with
 * DataContractJsonSerializer or XmlDocument. Failures are logged through DebugLog when debugging
 * is on and reach callers as null instead of exceptions. The two public base addresses can be
 * changed before any call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.Runtime.Serialization.Json;
using IXVEVO.SupportFramework.Common.Utilities;
namespace SydaRo.Models
{
    public class ProductQuery
    {
        /// <summary>
        /// Base address for both the image URLs from GetProductImageURL and the broker queries from
        /// GetProductOIDs.
        /// </summary>
        private static string HubUrl = "http://hub.example/apps";
        /// <summary>
        /// Prefix for the three CrestInfo.svc calls. Paths are appended with no separator, so the
        /// value must end with a slash.
        /// </summary>
        public static string HSCServerURL = "https://carepacks.example/CarepacksEOL/";
        /// <summary>
        /// Full endpoint that GetProductIDLookup posts its JSON body to.
        /// </summary>
        public static string ProductIdServerURL = "http://productid.example/ediags/solutions/ProductIdentification/Post";

        // Gets the product image uri
        public static string GetProductImageURL(string productNameOid, bool isBigImage = false)
        {
            // Only builds the string, with no request and no URL encoding. For example,
            // productNameOid "123" with isBigImage false gives HubUrl +
            // "/Nav?h_product=123&h_pagetype=smallimage". LoadImageFromUrl can fetch the result.
            string brokerURL = HubUrl + "/Nav?h_product=" + productNameOid + "&h_pagetype=" + (isBigImage?"largeimage":"smallimage");
            return brokerURL;
        }

        /// <summary>
        /// Gets the product name OID for the specified product number
        /// </summary>
        /// <param name="productNumber">Product number</param>
        /// <returns>String array containing productNameOID and SupportCategoryOID in [0] and [1] respectively</returns>
        public static string[] GetProductOIDs(string productNumber)
        {
            // The trailing "&" lets the h_product or h_query parameter be appended directly.
            string brokerURL = HubUrl + "/Broker?h_fields=product_name_oid,support_category_oid&";
            XmlDocument output = new XmlDocument();
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Running broker query with h_product to get OID for the product " + productNumber, DebugLog.IndentType.None);
            try
            {

                // First tries an exact h_product match. A null result means the broker reported no
                // products or neither OID field was found.
                string[] pk = GetOidsFromBrokerUrl(brokerURL + "h_product=" + productNumber);
                if (pk == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("ProductNameOID is empty, now trying with h_query", DebugLog.IndentType.None);
                    // Falls back to a free-text h_query search with the same product number.
                    pk = GetOidsFromBrokerUrl(brokerURL + "h_query=" + productNumber);
                }
                // May still be null when neither query matched, so callers must check before
                // indexing [0] or [1].
                return pk;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetProductNameOID: " + ex.Message, DebugLog.IndentType.None);
            }
            return null;
        }

        /// <summary>
        /// Get product family based on the product number from CREST
        /// </summary>
        /// <param name="productNumber"></param>
        /// <returns>Staus as "OK" else Error codes</returns>
        public static ProductLookup GetCrestProductLookupForProduct(string productNumber)
        {
            // The product number is appended unencoded. GetWebResponse sends this POST with
            // ContentLength 0, so the request has no body.
            string apiURL = HSCServerURL + "CrestInfo.svc/GetCrestFamilyInfo?ProductNumber=" + productNumber;
            ProductLookup objServiceResult = null;
            try
            {
                // If GetWebResponse returns null, the GetResponseStream call throws, and the catch
                // turns that into a null result. An HTTP error response is parsed as if it were
                // data, and a parse failure also ends in the catch.
                using (HttpWebResponse responseObj = GetWebResponse(apiURL, "POST"))//call the Crest API here
                {
                    // Maps JSON member names straight onto ProductLookup's public fields.
                    DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(ProductLookup));
                    using (System.IO.Stream streamResult = responseObj.GetResponseStream())
                    {
                        objServiceResult = (ProductLookup)jsonSer.ReadObject(streamResult);
                        streamResult.Close();
                    }
                    responseObj.Close();
                    return objServiceResult;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetFamilyCodeForProduct: " + ex.Message, DebugLog.IndentType.None);
            }
            // Null on every failure path. Otherwise it is whatever the service sent, with Status
            // as sent by the server.
            return objServiceResult;

        }

        /// <summary>
        /// Get extended product information based on the product number from CREST when there is no match by productnumber.
        /// </summary>
        /// <param name="productNumber"></param>
        /// <returns>Staus as "OK" else Error codes</returns>
        public static ProductLookupEx GetCrestProductLookupExForProduct(string productNumber)
        {
            // Same flow as GetCrestProductLookupForProduct, but against the extended endpoint and
            // deserialized into ProductLookupEx.
            string apiURL = HSCServerURL + "CrestInfo.svc/GetCrestFamilyInfoEx?ProductNumber=" + productNumber;
            ProductLookupEx objServiceResult = null;
            try
            {
                using (HttpWebResponse responseObj = GetWebResponse(apiURL, "POST"))//call the Crest API here
                {
                    DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(ProductLookupEx));
                    using (System.IO.Stream streamResult = responseObj.GetResponseStream())
                    {
                        objServiceResult = (ProductLookupEx)jsonSer.ReadObject(streamResult);
                        streamResult.Close();
                    }
                    responseObj.Close();
                    return objServiceResult;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetFamilyCodeForProduct: " + ex.Message, DebugLog.IndentType.None);
            }
            // Null on any failure, including a null response.
            return objServiceResult;

        }

        /// <summary>
        /// Get available Carepack information for a given productnumber and serialnumber
        /// </summary>
        /// <param name="productNumber">Product number</param>
        /// <param name="serialNumber">Serial number</param>
        public static CarepackDetails GetCarepackInfoForProduct(string productNumber, string serialNumber, string gbu, string country, string lang, string campaign, out bool hasResponse)
        {
            CarepackDetails objDetails = null;
            // When gbu is "PRN" and the ComputerProduct machine check is false, "NHP" is sent
            // instead. For example, gbu "PRN" on such a machine gives "&GBU=NHP", while any other
            // gbu passes through unchanged. None of the values are URL encoded.
            string apiURL = HSCServerURL + "CrestInfo.svc/GetCarePackInfoListForProduct?ProductNumber=" + productNumber + "&SerialNumber=" + serialNumber + "&GBU=" + ((gbu == "PRN" && !ComputerProduct.IsHPMachine)?"NHP":gbu) + "&cc=" + country + "&lc=" + lang + "&Campaign=" + campaign;
            // Set before the try so the out parameter is assigned on every path, including
            // exceptions.
            hasResponse = false;
            try
            {
                bool validResponse = false;
                using (HttpWebResponse responseObj = GetWebResponse(apiURL, "POST"))//call the Crest API here
                {
                    if (responseObj != null)
                    {
                        using (System.IO.Stream streamResult = responseObj.GetResponseStream())
                        {
                            // True only for status 200. A non-200 error response from
                            // GetWebResponse is still parsed, but hasResponse stays false.
                            hasResponse = responseObj.StatusCode == HttpStatusCode.OK;
                            DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(CarepackDetails[]));
                            // The reply is a JSON array and only its first element is kept. An
                            // empty array throws IndexOutOfRangeException, which the catch
                            // handles, leaving objDetails null.
                            objDetails = ((CarepackDetails[])jsonSer.ReadObject(streamResult))[0];
                            // Reached only after a successful parse, so the link check below never
                            // sees a null objDetails.
                            validResponse = true;
                            streamResult.Close();
                        }
                        responseObj.Close();
                    }
                }
                // An empty or missing CarepackLink becomes the marker "NotFound". Callers can then
                // tell a parsed reply with no link apart from a failed call, which returns null.
                if (validResponse && String.IsNullOrEmpty(objDetails.CarepackLink))
                {
                    objDetails.CarepackLink = "NotFound";
                }
                return objDetails;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    // hasResponse already true means the status was 200 but reading or parsing
                    // failed, so a different message is logged than for request failures.
                    if (hasResponse)
                        DebugLog.LogDebugMessage("Web response is empty in GetCarepackInfoForProduct", DebugLog.IndentType.None);
                    else
                        DebugLog.LogDebugMessage("Exception in GetCarepackInfoForProduct: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            // Null unless the parse succeeded. With a 200 status and a parse failure, hasResponse
            // is true while the result is null.
            return objDetails;

        }

        // Returns product id lookup response
        public static ProductIDServiceResult GetProductIDLookup(string clientId, string serialNumber = "", string productName = "", string productNumber = "")
        {
            string apiURL = ProductQuery.ProductIdServerURL;

            // Arguments are inserted as-is, so they must not contain quotes or backslashes for the
            // body to stay valid JSON. For example, clientId "c1" and serialNumber "S1" give
            // {"Client":"c1", "pk": [ { "SerialNumber": "S1", "ProductNumber": "", "ProductName":
            // "", "DetectMethod": 0 } ] }.
            string jsonString = "{\"Client\":\"" + clientId + "\", \"pk\": [ { \"SerialNumber\": \"" + serialNumber +
                                "\", \"ProductNumber\": \"" + productNumber + "\", \"ProductName\": \"" + productName + 
                                "\", \"DetectMethod\": 0 } ] }";

            ProductIDServiceResult objServiceResult = null;
            try
            {
                // clientId is sent both in the body and as the User-Agent header, which
                // GetWebResponse sets only when a body is given.
                using (HttpWebResponse responseObj = GetWebResponse(apiURL, "POST", jsonString, clientId))//call the PID API here
                {
                    if (responseObj != null)
                    {
                        DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(ProductIDServiceResult[]));
                        using (System.IO.Stream streamResult = responseObj.GetResponseStream())
                        {
                            // The service answers with an array, and only the first entry is
                            // returned. An empty array throws and leads to a null result.
                            objServiceResult = ((ProductIDServiceResult[])jsonSer.ReadObject(streamResult))[0];
                            streamResult.Close();
                        }
                        responseObj.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in GetProductNumberForSerialNumber: " + ex.Message, DebugLog.IndentType.None);
            }
            return objServiceResult;

        }

        /// <summary>
        /// Reads the broker's XML reply and extracts the two OIDs. Returns null for no match and
        /// for any error.
        /// </summary>
        private static string[] GetOidsFromBrokerUrl(string brokrUrl)
        {
            int productIdCount = 0;
            try
            {
                XmlDocument output = new XmlDocument();
                // Default method is GET with no body.
                using (HttpWebResponse responseObj = GetWebResponse(brokrUrl))
                {
                    if (responseObj != null)
                    {
                        using (System.IO.Stream streamResult = responseObj.GetResponseStream())
                        {
                            // If the response was null, output stays empty, DocumentElement is
                            // null, and the next access throws into the catch, giving null.
                            output.Load(streamResult);
                            streamResult.Close();
                        }
                        responseObj.Close();
                    }
                }
                // A missing count attribute gives "" from GetAttribute, so TryParse fails. A count
                // of zero or less is treated the same as no match.
                if (Int32.TryParse(output.DocumentElement.GetAttribute("count"), out productIdCount) && productIdCount > 0)
                {
                    // Only the first product/product_master element under the root is read.
                    XmlNode productnode = output.DocumentElement.SelectSingleNode("product/product_master");
                    if (productnode != null)
                    {
                        XmlNode pname = productnode.SelectSingleNode("field[@name='product_name_oid']");
                        XmlNode pcat = productnode.SelectSingleNode("field[@name='support_category_oid']");
                        // One field is enough, and the missing one becomes "". For example, only
                        // product_name_oid "42" gives {"42", ""}. Both missing gives null.
                        if (pname != null || pcat != null)
                            return new string[2] { pname == null ? "" : pname.InnerText, pcat == null ? "" : pcat.InnerText };
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetOidFromBrokerXML: " + ex.Message, DebugLog.IndentType.None);
            }
            return null;
        }

        /// <summary>
        /// Builds, sends and returns the raw response. The caller owns the returned response and
        /// must dispose it, and must handle null.
        /// </summary>
        public static HttpWebResponse GetWebResponse(string url, string requestMethod = "GET", string jsonString = "", string userAgent = "")
        {
            using (new IXVEVO.SupportFramework.ServiceManager.Utilities.ServerCertificateValidationScope(null))
            {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
            // A POST with no JSON still needs an explicit length of 0. When a body is given, the
            // length is overwritten below.
            if (requestMethod == "POST")
                httpWebRequest.ContentLength = 0;
            // Each call opens a new connection that is closed after the response.
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Method = requestMethod;
            // The body, content type and User-Agent are set only when jsonString is non-empty. All
            // headers must be set before GetRequestStream, because HttpWebRequest rejects header
            // changes once the request stream is opened.
            if (jsonString != String.Empty)
            {
                byte[] sentData = System.Text.Encoding.UTF8.GetBytes(jsonString);
                httpWebRequest.ContentLength = sentData.Length;
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                if (userAgent != String.Empty)
                    httpWebRequest.UserAgent = userAgent;
                // This write is outside the try below, so connection failures while sending the
                // body propagate to the caller's catch instead of returning null.
                using (System.IO.Stream sendStream = httpWebRequest.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                    sendStream.Close();
                }
            }
            HttpWebResponse responseObj = null;
            try
            {
                // GetResponse throws WebException for non-success status codes as well as network
                // failures.
                responseObj = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException we)
            {
                // Hands back the error response, such as a 404 or 500, so callers may receive a
                // failed status. For failures with no response, such as a name lookup error,
                // we.Response is null.
                responseObj = (HttpWebResponse)we.Response;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("GetWebResponse exception:" + we.ToString(), DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug && responseObj == null) DebugLog.LogDebugMessage("GetWebResponse return null", DebugLog.IndentType.None);
            httpWebRequest = null;
            return responseObj;
            }
        }

        /// <summary>
        /// Fetches with GET and decodes the stream as an image. A null response, a failed request
        /// or data that is not an image all end in the catch and return null.
        /// </summary>
        public static System.Drawing.Image LoadImageFromUrl(string url)
        {
            System.Drawing.Image img = null;
            try
            {
                HttpWebResponse webResponse = ProductQuery.GetWebResponse(url);
                img = System.Drawing.Image.FromStream(webResponse.GetResponseStream());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LoadImageFromUrl: " + ex.Message, DebugLog.IndentType.None);
            }
            return img;
        }

    }
}
