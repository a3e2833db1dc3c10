using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SlingshotWPF.Code.Utilities
{
    /// <summary>
    /// Windows helpers for the desktops and application windows that the native engine lists.
    /// </summary>
    public static class Win32
    {
        private const int WM_GETICON = 0x007F;
        private const int ICON_SMALL2 = 2;
        private const int GCLP_HICON = -14;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        private static extern IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex);

        // 32-bit user32 has no GetClassLongPtr: there it is GetClassLong
        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        private static extern IntPtr GetClassLong32(IntPtr hWnd, int nIndex);

        /// <summary>
        /// The icon of a window, from the window itself or else its class; null when it has none.
        /// </summary>
        public static BitmapSource GetIconForHWND(int hwnd)
        {
            // The int handle from the engine is widened to a native pointer.
            IntPtr window = new IntPtr(hwnd);
            // A window that set no small icon still answers ICON_SMALL2 with a system-generated
            // one. A zero result falls back to the class icon.
            IntPtr icon = SendMessage(window, WM_GETICON, new IntPtr(ICON_SMALL2), IntPtr.Zero);
            if (icon == IntPtr.Zero)
            {
                // A pointer size of 8 means a 64-bit process, where GetClassLongPtr exists. A
                // 32-bit process needs GetClassLong.
                icon = IntPtr.Size == 8 ? GetClassLongPtr(window, GCLP_HICON) : GetClassLong32(window, GCLP_HICON);
            }
            // Int32Rect.Empty converts the whole icon.
            return icon == IntPtr.Zero ? null : Imaging.CreateBitmapSourceFromHIcon(icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// A desktop's rectangle from the engine's "x,y,width,height".
        /// </summary>
        public static Rect RectFromString(string rect)
        {
            // Malformed text throws rather than yielding an empty rect.
            return Rect.Parse(rect);
        }
    }
}
