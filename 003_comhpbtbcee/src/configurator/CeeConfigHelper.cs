/*
 * Turns a ceement-config XML element into the shared CeeConfig user settings. UpdateCeeConfig
 * first reads the element into two hashtables with lowercased keys: one for the global parameters
 * and one holding a parameter table for each client. It then checks that every required value is
 * present and converts the numeric and date values. Only after that does it write to
 * CeeConfig.Default and save. Any failure before the save reloads the settings, so values already
 * assigned in memory are dropped and the store keeps its last saved state. getCeeConfigString
 * renders the current settings as one pipe-delimited line.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using com.hp.btb.cee.util;

namespace com.hp.btb.cee.configurator 
{
	public class CeeConfigHelper
	{
		/// <summary>
		/// Parameter lookup keys. The parsers lowercase every name before storing it, so these must
		/// stay lowercase or the lookups will never match.
		/// </summary>
		private const string STATE_CONFIG_PARAM_NAME = "state";
		/// <summary>
		/// The schedule interval arrives under the name "nextrunday", not under the setting's own
		/// name.
		/// </summary>
		private const string SCHEDULE_INTERVAL_CONFIG_PARAM_NAME = "nextrunday";
		private const string EXPIRY_PERIOD_CONFIG_PARAM_NAME = "expiryday";
		private const string MAX_FILE_SIZE_CONFIG_PARAM_NAME = "maxfilesize";
		private const string MAX_REPO_SIZE_CONFIG_PARAM_NAME = "maxreposize";
		private const string MAX_REQUEST_PARAM_NAME = "maxreqnum";
		/// <summary>
		/// Must equal CEEMENT_CONFIG_TIMESTAMP_ATT lowercased, because getCeeConfigParams stores
		/// the root's timestamp attribute under that lowercased name.
		/// </summary>
		private const string CONFIG_TIMESTAMP_PARAM_NAME = "ceement-config-timestamp";
    private const string HEARTBIT_URL_PARAM_NAME = "heartbeaturl";
    private const string SERVICE_URL_PARAM_NAME = "serviceurl";
    private const string COMPRESSION_FLAG_PARAM_NAME = "compress";

		// element tags and attributes for parsing configuration
    private const string CEEMENT_CONFIG_ELEMENT = "ceement-config";
    private const string CEEMENT_CONFIG_TIMESTAMP_ATT = "ceement-config-timestamp";
    private const string CEEMENT_PARAM_ELEMENT = "ceement-param";
		private const string CEEMENT_PARAM_NAME_ATT = "name";
		private const string CEEMENT_PARAM_VALUE_ATT = "value";
		private const string CLIENT_ELEMENT = "client";
		private const string CLIENT_NAME_ATT = "name";
		private const string CLIENT_PARAM_ELEMENT = "client-param";
		private const string CLIENT_PARAM_NAME_ATT = "name";
		private const string CLIENT_PARAM_VALUE_ATT = "value";


		/// <summary>
		/// Throws a plain Exception when the XML shape is wrong. Throws InvalidParamsException when
		/// values are missing, unparsable, or leave no usable client.
		/// </summary>
		public static void UpdateCeeConfig(XmlNode configXmlNode) {
			Hashtable ceeParams = getCeeConfigParams(configXmlNode); // it will also validate!
			Hashtable clientParams = getClientsParams(configXmlNode); // it will also validate!

      string scheduleInterval = null;
      string expiryDay = null;
      string maxFileSize = null;
      string maxRepoSize = null;
      string maxReq = null;
      string timeStamp = null;
      string heartBitUrl = null;
      string serviceUrl = null;
      string compress = null;
      
      string ceeState = null;

      ceeState = (string)ceeParams[STATE_CONFIG_PARAM_NAME];
      heartBitUrl = (string)ceeParams[HEARTBIT_URL_PARAM_NAME];
      serviceUrl = (string)ceeParams[SERVICE_URL_PARAM_NAME];
      timeStamp = (string)ceeParams[CONFIG_TIMESTAMP_PARAM_NAME];      
      compress = (string)ceeParams[COMPRESSION_FLAG_PARAM_NAME];
      
      scheduleInterval = (string)ceeParams[SCHEDULE_INTERVAL_CONFIG_PARAM_NAME];
      expiryDay = (string)ceeParams[EXPIRY_PERIOD_CONFIG_PARAM_NAME];
      maxFileSize = (string)ceeParams[MAX_FILE_SIZE_CONFIG_PARAM_NAME];
      maxRepoSize = (string)ceeParams[MAX_REPO_SIZE_CONFIG_PARAM_NAME];
      maxReq = (string)ceeParams[MAX_REQUEST_PARAM_NAME];
      
      // All ten global values are required. An empty table entry is impossible here, because the
      // parser rejects empty values.
      if (ceeState == null || scheduleInterval == null || expiryDay == null || maxFileSize == null || maxRepoSize == null ||
      maxReq == null || timeStamp == null || heartBitUrl == null || serviceUrl == null || compress == null)
      {
        throw new InvalidParamsException("Missing required configuration parameter");
      }
      
			CeeConfig conf = CeeConfig.Default;
			// Guards the finally block: conf.Reload() runs unless conf.Save() completed. This also
			// covers the case where CeeState and the URLs were already assigned and a later
			// conversion failed.
			bool isSaved = false;
			try {
			  conf.CeeState = ceeState;
        conf.HeartBitURL = heartBitUrl;
        conf.ServiceURL = serviceUrl;

				try {
					// Convert.ToInt32 throws on text such as "abc" or on values above
					// Int32.MaxValue. The catch turns that into InvalidParamsException.
					conf.MaxRepoSize = Convert.ToInt32 (maxRepoSize);
				  conf.MaxFileSize = Convert.ToInt32 (maxFileSize);
					conf.ExpiryDay = Convert.ToInt32(expiryDay);
					conf.MaxReqNum = Convert.ToInt32(maxReq);
					conf.ScheduleInterval = Convert.ToInt32(scheduleInterval);
					conf.Compress = Convert.ToInt32(compress);

          // Parsing with en-US reads "06/09/2006" as June 9, 2006, whatever the machine's culture
          // is.
          System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
          System.Globalization.DateTimeStyles style = System.Globalization.DateTimeStyles.None;
					conf.TimeStamp = System.DateTime.Parse(timeStamp, provider, style);
				} catch (Exception e) {
					LoggingUtil.writeLineError ("Invalid configuration parameter(s): "+e.Message);
					throw new InvalidParamsException ("Invalid configuration parameter(s)");
				}
  
				// Each client entry becomes a ClientInfo. The ClientInfo constructor rejects
				// entries without "repository" and "state", or with an empty state. Such clients
				// are logged and skipped rather than failing the whole update.
				IEnumerator keys = clientParams.Keys.GetEnumerator();
				string clientId = null;
				ClientInfo clientInfo = null;
        ClientInfoList clientInfoList = new ClientInfoList();
				while (keys.MoveNext()) {
					clientId = (string)keys.Current;
					try {
						clientInfo = new ClientInfo(clientId, (Hashtable)clientParams[clientId]);
						clientInfoList.Add(clientInfo);
										
					} catch (Exception) {
						LoggingUtil.writeLineError("Skipping a client, "+clientId+" due to invalid config params");
					}
				}
				// Throwing here still reaches the finally block, so the global values assigned
				// above are reloaded away too.
				if (clientInfoList.Count == 0) throw new InvalidParamsException ("No valid client found");
        // add all the state clients to the settings
        conf.ClientInfoList = clientInfoList;
        // finally commit the settings
				conf.Save();
				isSaved = true;
			} finally { if (!isSaved) conf.Reload(); }
		}

		/// <summary>
		/// Builds "key=value|" pairs, for example "compress=1|heartbeaturl=...|". The ToString text
		/// of each client follows after "state=...|". The date uses the current culture's short
		/// date format.
		/// </summary>
		internal static string getCeeConfigString(CeeConfig ceeConfig) {
			StringBuilder sb = new StringBuilder();
			sb.Append ("compress="+ceeConfig.Compress +"|");
      sb.Append("heartbeaturl=" + ceeConfig.HeartBitURL + "|");
      sb.Append("serviceurl=" + ceeConfig.ServiceURL + "|");
			sb.Append ("config timestamp="+ceeConfig.TimeStamp.ToShortDateString() + "|");
			sb.Append ("MaxRepoSize="+ceeConfig.MaxRepoSize+"|");
			sb.Append ("MaxFileSize="+ceeConfig.MaxFileSize+ "|");
			sb.Append ("expiry day="+ceeConfig.ExpiryDay+"|");
			sb.Append ("schedule interval="+ceeConfig.ScheduleInterval+"|");
			sb.Append ("MaxReq="+ceeConfig.MaxReqNum+"|");
			sb.Append ("state="+ceeConfig.CeeState+"|");
			foreach (ClientInfo clientInfo in ceeConfig.ClientInfoList)
				sb.Append (clientInfo.ToString());

			return sb.ToString();
		}
			
  
		/// <summary>
		/// Requires the node to be an element named ceement-config, with a non-empty timestamp
		/// attribute and at least one ceement-param. GetElementsByTagName also matches
		/// ceement-param elements at any depth below the root.
		/// </summary>
		private static Hashtable getCeeConfigParams(XmlNode configNode) {
			Hashtable configParams = new Hashtable();
      if (!configNode.Name.Equals(CEEMENT_CONFIG_ELEMENT)) throw new Exception("Invalid configuration xml node");

      string value = ((XmlElement)configNode).GetAttribute(CEEMENT_CONFIG_TIMESTAMP_ATT);
			if (value.Length == 0) throw new Exception ("Invalid configuration xml node: missing att, "+ CEEMENT_CONFIG_TIMESTAMP_ATT);
			configParams.Add (CEEMENT_CONFIG_TIMESTAMP_ATT.ToLower(), value);

			XmlNodeList nodes = ((XmlElement)configNode).GetElementsByTagName (CEEMENT_PARAM_ELEMENT);
			if (nodes.Count == 0) throw new Exception ("Invalid configuration xml node: missing element, "+CEEMENT_PARAM_ELEMENT);
			string name = null;
			string val = null;
			foreach (XmlNode node in nodes) {
				name = ((XmlElement)node).GetAttribute(CEEMENT_PARAM_NAME_ATT);
				val = ((XmlElement)node).GetAttribute(CEEMENT_PARAM_VALUE_ATT);
				// A name or value that is empty or absent fails the whole parse. A repeated name,
				// even one differing only in case, makes Hashtable.Add throw.
				if (name.Length > 0 && val.Length > 0) {
					configParams.Add(name.ToLower(), val);
				} else throw new Exception ("Invalid configuration xml: missing name/value att");
			}
			
			return configParams;
		}

		/// <summary>
		/// Returns one table per client, keyed by the lowercased client name. Each client table
		/// maps lowercased client-param names to their values.
		/// </summary>
		private static Hashtable getClientsParams(XmlNode configXmlNode) {
			XmlNodeList nodes = ((XmlElement)configXmlNode).GetElementsByTagName(CLIENT_ELEMENT);			
			if (nodes.Count == 0) throw new Exception ("Invalid configuration xml: missing client element");
			Hashtable clientsParams = new Hashtable();
			string clientName = null;
			string name = null;
			string val = null;
			Hashtable configParams = null;
			XmlNodeList clientParamNodes = null;
			
			foreach (XmlNode node in nodes) {
				clientName = ((XmlElement)node).GetAttribute(CLIENT_NAME_ATT);
				// Each client must have a name and at least one client-param. Two clients whose
				// names differ only in case collide at the Add below and throw.
				if (clientName.Length == 0) throw new Exception("Invalid configuration xml: client name not found");
				configParams = new Hashtable();
				clientParamNodes = ((XmlElement)node).GetElementsByTagName(CLIENT_PARAM_ELEMENT);
				if (clientParamNodes.Count == 0) throw new Exception ("Invalid configuration xml: missing client param");
				foreach (XmlNode paramNode in clientParamNodes) {
					name = ((XmlElement)paramNode).GetAttribute(CLIENT_PARAM_NAME_ATT);
					val = ((XmlElement)paramNode).GetAttribute(CLIENT_PARAM_VALUE_ATT);
					if (name.Length > 0 && val.Length > 0) {
						configParams.Add(name.ToLower(), val);
					} else throw new Exception ("Invalid configuration xml: missing client name/value att");
				}
				clientsParams.Add(clientName.ToLower(), configParams);
			}
			return clientsParams;
		}
	}

	/// <summary>
	/// Both exceptions carry only a message.
	/// </summary>
	public class ConfiguratorException : ApplicationException {
		public ConfiguratorException (string message) : base (message) {}
	}

	public class InvalidParamsException : ApplicationException {
		public InvalidParamsException(string message) : base(message) {}
	}
}
