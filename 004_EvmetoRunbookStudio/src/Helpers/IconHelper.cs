using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Hides a window's title-bar icon through Win32 calls.
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// Removes *completely* the icon of a window
        /// </summary>
        /// <param name="window">that window which hosts the hidden icon</param>
        public static bool RemoveIcon(Window window)
        {
            // Get this window's handle
            var hwnd = new WindowInteropHelper(window).Handle;

            // Change the extended window style to not show a window icon
            var extendedStyle = SafeNativeMethods.GetWindowLong(hwnd, SafeNativeMethods.GWL_EXSTYLE);
            // Adding WS_EX_DLGMODALFRAME gives a dialog frame that draws no icon. A return value
            // of 0 is treated as failure, so nothing further is changed.
            var previousExtendedStyle = SafeNativeMethods.SetWindowLong(hwnd, SafeNativeMethods.GWL_EXSTYLE, extendedStyle | SafeNativeMethods.WS_EX_DLGMODALFRAME);
            if (previousExtendedStyle == 0)
            {
                return false;
            }

            // Update the window's non-client area to reflect the changes
            SafeNativeMethods.SendMessage(hwnd, SafeNativeMethods.WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            // Clearing both the small (0) and big (1) icons is needed; clearing only one can leave
            // the other still drawn.
            SafeNativeMethods.SendMessage(hwnd, SafeNativeMethods.WM_SETICON, new IntPtr(1), IntPtr.Zero);
            // SWP_FRAMECHANGED makes the new frame style take effect, while the other flags keep
            // the size, position, z-order and activation unchanged.
            SafeNativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                SafeNativeMethods.SWP_NOSIZE | SafeNativeMethods.SWP_NOMOVE | SafeNativeMethods.SWP_NOZORDER | SafeNativeMethods.SWP_NOACTIVATE | SafeNativeMethods.SWP_FRAMECHANGED);
            return true;
        }
    }
}
