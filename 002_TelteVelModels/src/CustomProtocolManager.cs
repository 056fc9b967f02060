/*
 * Runs the command-line parse on construction, then carries out a protocol registration or
 * unregistration if the parse asked for one. The constructor sets ParsingError when parsing fails
 * and otherwise derives the executable's path and names. The two action methods read
 * CommandLineParser's static flags, pass the executable path to CustomProtocol, and report whether
 * they acted.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Reflection;

namespace TelteVel.Models
{
    class CustomProtocolManager
    {
        /// <summary>
        /// Filled by the constructor only after a successful parse; appProcess ends up as the bare
        /// name, for example TelteVel from TelteVel.exe, after four characters are stripped.
        /// </summary>
        string appProcessFile, appProcess, appPath;

        public bool ParsingError { get; set; }

        public CustomProtocolManager()
        {
            try
            {
                // Passes the full process arguments, so args[0] is the executable and the parser's
                // start-at-index-1 rule applies.
                if (CommandLineParser.ParseCommandLine(System.Environment.GetCommandLineArgs()) == false)
                {
					if (DebugLog.IsDebug)
					{
						DebugLog.LogDebugMessage("Parse command line failed. Exit.");
					}
                    ParsingError = true;
                    // Returning here leaves ParsingError true and the path fields unset.
                    return;
                }
                //Full path to the executable
                //eg.C:\Program Files (x86)\MellaDor\HP Audio Check\TelteVel.exe
                appProcessFile = Assembly.GetExecutingAssembly().Location;

                //Filename of the executable with extension 
                //eg.TelteVel.exe
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf(@"\") + 1);

                //Installation Path
                //eg.     C:\Program Files (x86)\MellaDor\HP Audio Check\
                appPath = appProcessFile.Substring(0, appProcessFile.Length - appProcess.Length);

                //Filename of the executable alone
                // eg.TelteVel
                appProcess = appProcess.Substring(0, appProcess.Length - 4);
                ParsingError = false;
            }
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception on CustomProtocolManager() => " + e.Message);
				}
			}
        }

        /// <summary>
        /// Returns true only when the parser saw /Register and RegisterUrlProtocol did not throw;
        /// CustomProtocol's debug text is logged afterwards.
        /// </summary>
        public bool RegisteringActionRequested()
        {
            //Register based on parameter passed
            bool success = false;
            try
            {
				if (CommandLineParser.Register)
				{
					CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    }
                    success = true;
				}
            }
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception caught on RegisteringActionRequested() => " + e.Message);
				}
			}
            return success;
        }

        /// <summary>
        /// Mirrors the register path for /Unregister. The two flags are checked independently, so
        /// calling both methods is harmless.
        /// </summary>
        public bool UnregisteringActionRequested()
        {

            //Unregister based on parameter passed
            bool success = false;
            try
            {
				if (CommandLineParser.Unregister)
				{
					CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    }
                    success = true;
                }
            }
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception caught on UnregisteringActionRequested() => " + e.Message);
				}
			}
            return success;
        }
    }
}
