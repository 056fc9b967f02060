/*
 * Fetches a server-side configuration package and exposes a resource from it as a stream.
 * ServerLocation must be set first, because it builds the cab URL. LoadServerConfigFile calls
 * DownloadAndVerifyManifest, which downloads the cab into a temp folder and hands it to UnzipFile.
 * UnzipFile checks the cab's signature, extracts it with an external tool and deletes it.
 * DownloadAndVerifyManifest then checks the signature of the extracted DLL and loads it. The
 * loaded assembly is held in a static field, so after one success every instance in the process
 * reuses it without downloading again.
 */
namespace SydaRo.Models
{
    using System;
    using System.IO;
    using SydaRo.Utils;

    using IXVEVO.SupportFramework.Common.Utilities;
    using System.Net;
    using IXVEVO.SupportFramework.Common.Security;
    using System.Diagnostics;
    using IXVEVO.SupportFramework.ServiceManager.Utilities;
    using System.Resources;
    using System.Reflection;

    internal class AutoUpdateConfig
    {
       
        /// <summary>
        /// The working folder is a subfolder of the user's temp directory, fixed in the
        /// constructor.
        /// </summary>
        private string configLocation;
        /// <summary>
        /// Shared by all instances. While it is non-null the download step short-circuits to
        /// success.
        /// </summary>
        private static Assembly _ssfConfigAssembly = null;
        private string _serverLocation;

        protected string _hpssfConfig;

        public AutoUpdateConfig()
        {
            configLocation = Path.GetTempPath() + "HPWC";
        }

        /// <summary>
        /// The setter also derives the cab address by plain concatenation, so the location needs
        /// its own trailing separator. For example, a location ending in "/cfg/" gives
        /// "/cfg/HPSSFConfig.cab".
        /// </summary>
        internal string ServerLocation
        {
            get
            {
                return this._serverLocation;
            }
            set
            {
                this._serverLocation = value;
                _hpssfConfig = _serverLocation + "HPSSFConfig.cab";
            }
        }        

        /// <summary>
        /// Returns false on any failure: a download error, a null cab address because
        /// ServerLocation was never set, an unzip failure or an unsigned DLL. Exceptions are logged
        /// and never thrown to the caller.
        /// </summary>
        internal bool DownloadAndVerifyManifest()
        {
            try
            {
                if (AutoUpdateConfig._ssfConfigAssembly != null)
                    return true;
                if (!Directory.Exists(configLocation))
                {
                    Directory.CreateDirectory(configLocation);
                }

                string configPath_cab = Path.Combine(configLocation, "HPSSFConfig.cab");
                string configPath_dll;


                using (ServerCertificateValidationScope scope = new ServerCertificateValidationScope(null))
                {
                    using(WebClient webClient = new WebClient())
                    {
                        // The file is written over any earlier copy at the same path. UnzipFile
                        // deletes it again once extraction ends.
                        webClient.DownloadFile(_hpssfConfig, configPath_cab);
                    }
                }

                // Extraction overwrites the temp folder in place, so the DLL checked next is the
                // one just unpacked.
                if (!UnzipFile(configPath_cab, configLocation))
                {
                    return false;
                }


                configPath_dll = Path.Combine(configLocation, "IXVEVO.SSF.Config.dll");
                // The extracted DLL gets its own signature check, separate from the check on the
                // cab inside UnzipFile, before it is loaded.
                if (!WinTrust.VerifyHPSignature(configPath_dll))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("File not signed: " + configPath_dll);
                    }
                    return false;
                }

                // The static is assigned only after both checks pass, so a failed attempt leaves
                // it null and the next call tries again.
                AutoUpdateConfig._ssfConfigAssembly = Assembly.LoadFile(Path.Combine(configLocation, "IXVEVO.SSF.Config.dll"));

                return true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in DownloadAndVerifyManifest: " + ex.Message);
                }
                return false;
            }
        }
   

        /// <summary>
        /// Returns the resource payload as a stream, or null on any failure.
        /// </summary>
        internal Stream LoadServerConfigFile()
        {
            // Before the first successful load, a DLL left over from an earlier run is deleted so
            // the next step works from a fresh extraction. A failed delete is only logged.
            if (AutoUpdateConfig._ssfConfigAssembly == null)
            {
                try
                {
                    if (!Directory.Exists(configLocation))
                    {
                        Directory.CreateDirectory(configLocation);
                    }

                    File.Delete(Path.Combine(configLocation, "IXVEVO.SSF.Config.dll"));
                }
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Fail to delete file: " + Path.Combine(configLocation, "IXVEVO.SSF.Config.dll"));
                    }
                }
            }

        
            if (!DownloadAndVerifyManifest())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Download and verify manifest fail");
                }
                return null;
            }

            try
            {
                // GetFileNameWithoutExtension leaves this name unchanged, giving
                // "IXVEVO.SupportAssistant.HPSF_Resources", used both as the manifest resource
                // name and as the entry inside it.
                string resName = "IXVEVO.SupportAssistant." + System.IO.Path.GetFileNameWithoutExtension("HPSF_Resources");

                // A missing manifest resource gives a null stream, and the method returns null.
                using (System.IO.Stream stream = AutoUpdateConfig._ssfConfigAssembly.GetManifestResourceStream(resName))
                {
                    if (stream == null)
                        return null;

                    using (ResourceReader reader = new ResourceReader(stream))
                    {
                        string resType = null;
                        byte[] resBytes;
                        // get the resource bytes
                        reader.GetResourceData(resName, out resType, out resBytes);
                        // The entry's bytes begin with a 4-byte length read by BitConverter,
                        // followed by the payload. Bytes starting 10 00 00 00 give a 16-byte
                        // stream over offsets 4 to 19. The MemoryStream wraps resBytes itself, so
                        // it stays readable after the reader and resource stream are disposed.
                        return new MemoryStream(resBytes, 4, BitConverter.ToInt32(resBytes, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in LoadServerConfigFile: " + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the unzip tool at Common.UnzipPath in a hidden window. Returns true only when the
        /// cab is signed, the tool exits within the timeout and its exit code is 0. The cab is
        /// deleted in every case once it has been found.
        /// </summary>
        internal bool UnzipFile(string zipPath, string destinationPath)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("UnzipFile: Entered for " + zipPath + " unzipping to " + destinationPath);
            }

            // A missing cab returns false before the finally block, so nothing is deleted.
            if (!File.Exists(zipPath))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UnzipFile: File " + zipPath + " not exist.");
                }
                return false;
            }

            bool isUnzipSuccess = false;
            try
            {
                string strPath = Common.UnzipPath;

                //Argument to pass on to argument
                string arguments = "-qq \"" + zipPath + "\" -d \"" + destinationPath;
                
                // The closing quote is appended only when the destination lacks a trailing
                // backslash. The usual Windows argument parsing reads a backslash followed by a
                // quote as a literal quote. The temp folder used here ends in "HPWC", so it gets
                // the closing quote.
                if (!destinationPath.EndsWith("\\"))
                {
                    arguments += "\"";
                }

                // The cab's signature is checked before the external tool ever sees it. An
                // unsigned cab returns false without running the tool.
                if (WinTrust.VerifyHPSignature(zipPath))
                {
                    Process process = Process.Start(new ProcessStartInfo(Common.UnzipPath)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = arguments
                    });

                    // Waits up to 300000 ms, which is five minutes, and then reports failure.
                    if (!process.WaitForExit(300000))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("UnzipFile: File " + zipPath + " time out.");
                        }
                        return false;
                    }

                    // Only exit code 0 counts as success. Other codes are logged when debugging is
                    // on.
                    isUnzipSuccess = process.ExitCode == 0;
                    if (DebugLog.IsDebug && !isUnzipSuccess)
                    {
                        DebugLog.LogDebugMessage("Unzip error code: " + process.ExitCode);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("File not signed: " + zipPath);
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UnzipFile: exception: " + ex.Message);
                }
            }
            finally
            {
                // The cab is removed on success, on failure and after an exception. A failed
                // delete is only logged and does not change the result.
                if (File.Exists(zipPath))
                {
                    try
                    {
                        File.Delete(zipPath);
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("UnzipFile: fail to delete file: " + zipPath + "\n" + ex.Message);
                        }
                    }
                }
            }
#pragma warning disable 162
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("UnzipFile: Exiting with isUnzipSuccess=" + isUnzipSuccess.ToString());
            }
            return isUnzipSuccess;
#pragma warning restore 162
        }
    }
}
