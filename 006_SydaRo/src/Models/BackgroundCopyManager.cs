using System;
using System.Runtime.InteropServices;

namespace SydaRo.Models
{
    // The Background Intelligent Transfer Service (BITS) COM interfaces, as Windows declares them
    // (bits.h); only the members AutoUpdater calls and the vtable slots before them.

    [ComImport, Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C"), CoClass(typeof(BackgroundCopyManagerClass))]
    public interface BackgroundCopyManager : IBackgroundCopyManager
    {
    }

    /// <summary>
    /// CLSID of the BITS manager. The CoClass attribute on BackgroundCopyManager makes "new
    /// BackgroundCopyManager()" create this class.
    /// </summary>
    [ComImport, Guid("4991D34B-80A1-4291-83B6-3328366B9097")]
    public class BackgroundCopyManagerClass
    {
    }

    /// <summary>
    /// IUnknown interfaces are called by vtable position, not by name, so the methods must keep the
    /// order and signatures bits.h gives them. Removing or reordering one shifts every later slot.
    /// </summary>
    [ComImport, Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBackgroundCopyManager
    {
        void CreateJob([MarshalAs(UnmanagedType.LPWStr)] string DisplayName, BG_JOB_TYPE Type, out Guid pJobId, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        void GetJob(ref Guid jobID, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
    }

    [ComImport, Guid("37668D37-507E-4160-9316-26306D150B12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBackgroundCopyJob
    {
        /// <summary>
        /// Members used only as placeholders still have to stay, because they hold the vtable slots
        /// before SetMinimumRetryDelay. A new member can only be appended after it, in bits.h
        /// order.
        /// </summary>
        void AddFileSet(uint cFileCount, IntPtr pFileSet);
        void AddFile([MarshalAs(UnmanagedType.LPWStr)] string RemoteUrl, [MarshalAs(UnmanagedType.LPWStr)] string LocalName);
        void EnumFiles(out IntPtr pEnum);
        void Suspend();
        void Resume();
        void Cancel();
        void Complete();
        void GetId(out Guid pVal);
        void GetType(out BG_JOB_TYPE pVal);
        void GetProgress(out _BG_JOB_PROGRESS pVal);
        void GetTimes(out IntPtr pVal);
        void GetState(out BG_JOB_STATE pVal);
        void GetError(out IntPtr ppError);
        void GetOwner([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetPriority(BG_JOB_PRIORITY Val);
        void GetPriority(out BG_JOB_PRIORITY pVal);
        void SetNotifyFlags(uint Val);
        void GetNotifyFlags(out uint pVal);
        void SetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] object Val);
        void GetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] out object pVal);
        void SetMinimumRetryDelay(uint Seconds);
    }

    /// <summary>
    /// Values are those of bits.h; they are passed to and returned from BITS as they stand.
    /// </summary>
    public enum BG_JOB_TYPE
    {
        BG_JOB_TYPE_DOWNLOAD = 0,
        BG_JOB_TYPE_UPLOAD = 1,
        BG_JOB_TYPE_UPLOAD_REPLY = 2
    }

    public enum BG_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND = 0,
        BG_JOB_PRIORITY_HIGH = 1,
        BG_JOB_PRIORITY_NORMAL = 2,
        BG_JOB_PRIORITY_LOW = 3
    }

    /// <summary>
    /// Values as in bits.h. A TRANSFERRED job still needs Complete() before its files are usable,
    /// and ERROR and TRANSIENT_ERROR are separate states to check.
    /// </summary>
    public enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED = 0,
        BG_JOB_STATE_CONNECTING = 1,
        BG_JOB_STATE_TRANSFERRING = 2,
        BG_JOB_STATE_SUSPENDED = 3,
        BG_JOB_STATE_ERROR = 4,
        BG_JOB_STATE_TRANSIENT_ERROR = 5,
        BG_JOB_STATE_TRANSFERRED = 6,
        BG_JOB_STATE_ACKNOWLEDGED = 7,
        BG_JOB_STATE_CANCELLED = 8
    }

    /// <summary>
    /// Sequential layout mirrors BG_JOB_PROGRESS: two 64-bit byte counts, then two 32-bit file
    /// counts. The field order and types must not change. BytesTotal is all bits set while BITS
    /// doesn't yet know the size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _BG_JOB_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public uint FilesTotal;
        public uint FilesTransferred;
    }
}
