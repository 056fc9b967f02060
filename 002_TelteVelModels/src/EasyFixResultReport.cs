/*
 * Turns an XML result report into an object holding run details, package details and a list of
 * root causes with their resolutions. Callers can then overwrite the status of particular root
 * causes with translated text. The file-reading constructor reads the Header data first, then the
 * PackageInformation data. It then walks each RootCause under
 * ResultReport/Package/Problem/RootCauseInformation and adds one RootCauseInformation per entry
 * through AddRootCauseInformation. Any parse failure is caught and only recorded in HasErrors, so
 * fields and causes read before the failure stay set. The Fix…Result methods change only causes
 * that are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    /// <summary>
    /// One parsed root cause; the three resolution fields hold empty strings when the cause has no
    /// Resolution element.
    /// </summary>
    public class RootCauseInformation
    {
        public string ID { get; set; }
        public string RootCauseName { get; set; }
        public string RootCauseDescription { get; set; }
        public string RootCauseStatus { get; set; }
        public string ResolutionName { get; set; }
        public string ResolutionDescription { get; set; }
        public string ResolutionStatus { get; set; }
    }

    public class EasyFixResultReport
    {
        /// <summary>
        /// Created on the first add, so it stays null when no cause was parsed, for example after
        /// the parameterless constructor or with zero RootCause elements.
        /// </summary>
        private List<RootCauseInformation> _rootCauseInformation;
        private void AddRootCauseInformation(RootCauseInformation rootCauseInformation)
        {
            if (_rootCauseInformation == null)
            {
                _rootCauseInformation = new List<RootCauseInformation>();
            }
            _rootCauseInformation.Add(rootCauseInformation);
        }
        public DateTime RunDate { get; set; }
        public bool RunAsAdmin { get; set; }
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }
        public string PackagePublisher { get; set; }
        public string PackageDescription { get; set; }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later status changes and may get null.
        /// </summary>
        public List<RootCauseInformation> RootCauseInformation
        {
            get
            {
                return this._rootCauseInformation;
            }
        }

        public bool HasErrors { get; set; }
        public bool IsWindowsVersionSupported { get; set; }
        public string WindowsVersionError { get; set; }

        /// <summary>
        /// Leaves HasErrors false and the cause list null, but marks the Windows version as
        /// unsupported, unlike the parsing constructor.
        /// </summary>
        public EasyFixResultReport()
        {
            this.IsWindowsVersionSupported = false;
        }

        public EasyFixResultReport(string xmlFilename)
        {
            // These defaults are set before the try, so after a failed parse the report still says
            // the version is supported and HasErrors alone signals the failure.
            this.HasErrors = false;
            this.IsWindowsVersionSupported = true;
            this.WindowsVersionError = null;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Enter EasyFixResultReport()");
                }
                XDocument xdoc = XDocument.Load(xmlFilename);

                // Each chained Element call returns null for an absent element, and the next call
                // then throws; the catch below turns that into HasErrors.
                XElement header = xdoc.Element("ResultReport").Element("Header");
                var headerData = header.Elements("Data").ToArray();
                XElement package = header.Element("PackageInformation");
                var packageData = package.Elements("Data").ToArray();

                var causes = xdoc.Element("ResultReport").Element("Package").Element("Problem").Element("RootCauseInformation").Elements("RootCause").ToArray();

                // Single needs exactly one Data element with the given id, so a missing or
                // duplicated entry throws. Convert.ToDateTime parses with the current culture.
                RunDate = Convert.ToDateTime(headerData.Single(x => x.Attribute("id").Value == "Time").Value);
                RunAsAdmin = Convert.ToBoolean(headerData.Single(x => x.Attribute("id").Value == "RunningAsAdmin").Value);
                PackageName = package.Attribute("name").Value;
                PackageVersion = packageData.Single(x => x.Attribute("id").Value == "Version").Value;
                PackagePublisher = packageData.Single(x => x.Attribute("id").Value == "Publisher").Value;
                PackageDescription = packageData.Single(x => x.Attribute("id").Value == "Description").Value;

                // A failure partway through keeps the causes added before it in the list.
                foreach (XElement rootcause in causes)
                {
                    var causeData = rootcause.Elements("Data").ToArray();
                    // ResolutionInformation itself must be present; only the inner Resolution may
                    // be missing, which yields empty resolution fields.
                    XElement resolution = rootcause.Element("ResolutionInformation").Element("Resolution");
                    var resolutionData = (resolution == null) ? null : resolution.Elements("Data").ToArray();
                    var info = new RootCauseInformation()
                    {
                        ID = rootcause.Attribute("id").Value,
                        RootCauseName = rootcause.Attribute("name").Value,
                        RootCauseDescription = causeData.Single(x => x.Attribute("id").Value == "Description").Value,
                        RootCauseStatus = causeData.Single(x => x.Attribute("id").Value == "Status").Value,
                        ResolutionName = resolution == null ? "" : resolution.Attribute("name").Value,
                        ResolutionDescription = resolutionData == null ? "" : resolutionData.Single(x => x.Attribute("id").Value == "Description").Value,
                        ResolutionStatus = resolutionData == null ? "" : resolutionData.Single(x => x.Attribute("id").Value == "Status").Value
                    };

                    // Keeps only the text before the first slash, so "RC_Mute/2" becomes "RC_Mute"
                    // while an ID without a slash is unchanged. This is the form the Fix methods
                    // compare against.
                    int idxEnd = info.ID.IndexOf('/');
                    if (idxEnd >= 0)
                    {
                        info.ID = info.ID.Remove(idxEnd);
                    }

                    AddRootCauseInformation(info);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in EasyFixResultReport(): " + ex.Message);
                }
                this.HasErrors = true;
            }
        }

        /// <summary>
        /// Sets every cause whose ID is exactly "RC_LowVolume" to the translated fixed and
        /// succeeded texts. If the list is null, ForEach throws; the exception is logged and
        /// nothing changes.
        /// </summary>
        internal void FixLowLevelVolumeResult()
        {
            try
            {
                this.RootCauseInformation.ForEach(rootCause =>
                {
                    if (rootCause.ID == "RC_LowVolume")
                    {
                        rootCause.RootCauseStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Fixed");
                        rootCause.ResolutionStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Succeeded");
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on FixLowLevelVolumeResult() => " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same marking as FixLowLevelVolumeResult, for causes with ID "RC_Mute".
        /// </summary>
        internal void FixApplicationMuteVolumeResult()
        {
            try
            {
                this.RootCauseInformation.ForEach(rootCause =>
                {
                    if (rootCause.ID == "RC_Mute")
                    {
                        rootCause.RootCauseStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Fixed");
                        rootCause.ResolutionStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Succeeded");
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on FixApplicationMuteVolumeResult() => " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same marking for causes with ID "RC_AudioService"; the comparison is case-sensitive.
        /// </summary>
        internal void FixAudioServiceResult()
        {
            try
            {
                this.RootCauseInformation.ForEach(rootCause =>
                {
                    if (rootCause.ID == "RC_AudioService")
                    {
                        rootCause.RootCauseStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Fixed");
                        rootCause.ResolutionStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Succeeded");
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on FixAudioServiceResult() => " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same marking for causes with ID "RC_DisabledInCPL". A failing translation lookup stops
        /// the loop, so causes after it keep their old status.
        /// </summary>
        internal void FixDisabledResult()
        {
            try
            {
                this.RootCauseInformation.ForEach(rootCause =>
                {
                    if (rootCause.ID == "RC_DisabledInCPL")
                    {
                        rootCause.RootCauseStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Fixed");
                        rootCause.ResolutionStatus = CommonUtils.GetTranslationFor("AC_Easy_Fix_Succeeded");
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on FixDisabledResult() => " + ex.Message);
                }
            }
        }
    }
}
