using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;

using com.hp.btb.cee.util;
using com.hp.btb.cee.transport;
using com.hp.btb.cee.lanucher;
using com.hp.btb.cee.configurator;
using System.Collections;
using System.Threading;

namespace com.hp.btb.cee.manager
{
	/// <summary>
	/// This is the CEEMENT (CEE Management) application which performs the followings:
	/// -	Send data logged by various client to ceement server and return 
	///		latest configuration parameters - state, ceement-nextrunday, ceement-expiryday, etc
	///	-	CEEMENT also registers a launcher to the Task scheduler and Bits for next scheduled 
	///		run and OnConnect handling respectively. 
    /// </summary>
	public class CEEMENTManager
	{
		#region CONST
		/// <summary>
		/// When this is the second of exactly two arguments, Main only reports whether the client
		/// named by the first argument is on. It returns before taking the mutex.
		/// </summary>
		private const string ISENABLED_ID		= "isenabled";
		private const string UNINSTALL_LAUNCH_ID	= "uninstall";
		private const string ON_CONNECT_LAUNCH_ID	= "HPCeeConnect";
		/// <summary>
		/// This is set per user in the static constructor, so each Windows user gets a separate
		/// scheduled-run id.
		/// </summary>
		private static string ON_SCHEDULE_LAUNCH_ID;

		private const string VALID_FILE_EXT = "cee";

		private const string CEEMENT_ON_STATE = "on";

		private const string STATE_CONFIG_PARAM_NAME			= "state";
		private const string SCHEDULE_INTERVAL_CONFIG_PARAM_NAME= "nextrunday";
		private const string EXPIRY_PERIOD_CONFIG_PARAM_NAME	= "expiryday";
		private const string MAX_FILE_SIZE_CONFIG_PARAM_NAME	= "maxfilesize";
		private const string MAX_REPO_SIZE_CONFIG_PARAM_NAME	= "maxreposize";
		private const string MAX_REQUEST_PARAM_NAME				= "maxreqnum";
		private const string CONFIG_TIMESTAMP_PARAM_NAME		= "ceement-config-timestamp";

		#endregion

		private bool mIsInitialized		  = false;
		private bool mHasUpdatedConfig	  = false;
		private bool mIsAllowedToSend	  = false;
		private string mExeParams			= null;

		private string mCeeLang;
		private string mCeeCountry;	
		private string mCeeUUID;
		private string mCeeTAPICountryId;
		private string mCeeOS;

		// Parameters related to CEE's functioning.
		private bool mCompress			= false;
		private string mServiceURL		= null;
		private string mHeartBitURL		= null;

		private LaunchManager mLaunchManager;
		private CeeConfigHelper mConfigurator;
		private Transporter mTransporter;

		private System.Collections.Hashtable mClients;
		private System.DateTime mNextRunDate;
		private System.DateTime mConfigTimestamp;

        private static System.Threading.Mutex mutex = null;
        private const string MUTEX_NAME = "CEEMUTEX";

		/// <summary>
		/// NO_ACCESS skips sending for this run. NEED_TO_CHECK makes getLatestConfig probe the
		/// heartbeat URL before its first send.
		/// </summary>
		enum SERVER_ACCESS_STATE : byte { NO_ACCESS=0, NEED_TO_CHECK=1, HAS_ACCEESS=2 };

		/// <summary>
		/// A fixed culture keeps the case-insensitive id comparisons independent of the machine's
		/// culture.
		/// </summary>
		private static CultureInfo EN_US_CI = new CultureInfo( "en-US" );

		
		static CEEMENTManager()
		{
			// If the variable is unset, the null concatenates as empty and the id is only the
			// prefix.
			ON_SCHEDULE_LAUNCH_ID = "HPCeeScheduleFor" + Environment.GetEnvironmentVariable("username");
		}

		/// <summary>
		/// The exit code is 1 only for an isenabled query whose client is found with state "on".
		/// Every other path returns 0, including errors and normal runs.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			int retVal = 0;
			try 
			{
				if( 2==args.Length && String.Compare(args[1],ISENABLED_ID,true,EN_US_CI)==0 )
				{
					string id = args[0];
					CeeConfig config = CeeConfig.Default;
					bool hasFoundClientInfo = false;
					retVal = 0;
					ClientInfo cInfo = null;
					// The first client whose id matches decides the result.
					for(int i=0;i<config.ClientInfoList.Count&&!hasFoundClientInfo;i++)
					{
						cInfo = config.ClientInfoList[i];
						if( String.Compare(cInfo.ID,id,true,EN_US_CI)==0 )
						{
							if( String.Compare(cInfo.State,CEEMENT_ON_STATE,true,EN_US_CI)==0 )
								retVal = 1;
							else
								retVal = 0; 
							hasFoundClientInfo = true;
						}
					}
					return retVal;
				}
				// Any other argument list is treated as a launch id in args[0]. Further arguments
				// are ignored.
				if( 0!=args.Length )
				{
                    if (!isRunning())
                    {
                        string id = args[0];
                        LoggingUtil.writeLineInfo("Instantiating CEEMENT manager");
                        CEEMENTManager mgr = new CEEMENTManager();
                        // Uninstall skips initialize, so the launches can be removed even when the
                        // profile or config cannot be read.
                        if (String.Compare(id, UNINSTALL_LAUNCH_ID, true, EN_US_CI) != 0)
                        {
                            mgr.initialize();

                            LoggingUtil.writeLineInfo("Processing CEEMENT request for :" + id);
                            mgr.process(id);
                        }
                        else
                        {
                            mgr.cleanup();
                        }
                    }
                    else
                        LoggingUtil.writeLineError("Another instance is already running.");
				}
				else
					LoggingUtil.writeLineError("Invalid usage");
			}
			catch ( Exception e ) 
			{
				LoggingUtil.writeLineError( e.ToString() );
			}
			
			return retVal;
		}
      
        /// <summary>
        /// Removes both the on-connect launch and this user's scheduled launch.
        /// </summary>
        public void cleanup()
		{
			LoggingUtil.writeLineInfo( "start cleaning up" );
			LaunchManager lm = new LaunchManager();
			LoggingUtil.writeLineInfo( "removing tasks from scheduler and bits" );
			lm.cancelAll( ON_CONNECT_LAUNCH_ID, ON_SCHEDULE_LAUNCH_ID );
			LoggingUtil.writeLineInfo( "cleaning done" );
		}

		/// <summary>
		/// Profile and configurator failures are rethrown as InitException. mIsInitialized is set
		/// only after the first loadConfigParams, so that load passes the full MaxReqNum to the
		/// transporter.
		/// </summary>
		public void initialize()
		{
			CEEMENTProfile ceeProfile = new CEEMENTProfile();
			try
			{
				mLaunchManager	= new LaunchManager();
				mConfigurator	= new CeeConfigHelper();

				mCeeUUID = ceeProfile.getUUID();
				mCeeTAPICountryId = ceeProfile.getTAPICountryId();
				
				String langCountryCode = ceeProfile.getUserLangCountryCode();
				// Expects a code shaped like "en-us": language in characters 0-1, country in 3-4.
				// A string shorter than 5 characters makes Substring throw.
				mCeeLang = langCountryCode.Substring(0,2).ToLower();
				mCeeCountry = langCountryCode.Substring(3,2).ToLower();

				mCeeOS =  CEEMENTProfile.getOperationSystem();

				LoggingUtil.writeLineInfo ("profile="+
											mCeeUUID + "|" +
											mCeeLang + "|" +
											mCeeCountry + "|" +
											mCeeTAPICountryId + "|" +
											mCeeOS);
				
				// Load configuration parameters that need to be applied the first time.
				loadConfigParams();
				mIsInitialized=true;
			}
			catch(ProfileException pe)
			{
				throw new InitException ("Error getting profile: " + pe.Message); 
			}
			catch(ConfiguratorException cfe)
			{
				throw new InitException ("Error occured while initialization: " + cfe.Message);
			}
		}

		/// <summary>
		/// Order: cancel old launches, refresh config, upload, clean repositories, then register
		/// new launches. Cleaning runs even when sending is not allowed.
		/// </summary>
		public void process(string launchId)
		{
			LoggingUtil.writeLineInfo("start processing...launched by " + launchId);

			if( !mIsInitialized )
				throw new Exception ("CEEMENTManager must be initialized first");
			
			// The launch id must be one of the two launcher ids or the id of a loaded client.
			if( mClients.Count > 0 && isValidClient(launchId) )
			{
				bool doReg=false;
				bool doCon = false;

				// Decided from the next-run date loaded before getLatestConfig may reload it. With
				// nextrunday 0 that date is the load time, so this is false and no scheduled run
				// is registered.
				if( DateTime.Now < mNextRunDate )
					doReg = true;

				SERVER_ACCESS_STATE serverAccessState;

				// If launched by scheduler, no need to remove OnSchedule launch.
				if( String.Compare(launchId,ON_SCHEDULE_LAUNCH_ID,true,EN_US_CI) !=0 )
				{
					//	Remove "on-schedule" lanch.
					LoggingUtil.writeLineInfo("Remove scheduled task");
					bool rMC = mLaunchManager.cancelOnScheduler(ON_SCHEDULE_LAUNCH_ID);
					LoggingUtil.writeLineInfo("result of removing scheduled task: " + rMC.ToString());
 				}
				
				// if it was activated by 'launch on connect', cancel "On Connect" launch
				if( String.Compare(launchId,ON_CONNECT_LAUNCH_ID,true,EN_US_CI)==0 )
				{
					LoggingUtil.writeLineInfo("Clean up OnConnect task");
					
					// The outputs are required by the call and not used.
					int dummyBytesToXfer = 0;
					string outDummyJobUrl = null;
					bool cOC = mLaunchManager.cancelOnConnect(ON_CONNECT_LAUNCH_ID,ref outDummyJobUrl,ref dummyBytesToXfer);
					
					// doCon stays false so a run started by the connect job never registers that
					// job again.
					serverAccessState = SERVER_ACCESS_STATE.NEED_TO_CHECK;
					LoggingUtil.writeLineInfo("Overwriting ServerAccessState : SERVER_ACCESS_STATE.NEED_TO_CHECK");				
					doCon=false;
				}
				else
				{
					// if "On-Connect" job exists, no need to add "On-Connect" job again.
					// But need to stop "On-Connect" job since it has already 
					// tried to send data to the server. As a result of the try,
					// it can be done or failed.
					if( mLaunchManager.hasOnConnect(ON_CONNECT_LAUNCH_ID) )
					{
						LoggingUtil.writeLineInfo("There's OnConnect job. Removing the job...");
						int dummyBytesToXfer = 0;
						string outDummyJobUrl = null;
						// A leftover connect job means an earlier run could not reach the server,
						// so this run sends nothing.
						serverAccessState = SERVER_ACCESS_STATE.NO_ACCESS;
						
						// stop existing 'launch on connect' task
						if( mLaunchManager.cancelOnConnect(ON_CONNECT_LAUNCH_ID,ref outDummyJobUrl,ref dummyBytesToXfer) )
						{
							// launch 'on connect' task since trying to send data to the server was not successful.
							doCon = true;
						}
						else
							doCon = false;
					}
					else
						serverAccessState = SERVER_ACCESS_STATE.NEED_TO_CHECK;
				}

				if( mIsAllowedToSend )
				{
					if( serverAccessState != SERVER_ACCESS_STATE.NO_ACCESS )
					{
						LoggingUtil.writeLineInfo("start processing repositories...");
						bool bCheckConnection = false;
						if( serverAccessState == SERVER_ACCESS_STATE.HAS_ACCEESS )
							// CEEMENT knows that the client just received data from the ceement server.
							bCheckConnection = false;
						else
							bCheckConnection = true;	// CEEMENT doesn't know the state of the connection. ==> try to get packets for updated info.


						// Select some payload and send it
						// Firstly get the latest config from the server. That is there might 
						// be the payload that contains no data but the latest configuration
						// register.
						bool bNeedCheck = false;
						if( !getLatestConfig(bCheckConnection, out bNeedCheck) )
						{
							LoggingUtil.writeLineInfo("Ceement server didn't return latest config");
						}
						// This replaces the earlier doCon. After a send attempt, a connect job is
						// wanted only when the heartbeat probe failed.
						doCon = bNeedCheck;

						// Then process any data at repositories asynchronously from configuration
						// parameters.
						processClientRepositories();
					}
					else
						LoggingUtil.writeLineInfo("Can't access to the server so stop processing repositores");
				}
				else
					LoggingUtil.writeLineWarning("CEEMENT client not allowed to send data");
				

				// Now deletes the rest in repositories.
				cleanRepositories();


				if( mIsAllowedToSend )
				{ 
					// register for the next run if allowed.
					if( doReg )
					{
						LoggingUtil.writeLineInfo("adding OnSchedule job");
						bool lOS = mLaunchManager.launchOnScheduler(ON_SCHEDULE_LAUNCH_ID,mNextRunDate,mExeParams);
						LoggingUtil.writeLineInfo("result of adding OnSchedule job: " + lOS.ToString());
					}

						
					// register for On Connect if client want to resend the data and
					// never sent the request from "OnConnect" launcher 
					if( doCon&&String.Compare(launchId,ON_CONNECT_LAUNCH_ID,true,EN_US_CI)!=0 )
					{
						LoggingUtil.writeLineInfo("adding OnConnect job");
						bool lOC = mLaunchManager.launchOnConnect(ON_CONNECT_LAUNCH_ID,mHeartBitURL,mExeParams);
						LoggingUtil.writeLineInfo("result of adding OnConnect job: " + lOC.ToString());
					}
				}
			}
			else
			{
				LoggingUtil.writeLineWarning("Invalid client");
			}
		}

        ///<summary>Check if another instance of ceement.exe is running</summary>
        ///<returns>true if another insance is running</returns>
        private static bool isRunning()
        {
            // The mutex stays in a static field so it remains owned until the process exits.
            // WaitOne(0) does not block. If a previous owner died without releasing it, WaitOne
            // throws AbandonedMutexException, which Main catches.
            mutex = new Mutex(false, MUTEX_NAME);
            if (mutex.WaitOne(0, false))
            {
                return false;
            }
            return true;
        }

		// Sends the first pending payload and applies the configuration the CEEMENT server returns.
		private bool getLatestConfig(bool bCheckConn, out bool bAddOnConnectJob)
		{
			XmlNode retNode = null;
			Repository repository = null;
			ClientInfo cInfo = null;
			
			bool retVal = false;
			
			XmlNode reqFromFile = null;
			Transporter.SendStatus sendStatus;
			
			// Parameter
			bAddOnConnectJob = false;
			
			IEnumerator reposEnum = mClients.Keys.GetEnumerator();
			while( mIsAllowedToSend && reposEnum.MoveNext() )
			{
				cInfo = (ClientInfo)reposEnum.Current;
				repository = (Repository)mClients[cInfo];
				
				if( String.Compare(cInfo.State,CEEMENT_ON_STATE,true,EN_US_CI)==0 )
				{
					reqFromFile = repository.getNextPayload();
					if( reqFromFile!=null )
					{
						LoggingUtil.writeLineInfo("Ceement has data to send for " + cInfo.ID + " so get latest config from the server");

						if( bCheckConn )
						{
							if( !Transporter.CanAccessServer(mHeartBitURL) )
							{
								LoggingUtil.writeLineInfo("Can't access the server at location " + mHeartBitURL + " Stop processing repositories");
								bAddOnConnectJob = true;
								retVal = false;
								return retVal;
							}
						}
					
						// Send the request and wait until finishing it.
						LoggingUtil.writeLineInfo("Sending a request to get latest configuration parameters");
						// This send carries today's date in ticks. Later sends carry the config
						// timestamp.
						sendStatus = mTransporter.SendData(reqFromFile,ref retNode,mCompress,getCurrentTimeStamp());
						switch(sendStatus)
						{
							case Transporter.SendStatus.eOK:
								// The file is deleted on eOK whether or not a config comes back or
								// applies.
								repository.deleteCurrFile();

								if( null!=retNode )
								{
									LoggingUtil.writeLineInfo("Recieved latest config from the server: " + retNode.OuterXml);

									// Update latest configuration params
									try
									{
										// Only the first child of the reply is applied.
										CeeConfigHelper.UpdateCeeConfig(retNode.ChildNodes[0]);
										// This rebuilds mClients, mTransporter and the send flag,
										// which is why the method returns right after.
										// mIsInitialized is now true, so the new transporter gets
										// MaxReqNum minus one (10 becomes 9), the request just
										// sent counting against it.
										loadConfigParams();
										LoggingUtil.writeLineInfo("Done getting latest configuration parameters");
										retVal = true;
									}
									catch(ConfiguratorException ce)
									{
										LoggingUtil.writeLineError("Error while updating config params: " + ce.Message);
										retVal = false;
									}
								}
								else
								{
									LoggingUtil.writeLineInfo("Server didn't return any config parameters");
									retVal = false;
								}
								return retVal;
							case Transporter.SendStatus.eSERVER_ERROR:
							case Transporter.SendStatus.eCOMMUNICATION_ERROR:
							case Transporter.SendStatus.eOVERLIMIT_ERROR:
								LoggingUtil.writeLineWarning("Failed to send data. Stopping processing repositories");
								retVal = false;
								// Any other status leaves the switch; the file is kept and the
								// loop moves to the next client.
								return retVal;
						}
					}
				}
				else
				{
					LoggingUtil.writeLineWarning("Skipping client, " + cInfo.ID + ": not allowed to send data");
				}
			}
			LoggingUtil.writeLineWarning("No data to send");
			retVal = false;
			return retVal;
		}


		/// <summary>
		/// Sends every payload of each client that is on, oldest first. A communication or
		/// over-limit error ends all sending. A server error keeps the file and skips to the next
		/// one. errorCount spans all clients.
		/// </summary>
		private void processClientRepositories()
		{
			XmlNode retNode=null;
			Repository repository = null;
			ClientInfo cInfo = null;
			XmlNode reqFromFile = null;
			Transporter.SendStatus sendStatus;
			int errorCount = 0;
			
			IEnumerator reposEnum = mClients.Keys.GetEnumerator();
			while( mIsAllowedToSend && reposEnum.MoveNext() )
			{
				cInfo = (ClientInfo)reposEnum.Current;
				repository = (Repository)mClients[cInfo];
				
				if( String.Compare(cInfo.State,CEEMENT_ON_STATE,true,EN_US_CI)==0 )
				{
					LoggingUtil.writeLineInfo("Start processing data for " + cInfo.ID);

					// Read some payload to send
					reqFromFile = repository.getNextPayload();
					while( reqFromFile!=null )
					{
						// Send the request and wait until finishing it.
						sendStatus = mTransporter.SendData(reqFromFile,ref retNode,mCompress,mConfigTimestamp.ToShortDateString());
						switch(sendStatus)
						{
							case Transporter.SendStatus.eOK:
								LoggingUtil.writeLineInfo("Sent payload");
								repository.deleteCurrFile();

								// Go for the next payload
								reqFromFile = repository.getNextPayload();
								break;
							
							case Transporter.SendStatus.eSERVER_ERROR:
								errorCount++;

								LoggingUtil.writeLineWarning( "Server returned ERROR: error count=" + errorCount );
								
								// Three server errors are tolerated; the fourth stops sending.
								if( errorCount<=3 )
								{
									reqFromFile = repository.getNextPayload();
								}
								else
								{
									LoggingUtil.writeLineWarning( "Server already returned an error " + 3 + " times: stop sending data.");
									return;
								}
								break;
							
							case Transporter.SendStatus.eCOMMUNICATION_ERROR:
							case Transporter.SendStatus.eOVERLIMIT_ERROR:
								LoggingUtil.writeLineWarning( "Failed to send data. Stopping processing repositories" );
								return;
						}
					}
				}
				else
				{
					LoggingUtil.writeLineWarning( "Client, " + cInfo.ID + ", not allowed to send data" );
				}
			}
			
		}

		/// <summary>
		/// Runs for every loaded client, whatever its state or the send flag.
		/// </summary>
		private void cleanRepositories()
		{
			LoggingUtil.writeLineInfo("start cleaning repositories");
			Repository repository = null;
			ClientInfo cInfo = null;

			IEnumerator reposEnum = mClients.Keys.GetEnumerator();
			while( reposEnum.MoveNext() )
			{
				cInfo = (ClientInfo)reposEnum.Current;
				repository = (Repository)mClients[cInfo];
				repository.cleanup();
			}
		}

		/// <summary>
		/// Each call replaces the transporter and all repositories, discarding their file cursors.
		/// </summary>
		private void loadConfigParams()
		{
			CeeConfig config=null;
            // Reading LogRoot checks that the config loads. Any failure here triggers a repair of
            // the config.
            try
            {
                config = CeeConfig.Default;
                string test = config.LogRoot;
            }
            catch
            {
                CeementConfigFix.FixCeementConfig();
            }
			
			LoggingUtil.writeLineInfo("Loading configuration parameters [" + CeeConfigHelper.getCeeConfigString(config) + "]");

			// Get new configuration params
			TimeSpan timeSpan		= TimeSpan.FromDays(config.ExpiryDay);
			// Files last written before this moment count as expired. With expiryday 30, anything
			// untouched for over 30 days is dropped.
			DateTime expiryDate		= DateTime.Now.Subtract(timeSpan);

			if( config.ScheduleInterval >0 )
				mNextRunDate = DateTime.Now.AddDays(config.ScheduleInterval);
			else
				mNextRunDate = DateTime.Now;

			// Parameters related to sending a request.
			mHeartBitURL	= config.HeartBitURL;
			mServiceURL		= config.ServiceURL;
			int maxReqNum;
			if( mIsInitialized )
				maxReqNum = config.MaxReqNum-1;
			else 
				maxReqNum = config.MaxReqNum;
			mTransporter	= new Transporter(mCeeUUID,
												mCeeLang,
												mCeeCountry,
												mCeeTAPICountryId,
												mServiceURL,
												maxReqNum,
												mCeeOS);


			// maxfilesize is given in KB. Name checking is on, so a file must be named by its
			// CRC32.
			FileReader fReader = new FileReader(VALID_FILE_EXT,expiryDate,config.MaxFileSize,true);

			ClientInfoList reposList = config.ClientInfoList;

			// All repositories share one FileReader and so the same expiry, size and name rules.
			mClients = new Hashtable();
			
			Repository repository = null;

			foreach( ClientInfo cInfo in reposList )
			{
				// There's no need to see State here. Client List is built based on the ClientState.
				// So there's no client whose state is off.
				// If client stops sending data, this has to be handled by CEEMENT.CEEMENT will stop sending 
				// data for that client even though client still sends data to CEEMENT repositoy.
				try
				{
					// A client whose repository cannot be created is left out of mClients, so
					// isValidClient rejects its id.
					repository = new Repository( cInfo.RepositoryPath, fReader,config.MaxRepoSize );
					mClients.Add( cInfo, repository );
				}
				catch(Exception e)
				{
					LoggingUtil.writeLineError( "Error occured while creating a repository for " + cInfo.ID + ": " + e.Message );
				}
			}
			
			mConfigTimestamp = config.TimeStamp;

			// The global state gates all sending. Each client's own State is checked again when
			// sending.
			if (String.Compare(config.CeeState,CEEMENT_ON_STATE,true,EN_US_CI)==0)
				mIsAllowedToSend=true;
			else
				mIsAllowedToSend=false;

			// COMPRESS
			mCompress = config.Compress>0;

			LoggingUtil.writeLineInfo("Done loading configuration parameters");
		}


		private bool isValidClient(string launchId)
		{
			bool retVal=false;;
			if(String.Compare(launchId,ON_CONNECT_LAUNCH_ID,true,EN_US_CI)==0 ||
				String.Compare(launchId,ON_SCHEDULE_LAUNCH_ID,true,EN_US_CI)==0) 
			{
				retVal = true;
			}
			else
			{
				ClientInfo cInfo = null;
				IEnumerator reposEnum = mClients.Keys.GetEnumerator();
				while( reposEnum.MoveNext() && !retVal )
				{
					cInfo = (ClientInfo)reposEnum.Current;
					if( String.Compare(launchId,cInfo.ID,true,EN_US_CI)==0 )
						retVal = true;
				}
			}
			return retVal;
		}

		private XmlNode generateCeeRequest()
		{
			StringBuilder strBuf = new StringBuilder();
			strBuf.Append("<payload>");
			strBuf.Append("<session-tracking-info appName=\"CEE\">")
				.Append("<attribute name=\"sync\" value=\"1\"/>")
				.Append("</session-tracking-info>");
			strBuf.Append("</payload>");

			XmlDocument ceeRequest = new XmlDocument();
			ceeRequest.LoadXml(strBuf.ToString());
			XmlNodeList nodeList = ceeRequest.GetElementsByTagName("payload");

			return nodeList[0];
		}

		/// <summary>
		/// Midnight of today in ticks, so every send on one day carries the same value.
		/// </summary>
		private string getCurrentTimeStamp()
		{
			return Convert.ToString( DateTime.Today.Ticks );
		}
	}
}
