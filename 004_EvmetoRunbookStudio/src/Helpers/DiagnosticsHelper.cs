/*
 * Builds a plain-text diagnostics report. It covers the machine name, the .NET and .NET Framework
 * versions read from the registry, this program's product version, the discovered modules and the
 * license status. GetDiagnostics writes the sections in a fixed order into one StringWriter over a
 * StringBuilder, and GetDiagnosticsAsync runs the same work on the thread pool. Only the module
 * and license sections read the discovery and license services passed to the constructor.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class DiagnosticsHelper
{
    private readonly IDiscoveryService _discoveryService;
    private readonly ILicenseService _licenseService;

    public DiagnosticsHelper(IDiscoveryService discoveryService, ILicenseService licenseService)
    {
        _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
    }

    public string GetDiagnostics()
    {
        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            writer.WriteLine("EVMETO RUNBOOK STUDIO - DIAGNOSTICS");
            writer.WriteLine("======================================================================");
            writer.Write("Machine Name: ");
            writer.WriteLine(GetFullyQualifiedDomainName());
            writer.Write(".NET Version: ");
            writer.WriteLine(GetDotNetVersion());
            writer.Write(".NET Framework Version: ");
            writer.WriteLine(GetDotNetFrameworkVersion());
            writer.Write("Runbook Studio Version: ");
            writer.WriteLine(GetProductVersion());
            writer.WriteLine();
            writer.WriteLine("INSTALLED SMART MODULES");
            writer.WriteLine("----------------------------------------------------------------------");
            WriteModuleInformation(writer);
            writer.WriteLine();
            writer.WriteLine("LICENSE INFORMATION");
            writer.WriteLine("----------------------------------------------------------------------");
            WriteLicenseInformation(writer);
        }

        return builder.ToString();
    }

    public async Task<string> GetDiagnosticsAsync()
    {
        // Task.Run moves the synchronous registry, network and file reads off the calling thread.
        return await Task.Run(() => GetDiagnostics());
    }

    private static string GetDotNetVersion()
    {
        // Reads the 64-bit registry view. If the key or its version value is missing, the fallback
        // message is returned instead.
        using var localRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var ndpRegistryKey = localRegistryKey.OpenSubKey(@"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedhost");

        var detected = ndpRegistryKey?.GetValue("version")?.ToString();
        return detected ?? ".NET 10 or later is not detected";
    }

    private static string GetDotNetFrameworkVersion()
    {
        // Uses the 32-bit view. A missing key and a Release value that isn't an integer both give
        // the same not-detected message.
        using var localRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        using var ndpRegistryKey = localRegistryKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\");
        if (ndpRegistryKey is null)
        {
            return ".NET Framework Version 4.5 or later is not detected.";
        }

        if (int.TryParse(ndpRegistryKey.GetValue("Release")?.ToString(), out var releaseKey))
        {
            return CheckFor45PlusVersion(releaseKey);
        }

        return ".NET Framework Version 4.5 or later is not detected.";
    }

    // Checking the version using >= will enable forward compatibility,
    // however you should always compile your code on newer versions of
    // the framework to ensure your app works the same.
    private static string CheckFor45PlusVersion(int releaseKey)
    {
        // Arms are tested from top to bottom, so the first threshold the key reaches wins. A key
        // of 461900 fails the first arm and returns "4.7.2", while any key below 378389 gets the
        // fallback text.
        var detected = releaseKey switch
        {
            >= 528040 => "4.8 or later",
            >= 461808 => "4.7.2",
            >= 461308 => "4.7.1",
            >= 460798 => "4.7",
            >= 394802 => "4.6.2",
            >= 394254 => "4.6.1",
            >= 393295 => "4.6",
            >= 379893 => "4.5.2",
            >= 378675 => "4.5.1",
            >= 378389 => "4.5",
            _ => "No 4.5 or later version detected"
        };

        return detected;
    }

    private static string GetFullyQualifiedDomainName()
    {
        try
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();

            // A non-blank domain is appended after a dot, so host H with domain D gives "H.D";
            // otherwise the bare host name is used.
            return string.IsNullOrWhiteSpace(properties.DomainName)
                ? properties.HostName
                : properties.HostName + "." + properties.DomainName;
        }
        catch (NetworkInformationException)
        {
            // Only a NetworkInformationException falls back to Environment.MachineName; any other
            // exception propagates.
            return Environment.MachineName;
        }
    }

    private static string GetProductVersion()
    {
        // The version comes from the file version resource of the assembly file this code runs
        // from. A missing ProductVersion becomes an empty string.
        var assembly = System.Reflection.Assembly.GetExecutingAssembly().Location;
        var fileVersion = FileVersionInfo.GetVersionInfo(assembly);
        return fileVersion.ProductVersion ?? string.Empty;
    }

    private void WriteLicenseInformation(TextWriter writer)
    {
        writer.WriteLine("Runbook Studio");

        var license = _licenseService.AppLicenseStatus;
        // Without an app license status the section stops after "License Type: None", so module
        // licenses are not listed either.
        if (license is null)
        {
            writer.WriteLine("License Type: None");
            return;
        }

        writer.Write("License Type: ");
        writer.WriteLine(license.LicenseType);
        // "Expires" is shown only while today is strictly before the expiry date; on the expiry
        // day itself the label is "Expired". Dates use the invariant culture's long date pattern
        // "D".
        writer.Write(DateTime.Today < license.ExpirationDate ? "Expires: " : "Expired: ");
        writer.WriteLine(license.ExpirationDate.ToString("D", CultureInfo.InvariantCulture));
        writer.WriteLine();

        foreach (var module in _licenseService.SmartModuleLicenses.Items)
        {
            writer.WriteLine(module.ModuleName);
            writer.Write("License Type: ");
            writer.WriteLine(module.LicenseType);
            // ExpiryTime is nullable. When it is null, the lifted comparison is false, so the line
            // reads "Expired: " with nothing after it.
            writer.Write((DateTimeOffset)DateTime.Today < module.ExpiryTime ? "Expires: " : "Expired: ");
            writer.WriteLine(module.ExpiryTime?.ToString("D", CultureInfo.InvariantCulture));
            writer.WriteLine();
        }
    }

    private void WriteModuleInformation(TextWriter writer)
    {
        // Only modules with a non-null DiscoveryType are listed, each as "Name (Version)".
        var modules = _discoveryService.Modules.ListModules(x => x.DiscoveryType is not null);
        foreach (var module in modules)
        {
            writer.Write(module.Name);
            writer.Write(" (");
            writer.Write(module.Version);
            writer.WriteLine(")");
        }
    }
}
