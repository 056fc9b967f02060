/*
 * Reinstalls drivers for every present device of one setup class through Windows SetupAPI and
 * newdev P/Invoke calls. UpdateDriver opens a device information set for the class GUID and walks
 * it by index with SetupDiEnumDeviceInfo. For each device it reads the description through
 * GetDeviceDescription for logging, then asks DiInstallDevice to install a driver on it. The set
 * handle and one reused SP_DEVINFO_DATA are the state passed between these calls, and the set is
 * destroyed only after the walk. Errors are collected as text and written out only when debug
 * logging is on.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TelteVel.Models{
    class AudioDeviceDriver {
        /// <summary>
        /// SetLastError = true on these imports is what lets Marshal.GetLastWin32Error report the
        /// code of a failed call; the retry in GetDeviceDescription and the end-of-list check in
        /// UpdateDriver both depend on it.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent,
                                                          uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex,
                                                          ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet,
                                                    ref SP_DEVINFO_DATA DeviceInfoData, uint Property,
                                                    out uint PropertyRegDataType, StringBuilder PropertyBuffer,
                                                    int PropertyBufferSize, out int RequieredSize);

        [DllImport("newdev.dll", SetLastError = true)]
        internal static extern bool DiInstallDevice(IntPtr hParent, IntPtr lpInfoSet, ref SP_DEVINFO_DATA DeviceInfoData,
                                                    IntPtr DriverInfoData, uint Flags, ref bool NeedReboot);

        /// <summary>
        /// Flag for SetupDiGetClassDevs that limits the set to devices currently present in the
        /// system.
        /// </summary>
        const int DIGCF_PRESENT = 0x00000002;
        const int ERROR_INSUFFICIENT_BUFFER = 122;
        static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Win32 code SetupDiEnumDeviceInfo leaves when the index passes the last device;
        /// UpdateDriver treats it as the normal end of the walk and as its success signal.
        /// </summary>
        static int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// Property code passed as the Property argument of SetupDiGetDeviceRegistryProperty.
        /// </summary>
        static uint DeviceDescription = 0;
        /// <summary>
        /// Class GUID passed by ref to SetupDiGetClassDevs; only devices of this class enter the
        /// set.
        /// </summary>
        Guid _AudioDevicesGUID = new Guid("{4d36e96c-e325-11ce-bfc1-08002be10318}");

        /// <summary>
        /// Mirrors the native struct in field order; cbSize must hold Marshal.SizeOf of this struct
        /// before the first enumeration call, and that size differs between 32-bit and 64-bit
        /// processes because Reserved is pointer sized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        public AudioDeviceDriver () {
        }

        /// <summary>
        /// Makes at most two registry-property calls. The first passes the new builder's current
        /// capacity; if that fails with ERROR_INSUFFICIENT_BUFFER, the capacity is set to the
        /// returned requiredSize and the call is made once more. For example, a first call that
        /// reports requiredSize 40 leads to a second call with a buffer of 40. Any other failure,
        /// or a failed second call, yields the fixed fallback text instead of an exception.
        /// </summary>
        void GetDeviceDescription (IntPtr audioDeviceHandler, ref SP_DEVINFO_DATA deviceInfo,
                                   out string deviceDescription) {
            StringBuilder deviceDescriptionBuilder = new StringBuilder("");

            uint regType = 0;
            int requiredSize = 0;
            // By passing an empty property buffer in the first call, you will
            // get the size of the buffer required in propertyBufferSize.
            bool testRetValue = SetupDiGetDeviceRegistryProperty(audioDeviceHandler, ref deviceInfo,
                                                                 AudioDeviceDriver.DeviceDescription, out regType,
                                                                 deviceDescriptionBuilder,
                                                                 deviceDescriptionBuilder.Capacity,
                                                                 out requiredSize);

            if ((!testRetValue) && (Marshal.GetLastWin32Error () == AudioDeviceDriver.ERROR_INSUFFICIENT_BUFFER)) {
                // If the StringBuilder is not big enough to hold the string,
                // resize it using the size returned by the last call and
                // and call the function again.
                deviceDescriptionBuilder.Capacity = requiredSize;
                testRetValue = SetupDiGetDeviceRegistryProperty(audioDeviceHandler, ref deviceInfo,
                                                                AudioDeviceDriver.DeviceDescription, out regType,
                                                                deviceDescriptionBuilder,
                                                                deviceDescriptionBuilder.Capacity, out requiredSize);
            }

            deviceDescription = (testRetValue ? deviceDescriptionBuilder.ToString () : "Device has no description");

        }

        /// <summary>
        /// Reinstalls the drivers of all present audio devices.
        /// </summary>
        /// <returns>True if all devices were enumerated, otherwise false</returns>
        public bool UpdateDriver () {
            // A test hook can make the method return false before any device is touched.
            if (TestHelper.ForceFailureForTesting ("ForceDriverRepairFailure")) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Driver Repair has being forced to fail.");
                }
                return false;
            }

            // Starting at INVALID_HANDLE_VALUE lets the cleanup below skip
            // SetupDiDestroyDeviceInfoList when the set was never opened or could not be opened.
            IntPtr hndl = INVALID_HANDLE_VALUE;
            // lasterror decides the result; it stays 0 when the set cannot be opened, which gives
            // false.
            int lasterror = 0;

            List<string> updateDriverErrorList = new List<string> ();

            try {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Enter UpdateDriver()");
                }

                //Retrieves a device information set for a device class
                hndl = SetupDiGetClassDevs (ref _AudioDevicesGUID, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
                if (hndl != INVALID_HANDLE_VALUE) {
                    SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA ();
                    // cbSize is set once; the same struct is reused for every index, and each
                    // enumeration overwrites its other fields.
                    devinfo.cbSize = (UInt32)Marshal.SizeOf (devinfo);

                    // Index is post-incremented, so the first call asks for device 0; a failed
                    // enumeration is the loop's only exit.
                    UInt32 Index = 0;
                    while (true) {
                        // Enumerates the device information set to get the next available device information in the list
                        if (!SetupDiEnumDeviceInfo (hndl, Index++, ref devinfo)) {
                            lasterror = Marshal.GetLastWin32Error ();
                            if (lasterror == ERROR_NO_MORE_ITEMS) {
                                updateDriverErrorList.Add ("Exiting device enumerator. No more items");
                                break;
                            }

                            updateDriverErrorList.Add ($"Exiting device enumerator. Error = {lasterror}");
                            break; // some error here
                        }

                        bool needReboot = false;
                        string description = "";
                        // The description is used only in the debug messages around the install.
                        GetDeviceDescription (hndl, ref devinfo, out description);

                        if (DebugLog.IsDebug) {
                            DebugLog.LogDebugMessage (string.Format ("Start installing {0} device driver.", description));
                        }

                        Stopwatch watch = Stopwatch.StartNew ();

                        // Installs the best matching driver on the device
                        if (!DiInstallDevice (IntPtr.Zero, hndl, ref devinfo, IntPtr.Zero, 0, ref needReboot)) {
                            // An install failure is recorded and the walk moves on to the next
                            // device; lasterror is later overwritten by the enumeration's end
                            // code, so such failures do not change the return value.
                            lasterror = Marshal.GetLastWin32Error ();
                            updateDriverErrorList.Add ($"Error installing driver. Error = {lasterror}");
                        }


                        watch.Stop ();
                        if (DebugLog.IsDebug) {
                            DebugLog.LogDebugMessage (string.Format ("Finished installing {0} device driver.",
                                                                     description));
                            DebugLog.LogDebugMessage ($"Elapsed time = {watch.Elapsed}");
                        }

                    }
                }
            } catch (Exception ex) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Exception on UpdateDriver() => " + ex.Message);
                }
            }

            // This runs after the catch, so the set is freed both after a normal walk and after a
            // caught exception.
            if (hndl != INVALID_HANDLE_VALUE) {
                SetupDiDestroyDeviceInfoList (hndl);
            }

            // True only when the walk ended with ERROR_NO_MORE_ITEMS. With three devices, indexes
            // 0 to 2 enumerate and index 3 fails with 259, giving true even if an install failed;
            // an enumeration error or an exception thrown during the walk leaves another value and
            // gives false.
            bool retval = (lasterror == ERROR_NO_MORE_ITEMS);

            // The collected messages are written only when debug logging is on; otherwise they are
            // dropped.
            if (DebugLog.IsDebug) {
                DebugLog.LogDebugMessage ("START -> UpdateDriver() error list:");
                updateDriverErrorList.ForEach (delegate (String error) {
                    DebugLog.LogDebugMessage ("\t => " + error);
                });
                DebugLog.LogDebugMessage ("END -> UpdateDriver() error list.");
            }

            return retval;
        }
    }
}
