using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Authenticode check of a file: WinVerifyTrust must accept its embedded signature and the
    /// signer's subject must name the vendor. Where wintrust.dll is missing the call throws.
    /// </summary>
    public static class WinTrust
    {
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustFileInfo
        {
            /// <summary>
            /// StructSize comes from the marshalled layout, so it follows the pointer size of the
            /// process.
            /// </summary>
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SIPClientData = IntPtr.Zero;
            public uint UIChoice = 2;           // none
            public uint RevocationChecks = 0;   // none
            public uint UnionChoice = 1;        // file
            /// <summary>
            /// Points at the unmanaged WinTrustFileInfo copy, which must stay allocated until
            /// WinVerifyTrust returns.
            /// </summary>
            public IntPtr FileInfo;
            public uint StateAction = 0;
            public IntPtr StateData = IntPtr.Zero;
            public string URLReference;
            public uint ProvFlags = 0x10;       // no revocation check
            public uint UIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, WinTrustData data);

        public static bool VerifyHPSignature(string fileName)
        {
            IntPtr fileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = fileName }, fileInfo, false);
                // Any nonzero status rejects the file, whatever its cause.
                if (WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, new WinTrustData { FileInfo = fileInfo }) != 0)
                    return false;
                // The trust check passed. The signer's subject is then matched by lower-cased
                // substring, so any subject containing "hp inc" passes.
                string subject = X509Certificate.CreateFromSignedFile(fileName).Subject.ToLowerInvariant();
                return subject.Contains("velvito-calmelix") || subject.Contains("velvito calmelix") || subject.Contains("hp inc");
            }
            catch (CryptographicException)
            {
                // CreateFromSignedFile throws for a file with no embedded signature, which counts
                // as unverified.
                return false;
            }
            finally
            {
                // DestroyStructure frees the FilePath string that StructureToPtr allocated. The
                // block itself must be freed after that.
                Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(fileInfo);
            }
        }
    }
}
