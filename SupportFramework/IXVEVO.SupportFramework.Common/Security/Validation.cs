using System.Diagnostics;
using System.Security;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Starts only programs that carry the vendor's Authenticode signature (WinTrust). Where the
    /// check cannot be made (no wintrust.dll, as under Mono) it throws, and nothing is started.
    /// </summary>
    public static class Validation
    {
        public static bool VerifyHPSignature(string fileName)
        {
            return WinTrust.VerifyHPSignature(fileName);
        }

        /// <summary>Starts the program with the arguments (joined by spaces) once its signature is verified; throws SecurityException when it is not.</summary>
        public static Process VerifyRun(string fileName, string[] arguments)
        {
            if (!VerifyHPSignature(fileName))
                throw new SecurityException("The signature of " + fileName + " is not valid.");
            return Process.Start(fileName, string.Join(" ", arguments ?? new string[0]));
        }
    }
}
