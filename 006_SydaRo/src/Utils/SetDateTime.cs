using System;
using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    /// <summary>
    /// Helper class to set date and time of OS
    /// </summary>
    public class SetDateTime
    {
        /// <summary>
        /// SetLocalTime treats the fields as local time and returns false when the process may not
        /// change the clock; SetLastError makes the reason available from
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>
        /// Format to set date and time that OS API expects
        /// </summary>
        struct SYSTEMTIME
        {
            /// <summary>
            /// Field order must match the Win32 SYSTEMTIME layout of eight 16-bit values;
            /// reordering would shift every field.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public short Year;
            [MarshalAs(UnmanagedType.U2)]
            public short Month;
            [MarshalAs(UnmanagedType.U2)]
            public short DayOfWeek;
            [MarshalAs(UnmanagedType.U2)]
            public short Day;
            [MarshalAs(UnmanagedType.U2)]
            public short Hour;
            [MarshalAs(UnmanagedType.U2)]
            public short Minute;
            [MarshalAs(UnmanagedType.U2)]
            public short Second;
            [MarshalAs(UnmanagedType.U2)]
            public short Milliseconds;
        }

        /// <summary>
        /// Invokes the set date and time API
        /// </summary>
        /// <param name="DateObject"></param>
        /// <returns></returns>
        public static Boolean UpdateSystemTime(DateTime DateObject)
        {
            // DateObject.Kind is not consulted, so a UTC value would be applied as local time.
            SYSTEMTIME st = new SYSTEMTIME();
            st.Day = (short)DateObject.Day;
            // Both .NET and Win32 number Sunday as 0; SetLocalTime ignores this field anyway.
            st.DayOfWeek = (short)DateObject.DayOfWeek;
            st.Hour = (short)DateObject.Hour;
            st.Milliseconds = (short)DateObject.Millisecond;
            st.Second = (short)DateObject.Second;
            st.Minute = (short)DateObject.Minute;
            st.Month = (short)DateObject.Month;
            st.Year = (short)DateObject.Year;

            return SetLocalTime(ref st);
        }
    }
}
