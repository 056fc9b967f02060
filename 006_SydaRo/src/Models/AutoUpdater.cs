/*
 * Keeps an application's resource packages up to date. It compares a server resource list with a
 * local one, downloads newer cab packages through a Background Intelligent Transfer Service job or
 * a direct WebClient download, checks their Authenticode signers, unpacks them and hands the file
 * copy to a batch script that restarts the program. The stage reached is written to the registry
 * through UpdateStatus, so the next run's CheckOrStartUpdateIfAvailable can resume a pending job
 * or judge the result of the last copy. The expected order is: CheckOrStartUpdateIfAvailable
 * starts the download; OnTimerCheck polls the job and drives DownloadPercentage to 100 or 101;
 * WaitForDownloadAndUpdate waits for that and then runs FinalizeUpdate on a worker thread, which
 * calls UpdateFiles. Negative statuses are failures; each one is passed to PostErrorLog and then
 * reset to Idle.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Xml;
using System.Threading;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;

using SydaRo.Utils;
using IXVEVO.SupportFramework.Common.Utilities;

namespace SydaRo.Models
{
    /// <summary>
    /// One instance holds a single download job, its polling timer and the per-call list of queued
    /// resource names, and shares them across the check, timer, wait and finalize steps.
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// Negative members are failures and non-negative members are stages in rising order. The
        /// code tests "&lt; Idle" to find an error to report and "&gt;= Idle" to keep waiting, so
        /// any new failure value must be negative.
        /// </summary>
        public enum UpdateStatusType
        {
            ServerXmlError = -12,
            DownloadAttemptsMaxedOut = -10,
            UpdateTimedout = -9,
            DownloadTimedout = -8,
            ExceptionInUpdating = -7,
            XCopyError = -6,
            ExtractFailed = -5,
            CertificateError = -4,
            ExceptionInExtraction = -3,
            ExceptionInChecking = -2,
            DownloadError = -1,
            Idle = 0,
            Checking = 1,
            Downloading = 2,
            Downloaded = 3,
            BeforeUpdate = 4,
            Updated = 5
        }
        
        #region Private members
        /// <summary>
        /// Null when the BITS manager COM object could not be created; every path then falls back
        /// to WebClientDownload.
        /// </summary>
        IBackgroundCopyManager bcm = null;
        /// <summary>
        /// The job for the current call, either reopened by its stored id or newly created.
        /// OnTimerCheck clears it once the job reaches a final state, and the finalizer releases
        /// it.
        /// </summary>
        IBackgroundCopyJob downloadJob = null;
        /// <summary>
        /// Created only after a job resumes. OnTimerCheck stops it and sets it to null when the job
        /// reaches a final state.
        /// </summary>
        DispatcherTimer progressCheckTimer = null;
        /// <summary>
        /// Only server resources whose Name starts with this prefix are downloaded, verified or
        /// unpacked. The same prefix names the progress file in the temp folder.
        /// </summary>
        private const string cabNameCheck = "HPWarrantyCheck";
        /// <summary>
        /// The same file name is used for the local resource list and, in the log text, for the
        /// server list.
        /// </summary>
        private string HPSF_ResourcesFile = @"HPSF_Resources.xml";
        /// <summary>
        /// Last exception or failure message. UpdateProgressXmlFile writes it to the progress file.
        /// </summary>
        private string ErrorText = string.Empty;
        /// <summary>
        /// The batch script from UpdateFiles writes xcopy's exit code here. On a later start, the
        /// BeforeUpdate branch reads and deletes it.
        /// </summary>
        private string xcopyResultCodeFile = string.Empty;
        /// <summary>
        /// Rewritten on every timer tick with status, percentage and error text. It is deleted
        /// before a new job starts and before the copy script runs.
        /// </summary>
        private string progressXmlFile;
        /// <summary>
        /// The pending list is saved next to this path with a ".tmp" suffix. It replaces this file
        /// only once an update is judged Updated, so failed updates leave the old versions in place
        /// for the next comparison.
        /// </summary>
        private string localHPSFResourcesFile;
        /// <summary>
        /// Names of resources added to the BITS job during this call. These are retried with
        /// WebClient when resuming fails or the job ends in error. The list is empty when an older
        /// job is only being resumed.
        /// </summary>
        private List<string> resourceDownloadJobs;
        /// <summary>
        /// A value of 100 means the download phase is over, whether it succeeded or failed.
        /// OnTimerCheck uses 101 when it fails with an exception. Either value ends the wait loop
        /// in WaitForDownloadAndUpdate.
        /// </summary>
        private int m_DownloadPercentage = 0;
        private bool m_IsDownloadSuccess = false;
        private UpdateStatusType m_UpdateStatus = UpdateStatusType.Idle;
        /// <summary>
        /// Guards only the percentage, which the wait loop reads while the timer or the check
        /// writes it.
        /// </summary>
        private object instanceLock = new object();

        /// <summary>
        /// Stored in the registry so a job started in an earlier run can be reopened with GetJob.
        /// Setting Guid.Empty deletes the value.
        /// </summary>
        private Guid DownloadJobId
        {
            get
            {
                // A missing value defaults to Guid.Empty, which prints as an all-zero GUID and
                // parses back to Empty. A stored value that is not a GUID makes the constructor
                // throw.
                return (new Guid(Common.WarrantyCheckerRegKey.GetValue(@"DownloadJobId", Guid.Empty).ToString().ToString()));
            }
            set
            {
                if (value == Guid.Empty)
                    Common.WarrantyCheckerRegKey.DeleteValue(@"DownloadJobId", false);
                else
                    Common.WarrantyCheckerRegKey.SetValue(@"DownloadJobId", value.ToString());
                // Flushing commits the change right away, since the process may be ended by the
                // update script soon after.
                Common.WarrantyCheckerRegKey.Flush();
            }
        }

        /// <summary>
        /// Counts queued or started resource downloads across runs. Once it reaches 20,
        /// CheckOrStartUpdateIfAvailable stops trying until a newer version is running. A
        /// non-numeric registry value makes int.Parse throw.
        /// </summary>
        private int DownloadAttempt
        {
            get
            {
                // A missing value reads as "0", and writing 0 deletes the value, so zero and
                // absent mean the same.
                return int.Parse (Common.WarrantyCheckerRegKey.GetValue(@"DownloadAttempt", "0").ToString ());
            }
            set
            {
                if (value == 0)
                    Common.WarrantyCheckerRegKey.DeleteValue(@"DownloadAttempt", false);
                else
                    Common.WarrantyCheckerRegKey.SetValue(@"DownloadAttempt", value.ToString());
                Common.WarrantyCheckerRegKey.Flush();
            }
        }

        /// <summary>
        /// Makes sure the "attempts maxed out" status is reported once, not on every call after the
        /// limit. It is cleared together with DownloadAttempt.
        /// </summary>
        private bool DownloadFailurePosted
        {
            get
            {
                return bool.Parse (Common.WarrantyCheckerRegKey.GetValue(@"DownloadFailurePosted", "False").ToString ());
            }
            set
            {
                if (value == false)
                    Common.WarrantyCheckerRegKey.DeleteValue(@"DownloadFailurePosted", false);
                else
                    Common.WarrantyCheckerRegKey.SetValue(@"DownloadFailurePosted", "True");
                Common.WarrantyCheckerRegKey.Flush();
            }
        }
        #endregion

        /// <summary>
        /// Written by the timer or the check and polled by WaitForDownloadAndUpdate, so both the
        /// get and the set take the lock.
        /// </summary>
        public int DownloadPercentage
        {
            get 
            {
                lock (instanceLock) return m_DownloadPercentage;
            }
            set
            {
                lock (instanceLock) m_DownloadPercentage = value;
            }
        }

        /// <summary>
        /// Set by a direct download, a transferred job, or a Downloaded status left by an earlier
        /// run. WaitForDownloadAndUpdate uses it to decide whether to finalize.
        /// </summary>
        public bool IsDownloadSuccess
        {
            get { return m_IsDownloadSuccess; }
            set { m_IsDownloadSuccess = value; }
        }

        /// <summary>
        /// The setter also stores the numeric value in the registry so the next run can read it.
        /// Registry failures are ignored, so the in-memory value still changes. Code that only
        /// reads uses m_UpdateStatus directly.
        /// </summary>
        public AutoUpdater.UpdateStatusType UpdateStatus 
        {
            get { return m_UpdateStatus; }
            set
            {
                m_UpdateStatus = value;
                try
                {
                    Common.WarrantyCheckerRegKey.SetValue(@"UpdateStatus", Convert.ToInt32(value).ToString());
                    Common.WarrantyCheckerRegKey.Flush();
                }
                catch { }
            }
           
        }

        /// <summary>
        /// Builds the three file paths, reloads the status left by the previous run, and tries to
        /// create the BITS manager.
        /// </summary>
        public AutoUpdater()
        {
            localHPSFResourcesFile = Common.HPSAResourcesPath + @"\" + HPSF_ResourcesFile;
            // %TEMP% is expanded here, so both temp files are fixed paths for the lifetime of this
            // instance.
            xcopyResultCodeFile = Environment.ExpandEnvironmentVariables(@"%TEMP%\" + Common.AppProductName + @"_updateCode.log");
            progressXmlFile = Environment.ExpandEnvironmentVariables(@"%TEMP%") + @"\" + cabNameCheck + "_PartialProgress.xml";

            // A missing value defaults to "0", which gives Idle. The registry keeps the last value
            // written by the setter, including BeforeUpdate from before a restart.
            m_UpdateStatus = (UpdateStatusType)Convert.ToInt32 (Common.WarrantyCheckerRegKey.GetValue(@"UpdateStatus", "0"));

            try
            {
                // Creating the COM object can fail when the service is not available. The catch
                // leaves bcm null so the direct-download path is used.
                bcm = new BackgroundCopyManager();
            }
            catch
            {
                bcm = null;
            }
        }

        /// <summary>
        /// Releases the COM references still held. OnTimerCheck sets downloadJob to null without
        /// releasing it, so the finalizer only sees a job the timer has not finished with.
        /// </summary>
        ~AutoUpdater()
        {
            if (downloadJob != null)
                Marshal.ReleaseComObject(downloadJob);
            if (bcm != null)
                Marshal.ReleaseComObject(bcm);
        }

        /// <summary>
        /// Returns true when updates are available or a download already succeeded, and false when
        /// offline, when the attempt limit has been hit, or when nothing is newer. With checkOnly
        /// set, it only compares versions: no job, download or ".tmp" list is created and
        /// DownloadAttempt is not changed. Without it, it queues downloads and, for BITS, starts
        /// the polling timer.
        /// </summary>
        public bool CheckOrStartUpdateIfAvailable(bool checkOnly)
        {
            if (!ConnectivityCheck.isInternetConnected(null))
                return false;

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: entered", DebugLog.IndentType.Indent);

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("AutoUpdater current UpdateStatus: " + m_UpdateStatus.ToString(), DebugLog.IndentType.None);

            // A failure status stored by the previous run is reported once and then cleared before
            // anything else happens.
            if (m_UpdateStatus < UpdateStatusType.Idle)
            {
                PostErrorLog(((int)m_UpdateStatus));
                UpdateStatus = UpdateStatusType.Idle;
            }
            else
            {
                switch (m_UpdateStatus)
                {
                    //We just downloaded the resource
                    case UpdateStatusType.Downloaded:
                        // A download finished in an earlier run, so the method returns true below
                        // without asking the server again.
                        IsDownloadSuccess = true;
                        break;

                    case UpdateStatusType.Downloading:
                        // Downloading is stored, but no job id is stored, so there is nothing to
                        // resume and the state is reset.
                        if (DownloadJobId == Guid.Empty)
                        {
                            UpdateStatus = UpdateStatusType.Idle;
                        }
                        break;

                    // The previous run launched the copy script. Here that script's outcome is
                    // judged from the running version and from the exit code it wrote.
                    case UpdateStatusType.BeforeUpdate:
                        try
                        {
                            // A running version newer than the recorded previous version means the
                            // copied files took effect.
                            if (new Version(Common.Version) > new Version(Common.PreviousVersion))
                            {
                                UpdateStatus = UpdateStatusType.Updated;
                                PostErrorLog(((int)m_UpdateStatus));
                            }
                            else
                            {
                                string result = string.Empty;
                                if (File.Exists(xcopyResultCodeFile))
                                {
                                    // The file holds a line such as "<product> auto update xcopy
                                    // result=4". The file is deleted after reading so it is judged
                                    // only once.
                                    result = File.ReadAllText(xcopyResultCodeFile);
                                    DeleteFile(xcopyResultCodeFile);
                                }

                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("AutoUpdater Xcopy code=" + result, DebugLog.IndentType.None);

                                if (result != string.Empty)
                                {
                                    // Split('=')[1] takes the text after the first '=' and before
                                    // any second one. For "... result=4 " it gives "4".
                                    result = result.Split('=')[1].Trim();
                                    if (Microsoft.VisualBasic.Information.IsNumeric(result))
                                    {
                                        int statusCode = Convert.ToInt32(result);

                                        // Exit code 0 means xcopy succeeded even though the
                                        // version did not rise, which still counts as Updated.
                                        if (statusCode == 0)
                                        {
                                            UpdateStatus = AutoUpdater.UpdateStatusType.Updated;
                                            if (DebugLog.IsDebug)
                                                DebugLog.LogDebugMessage("AutoUpdater Xcopy was successful, but no newer version of warranty checker was downloaded", DebugLog.IndentType.None);
                                            PostErrorLog(((int)m_UpdateStatus));
                                        }

                                        else
                                        {
                                            UpdateStatus = AutoUpdater.UpdateStatusType.XCopyError;
                                            // The failure status and xcopy's code are combined
                                            // into one number. For example, XCopyError is -6 and
                                            // exit code 4 gives -6 * 10 + -4 = -64.
                                            statusCode = Convert.ToInt32(m_UpdateStatus) * 10 + -statusCode;
                                            PostErrorLog(statusCode);
                                        }
                                    }
                                }
                            }

                            // The pending list is promoted only on Updated. This way later checks
                            // compare server versions against what was really installed.
                            if (m_UpdateStatus == UpdateStatusType.Updated && File.Exists(localHPSFResourcesFile + ".tmp"))
                            {
                                DeleteFile(localHPSFResourcesFile);
                                File.Move(localHPSFResourcesFile + ".tmp", localHPSFResourcesFile);
                            }

                        }
                        catch (Exception e) 
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Exception in AutoUpdater comparing versions: " + e.Message, DebugLog.IndentType.None);

                            ErrorText = e.Message;
                            PostErrorLog(((int)m_UpdateStatus));
                        }

                        // Whatever the outcome, BeforeUpdate is not kept, so the next run does not
                        // judge the same copy again.
                        UpdateStatus = UpdateStatusType.Idle;

                        break;

                    //We just updated, set status to normal
                    case UpdateStatusType.Updated:
                        UpdateStatus = UpdateStatusType.Idle;
                        break;
                }
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("AutoUpdater UpdateStatus after processing it: " + m_UpdateStatus.ToString(), DebugLog.IndentType.None);

            // A finished download takes priority over a new server check. The caller then goes on
            // to WaitForDownloadAndUpdate.
            if (IsDownloadSuccess)
            {
                DownloadPercentage = 100;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: IsDownloadSuccess is true, exiting", DebugLog.IndentType.Outdent);
                return true;
            }

            //Check to see if this resource is the one that is serving now, if so reset the DownloadAttempt counter.
            if (new Version(Common.Version) > new Version(Common.PreviousVersion))
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Upgrade was successful either from HPSA or auto update. Resetting attempt counter", DebugLog.IndentType.None);
                
                // A newer running version means the last update landed, so the retry budget and
                // the "already reported" flag start over.
                DownloadAttempt = 0;
                DownloadFailurePosted = false;

            }

            // Must come after the comparison above. From now on, the next run compares against
            // this version.
            Common.PreviousVersion = Common.Version;

            // At 20 or more attempts the method gives up without contacting the server. The
            // maxed-out status is posted only the first time, guarded by DownloadFailurePosted.
            if (DownloadAttempt >= 20)
            {
                if (!DownloadFailurePosted)
                {
                    UpdateStatus = UpdateStatusType.DownloadAttemptsMaxedOut;
                    PostErrorLog(((int)m_UpdateStatus));
                    DownloadFailurePosted = true;
                    UpdateStatus = UpdateStatusType.Idle;
                }
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: DownloadAttempt=" + DownloadAttempt.ToString() + ", exiting", DebugLog.IndentType.Outdent);
                return false;
            }

            bool updatesAvailable = false;
            resourceDownloadJobs = new List<string>();

            try
            {
                // If any of the three registry keys is missing, no check is done and the method
                // returns false.
                if (Common.CPSSRegKey != null && Common.HPActiveSupportRegKey != null && Common.HPSFRegKey != null)
                {
                    // A local copy is needed because GetJob and CreateJob take the id by ref or
                    // out.
                    Guid jobId = DownloadJobId;

                    // Could be a pending job, get it
                    if (bcm != null && jobId != Guid.Empty)
                    {
                        try
                        {
                            // Reopens a job from an earlier run. If the job no longer exists, the
                            // call throws and the stored id is cleared.
                            bcm.GetJob(ref jobId, out downloadJob);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: Exception in getting job: " + e.Message, DebugLog.IndentType.None);
                            downloadJob = null;
                            DownloadJobId = Guid.Empty;
                        }
                    }

                    // The server list is fetched only when there is no job to resume or BITS is
                    // unavailable. A reopened job skips straight to resuming through the else
                    // branch below.
                    if (downloadJob == null || bcm == null)
                    {
                        UpdateStatus = UpdateStatusType.Checking;

                        // A non-empty configured path wins. Otherwise the URL is built from the
                        // server name and config version in the registry.
                        string serverLocation = Common.ACServerUpdatesPath;
                        if (serverLocation == string.Empty)
                        {
                            // Follow the regkey settings updated by CPSS component. Server URL and config version
                            string configVersion = (string)Common.HPSFRegKey.GetValue("ConfigVersion", "8.0");

                            //Config versions below 8.0 are raised to 8.0.
                            Double cv = 8.0;
                            // Parsing uses the invariant culture with only a decimal point
                            // allowed. "7.5" becomes "8.0", "9.1" is kept, and text that does not
                            // parse is kept unchanged.
                            System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.AllowDecimalPoint;
                            if (Double.TryParse(configVersion, styles, System.Globalization.CultureInfo.InvariantCulture, out cv) && cv < 8.0)
                                configVersion = "8.0";

                            // The registry server name is used when present, otherwise a default
                            // host. The config version becomes one folder of the path.
                            serverLocation = "https://" + Common.CPSSRegKey.GetValue("ServerName", "updates.example") +
                            "/HPApps/OnlineDiag/ActiveCheck/HPSFCommon/" + configVersion + "/HPSF/";
                        }

                        // A trailing separator is added so resource names can be appended
                        // directly, as in serverLocation + resName + ".cab".
                        if (!serverLocation.EndsWith("/") && !serverLocation.EndsWith(@"\"))
                            serverLocation += "/";

                        // The computed location is cached in Common. The WebClient retries in the
                        // resume-failure path and in OnTimerCheck read it from there, not from
                        // this local.
                        if (Common.ACServerUpdatesPath == string.Empty)
                            Common.ACServerUpdatesPath = serverLocation;

                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: serverLocation: " + serverLocation, DebugLog.IndentType.None);

                        XmlDocument serverDoc = new XmlDocument();
                        XmlDocument localDoc = new XmlDocument();

                        //At this point, serverLocation is url, we will not try alternate download location for server xml
                        if (DebugLog.IsDebug)
                           DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: download and verify HPSSFConfig.cab: " + serverLocation + HPSF_ResourcesFile, DebugLog.IndentType.None);

                        bool isLoaded = false;
                        // AutoUpdateConfig fetches the server resource list from ServerLocation.
                        // It returns null when the fetch or check fails.
                        AutoUpdateConfig config = new AutoUpdateConfig();
                        config.ServerLocation = serverLocation;


                        // Up to three tries. A null stream skips to the next try, and a load
                        // exception records its message and retries. After three failures isLoaded
                        // stays false and the status becomes ServerXmlError.
                        for (int i = 1; i <= 3; i++)
                        {
                            try
                            {
                                Stream xmlStream = config.LoadServerConfigFile();
                                if (xmlStream == null)
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: download and verify HPSSFConfig.cab fail", DebugLog.IndentType.None);
                                    continue;
                                }

                                serverDoc.Load(xmlStream);
                                isLoaded = true;
                            }
                            catch (Exception ex)
                            {
                                ErrorText = ex.Message;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: error loading server xml:" + ex.Message, DebugLog.IndentType.None);
                            }
                            if (isLoaded)
                                break;
                        }

                        if (isLoaded)
                        {
                            // A local list that is missing or unreadable leaves localDoc without a
                            // root, which the next step handles.
                            if (File.Exists(localHPSFResourcesFile))
                            {
                                try
                                {
                                    localDoc.Load(localHPSFResourcesFile);
                                }
                                catch (Exception e)
                                {
                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Exception loading localHPSFResourcesFile: " + e.Message, DebugLog.IndentType.None);
                                    ErrorText = e.Message;
                                }
                            }

                            if (localDoc.DocumentElement == null)
                            {
                                XmlNode resNode = Common.AddOrUpdateXmlNode(ref localDoc, "HPSF_Resources", null, localDoc);

                                Common.AddOrUpdateXmlNode(ref localDoc, "ResourceVersion", "1.0.0.0", resNode);
                            }
                            
                            // Each server Resource is compared on its own. Any number of them can
                            // be queued into the same job.
                            foreach (XmlNode resNode in serverDoc.DocumentElement.SelectNodes (@"Resource"))
                            {
                                string resName = resNode.SelectSingleNode (@"Name").InnerText;
                                bool downloadRes = false;

                                // The name becomes part of both the download URL and the local cab
                                // path. So it must carry the prefix, contain no invalid file-name
                                // characters such as path separators, and not consist only of
                                // dots.
                                if (resName.StartsWith(cabNameCheck) && IsPlainFileName(resName))
                                {
                                    // A Version string that does not parse throws. The outer catch
                                    // then sets ExceptionInChecking.
                                    Version serverResVersion = new Version (resNode.SelectSingleNode (@"Version").InnerText);
                                    XmlNode localResNode = localDoc.DocumentElement.SelectSingleNode(@"Resource[Name='" + resName + @"']");

                                    // With a VersionCheck node, the server version is compared
                                    // against the running application version instead of the local
                                    // list.
                                    if (resNode.SelectSingleNode(@"VersionCheck") != null)  //Update according to limits set
                                    {
                                        if (serverResVersion > new Version(Common.Version))
                                            downloadRes = true;
                                    }

                                    else if (localResNode == null) //We dont have this node in our local xml for some reason
                                    {
                                        if (serverResVersion > new Version(Common.Version))
                                            downloadRes = true;
                                    }
                                    else
                                    {
                                        //also check if this resource has newer version in server, than in local Xml.
                                        Version localResVersion = new Version(localResNode.SelectSingleNode("Version").InnerText);
                                        // Only a strictly greater server version triggers a
                                        // download, so equal versions are skipped.
                                        if (serverResVersion > localResVersion)
                                        {
                                            if (DebugLog.IsDebug)
                                                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: " + resName + " needs to be downloaded from server", DebugLog.IndentType.None);
                                            downloadRes = true;
                                        }
                                    }
                                    
                                    // The local entry is replaced by a copy of the server node.
                                    // This way the ".tmp" list saved below records the version
                                    // that is being fetched.
                                    if (downloadRes)
                                    {
                                        if (localResNode != null)
                                            localDoc.DocumentElement.RemoveChild(localResNode);

                                        localResNode = localDoc.ImportNode(resNode, true);
                                        localDoc.DocumentElement.AppendChild(localResNode);
                                    }

                                    if (downloadRes)
                                    {
                                        updatesAvailable = true;

                                        if (!checkOnly)
                                        {
                                            if (bcm != null)
                                            {
                                                // At most one job is created per call. Later
                                                // resources in the same loop are added as extra
                                                // files to that job.
                                                if (downloadJob == null || jobId == Guid.Empty)
                                                {
                                                    DeleteFile(progressXmlFile);

                                                    if (DebugLog.IsDebug)
                                                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: Creating download job using BITS", DebugLog.IndentType.None);

                                                    // Per BITS, a new job starts suspended. It begins
                                                    // transferring only when Resume is called below,
                                                    // after all files have been added.
                                                    bcm.CreateJob("Application Update", BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out jobId, out downloadJob);
                                                    if (downloadJob != null)
                                                    {
                                                        downloadJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH);
                                                        // The retry delay is in seconds, so BITS waits at
                                                        // least a minute before retrying after a transient
                                                        // error.
                                                        downloadJob.SetMinimumRetryDelay(60);
                                                    }
                                                }
                                            }

                                            // Without a job, the file is downloaded synchronously
                                            // here, one resource at a time, before the loop
                                            // continues.
                                            if (downloadJob == null)
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("jobId is empty, need to start direct download here", DebugLog.IndentType.None);

                                                WebClientDownload(serverLocation + resName + ".cab", Common.HPSAResourcesPath + @"\" + resName + ".cab");
                                            }
                                            else
                                            {
                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: jobid=" + jobId.ToString(), DebugLog.IndentType.None);

                                                // The id is stored before files are added, so a
                                                // restart can reopen the job even if this call does
                                                // not finish.
                                                DownloadJobId = jobId;

                                                if (DebugLog.IsDebug)
                                                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: adding server file, '" + serverLocation + resName + ".cab' and local file " + Common.HPSAResourcesPath + @"\" + resName + ".cab", DebugLog.IndentType.None);

                                                downloadJob.AddFile(serverLocation + resName + ".cab", Common.HPSAResourcesPath + @"\" + resName + ".cab");
                                                resourceDownloadJobs.Add(resName);
                                            }

                                            // Incremented once for each resource queued or
                                            // downloaded, so one call with two resources adds 2
                                            // toward the limit of 20.
                                            DownloadAttempt += 1;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no server list, this status is reported and reset at the end of
                            // the method.
                            UpdateStatus = UpdateStatusType.ServerXmlError;
                        }

                        if (updatesAvailable && !checkOnly)
                        {
                            //We will cache the xml in temp file first
                            localDoc.Save(localHPSFResourcesFile + ".tmp");
                        }
                    }
                    else if(jobId != Guid.Empty)
                    {
                        // A job reopened from an earlier run counts as available without any
                        // server check.
                        updatesAvailable = true;
                    }

                    if (updatesAvailable && !checkOnly)
                    {
                        if (downloadJob != null)
                        {
                            bool resumed = false;
                            
                            try
                            {
                                // Starts or restarts the transfer. If the job can no longer be
                                // resumed, the code falls back to direct downloads.
                                downloadJob.Resume();
                                resumed = true;
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: error resuming job:" + ex.Message, DebugLog.IndentType.None);
                            }

                            if (resumed)
                            {
                                UpdateStatus = UpdateStatusType.Downloading;
                                // A DispatcherTimer ticks on the dispatcher of the thread that
                                // created it. OnTimerCheck then polls the job every 100 ms.
                                progressCheckTimer = new DispatcherTimer();
                                progressCheckTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                progressCheckTimer.Tick += new EventHandler(OnTimerCheck);
                                progressCheckTimer.Start();
                            }
                            else
                            {
                                // The job is dropped and each name queued in this call is
                                // downloaded directly. For a job reopened from an earlier run the
                                // list is empty, so nothing is downloaded.
                                DownloadJobId = Guid.Empty;
                                foreach (string name in resourceDownloadJobs)
                                    WebClientDownload(Common.ACServerUpdatesPath + name + ".cab", Common.HPSAResourcesPath + @"\" + name + ".cab");
                                // 100 ends the wait in WaitForDownloadAndUpdate. The direct
                                // downloads above have already finished synchronously.
                                DownloadPercentage = 100;
                            }
                        }
                        else
                        {
                            // Here the work was done by WebClientDownload inside the loop, so the
                            // download phase is already over.
                            DownloadPercentage = 100;                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AreUpdatesAvailable: " + e.Message, DebugLog.IndentType.None);
                
                ErrorText = e.Message;

                // Any unexpected error in the check becomes ExceptionInChecking, which is reported
                // and cleared just below.
                UpdateStatus = AutoUpdater.UpdateStatusType.ExceptionInChecking;
            }

            // Checking with nothing to fetch goes back to Idle, so the registry does not keep a
            // stale Checking status.
            if (!updatesAvailable && m_UpdateStatus == AutoUpdater.UpdateStatusType.Checking)
                UpdateStatus = AutoUpdater.UpdateStatusType.Idle;

            // Failures raised during this call are reported and cleared here, so the next run does
            // not report them again at its start.
            if (m_UpdateStatus < UpdateStatusType.Idle)
            {
                PostErrorLog(((int)m_UpdateStatus));
                UpdateStatus = AutoUpdater.UpdateStatusType.Idle;
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: exiting and returning " + updatesAvailable.ToString(), DebugLog.IndentType.Outdent);

            return updatesAvailable;
        }

        /// <summary>
        /// A blocking download that overwrites the target file. Each call sets IsDownloadSuccess,
        /// so after several calls the flag reflects only the last one.
        /// </summary>
        private void WebClientDownload(string address, string fileName)
        {
            UpdateStatus = AutoUpdater.UpdateStatusType.Downloading;

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(address, fileName);
                }
                UpdateStatus = AutoUpdater.UpdateStatusType.Downloaded;
                IsDownloadSuccess = true;
            }
            catch (WebException we)
            {
                // A timeout is told apart from other web failures. Non-web exceptions become
                // DownloadError without recording ErrorText.
                if (we.Status == WebExceptionStatus.Timeout)
                {
                    UpdateStatus = AutoUpdater.UpdateStatusType.DownloadTimedout;
                }
                else
                {
                    UpdateStatus = AutoUpdater.UpdateStatusType.DownloadError;
                }
                IsDownloadSuccess = false;
                ErrorText = we.Message;
            }

            catch
            {
                UpdateStatus = AutoUpdater.UpdateStatusType.DownloadError;
                IsDownloadSuccess = false;
            }
        }

        /// <summary>
        /// For example, a name containing a path separator gives false, ".." gives false because
        /// trimming dots leaves nothing, and "name_2" gives true.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.Trim('.').Length > 0;
        }

        /// <summary>
        /// A missing file is skipped and a failed delete is ignored, so callers never see an
        /// exception from this helper.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch{ }
            }
        }
       
        /// <summary>
        /// Runs on every timer tick. It maps the job's state to status and percentage, finishes or
        /// cancels the job when it reaches a final state, and refreshes the progress file. States
        /// other than transferred, error and transferring only refresh the file.
        /// </summary>
        private void OnTimerCheck(object sender, EventArgs e)
        {
            try
            {
                BG_JOB_STATE jobstate = BG_JOB_STATE.BG_JOB_STATE_QUEUED;
                _BG_JOB_PROGRESS progress;


                downloadJob.GetState(out jobstate);

                switch (jobstate)
                {
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                        IsDownloadSuccess = true;
                        UpdateStatus = AutoUpdater.UpdateStatusType.Downloaded;
                        try
                        {
                            // Per BITS, downloaded files are not available at their local paths
                            // until the job is completed.
                            downloadJob.Complete();
                        }
                        catch { }
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_ERROR:
                        try
                        {
                            // The failed job is cancelled, and the code after the switch retries
                            // its files directly.
                            downloadJob.Cancel();
                        }
                        catch { }
                        progressCheckTimer.Stop();
                        UpdateStatus = AutoUpdater.UpdateStatusType.DownloadError;
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                        downloadJob.GetProgress(out progress);
                        try
                        {
                            // For example, 2,500,000 of 10,000,000 bytes gives 25. A zero total
                            // throws on division, and the catch leaves the previous percentage in
                            // place.
                            DownloadPercentage = (int)(progress.BytesTransferred * 100 / progress.BytesTotal);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Exception calculating percentage: " + ex.Message, DebugLog.IndentType.None);
                        }
                        break;
                }

                if (jobstate == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED || jobstate == BG_JOB_STATE.BG_JOB_STATE_ERROR)
                {
                    // Only the error case gets here with DownloadError. Each queued name is
                    // retried with WebClient, which sets Downloaded and IsDownloadSuccess again if
                    // it succeeds.
                    if (UpdateStatus == AutoUpdater.UpdateStatusType.DownloadError && resourceDownloadJobs != null)
                    {
                        foreach (string name in resourceDownloadJobs)
                            WebClientDownload(Common.ACServerUpdatesPath + name + ".cab", Common.HPSAResourcesPath + @"\" + name + ".cab");
                    }
                    // The job and its stored id are cleared so neither this run nor the next tries
                    // to reopen a finished job.
                    downloadJob = null;
                    DownloadJobId = Guid.Empty;
                    progressCheckTimer.Stop();
                    progressCheckTimer = null;
                    // Setting 100 releases WaitForDownloadAndUpdate, which then checks
                    // IsDownloadSuccess.
                    DownloadPercentage = 100;
                }

                // Runs on every tick, including the final one, so the file shows the end status.
                UpdateProgressXmlFile();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in OnTimerCheck: " + ex.Message, DebugLog.IndentType.None);
                ErrorText = ex.Message;
                // 101 ends the wait loop just as 100 does, but can be told apart from a normal
                // finish.
                DownloadPercentage = 101;
                UpdateStatus = AutoUpdater.UpdateStatusType.DownloadError;
            }

        }

        /// <summary>
        /// Loads or creates the progress document and sets Status (numeric), Progress and ErrorText
        /// under its root. Any failure, such as a locked file, is ignored.
        /// </summary>
        private void UpdateProgressXmlFile()
        {
            XmlDocument plcXmlDoc = new XmlDocument();
            XmlNode progressNode = null;
            try
            {
                if (File.Exists(progressXmlFile))
                {
                    plcXmlDoc.Load(progressXmlFile);
                    progressNode = plcXmlDoc.DocumentElement;
                }
                else
                {
                    progressNode = Common.AddOrUpdateXmlNode(ref plcXmlDoc, "ResourceDownloadProgress", null, plcXmlDoc);
                }

                if (progressNode != null)
                {
                    Common.AddOrUpdateXmlNode(ref plcXmlDoc, "Status", Convert.ToInt32 (m_UpdateStatus).ToString (), progressNode);
                    Common.AddOrUpdateXmlNode(ref plcXmlDoc, "Progress", m_DownloadPercentage.ToString (), progressNode);
                    Common.AddOrUpdateXmlNode(ref plcXmlDoc, "ErrorText", ErrorText, progressNode);
                }

                plcXmlDoc.Save(progressXmlFile);
            }
            catch { }
        }

        /// <summary>
        /// Blocks the caller. It waits up to 10800 one-second delays for the download phase to end,
        /// and on success up to 3600 more for the finalize thread to report a result. At the end it
        /// reports the final status and resets it to Idle.
        /// </summary>
        public void WaitForDownloadAndUpdate()
        {
            int waitLoop = 0;
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Waiting for download to complete...", DebugLog.IndentType.None);

            //Wait till all downloads are complete, expected to be called by HPSA
            while (DownloadPercentage < 100 && waitLoop < 10800)
            {
                Common.yieldedDelay(1000);
                waitLoop++;
            }
            // A fixed five-second delay follows the wait, whatever the outcome.
            Common.yieldedDelay(5000);

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage(DownloadPercentage == 100 ? "Download " + (IsDownloadSuccess ? "complete, proceeding with finalizing updates..." : "errored out") : (waitLoop >= 10800) ? "Waiting timed out after 3 hours" : " errored out", DebugLog.IndentType.None);

            //If we have some files to update.
            if (IsDownloadSuccess)
            {
                // FinalizeUpdate runs on a separate thread, and this thread only polls
                // m_UpdateStatus.
                Thread Thread1 = new Thread(new ThreadStart(this.FinalizeUpdate));
                Thread1.Start();

                waitLoop = 0;
                do
                {
                    Common.yieldedDelay(1000);
                    waitLoop++;
                }while (m_UpdateStatus >= UpdateStatusType.Idle && waitLoop < 3600);

                if (waitLoop >= 3600)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Update timed out after 1 hours", DebugLog.IndentType.None);
                    UpdateStatus = AutoUpdater.UpdateStatusType.UpdateTimedout;
                }
                // The final status is posted whether or not it is a failure.
                PostErrorLog(((int)m_UpdateStatus));
                UpdateStatus = AutoUpdater.UpdateStatusType.Idle;
            }
            else
            {
                // No download succeeded and no failure was recorded, so the outcome is treated as
                // a download timeout.
                if (m_UpdateStatus >= UpdateStatusType.Idle)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Download timed out after 3 hours", DebugLog.IndentType.None);
                    UpdateStatus = AutoUpdater.UpdateStatusType.DownloadTimedout;
                }
                // When offline, nothing is posted and the failure status stays in the registry.
                // The next online call to CheckOrStartUpdateIfAvailable then reports it at its
                // start.
                if (ConnectivityCheck.isInternetConnected(null))
                {
                    PostErrorLog(((int)m_UpdateStatus));
                    UpdateStatus = AutoUpdater.UpdateStatusType.Idle;
                }
            }
        }
        
        /// <summary>
        /// Reads the ".tmp" list, verifies the signature of each cab that is present, unpacks the
        /// accepted ones into a temp folder and, if all of that works, calls UpdateFiles. The
        /// status ends as BeforeUpdate, ExtractFailed, UpdateTimedout or ExceptionInExtraction.
        /// </summary>
        public void FinalizeUpdate()
        {
            // GetTempPath ends with a separator, so the product name becomes a subfolder of the
            // temp folder.
            string tempFolder = Path.GetTempPath() + Common.AppProductName;

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("FinalizeUpdate: extracting cab files to temp folder " + tempFolder, DebugLog.IndentType.None);

            bool unzipStatus = false;

            try
            {
                if (File.Exists(localHPSFResourcesFile + ".tmp"))
                {
                    XmlDocument localXml = new XmlDocument();
                    localXml.Load(localHPSFResourcesFile + ".tmp");

                    // Once a cab fails its signature check, this flag turns false. That cab and
                    // every later cab are deleted, and nothing is unpacked, not even cabs that
                    // passed earlier.
                    bool unzipCabFile = true;
                    Microsoft.VisualBasic.Collection cabFilesList = new Microsoft.VisualBasic.Collection();

                    foreach (XmlNode resNode in localXml.DocumentElement.SelectNodes(@"Resource"))
                    {
                        string resName = resNode.SelectSingleNode(@"Name").InnerText;

                        if (resName.StartsWith(cabNameCheck) && IsPlainFileName(resName))
                        {
                            string tmpCabFile = Common.HPSAResourcesPath + @"\" + resName + ".cab";
                            // A listed cab that is not on disk is skipped without changing the
                            // status.
                            if (File.Exists(tmpCabFile))
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Validating signaure for " + tmpCabFile, DebugLog.IndentType.None);

                                if(unzipCabFile)
                                {
                                    if (VerifyHPSignature(tmpCabFile))
                                    {
                                        cabFilesList.Add(tmpCabFile);
                                    }
                                    else
                                    {
                                        unzipCabFile = false;
                                        UpdateStatus = AutoUpdater.UpdateStatusType.CertificateError;
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("FinalizeUpdate: downloaded file has invalid or no certificate", DebugLog.IndentType.None);
                                        DeleteFile(tmpCabFile);
                                    }
                                }
                                else
                                {
                                    DeleteFile(tmpCabFile);
                                }
                            }
                        }
                    }

                    if (unzipCabFile)
                    {
                        foreach (string cabFileForUnzip in cabFilesList)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("FinalizeUpdate: extracting " + cabFileForUnzip, DebugLog.IndentType.None);

                            // Cabs are unpacked in list order, and the first failure stops the
                            // loop. unzipStatus ends true only when at least one cab was unpacked
                            // and none failed.
                            if (UnzipResource(cabFileForUnzip, tempFolder))
                            {
                                unzipStatus = true;
                            }
                            else
                            {
                                UpdateStatus = AutoUpdater.UpdateStatusType.ExtractFailed;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("FinalizeUpdate: Extract returned false", DebugLog.IndentType.None);
                                unzipStatus = false;
                                break;
                            }
                        }
                    }
                    cabFilesList = null;
                }
                else
                {
                    ErrorText = HPSF_ResourcesFile + ".tmp was not found";
                }

                if (unzipStatus)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("FinalizeUpdate: Calling UpdateFiles", DebugLog.IndentType.None);
                    UpdateStatus = AutoUpdater.UpdateStatusType.BeforeUpdate;

                    //Special case for sample program
                    string hitList = Common.AppProductName + ".exe" + ";" + "HPDeviceDetection3.exe";
                    // Lines for the script to start afterwards. The first is the quoted path of
                    // this assembly followed by the current command-line arguments.
                    string startProcList = "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" " + CommandLineOptions.AllArgs;

                    string testSimulatorName = "WCTestSimulator";
                    // When the test simulator is running, it is also ended and then started again.
                    // Its line is put ahead of the main program's line.
                    if (Process.GetProcessesByName(testSimulatorName).Length >= 1)
                    {
                        hitList = hitList + ";" + testSimulatorName + ".exe";
                        startProcList = "\"" + Common.AppPath + @"\" + testSimulatorName + ".exe\"" + "\r\n" + startProcList;
                    }

                    // The progress file is removed before the copy so a stale file is not read
                    // after the restart.
                    DeleteFile(progressXmlFile);

                    // The return value is ignored. Failures show up as ExceptionInUpdating, and
                    // the copy result is judged on the next start from the result file.
                    UpdateFiles(hitList, tempFolder, Common.HPSAResourcesPath, startProcList);
                }
                else
                {
                    if (ErrorText != string.Empty)
                        ErrorText = "no cab file present to update";
                    // Every other status, including CertificateError, is replaced by
                    // UpdateTimedout. Only ExtractFailed is kept.
                    if (m_UpdateStatus != AutoUpdater.UpdateStatusType.ExtractFailed)
                        UpdateStatus = AutoUpdater.UpdateStatusType.UpdateTimedout;
                }
            }
            catch (Exception e)
            {
                DeleteFile(progressXmlFile);
                
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception while extracting in FinalizeUpdate: " + e.Message, DebugLog.IndentType.None);
                
                ErrorText = e.Message;
                UpdateStatus = AutoUpdater.UpdateStatusType.ExceptionInExtraction;
            }
        }

        /// <summary>
        /// Mirrors the native WINTRUST_FILE_INFO layout. Field order and types must not change,
        /// because the object is copied into unmanaged memory for WinVerifyTrust.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            IntPtr pszFilePath;
            IntPtr hFile = IntPtr.Zero;
            IntPtr pgKnownSubject = IntPtr.Zero;
            public WinTrustFileInfo(string _filePath)
            {
                // The path is copied to COM task memory. Whoever holds the pointer last must free
                // it.
                pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
            }

            /// <summary>
            /// The path memory is freed when this object is finalized, unless WinTrustData has taken
            /// it over.
            /// </summary>
            ~WinTrustFileInfo()
            {
                Marshal.FreeCoTaskMem(pszFilePath);
            }
        }

        /// <summary>
        /// Accepts a file only if its embedded Authenticode signature verifies and the signer's
        /// common name contains one of the accepted vendor names (compared case-insensitively).
        /// </summary>
        public static bool VerifyHPSignature(string fileName)
        {
            try
            {
                if (WinTrust.VerifyEmbeddedSignature(fileName))
                {
                    // Reads the certificate of the file's signer. Failures here raise
                    // CryptographicException, which the catch below turns into false.
                    X509Certificate certificateFromFile = X509Certificate.CreateFromSignedFile(fileName);
                    // SimpleName is usually the subject's common name. A null result becomes an
                    // empty string, which matches no accepted name.
                    string subjectInfo = new X509Certificate2(certificateFromFile).GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
                    // The check looks for substrings of the lower-cased name, so longer names that
                    // contain an accepted name also pass.
                    if (subjectInfo.ToLowerInvariant().Contains("velvito-calmelix") || subjectInfo.ToLowerInvariant().Contains("velvito calmelix") || subjectInfo.ToLowerInvariant().Contains("hp inc"))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Only cryptographic errors give false. Other exceptions reach FinalizeUpdate's
                // catch and set ExceptionInExtraction.
                return false;
            }
        }

        /// <summary>
        /// Mirrors the native WINTRUST_DATA layout. The defaults request no UI, no revocation
        /// check, a file subject and the Ignore state action (zero), so no state handle needs
        /// closing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private class WinTrustData
        {
            uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            IntPtr PolicyCallbackData = IntPtr.Zero;
            IntPtr SIPClientData = IntPtr.Zero;
            WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
            WinTrustDataRevocationChecks RevocationChecks;
            WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
            IntPtr FileInfoPtr;
            WinTrustDataStateAction StateAction;
            IntPtr StateData = IntPtr.Zero;
            String URLReference;
            WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckNone;
            WinTrustDataUIContext UIContext;

            public WinTrustData(string _fileName)
            {
                WinTrustFileInfo winTrustFileInfo = new WinTrustFileInfo(_fileName);

                FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                // Copies the path pointer into unmanaged memory. The path string is then owned
                // by this object and freed in its finalizer.
                Marshal.StructureToPtr(winTrustFileInfo, FileInfoPtr, false);
                // Without this, the file-info finalizer would free the path while the unmanaged
                // copy still points to it.
                GC.SuppressFinalize(winTrustFileInfo);
            }
            /// <summary>
            /// Reads the path pointer back out of the unmanaged copy at the offset of pszFilePath,
            /// frees it, then frees the copy itself.
            /// </summary>
            ~WinTrustData()
            {
                Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(FileInfoPtr, Marshal.OffsetOf(typeof(WinTrustFileInfo), "pszFilePath").ToInt32()));
                Marshal.FreeCoTaskMem(FileInfoPtr);
            }
        }

        /// <summary>
        /// The values of this enum and the ones below match the WinTrust constants. Only some are
        /// used by the defaults in WinTrustData.
        /// </summary>
        private enum WinTrustDataUIChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        private enum WinTrustDataRevocationChecks : uint
        {
            None = 0x00000000,
            WholeChain = 0x00000001
        }

        private enum WinTrustDataChoice : uint
        {
            File = 1,
            Catalog = 2,
            Blob = 3,
            Signer = 4,
            Certificate = 5
        }

        private enum WinTrustDataStateAction : uint
        {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004
        }

        /// <summary>
        /// Flag values can be combined. WinTrustData uses only RevocationCheckNone.
        /// </summary>
        [Flags]
        private enum WinTrustDataProvFlags : uint
        {
            UseIe4TrustFlag = 0x00000001,
            NoIe4ChainFlag = 0x00000002,
            NoPolicyUsageFlag = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            SaferFlag = 0x00000100,
            HashOnlyFlag = 0x00000200,
            UseDefaultOsverCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000

        }

        private enum WinTrustDataUIContext : uint
        {
            Execute = 0,
            Install = 1
        }

        /// <summary>
        /// Static wrapper around WinVerifyTrust. The private constructor keeps it from being
        /// created.
        /// </summary>
        private sealed class WinTrust
        {
            /// <summary>
            /// The generic Authenticode verification policy passed as the action id.
            /// </summary>
            const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

            /// <summary>
            /// Passing INVALID_HANDLE_VALUE as the window handle tells WinVerifyTrust there is no
            /// interactive user, so it shows no UI.
            /// </summary>
            static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            /// <summary>
            /// WinTrustData is a class, so it is marshalled as a pointer to its sequential layout.
            /// </summary>
            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);
            public static bool VerifyEmbeddedSignature(string fileName)
            {
                WinTrustData wtd = new WinTrustData(fileName);
                Guid wvtPolicyGuid = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

                WinVerifyTrustResult result = WinVerifyTrust(INVALID_HANDLE_VALUE, wvtPolicyGuid, wtd);
                // Keeps wtd alive until the native call returns, so its finalizer cannot free the
                // path memory during verification.
                GC.KeepAlive(wtd);

                // Any result other than Success, including codes not listed in the result enum,
                // counts as not verified.
                return (result == WinVerifyTrustResult.Success);
            }

            private WinTrust()
            {
            }
        }
        /// <summary>
        /// HRESULT values returned by WinVerifyTrust. The code only tests for Success.
        /// </summary>
        private enum WinVerifyTrustResult : uint
        {
            Success = 0,
            ProviderUnknown = 0x800B0001, // Trust provider is not recognized on this system
            ActionUnknown = 0x800B0002,   // Trust provider does not support the specified action
            SubjectFormUnknown = 0x800B0003,// Trust provider does not support the form specified for the subject
            SubjectNotTrusted = 0x800B0004, // Subject failed the specified verification action
            ErrorWithWinTrust = 0x800B0100 // WinTrust error
        }

        /// <summary>
        /// Runs the external tool at Common.UnzipPath with a hidden window, quiet output (-qq) and
        /// the target folder after -d. A start failure records ErrorText and returns false.
        /// </summary>
        private bool UnzipResource(string cabPath, string destination)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(Common.UnzipPath);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.Arguments = "-qq \"" + cabPath + "\" -d \"" + destination + "\"";

                Process p = Process.Start(psi);
                // Returns true only when unzip exits within 5 minutes with exit code 0.
                return p.WaitForExit(5 * 60 * 1000) && p.ExitCode == 0;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UnzipResource: " + e.Message, DebugLog.IndentType.None);
                ErrorText = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes and starts a hidden batch script. The script ends the listed processes, pauses,
        /// copies the unpacked files over the destination, writes xcopy's exit code to the result
        /// file, pauses, and starts each listed command. Returns whether the script exited within
        /// 60 seconds.
        /// </summary>
        public bool UpdateFiles (string hitList, string sourceFolder, string destinationFolder, string startProcList)
        {
            try
            {
                // A single ping with a 500 ms reply timeout, used as a short pause between the
                // script's steps.
                string countShellWaitCmd = "ping 1.1.1.1 -n 1 -w 500\r\n";
                // GetTempFileName creates an empty file with a unique name. That file is deleted
                // and ".bat" is appended to the name to get the script path.
                string batchFile = Path.GetTempFileName();
                DeleteFile(batchFile);
                batchFile += ".bat";

                string shellActions = string.Empty;

                string[] arr;
                arr = hitList.Split(new char[] { ';' });
                foreach (string eachHit in arr)
                {
                    // /f forces termination and /im selects the process by image name.
                    shellActions += "taskkill /f /im " + eachHit + "\r\n";
                }
                shellActions += countShellWaitCmd;

                // /S copies subfolders, /Y overwrites without asking and /I treats the destination
                // as a folder.
                shellActions += "xcopy \"" + sourceFolder + @"\" + "*.*" + "\" \"" + destinationFolder + "\" /S /Y /I" + "\r\n";
                //Copy control code for future
                shellActions += "set xCopyResult=%errorlevel%" + "\r\n";
                // Writes a line like "<product> auto update xcopy result=N". The BeforeUpdate
                // branch of CheckOrStartUpdateIfAvailable splits it on '=' on the next start.
                shellActions += "echo " + Common.AppProductName + " auto update xcopy result=%xCopyResult% > \"" + xcopyResultCodeFile + "\"" + "\r\n";

                if(!DebugLog.IsDebug)
                    shellActions += "If %xCopyResult%==0 rd \"" + sourceFolder + "\" /s /q" + "\r\n";

                shellActions += countShellWaitCmd;

                arr = startProcList.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string each in arr)
                {
                    // The " " argument is taken by start as the window title, so the quoted
                    // program path that follows is run as the command.
                    shellActions = shellActions + "start \" \" " + each.Trim() + "\r\n";
                }

                if(!DebugLog.IsDebug)
                    shellActions += "del %0\r\n";

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Saved batch file at " + batchFile, DebugLog.IndentType.None);

                File.WriteAllText(batchFile, shellActions);

                Thread.Sleep(1000);

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("=============Just about to perform auto update and resume with new version===================\r\n", DebugLog.IndentType.None);

                ProcessStartInfo psi = new ProcessStartInfo(batchFile);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                Process p = Process.Start(psi);

                // The script ends this program, so when it is this program that launched the
                // script, a return value may never be seen.
                return p.WaitForExit(60 * 1000);
            }

            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UpdateFiles: " + e.Message, DebugLog.IndentType.None);

                ErrorText = e.Message;
                UpdateStatus = AutoUpdater.UpdateStatusType.ExceptionInUpdating;
            }

            return false;
        }

        /// <summary>
        /// Receives either a status value or a combined xcopy code such as -64. The body is empty.
        /// </summary>
        public void PostErrorLog (int statusCode)
        {
        }
    }
}
