/*
 * Validates and holds the same global and client parameters that CeeConfigHelper stores, but keeps
 * them in fields instead of the settings store. setValues expects the two tables in the shape the
 * helper's parsers build: lowercased keys, and one parameter table for each client. The read-only
 * properties, AllCeeParams and ToString reflect what setValues last stored. The timestamp stays a
 * string here and is never parsed as a date.
 */
using System;
using System.Collections;
using System.Text;
using com.hp.btb.cee.util;

namespace com.hp.btb.cee.configurator 
{
	[Serializable]
	public class ConfigParams 
	{
		private int mMaxFileSize;
		private int mMaxRepoSize;
		private int mMaxReqNum;
		private string mTimeStamp;
		private int mExpiryDay;
		private int mScheduleInterval;
		private string mCeeState;
    private string mCeeHeartBitUrl;
    private string mCeeServiceUrl;
		/// <summary>
		/// Holds 1 until setValues converts the "compress" value.
		/// </summary>
		private int mCompress = 1;
		/// <summary>
		/// Stays null until setValues reaches its client loop. ClientInfoList and ToString depend
		/// on it being set.
		/// </summary>
		private ArrayList mClientList;

		private const string STATE_CONFIG_PARAM_NAME = "state";
		private const string SCHEDULE_INTERVAL_CONFIG_PARAM_NAME = "nextrunday";
		private const string EXPIRY_PERIOD_CONFIG_PARAM_NAME = "expiryday";
		private const string MAX_FILE_SIZE_CONFIG_PARAM_NAME = "maxfilesize";
		private const string MAX_REPO_SIZE_CONFIG_PARAM_NAME = "maxreposize";
		private const string MAX_REQUEST_PARAM_NAME = "maxreqnum";
		private const string CONFIG_TIMESTAMP_PARAM_NAME = "ceement-config-timestamp";
    private const string HEARTBIT_URL_PARAM_NAME = "heartbeaturl";
    private const string SERVICE_URL_PARAM_NAME = "serviceurl";
    private const string COMPRESSION_FLAG_PARAM_NAME = "compress";

		public ConfigParams()  
		{
		}

		/// <summary>
		/// Assigns fields as it goes, so a failure leaves earlier fields already set. The string
		/// fields are set before the null check, and integers before a later conversion fails.
		/// </summary>
		public void setValues (Hashtable ceeParams, Hashtable clientParams) {
			string scheduleInterval=null;
			string expiryDay = null;
			string maxFileSize=null;
			string maxRepoSize=null;
			string maxReq = null;
			string compress = null;
			
			mCeeState = (string)ceeParams[STATE_CONFIG_PARAM_NAME];
			mTimeStamp = (string)ceeParams[CONFIG_TIMESTAMP_PARAM_NAME];
      mCeeHeartBitUrl = (string)ceeParams[HEARTBIT_URL_PARAM_NAME];
      mCeeServiceUrl = (string)ceeParams[SERVICE_URL_PARAM_NAME];			
			compress = (string)ceeParams[COMPRESSION_FLAG_PARAM_NAME];
			
			scheduleInterval= (string)ceeParams[SCHEDULE_INTERVAL_CONFIG_PARAM_NAME];
			expiryDay = (string)ceeParams[EXPIRY_PERIOD_CONFIG_PARAM_NAME];
			maxFileSize = (string)ceeParams[MAX_FILE_SIZE_CONFIG_PARAM_NAME];
			maxRepoSize = (string)ceeParams[MAX_REPO_SIZE_CONFIG_PARAM_NAME];
			maxReq = (string) ceeParams[MAX_REQUEST_PARAM_NAME];

			// Same required set as UpdateCeeConfig: all ten global values must be present.
			if (mCeeState == null || scheduleInterval == null || expiryDay == null || maxFileSize == null || maxRepoSize == null ||
      maxReq == null || this.mTimeStamp == null || this.mCeeHeartBitUrl == null || this.mCeeServiceUrl == null || compress == null) {
				throw new InvalidParamsException("Missing required configuration parameter");
			}

			// A non-numeric value or one outside the Int32 range is logged, then rethrown as
			// InvalidParamsException.
			try {
				mMaxRepoSize = Convert.ToInt32 (maxRepoSize);
				mMaxFileSize = Convert.ToInt32 (maxFileSize);
				mExpiryDay = Convert.ToInt32(expiryDay);
				mMaxReqNum = Convert.ToInt32(maxReq);
				mScheduleInterval = Convert.ToInt32(scheduleInterval);
				mCompress = Convert.ToInt32(compress);

			} catch (Exception e) {
				LoggingUtil.writeLineError ("Invalid configuration parameter(s): "+e.Message);
				throw new InvalidParamsException ("Invalid configuration parameter(s)");
			}

			// Invalid client entries are logged and skipped. The resulting order follows the
			// Hashtable's key enumeration, not the order of the XML.
			IEnumerator keys = clientParams.Keys.GetEnumerator();
			string clientId = null;
			ClientInfo clientInfo = null;
			mClientList  = new ArrayList();
			while (keys.MoveNext()) {
				clientId = (string)keys.Current;
				try {
					clientInfo = new ClientInfo(clientId, (Hashtable)clientParams[clientId]);
					mClientList.Add(clientInfo);
										
				} catch (Exception) {
					LoggingUtil.writeLineError("Skipping a client, "+clientId+" due to invalid config params");
				}
			}

			// Throws once the list exists but is empty, so mClientList is already an empty list at
			// that point.
			if (mClientList.Count == 0) throw new InvalidParamsException ("No valid client found");
		}

		/// <summary>
		/// Builds a new table with the same keys that setValues reads, but without the client
		/// tables. Integers come back in canonical form, so an input of "030" returns "30".
		/// </summary>
		public System.Collections.Hashtable AllCeeParams {
			get {
				Hashtable ceeParams = new Hashtable();
			
				ceeParams.Add (STATE_CONFIG_PARAM_NAME,mCeeState);
				ceeParams.Add (SCHEDULE_INTERVAL_CONFIG_PARAM_NAME, this.mScheduleInterval.ToString());
				ceeParams.Add (EXPIRY_PERIOD_CONFIG_PARAM_NAME, this.mExpiryDay.ToString());
				ceeParams.Add (MAX_FILE_SIZE_CONFIG_PARAM_NAME, MaxFileSize.ToString());
				ceeParams.Add (MAX_REPO_SIZE_CONFIG_PARAM_NAME, this.mMaxRepoSize.ToString());
				ceeParams.Add (MAX_REQUEST_PARAM_NAME, this.mMaxReqNum.ToString());
				ceeParams.Add (COMPRESSION_FLAG_PARAM_NAME, this.mCompress.ToString());
				
				ceeParams.Add (CONFIG_TIMESTAMP_PARAM_NAME, this.mTimeStamp);
        ceeParams.Add(HEARTBIT_URL_PARAM_NAME, this.mCeeHeartBitUrl);
        ceeParams.Add(SERVICE_URL_PARAM_NAME, this.mCeeServiceUrl);
				return ceeParams;
			}
		}

		public int MaxFileSize {get { return mMaxFileSize; }}
		public int MaxRepoSize {get { return mMaxRepoSize; }}
		public int MaxReqNum {get { return mMaxReqNum;}}
		public string TimeStamp {get { return mTimeStamp; }}
		public int ExpiryDay {get { return mExpiryDay;}}
		public int ScheduleInterval {get { return mScheduleInterval;}}
		public string CeeState {get { return mCeeState; }}
    public string ServiceURL { get { return this.mCeeServiceUrl; } }
    public string HeartBitURL { get { return this.mCeeHeartBitUrl; } }
    /// <summary>
    /// Returns a fresh enumerator over the stored ClientInfo objects on each call.
    /// </summary>
    public IEnumerator ClientInfoList { get { return mClientList.GetEnumerator(); } }
		public int Compress {get { return mCompress;}}

		/// <summary>
		/// Same layout as CeeConfigHelper.getCeeConfigString, except that the timestamp appears
		/// exactly as it was received.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();

			sb.Append ("compress="+mCompress +"|");
      sb.Append("heartbeaturl=" + this.mCeeHeartBitUrl + "|");
      sb.Append("serviceurl=" + this.mCeeServiceUrl + "|");
			sb.Append ("config timestamp="+mTimeStamp + "|");
			sb.Append ("MaxRepoSize="+mMaxRepoSize+"|");
			sb.Append ("MaxFileSize="+mMaxFileSize+ "|");
			sb.Append ("expiry day="+mExpiryDay+"|");
			sb.Append ("schedule interval="+mScheduleInterval+"|");
			sb.Append ("MaxReq="+mMaxReqNum+"|");
			sb.Append ("state="+mCeeState+"|");
			foreach (ClientInfo clientInfo in mClientList)
				sb.Append (clientInfo.ToString());

			return sb.ToString();
		}
	}
}
