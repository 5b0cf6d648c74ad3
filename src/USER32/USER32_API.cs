/*
 * Thin wrappers over user32 ShowWindow and SetForegroundWindow that take an integer window handle
 * and discard the return value. SW names the two show commands, 0 and 1.
 */
using System;
using System.Runtime.InteropServices;

namespace A_SSDTOOL.USER32
{
    public static class USER32_API
    {
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        static extern int ShowWindow(int hwnd, int nCmdShow);
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(int hwnd);

        /// <summary>
        /// nCmdShow takes values such as those in SW.
        /// </summary>
        public static void USER32_ShowWindow(int hwnd, int nCmdShow)
        {
            ShowWindow(hwnd, nCmdShow);
        }

        public static void USER32_SetForegroundWindow(int hwnd)
        {
            SetForegroundWindow(hwnd);
        }
    }

    /// <summary>ShowWindow commands.</summary>
    public enum SW
    {
        /// <summary>
        /// 0 hides the window; 1 shows it at its normal size and position.
        /// </summary>
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1
    }
}
