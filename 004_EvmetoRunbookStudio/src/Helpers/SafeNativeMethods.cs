/*
 * Declares user32.dll entry points for reading and changing window styles, position, placement and
 * icon, and for granting foreground rights; the GWL, WS, SWP, SW and WM constants are arguments
 * for those calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Sequential layout keeps the field order matching the native placement struct that
    /// GetWindowPlacement fills and SetWindowPlacement reads.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects this to hold the struct size, from Marshal.SizeOf, before a placement
        /// call.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class SafeNativeMethods 
    {
        /// <summary>
        /// Negative indices for GetWindowLong and SetWindowLong pick the extended style (-20) or
        /// the window style (-16).
        /// </summary>
        public const int GWL_EXSTYLE = -20;
        public const int GWL_STYLE = -16;

        // ReSharper disable InconsistentNaming
        public const int WS_SYSMENU = 0x80000;
        public const int WS_EX_DLGMODALFRAME = 0x0001;

        /// <summary>
        /// SWP values are bit flags ORed into the SetWindowPos flags; NOSIZE, NOMOVE, NOZORDER and
        /// FRAMECHANGED together give 0x27, which reapplies a changed style without moving the
        /// window.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_FRAMECHANGED = 0x0020;
        public const int SWP_NOACTIVATE = 0x0010;

        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;

        public const int WM_SETICON = 0x0080;
        // ReSharper restore InconsistentNaming

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")] 
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);
    }
}
