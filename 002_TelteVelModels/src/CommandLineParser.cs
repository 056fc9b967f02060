using System;
using System.Reflection;
using IXVEVO.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    class CommandLineParser
    {
        public static string AllArgs = string.Empty; 
        public static string AppProtocolPrefix = "TelteVel";
        static string launcherprotocol = AppProtocolPrefix.ToLower() + @"://";

        public static bool Register { get; set; }
        public static bool Unregister { get; set; }

		/// <summary>
		/// Kept as the digit string rather than an int: the protocol path stores only values that
		/// parse as Int32, and the /p path falls back to "0".
		/// </summary>
		public static string LaunchPoint { get; set; }


        public static bool ParseCommandLine(string[] args)
        {


            char[] delimiterChars = { '&' };
            char[] valueDelimiterChars = { '=' };
            string param = string.Empty;
            string arg = string.Empty;
            string fullCommandline = string.Empty;
            string inputParam = string.Empty;
            string inputparamLowerCase;
            // Cleared if any argument is null or empty, in which case nothing is parsed and the
            // method returns false.
            bool noNullCmdParams = true;


			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage("args.length=" + args.Length + "\r\nargs: " + String.Join(" ", args));
			}

			for (int argsIndex = 0; argsIndex < args.Length; argsIndex++)
            {
                if (string.IsNullOrEmpty(args[argsIndex]))
                    noNullCmdParams = false;
            }

            if (noNullCmdParams)
            {
                // FUll command line == all arguments concatenated.  Start at 1 or 0 depending on if executable is args[0];
                for (int argsIndex = args.Length > 1 ? 1 : 0; argsIndex < args.Length; argsIndex++)
                {
                    fullCommandline += args[argsIndex] + " ";
                    
                }

                fullCommandline = fullCommandline.Trim();
                // Strips one trailing slash so that a last value such as "5/" becomes "5" and
                // still parses as a number.
                if (fullCommandline.Substring(fullCommandline.Length - 1) == "/")
                {
                    fullCommandline = fullCommandline.Substring(0, fullCommandline.Length - 1);
                }
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("InputParameters = " + fullCommandline.Trim());
				}

                // Only the prefix test is case-insensitive; inputParam is cut from the
                // original-case string, so keys are lowercased again before matching.
                string argsAll = fullCommandline.ToLower();
                if(argsAll.StartsWith(launcherprotocol))
                {
                   
                    int commandlineLength = argsAll.Length;
                    int protocollength = launcherprotocol.Length;

                    if (commandlineLength > protocollength)
                    {
                        inputParam = fullCommandline.Substring(protocollength, commandlineLength - protocollength);

						if (DebugLog.IsDebug)
						{
							DebugLog.LogDebugMessage("Input = " + inputParam);
						}
                    }
                   

                    // The first six characters after the prefix are skipped, and only the rest is
                    // split on '&' into key=value pairs.
                    string inputParamStart = inputParam.Substring(0, 6);
                    inputParam = inputParam.Substring(6);
                    string[] argsString = inputParam.Split(delimiterChars);
                    foreach (string inputArg in argsString)
                    {
                        // Splitting with a limit of 2 means "a=b=c" yields key "a" and value
                        // "b=c"; a pair with no '=' gets an empty value.
                        string[] splitStrings = inputArg.Split(valueDelimiterChars, 2);
                        int length = splitStrings.Length;
                        param = splitStrings[0];
                        arg = length == 1 ? "" : splitStrings[1];


                        inputparamLowerCase = param.ToLower();
                        switch (inputparamLowerCase)
                        {
                            // The key match is case-insensitive; a value that is not an Int32,
                            // such as "abc", leaves LaunchPoint unchanged.
                            case "launchpoint":
                                int launchPoint;
                                if (Int32.TryParse(arg, out launchPoint))
                                    LaunchPoint = arg;
                                break;
                            default:
								if (DebugLog.IsDebug)
								{
									DebugLog.LogDebugMessage("Unsupported parameter: " + param);
								}
                                break;


                        }

                    }
                    // Success on the protocol path depends only on LaunchPoint being non-empty;
                    // otherwise control falls through to return false.
                    if ((!string.IsNullOrEmpty(LaunchPoint)))
                        return true;
                }
                else
				{
					// This app is expected to be launched withthe "/P ##" command line argument.
                    if(args.Length > 1 && args[1] == "/Register")
					{
						// The switch is compared case-sensitively, and only against args[1], as in
						// "TelteVel.exe /Register".
						Register = true;
						return true;
					}
					else if(args.Length > 1 && args[1] == "/Unregister")
					{
						Unregister = true;
						return true;
					}
                    else if(args.Length > 1)
                    {
                        // Any other second argument goes to getLaunchPoint, which rescans the full
                        // process command line for /p instead of using args.
                        LaunchPoint = getLaunchPoint();
                        return true;
                    }
                    else if (args.Length == 1 
						&& (args[0].ToLower() == Assembly.GetExecutingAssembly().Location.ToLower() 
						|| args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower()
						|| args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe"))
					{
						// For testing from VisualStudio, set a launchpoint for testing.
						LaunchPoint = "0";
						return true;
					}

                }
            }
            return false;

        }

		/// <summary>
		/// Walks Environment.GetCommandLineArgs for a case-insensitive "/p" and returns the
		/// argument after it if it parses as Int32. For example, "/P 42" gives "42", while "/p x"
		/// or a trailing "/p" gives "0". Only the first /p is examined.
		/// </summary>
		private static string getLaunchPoint()
		{
			string launchPoint="0";
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 0; i <= args.Length - 1; i++)
			{
				if (args[i].ToLower().Equals("/p"))
				{
					if (args.Length > i + 1)
					{
						int j=0;
						launchPoint = args[i + 1];
						if(Int32.TryParse(launchPoint, out j)==false)
                        {
							launchPoint = "0";
                        }
						break;
					}
					else
						break;
				}
			}
			return launchPoint;
		}

    }
}
