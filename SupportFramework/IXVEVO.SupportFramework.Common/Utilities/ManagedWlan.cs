using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// A client session of Windows' WLAN service: its interfaces and the networks each one sees.
    /// Where there is no WLAN service, the calls throw (DllNotFoundException).
    /// </summary>
    public class ManagedWlan
    {
        IntPtr clientHandle = IntPtr.Zero;

        /// <summary>Opens the session (client version 2); false when the service refuses.</summary>
        public bool OpenHandle()
        {
            uint negotiatedVersion;
            return Wlan.WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out clientHandle) == 0;
        }

        public void CloseHandle()
        {
            if (clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(clientHandle, IntPtr.Zero);
                clientHandle = IntPtr.Zero;
            }
        }

        /// <summary>The WLAN interfaces of this PC; null when they can't be listed.</summary>
        public Wlan.WlanInterfaceInfo[] EnumInterfaces()
        {
            IntPtr list;
            if (Wlan.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out list) != 0)
                return null;
            try
            {
                return ReadList<Wlan.WlanInterfaceInfo>(list);
            }
            finally
            {
                Wlan.WlanFreeMemory(list);
            }
        }

        /// <summary>
        /// The networks an interface sees, from the service's last scan; isUpToDate tells whether
        /// the list could be read.
        /// </summary>
        public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Guid interfaceGuid, ref bool isUpToDate)
        {
            IntPtr list;
            isUpToDate = Wlan.WlanGetAvailableNetworkList(clientHandle, ref interfaceGuid, 0, IntPtr.Zero, out list) == 0;
            if (!isUpToDate)
                return null;
            try
            {
                return ReadList<Wlan.WlanAvailableNetwork>(list);
            }
            finally
            {
                Wlan.WlanFreeMemory(list);
            }
        }

        /// <summary>The network name (SSID) as text.</summary>
        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        // A WLAN list is a DWORD count, a DWORD index, then the items.
        static T[] ReadList<T>(IntPtr list)
        {
            T[] items = new T[Marshal.ReadInt32(list)];
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < items.Length; i++)
                items[i] = (T)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + 8 + i * size), typeof(T));
            return items;
        }
    }
}
