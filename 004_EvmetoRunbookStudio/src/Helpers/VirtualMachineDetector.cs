using System.Linq;

using Microsoft.Win32;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Detects whether the application is running inside a virtual machine by
/// inspecting the hardware manufacturer and BIOS strings reported by the
/// operating system.
/// </summary>
public static class VirtualMachineDetector
{
    private static readonly string[] KnownHypervisorSignatures =
    [
        "VMware",
        "Virtual Machine",
        "VirtualBox",
        "innotek GmbH",
        "Xen",
        "QEMU",
        "KVM",
        "Bochs",
        "Parallels",
    ];

    public static bool IsRunningOnVirtualMachine()
    {
        // A missing BIOS key is reported as not virtual.
        using var biosKey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");

        if (biosKey == null)
        {
            return false;
        }

        var registryValueNames = new[] { "SystemManufacturer", "SystemProductName", "BIOSVendor", "BIOSVersion" };

        // A value that is not a string (for example a string array) becomes null and is skipped.
        // Matching is a case-insensitive substring test, so "Xen" matches anywhere in the value.
        return registryValueNames
            .Select(valueName => biosKey.GetValue(valueName) as string)
            .Any(value => !string.IsNullOrEmpty(value)
                          && KnownHypervisorSignatures.Any(signature => value.Contains(signature, System.StringComparison.OrdinalIgnoreCase)));
    }
}
