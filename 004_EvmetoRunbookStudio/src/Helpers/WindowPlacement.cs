/*
 * Saves a window's size, position and show state as Base64-encoded JSON of the native placement
 * struct, and restores it later with the Win32 placement calls.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using Evmeto.RunbookStudio.Shared.Extensions;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Helpers;

public static class WindowPlacement
{
    public static string GetPlacement(nint windowHandle)
    {
        SafeNativeMethods.GetWindowPlacement(windowHandle, out var placement);
        return JsonConvert.SerializeObject(placement).ToBase64String();
    }

    public static string GetPlacement(this Window window) =>
        GetPlacement(new WindowInteropHelper(window).Handle);

    public static void SetPlacement(nint windowHandle, string placementText)
    {
        if (string.IsNullOrEmpty(placementText))
        {
            return;
        }

        try
        {
            var placement = JsonConvert.DeserializeObject<WINDOWPLACEMENT>(placementText.FromBase64String());
            // The native call expects length to equal the struct size, so it is reset rather than
            // taken from the stored text, and flags are cleared as well.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A window saved while minimized reopens in its normal state.
            placement.showCmd = placement.showCmd == SafeNativeMethods.SW_SHOWMINIMIZED ? SafeNativeMethods.SW_SHOWNORMAL : placement.showCmd;

            SafeNativeMethods.SetWindowPlacement(windowHandle, ref placement);
        }
        catch (System.Exception ex) when (ex is System.InvalidOperationException or System.FormatException or JsonException)
        {
            // Ignore if placement is invalid
        }
    }

    /// <summary>
    /// The handle is zero until the window's native window exists, so this only takes effect after
    /// that point.
    /// </summary>
    public static void SetPlacement(this Window window, string placementText) =>
        SetPlacement(new WindowInteropHelper(window).Handle, placementText);
}
