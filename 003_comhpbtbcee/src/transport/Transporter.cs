/*
 * Wraps a caller's XML payload node in a request envelope, optionally gzips it, adds a handshake
 * header and POSTs it to the server URL given to the constructor, returning a SendStatus. SendData
 * drives the path: CreateRequestBody builds the envelope with client-info taken from the
 * constructor fields, and MakeZipBuffer turns it into bytes. The CRC32 of those bytes feeds
 * GetHashValue, and CheckHttpResponse parses the reply and hands back the first payload element.
 * Each instance counts its send attempts, including failed ones, and refuses further sends once
 * the count reaches the constructor's limit. CanAccessServer is a separate static reachability
 * probe.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using com.hp.btb.cee;
using com.hp.btb.cee.util;
using ICSharpCode.SharpZipLib.GZip;

namespace com.hp.btb.cee.transport
{
	/// <summary>
	/// Transport for Cement API Http Interface
	/// </summary>
	public class Transporter
	{

		#region Data Members

		private string urlRqst_;
		private string uuidRqst_;
		private string launguageRqst_;
		private string countryRqst_;
		private string tapiCodRqst_;
		/// <summary>
		/// Upper bound on SendData attempts for this instance; a limit of 0 makes every call return
		/// eOVERLIMIT_ERROR.
		/// </summary>
		private int maxCountRqst_;
		private int numberRequest_;
		private string operationSys_;

		#endregion

		/// <summary>
		/// Copied once when this type initializes; LoggingUtil only sets it when its trace switch
		/// is not Off, which the verbose dumps that use it also require.
		/// </summary>
		private static string LOG_ROOT = LoggingUtil.LOG_ROOT;

		#region Listing SendStatus enum

		/// <summary>
		/// eOK is 0, and the error values follow in declaration order as 1, 2 and 3.
		/// </summary>
		public enum SendStatus: byte
		{
			eOK = 0,
			eCOMMUNICATION_ERROR,
			eSERVER_ERROR,
			eOVERLIMIT_ERROR,
		}

		#endregion

		#region Public methods
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(ref uint dwFlags, uint dwReserved);

        /// <summary>
		/// Creates a transporter for the given client settings and server.
		/// </summary>
		public Transporter(string _system_uuid, string _language, string _country, string _country_tapi_cod, string _server_url, int _max_request, string _os)
		{
			urlRqst_ = _server_url;
			uuidRqst_= _system_uuid;
			launguageRqst_= _language;
			countryRqst_= _country;
			tapiCodRqst_= _country_tapi_cod;
			maxCountRqst_ = _max_request;
			numberRequest_ = 0;
			operationSys_ = _os;
		}
		
		/// <summary>
		/// _request_value must be non-null, because its OuterXml is read outside the try block and
		/// a null would throw to the caller. On success, _response_value is set to the first
		/// payload element of the reply, or null if there is none.
		/// </summary>
		public SendStatus SendData(XmlNode _request_value,
                                   ref XmlNode _response_value,
                                   bool _compress_status,
			                       string _config_timestamp)
		{
			SendStatus rValue = SendStatus.eOK;
			
			// The limit check comes before any work and does not count as an attempt.
			if (this.numberRequest_ >= this.maxCountRqst_)
			{	
				LoggingUtil.writeLineInfo("numberRequest_ = "+this.numberRequest_);
				return SendStatus.eOVERLIMIT_ERROR;
			}

            string requestBody = this.CreateRequestBody(_request_value, _config_timestamp);
            LoggingUtil.writeLineInfo("Sending request... Post Content: " + Environment.NewLine + requestBody);

            byte[] data_buffer = this.MakeZipBuffer(_compress_status, requestBody);

            CRC32Util objCRC32 = new CRC32Util();
            long data_buffer_crc32 = objCRC32.getCRC32(data_buffer);
            // The handshake is derived in two steps: the CRC32 of the exact bytes sent
            // (compressed, if compression is on) is written in decimal after a fixed prefix, and
            // that string is hashed, so it changes with both the body and the compression choice.
            int hash_value = this.GetHashValue(string.Format("Velvito-Calmelix{0}", data_buffer_crc32));

            string response_body=null;
            System.IO.Stream obj_io_stream=null;
            HttpWebResponse http_response = null;

			try
			{
                // Send request to CSIManager
				HttpWebRequest http_request = (HttpWebRequest)HttpWebRequest.Create(new Uri(this.urlRqst_));
			
				http_request.Method = "POST";
                http_request.Timeout = 40000;
				// ContentLength must equal the number of bytes written below, or the request
				// stream rejects the write.
				http_request.ContentLength = data_buffer.Length;
			    if (_compress_status)
			         http_request.ContentType = "application/gzip";
			    else
			         http_request.ContentType = "application/x-www-form-urlencoded";
						
				http_request.Headers.Add("Handshake", hash_value.ToString());

				Stream strmRequest = http_request.GetRequestStream();
			    strmRequest.Write(data_buffer,0,data_buffer.Length);
				strmRequest.Close();
            
				// Get response from CSIManager
			    http_response = (HttpWebResponse)http_request.GetResponse();
			    obj_io_stream = http_response.GetResponseStream();

				// An unparsable reply, a missing ceement-response element or a non-ok status all
				// map to eSERVER_ERROR, while thrown exceptions map to eCOMMUNICATION_ERROR.
				if (!CheckHttpResponse(obj_io_stream, ref _response_value, ref response_body))
				{
				 	rValue = SendStatus.eSERVER_ERROR;
					LoggingUtil.writeLineError("Cee sending process had encountered an error, please refer previous log message!");
				}
				else
				{
				   LoggingUtil.writeLineError("Cee sending process completed successfully!");
				}
                }
			catch (WebException ex)
			{
                // HTTP error statuses such as 404 or 500 make GetResponse throw a WebException, so
                // they land here rather than in eSERVER_ERROR.
                rValue = SendStatus.eCOMMUNICATION_ERROR;
                LoggingUtil.writeLineError("WebException: " + ex.Message);
			}
			catch (Exception ex)
			{
                rValue = SendStatus.eCOMMUNICATION_ERROR;
                LoggingUtil.writeLineError("Exception: " + ex.Message);
			}
			finally
			{
				// Incrementing in finally makes failed attempts count toward the limit as well.
				numberRequest_++;
				LoggingUtil.writeLineInfo("Sending request, status: " + string.Format("{0}",rValue));
				if (obj_io_stream != null) obj_io_stream.Close();
				if (http_response != null) http_response.Close();
			}
			
			return rValue;
		}

		public static bool CanAccessServer(string _server_url)
		{
		    // Check for connection
		    uint dwFlags=0;
		    // With no connection reported by the OS, the probe returns false without sending
		    // anything.
		    if (!InternetGetConnectedState(ref dwFlags,0)) return false;

            // Send request to CSIManager
			try
			{
				// Uses the default GET method with a 120-second timeout; any success status means
				// reachable, and error statuses throw and return false.
				HttpWebRequest http_request = (HttpWebRequest)HttpWebRequest.Create(new Uri(_server_url));
			    http_request.Timeout = 120000;
			    HttpWebResponse http_response = (HttpWebResponse)http_request.GetResponse();
				http_response.Close();
			}
			catch (Exception ex)
			{
                LoggingUtil.writeLineError(ex.Message);
				return false;
			}
			
			return true;
		}

		#endregion

		#region Private methods

		private bool CheckHttpResponse(System.IO.Stream _body_http_rspn, ref XmlNode _obj_xml_value, ref string _response_value)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(_body_http_rspn);
                _response_value = doc.OuterXml;

                if (LoggingUtil.LogVerbose)
                {
                    StreamWriter tw = new StreamWriter(LOG_ROOT + "responseBody.xml");
                    tw.Write(_response_value);
                    tw.Close();
                }

				// Every ceement-response element must have status_code equal to "ok", ignoring
				// case; a missing attribute throws inside the try and also yields false.
				XmlNodeList server_answ_list = doc.GetElementsByTagName("ceement-response");
			    if(server_answ_list.Count == 0)return false;
                foreach (XmlNode node in server_answ_list)
                {
                    if (string.Compare(node.Attributes["status_code"].InnerText,"ok",true) != 0)return false;
                }
                
				XmlNodeList payload_answ_list =  doc.GetElementsByTagName("payload");
				// The XmlNodeList indexer returns null when no payload element exists.
				_obj_xml_value = payload_answ_list[0];//save the first payload
                
            }
			catch (Exception ex)
			{
                LoggingUtil.writeLineError(ex.Message);
                try
                {
                    byte [] cc = new byte[_body_http_rspn.Length];
                    int lenght = (int)_body_http_rspn.Length;
                    _body_http_rspn.Read(cc, 0, lenght);

                    LoggingUtil.writeLineError(cc.ToString());
                }
				catch
				{
					LoggingUtil.writeLineError("Transporter(): could not write HTTP response to log");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Calculate the hash value
		/// </summary>
		/// <param name="_buffer">the data buffer</param>
		/// <returns>hash value</returns>
		private int GetHashValue(string _buffer)
		{
			// Each step multiplies the running value by 67 and adds the character code, wrapping
			// on int overflow in the default unchecked context; for "ab": 0*67+97=97, then
			// 97*67+98=6597.
			int hash_code = 0;

			char[] chr_buff = _buffer.ToCharArray(); // String to Char[]
			for (int i = 0; i<chr_buff.Length; i++)
			{
				hash_code = hash_code * 67;
				hash_code = hash_code + chr_buff[i];
			}
			return hash_code;
		}

		private string CreateRequestBody(XmlNode _payload_node, string _config_timestamp)
		{
			string HttpHead = null;
			
			// The finished body reads message=<?xml...?><ceement-request ...><header><client-info
			// .../> </header>payload</ceement-request>.
			string[] dataArray = 
				{"<?xml version=\"1.0\" encoding=\"UTF-8\"?>",
				 "<ceement-request xmlns=\"http://hp.example/psgit/elements/ceement\" version=\"1.0.0\">",
				 @"<header>"
				};
			foreach(string str in dataArray)
				HttpHead += str;

            System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            System.Version version = asm.GetName().Version;
            // Only the major and minor parts of the entry assembly version are sent.
            string ceement_version = version.Major + "." + version.Minor;
			
			HttpHead += string.Format("<client-info ceement-version=\"{6}\" ceement-config-timestamp=\"{0}\" uuid=\"{1}\" lang=\"{2}\" country=\"{3}\" TAPI=\"{4}\" OS=\"{5}\"/>", _config_timestamp, uuidRqst_,launguageRqst_,countryRqst_,tapiCodRqst_,operationSys_, ceement_version);
			HttpHead += @" </header>";
			HttpHead += _payload_node.OuterXml;
			HttpHead += @"</ceement-request>";
			// The message= prefix is added before any compression, so the gzipped body also starts
			// with it once decompressed.
			HttpHead = "message=" + HttpHead;

			if (LoggingUtil.LogVerbose)
			{
				StreamWriter sw = new StreamWriter(LOG_ROOT + "requestBody.xml");
				sw.Write(HttpHead);
				sw.Close();
			}
			
			return HttpHead;	
		}

		private byte[] MakeZipBuffer(bool _compress_status, string _body_http_request)
		{
			byte[] data_buffer;

			if (_compress_status)
			{
                byte[] uncompressed_buffer = Encoding.UTF8.GetBytes(_body_http_request);
                using (var memoryStream = new MemoryStream())
                {
                    using (Stream gzipStream = new GZipOutputStream(memoryStream))
                    {
                        gzipStream.Write(uncompressed_buffer, 0, uncompressed_buffer.Length);
                    }

                    // ToArray runs only after the inner using has disposed the gzip stream, which
                    // writes the gzip trailer; MemoryStream.ToArray still works even if that
                    // dispose closed it.
                    data_buffer = memoryStream.ToArray();
                }

                if (LoggingUtil.LogVerbose)
                {
                    FileStream fs = new FileStream(LOG_ROOT + "request.gzip", FileMode.Create);
                    for (int i = 0; i < data_buffer.Length; i++) fs.WriteByte(data_buffer[i]);
                    fs.Close();
                }
			}
			else
            {
				data_buffer = Encoding.UTF8.GetBytes(_body_http_request);
            }

			LoggingUtil.writeLineInfo("request size = " + data_buffer.Length + "bytes");
			return data_buffer;
		}
        #endregion
	}
}
