/*
 * Declares user32 imports to find a top-level window by class and caption, find a child control
 * inside it, and send messages to a window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Telvovio.DocConv.Common
{
    /// <summary>
    /// user32 functions for finding and clicking the dialogs of the programs that print
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Sent with SendMessage to a button's handle, this message makes the button act as if it
        /// were clicked.
        /// </summary>
        public const int BM_CLICK = 0x00F5;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(int hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(int hWnd, int msg, int wParam, string lParam);
    }
}
