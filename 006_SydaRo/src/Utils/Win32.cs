using System;
using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    /// <summary>The user32 calls that place the video browser window over its owner.</summary>
    public class Win32
    {
        const int SM_CYCAPTION = 4;
        const int SM_CYFRAME = 33;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(System.Windows.Point point)
            {
                X = (int)point.X;
                Y = (int)point.Y;
            }
        }

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int index);

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        /// <summary>Height of a window's title bar with its frame, in device pixels.</summary>
        public static int HeightOfTitleBarPhysical
        {
            get { return GetSystemMetrics(SM_CYCAPTION) + GetSystemMetrics(SM_CYFRAME); }
        }
    }

    /// <summary>A window or monitor rectangle as user32 fills it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
