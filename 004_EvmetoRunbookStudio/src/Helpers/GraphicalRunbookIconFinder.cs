/*
 * Picks an icon URI for a runbook activity from its kind and, for command activities, from the
 * module the command comes from. GetIconUrl dispatches on the activity's interface type. Code and
 * runbook activities get fixed icons. Module-based activities go through name tables, then the
 * module's company name from the discovery service, then a PNG beside the module that the file
 * service can see. Module-based results are memoized per module name in one dictionary. Most
 * results are relative URIs to bundled images; only a module PNG gives an absolute file URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Helpers;

internal class GraphicalRunbookIconFinder(IDiscoveryService discoveryService, IFileService fileService)
{
    private readonly IDiscoveryService _discoveryService = Ensure.Any.IsNotNull(discoveryService);
    private readonly IFileService _fileService = Ensure.Any.IsNotNull(fileService);

    /// <summary>
    /// The command and smart-activity lookups share this cache, keyed by module name, so a module
    /// keeps whichever icon the first lookup stored. Nothing shown ever clears it.
    /// </summary>
    private readonly Dictionary<string, Uri> _iconCache = [];
    /// <summary>
    /// The fallback for modules nobody could match; it is cached like any other result.
    /// </summary>
    private readonly Uri DefaultIcon = new(Icons.PowerShellModule.Icon32, UriKind.Relative);

    /// <summary>
    /// Case order matters: a command activity from a module whose name starts with "Evmeto." must
    /// be matched before the general command case, or it would get the company-based icon instead
    /// of the module-specific one.
    /// </summary>
    public Uri GetIconUrl(IActivityViewModel activity)
    {
        switch (activity)
        {
            // Code activities are tested first, so an object that also implements a command or
            // smart interface still gets the runbook-type icon.
            case ICodeActivityViewModel codeActivity:
                return GetCodeActivityIconUrl(codeActivity);
            case IRunbookActivityViewModel:
                return GetRunbookActivityIconUrl();
            // A null module name does not match here, so the next case can treat it as empty.
            case ICommandActivityViewModel commandActivity when commandActivity.ModuleName?.StartsWith("Evmeto.", StringComparison.Ordinal) == true:
                return GetSmartActivityIconUrl(commandActivity.ModuleName);
            case ICommandActivityViewModel commandActivity:
                return GetCommandActivityIconUrl(commandActivity);
            case ISmartActivityViewModel smartActivity:
                // Smart activities read their module name from the model's activity type, not from
                // a ModuleName property.
                return GetSmartActivityIconUrl(smartActivity.Model.ActivityType.ModuleName);
            default:
                return new Uri(Icons.PowerShellModule.Icon32, UriKind.Relative);
        }
    }

    private static Uri CreateUri(string uri) => new(uri, UriKind.Relative);

    /// <summary>
    /// Exact, case-sensitive name match. For example "Set-AutomationVariable" gives the
    /// variable-asset icon, and any unlisted cmdlet, such as "Get-AutomationSchedule", gives the
    /// Microsoft icon.
    /// </summary>
    private static Uri GetAssetManagementUri(string activityName) => activityName switch
    {
        "Get-AutomationCertificate" => CreateUri(Icons.CertificateAsset.Icon32),
        "Get-AutomationConnection" => CreateUri(Icons.ConnectionAsset.Icon32),
        "Get-AutomationPSCredential" => CreateUri(Icons.CredentialAsset.Icon32),
        "Get-AutomationVariable" or "Set-AutomationVariable" => CreateUri(Icons.VariableAsset.Icon32),
        "Start-AutomationRunbook" => CreateUri(Icons.GraphPowerShell.Icon32),
        "Wait-AutomationJob" => CreateUri(Icons.RunbookJob.Icon32),
        _ => CreateUri(Icons.Microsoft.Icon32)
    };

    private static Uri GetCodeActivityIconUrl(ICodeActivityViewModel activity)
    {
        Ensure.Any.IsNotNull(activity, nameof(activity));

        // Graph, GraphPowerShellWorkflow and PowerShellWorkflow runbooks get the workflow icon;
        // every other runbook type, unknown ones included, gets the plain PowerShell icon.
        return activity.Runbook.RunbookType switch
        {
            Shared.Models.AutomationRunbookType.GraphPowerShellWorkflow or Shared.Models.AutomationRunbookType.Graph or Shared.Models.AutomationRunbookType.PowerShellWorkflow => new Uri(Icons.PowerShellWorkflow.Icon32, UriKind.Relative),
            _ => new Uri(Icons.PowerShell.Icon32, UriKind.Relative),
        };
    }
    private Uri GetCommandActivityIconUrl(ICommandActivityViewModel activity)
    {
        Ensure.Any.IsNotNull(activity, nameof(activity));

        var moduleName = activity.ModuleName;
        // This branch returns before the cache is touched, so a null module name never becomes a
        // dictionary key, and each asset cmdlet keeps its own icon instead of sharing one per
        // module.
        if (string.IsNullOrEmpty(moduleName) || moduleName.Equals("Orchestrator.AssetManagement.Cmdlets", StringComparison.Ordinal))
        {
            return GetAssetManagementUri(activity.Name);
        }

        if (_iconCache.TryGetValue(moduleName, out var cachedIcon))
        {
            return cachedIcon;
        }

        Uri? iconUrl = null;
        // If discovery does not know the module, iconUrl stays null and DefaultIcon is cached
        // below, so that module stays on the default icon even if discovery learns it later.
        if (_discoveryService.TryGetModule(moduleName, out var powerShellModule))
        {
            switch (powerShellModule.CompanyName)
            {
                case "Microsoft Corporation":
                case "Microsoft":
                    iconUrl = GetMicrosoftUri(activity);
                    break;

                case "Amazon.com, Inc":
                    iconUrl = CreateUri(Icons.AmazonAws.Icon32);
                    break;

                case "VMware, Inc.":
                    iconUrl = CreateUri(Icons.VMware.Icon32);
                    break;
            }

            // The module's own PNG is tried only when the company name matched none of the cases
            // above.
            iconUrl ??= TryLoadImageFileUrl(powerShellModule, out var result) ? result : null;
        }

        iconUrl ??= DefaultIcon;

        _iconCache[moduleName] = iconUrl;

        return iconUrl;
    }

    /// <summary>
    /// Reached only for modules whose company is a Microsoft name. For example "Az.Compute" or
    /// "AzureRM.Profile" gives the Azure icon, "Microsoft.Graph.Users" the Graph icon,
    /// "AzureADPreview" the Azure AD icon, and anything else the generic Microsoft icon.
    /// </summary>
    private static Uri GetMicrosoftUri(ICommandActivityViewModel activity)
    {
        var moduleName = activity.ModuleName;
        return moduleName switch
        {
            "AzureAD" or "AzureADPreview" => CreateUri(Icons.AzureAd.Icon32),
            _ when moduleName.StartsWith("Az.", StringComparison.Ordinal) || moduleName.StartsWith("AzureRM.", StringComparison.Ordinal) || moduleName.Equals("Azure", StringComparison.Ordinal) => CreateUri(Icons.Azure.Icon32),
            _ when moduleName.StartsWith("Microsoft.Graph.", StringComparison.Ordinal) => CreateUri(Icons.MicrosoftGraph.Icon32),
            _ => CreateUri(Icons.Microsoft.Icon32),
        };
    }

    private static Uri GetRunbookActivityIconUrl() => new(Icons.GraphPowerShell.Icon32, UriKind.Relative);

    private Uri GetSmartActivityIconUrl(string moduleName)
    {
        if (_iconCache.TryGetValue(moduleName, out var result))
        {
            return result;
        }

        // Exact, case-sensitive match on the full module name, so "Evmeto.Slack" matches and
        // "evmeto.slack" falls through to DefaultIcon.
        var moduleIcon = moduleName switch
        {
            "Evmeto.Atlassian.Jira" => CreateUri(Icons.Jira.Icon32),
            "Evmeto.Azure.DevOps" => CreateUri(Icons.AzureDevOps.Icon32),
            "Evmeto.Azure.Infrastructure" or "Evmeto.Azure.Monitor" => CreateUri(Icons.Azure.Icon32),
            "Evmeto.BMC.BladeLogic" or "Evmeto.BMC.Remedy" or "Evmeto.BMC.Atrium" => CreateUri(Icons.BMC.Icon32),
            "Evmeto.Cherwell" => CreateUri(Icons.Cherwell.Icon32),
            "Evmeto.DataManipulation" => CreateUri(Icons.DataManipulation.Icon32),
            "Evmeto.EasyVista" => CreateUri(Icons.EasyVista.Icon32),
            "Evmeto.Freshservice" => CreateUri(Icons.FreshService.Icon32),
            "Evmeto.Oracle" => CreateUri(Icons.Oracle.Icon32),
            "Evmeto.Salesforce" => CreateUri(Icons.Salesforce.Icon32),
            "Evmeto.SolarWinds.ServiceDesk" => CreateUri(Icons.Solarwinds.Icon32),
            "Evmeto.ServiceDeskPlus" => CreateUri(Icons.ServiceDeskPlus.Icon32),
            "Evmeto.ServiceNow" => CreateUri(Icons.ServiceNow.Icon32),
            "Evmeto.SqlServer" => CreateUri(Icons.SqlServer.Icon32),
            "Evmeto.Slack" => CreateUri(Icons.Slack.Icon32),
            "Evmeto.Vmware.Vsphere" => CreateUri(Icons.VMware.Icon32),
            "Evmeto.WebAutomation" => CreateUri(Icons.WebAutomation.Icon32),
            "Evmeto.Zendesk" => CreateUri(Icons.Zendesk.Icon32),
            _ => DefaultIcon,
        };

        if (moduleIcon == null && !TryLoadImageFileUrl(moduleName, out moduleIcon))
        {
            moduleIcon = CreateUri(Icons.PowerShell.Icon32);
        }

        if (moduleIcon == null) return DefaultIcon;

        _iconCache[moduleName] = moduleIcon;
        return moduleIcon;
    }

    /// <summary>
    /// Resolves the module through discovery first; an unknown module name yields false and a null
    /// result.
    /// </summary>
    private bool TryLoadImageFileUrl(string moduleName, out Uri? result)
    {
        if (_discoveryService.TryGetModule(moduleName, out var module) && TryLoadImageFileUrl(module, out result))
        {
            return true;
        }

        result = null;
        return false;
    }

    private bool TryLoadImageFileUrl(Shared.Models.PowerShellModule module, out Uri? result)
    {
        // For example a module Path of "C:\Modules\Foo\Foo.psd1" and Name "Foo" gives
        // "C:\Modules\Foo\Foo.png". A Path with no directory part gives false without asking the
        // file service.
        var folder = Path.GetDirectoryName(module.Path);
        if (!string.IsNullOrEmpty(folder))
        {
            var url = Path.Combine(folder, module.Name + ".png");
            if (_fileService.FileExists(url))
            {
                result = new Uri(url, UriKind.Absolute);
                return true;
            }
        }

        result = null;
        return false;
    }
}
