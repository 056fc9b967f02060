/*
 * Keeps a file-backed list of active support contact sessions, grouped by device serial number,
 * contact type and test mode, in one file under the common application data folder. Each public
 * call first runs Load to fill _activeSessionGroupList from the file, then changes that list and
 * writes the whole list back with Save when it changed. The file, not the object, holds the state
 * between calls. UseNewEncryptMethod picks the format on every Load and Save: encrypted JSON
 * through ServiceInterface when both version checks pass, plain XML otherwise. GetActiveSessions
 * also removes sessions older than their group's timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using System.Diagnostics;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>
    /// Class is as a list to save the active chat sessions
    /// </summary>
    public class ActiveSessionManager
    {
        /// <summary>
        /// Class for one session
        /// </summary>
        public class ActiveSessionGroup
        {
            /// <summary>
            /// These three fields form the group's key: SaveCurrentSession adds a session to an
            /// existing group only when serial number, type and test mode all match.
            /// </summary>
            private string _deviceSerialNumber;
            private string _type;
            private bool _testMode;

            /// <summary>
            /// constructor a ActiveSessionGroup
            /// </summary>
            /// <param name="deviceSerialNumber">sn</param>
            /// <param name="type">type of the session</param>
            /// <param name="testMode">is the session test mode of note test mode</param>
		    public ActiveSessionGroup(string deviceSerialNumber, string type, bool testMode)
            {
                // Used by SaveCurrentSession for a new group; the session list stays null until
                // AddSession runs.
                _deviceSerialNumber = deviceSerialNumber;
                _type = type;
                _testMode = testMode;
            }

            /// <summary>
            /// constructor
            /// </summary>
            public ActiveSessionGroup()
            {
            }

            /// <summary>
            /// Serial Number
            /// </summary>
            public string DeviceSerialNumber
            {
                // XmlSerializer builds groups through the public parameterless constructor and
                // fills them through these public setters when Load reads the XML format.
                get
                {
                    return _deviceSerialNumber;
                }
                set
                {
                    _deviceSerialNumber = value;
                }
            }

            /// <summary>
            /// type of the session
            /// </summary>
            public string Type
            {
                get
                {
                    return _type;
                }
                set
                {
                    _type = value;
                }
            }

            /// <summary>
            /// test mode?
            /// </summary>
            public bool TestMode
            {
                get
                {
                    return _testMode;
                }
                set
                {
                    _testMode = value;
                }
            }

            /// <summary>
            /// case list in this active session
            /// </summary>
            public List<ActiveSession> ActiveSessionList
            {
                // Can be null for a group that never had a session added, which is why
                // GetActiveSessions checks for null as well as for an empty list.
                get
                {
                    return _activeSessionList;
                }
                set
                {
                    _activeSessionList = value;
                }
            }

            /// <summary>
            /// add one session to this session group
            /// </summary>
            /// <param name="session">the session to be added</param>
            public void AddSession(ActiveSession session)
            {
                // A null session is ignored: the group is unchanged and no list is created.
                if (session == null)
                {
                    return;
                }

                // The list is created lazily on the first add. Groups read from the file get
                // theirs through the setter. Duplicates are not checked, so adding the same
                // session twice stores it twice.
                if (_activeSessionList == null)
                {
                    _activeSessionList = new List<ActiveSession>();
                }

                _activeSessionList.Add(session);
            }

            /// <summary>
            /// remove all the expired session
            /// </summary>
            /// <returns>true - some session is removed
            ///     false - no session is removed</returns>
            public bool RemoveExpiredSessions()
            {
                // A group with no list or an empty list reports that nothing was removed, which
                // also keeps the index 0 read below from failing.
                if (_activeSessionList == null)
                {
                    return false;
                }
                if (_activeSessionList.Count == 0)
                {
                    return false;
                }
                bool bRemoved = false;

                // all the session has the same _sessionTimeout, so just get it from index 0
                int hours = Convert.ToInt32(_activeSessionList[0].ContactOptionInfo.SessionTimeout);
                for (int i = 0; i < _activeSessionList.Count; i++)
                {
                    ActiveSession session = _activeSessionList[i];
                    DateTime timeoutTime = session.DateSessionCreated.AddHours(hours);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] Case number: " + session.CaseID);
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] Created time: " + session.DateSessionCreated.ToString());
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] Session Timeout: " + hours.ToString());
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] Timeout time: " + timeoutTime.ToString());
                    }

                    // The comparison ignores DateTimeKind, so DateSessionCreated is compared as if
                    // it were local time. A session is removed only once its timeout moment lies
                    // in the past.
                    if (timeoutTime < DateTime.Now)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] Active session is expired. To remove it: " + session.CaseID);
                        }

                        _activeSessionList.Remove(session);
                        // Removing shifts the later items down by one, so the index is stepped
                        // back to re-check the same slot. With three sessions and index 1 expired,
                        // i becomes 0, the loop raises it to 1, and the former third item is
                        // checked next.
                        i--;
                        // One removal is enough to return true, which tells GetActiveSessions to
                        // write the file.
                        bRemoved = true;
                    }
                }
                return bRemoved;
            }

            private List<ActiveSession> _activeSessionList;
        }

        private string _filePath;

        /// <summary>
        /// Only this list reaches the file, through the public ActiveSessionGroupList property.
        /// _filePath is private and is rebuilt by the constructor whenever an instance is created,
        /// including during XML deserialization.
        /// </summary>
        private List<ActiveSessionGroup> _activeSessionGroupList;

        /// <summary>
        /// construtor
        /// </summary>
        public ActiveSessionManager()
        {
            // CommonApplicationData is the machine-wide folder rather than a per-user one. The
            // same path is used for both the encrypted JSON and the XML formats.
            _filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\IXVEVO Support Framework\\ActiveSessions.xml";
        }

        /// <summary>
        /// Property to get the ActiveSession group list.
        /// </summary>
        public List<ActiveSessionGroup> ActiveSessionGroupList
        {
            get
            {
                return _activeSessionGroupList;
            }
            set
            {
                _activeSessionGroupList = value;
            }
        }

        /// <summary>
        /// Save the Active Session to the xml file
        /// </summary>
        /// <param name="deviceSerialNumber">sn of the notebook/desktop</param>
        /// <param name="activeSession">the session to be saved</param>
        public void SaveCurrentSession(String deviceSerialNumber, ActiveSession activeSession)
        {
            try
            {
                // A null session returns before any file access, so nothing is loaded or written.
                if (activeSession == null)
                {
                    return;
                }

                // Reading the file first merges groups saved by earlier calls. Without it, Save
                // would overwrite the file with only this object's in-memory list.
                Load();

                if (_activeSessionGroupList == null)
                {
                    _activeSessionGroupList = new List<ActiveSessionGroup>();
                }

                foreach (ActiveSessionGroup group in _activeSessionGroupList)
                {
                    // True exactly when the group's TestMode equals the current IsTestMode.
                    bool sameGroup = (group.TestMode && (SupportAssistantCommon.IsTestMode)) || (!group.TestMode && !SupportAssistantCommon.IsTestMode);
                    if ((group.Type == activeSession.ContactOptionInfo.Type) && (deviceSerialNumber == group.DeviceSerialNumber) && sameGroup)
                    {
                        // The first matching group takes the session. The file is written at once,
                        // and the method returns so that no second group with the same key is
                        // created.
                        group.AddSession(activeSession);
                        Save();
                        return;
                    }
                }

                // The new group is keyed by the current test mode, so test and normal sessions for
                // the same device and type stay apart.
                ActiveSessionGroup newGroup = new ActiveSessionGroup(deviceSerialNumber, activeSession.ContactOptionInfo.Type, SupportAssistantCommon.IsTestMode);
                newGroup.AddSession(activeSession);
                _activeSessionGroupList.Add(newGroup);
                Save();
            }
            catch (Exception e)
            {
                // Any exception, for example from a null ContactOptionInfo or from Save, is only
                // logged. The session is then not stored and the caller is not told.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] [GetActiveSessions] Exception: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Function to get the active sessions of current device.
        /// </summary>
        /// <param name="deviceSerialNumber">serial number of current device.</param>
        /// <returns>a list of active sessions for current device</returns>
        public List<ActiveSession> GetActiveSessions(String deviceSerialNumber)
        {
            try
            {
                Load();

                if (_activeSessionGroupList == null)
                {
                    // Null here means no file was read and no list was ever set.
                    return null;
                }
                bool bSave = false;

                List<ActiveSession> activeSessionList = new List<ActiveSession>();
                foreach (ActiveSessionGroup g in _activeSessionGroupList)
                {
                    // Expired sessions are removed from every group, whatever its device, type or
                    // test mode. The |= makes one removal anywhere enough to trigger a save.
                    // Groups left empty stay in the list.
                    bSave |= g.RemoveExpiredSessions();

                    if ((null != g.ActiveSessionList) && (g.ActiveSessionList.Count != 0))
                    {
                        // Sessions are picked by serial number only, so test-mode and normal
                        // groups, and all types, are returned together.
                        if (g.DeviceSerialNumber == deviceSerialNumber)
                        {
                            foreach (ActiveSession session in g.ActiveSessionList)
                            {
                                activeSessionList.Add(session);
                            }
                        }
                    }
                }

                if (bSave)
                {
                    // The file is written only when something expired, so a read with nothing
                    // expired leaves the file untouched.
                    Save();
                }

                if (activeSessionList.Count == 0)
                {
                    // No matches gives null rather than an empty list, so callers must test for
                    // null.
                    return null;
                }

                return activeSessionList;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Contact] [ActiveSessionManager] [GetActiveSessions] Exception: " + e.ToString());
                }

                // On any failure the caller gets the same null as for "no sessions".
                return null;
            }
        }

        /// <summary>
        /// load active session manager from file
        /// if UseNewEncryptMethod is true(HPSA and CTS version >= 8.4.0.0, file will be Decrypt when load and Encrypt when save
        /// </summary>
        private void Load()
        {
            // With no file, the in-memory list keeps whatever it held before; on a fresh instance
            // it stays null.
            if (!File.Exists(_filePath))
            {
                return;
            }

            try
            {
                if (UseNewEncryptMethod())
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In load, UseNewEncryptMethod()=true will decrypt file");
                    }

                    try
                    {
                        // If decryption or JSON parsing fails, the inner catch only logs and
                        // control falls through to the XML read below. A file written in the XML
                        // format can therefore still be read after both version checks pass.
                        ActiveSessionManager managers = JsonHelper.JsonDeserialize<ActiveSessionManager>(ServiceInterface.Instance.DecryptFile(_filePath));
                        _activeSessionGroupList = managers.ActiveSessionGroupList;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In load, decrypt file successfully,_activeSessionGroupList count=" + _activeSessionGroupList.Count);
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In load, UseNewEncryptMethod()=true decrypt file failed with error:" + ex.ToString());
                        }
                    }
                }

                // Reached when the version checks fail or the encrypted read failed.
                using (System.IO.FileStream fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In load, will use old method without encrypt/decrypt");
                    }
                    XmlSerializer xs = new XmlSerializer(typeof(ActiveSessionManager));
                    // DTDs are rejected and no external resources are resolved. A file containing
                    // a DOCTYPE throws and ends in the catch below.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(fs, settings))
                    {
                        ActiveSessionManager groupList = (ActiveSessionManager)xs.Deserialize(reader);
                        _activeSessionGroupList = groupList.ActiveSessionGroupList;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    // Any read failure, including a version check that throws, deletes the file,
                    // so the next Save starts a new one. The in-memory list keeps its previous
                    // value.
                    DebugLog.LogDebugMessage("Exception when load the ActiveSessionManager, remove the file directly. the exception is:" + ex.ToString());
                }

                try
                {
                    // A failed delete is only logged, so the same unreadable file is met again on
                    // the next Load.
                    File.Delete(_filePath);
                }
                catch (Exception ex2)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception when remove the file, the exception is:" + ex2.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole object. Exceptions are not caught here and reach the try blocks of the
        /// public callers.
        /// </summary>
        private void Save()
        {
            if (UseNewEncryptMethod())
            {
                // The JSON text is turned into UTF-8 bytes and handed to EncryptFile together with
                // the target path.
                string jsonString = JsonHelper.JsonSerializer(this);
                var encodedBytes = Encoding.UTF8.GetBytes(jsonString);
                ServiceInterface.Instance.EncryptFile(encodedBytes, _filePath);
                return;
            }

            // FileMode.Create replaces any existing file. The folder is not created here, so the
            // FileStream constructor throws if it is missing.
            using (System.IO.FileStream fs = new FileStream(_filePath, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ActiveSessionManager));
                xs.Serialize(fs, this);
            }
        }

        private static bool UseNewEncryptMethod()
        {
            //if HpSA version >=8.4.0.0 and CTS version >=8.4.0.0, UseNewEncryptMethod=true
            if (HPSAIs84OrLater() && CTSIs84OrLater())
            {
                return true;
            }
            return false;
        }

        private static bool CTSIs84OrLater()
        {
            // The file's FileVersion string is parsed by Version, which throws if it is missing or
            // malformed. Inside Load that exception leads to the file being deleted.
            Version ctsVersion1 = new Version(FileVersionInfo.GetVersionInfo(SupportAssistantCommon.MainAppPath + @"Resources\Contact\ContactTechnicalSupport.exe").FileVersion);
            Version ctsVersion2 = new Version("8.4.0.0");
            if (ctsVersion1.CompareTo(ctsVersion2) >= 0)
            {
                return true;
            }
            return false;
        }

        private static bool HPSAIs84OrLater()
        {
            // Same test as CTSIs84OrLater, applied to the other executable under MainAppPath.
            Version hpsaVersion1 = new Version(FileVersionInfo.GetVersionInfo(SupportAssistantCommon.MainAppPath + @"HPSF.exe").FileVersion);
            Version hpsaVersion2 = new Version("8.4.0.0");
            if (hpsaVersion1.CompareTo(hpsaVersion2) >= 0)
            {
                return true;
            }
            return false;
        }
    }
}
