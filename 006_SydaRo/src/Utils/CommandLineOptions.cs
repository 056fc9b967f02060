/*
 * Turns the process arguments into static settings that the rest of the program reads: which
 * execution mode to run, whether the run serves the HPSA requests, a timeout and a device serial.
 * ParseCommandLine must run before those fields are read, and until then they hold their defaults
 * of OnScheduleForPC mode and a zero timeout. Each argument is lowercased and tested against every
 * switch by substring, so one argument can match several tests. Because the tests run in a fixed
 * order, the last matching test decides ExecutionMode.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.VisualBasic;
namespace SydaRo.Utils
{
    public class CommandLineOptions
    {
        /// <summary>
        /// Space-separated copy of every argument in its original case, built up while parsing.
        /// </summary>
        public static string AllArgs = string.Empty;
        /// <summary>
        /// Only the getdevices, getpcoid and getwarranty switches set this, and they set it to
        /// true; parsing never sets it back to false.
        /// </summary>
        public static bool IsForHPSA = false;
        public enum ExecutionModeType
        {
            OnScheduleForPC = 0,
            PreInstall = 1,
            InstallActivate = 2,
            DeviceScanForHPSA = 3,
            WeeklyScanForR6 = 4,
            DashboardView = 5,
            QueryDashboard = 6,
            GetWarrantyForHPSA = 7,
            GetPCOIDForHPSA = 8,
            OnScheduleForDevice = 9,
            default_InstallFix = OnScheduleForPC // the install task's run: no switch, the default mode

        }
        /// <summary>
        /// Stays OnScheduleForPC when no argument matches a mode switch.
        /// </summary>
        public static ExecutionModeType ExecutionMode = ExecutionModeType.OnScheduleForPC;
        /// <summary>
        /// Stays 0 unless a maxtimeout argument carries a numeric value after its colon.
        /// </summary>
        public static int MaxTimeout = 0;
        /// <summary>
        /// Filled from a getwarranty: or fordevice: argument in the caller's case; null when
        /// neither switch supplies a value.
        /// </summary>
        public static string DeviceSerial;
        public static void ParseCommandLine(string[] args)
        {
            foreach (string arg in args)
            {
                AllArgs = AllArgs + arg + " ";
                // Only the lowercased copy is used for matching; values are cut from the original
                // arg, so a serial keeps its case.
                var parsedArgs = arg.ToLower();
                if (parsedArgs.Contains("install"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with install switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.InstallActivate;
                }
                // Because "preinstall" also contains "install", both branches run for it, and this
                // later assignment leaves the mode at PreInstall.
                if (parsedArgs.Contains("preinstall"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with preinstall switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.PreInstall;
                }
                if (parsedArgs.Contains("getdevices"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with getdevices switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.DeviceScanForHPSA;
                    IsForHPSA = true;
                }
                if (parsedArgs.Contains("maxtimeout"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with maxtimeout switch", DebugLog.IndentType.None);
                    }
                    // The offsets used for switch values assume the switch starts the argument
                    // after a one-character prefix. Here 12 is the length of "/MaxTimeout:", so a
                    // value is read only when something follows the colon: "/MaxTimeout:5" gives
                    // 5, and a non-numeric tail gives 0.
                    if (arg.Length > 12)
                    {
                        // Argument is supposed to be /MaxTimeout:5
                        MaxTimeout = Information.IsNumeric(arg.Substring(12)) ? System.Convert.ToInt32(arg.Substring(12)) : 0;
                    }
                }
                if (parsedArgs.Contains("getpcoid"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with getpcoid switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.GetPCOIDForHPSA;
                    IsForHPSA = true;
                }


                // If it has DeviceScanR6, then it is to scan weekly
                if (parsedArgs.Contains("/DeviceScanR6".ToLower()))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with devicescanr6 switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.WeeklyScanForR6;
                }
                // Only query with no dashboard to refresh warranty details
                if (parsedArgs.Contains("querydashboard"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with querydashboard switch", DebugLog.IndentType.None);
                    }
                    // The dashboard test is in an else branch because "querydashboard" also
                    // contains "dashboard", which would otherwise overwrite QueryDashboard with
                    // DashboardView.
                    ExecutionMode = ExecutionModeType.QueryDashboard;
                }
                else if(parsedArgs.Contains("dashboard")) // it has plain dashboard argument
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with dashboard switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.DashboardView;
                }

                if (parsedArgs.Contains("getwarranty:"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Warranty checker called with getwarranty switch", DebugLog.IndentType.None);
                    }
                    ExecutionMode = ExecutionModeType.GetWarrantyForHPSA;
                    IsForHPSA = true;

                    // 13 is the length of "/getwarranty:", so "/getwarranty:ABC123" leaves
                    // DeviceSerial as "ABC123". A bare switch sets the mode but keeps whatever
                    // DeviceSerial already held.
                    if (arg.Length > 13)
                    {
                        DeviceSerial = arg.Substring(13);
                    }
                }

                // Tested last, so it overrides any mode an earlier test chose for the same
                // argument; 11 below is the length of "/fordevice:".
                if(parsedArgs.Contains("fordevice:"))
                {
                    ExecutionMode = ExecutionModeType.OnScheduleForDevice;
                    if (arg.Length > 11)
                    {
                        DeviceSerial = arg.Substring(11);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Warranty checker called with fordevice switch for " + DeviceSerial, DebugLog.IndentType.None);
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Warranty checker called with fordevice switch, but no device serial is passed", DebugLog.IndentType.None);
                        }
                    }
                }
            }
            // Drops the trailing space the loop leaves, so arguments "/a" and "/b" end as "/a /b".
            AllArgs = AllArgs.Trim();

        }
    }
}
