/*
 * Central list of relative registry paths, with no hive; callers choose one, as SystemInfo does
 * with LocalMachine. The first three properties pick between two vendor roots on each access,
 * based on Common.IsHPSA9OrHigher, so a change to that flag takes effect at once. The derived
 * paths build on Local_HPActiveSupport.
 */
using SydaRo.Utils;
using Microsoft.Win32;

namespace SydaRo.Models
{
    static class RegPaths
    {
        internal static string Local_TestKey
        {
            get
            {
                return Common.IsHPSA9OrHigher
                    ? @"Software\IXVEVO\HPSATest"
                    : @"Software\Velvito-Calmelix\HPSATest";
            }
        }

        internal static string Local_HPActiveSupport
        {
            get
            {
                return Common.IsHPSA9OrHigher
                    ? @"Software\IXVEVO\HPActiveSupport"
                    : @"Software\Velvito-Calmelix\HPActiveSupport\";
            }
        }

        internal static string Local_WarrantyChecker
        {
            get
            {
                return Common.IsHPSA9OrHigher
                    ? @"Software\IXVEVO\HPActiveSupport\Resources\SydaRo\"
                    : @"Software\Velvito-Calmelix\HPActiveSupport\Resources\SydaRo\";
            }
        }
        /// <summary>
        /// Appends "\HPSF" to whichever base path is active at the moment of the call.
        /// </summary>
        internal static string Local_HPSF
        {
            get
            {
                return Local_HPActiveSupport + @"\HPSF";
            }
        }
        internal static string Local_Warranty
        {
            get
            {
                return Local_HPActiveSupport + @"\HPSF\Warranty";
            }
        }

        /// <summary>
        /// These two paths are fixed and do not follow the version flag.
        /// </summary>
        internal static readonly string Local_TCS = @"SOFTWARE\Velvito-Calmelix\TCS";
        internal static readonly string Local_CPSS7 = @"Software\Velvito-Calmelix\CPSS";
    }

}
