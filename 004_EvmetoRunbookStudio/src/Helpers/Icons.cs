/*
 * Central table of the image paths the UI uses for integration, asset and runbook icons. Most
 * entries hold root-relative path strings that callers wrap with UriKind.Relative; one entry holds
 * ready-made Uri objects.
 */
using System;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Paths are plain strings. An unset size stays an empty string, which is the case for Icon16 on
/// every integration entry below.
/// </summary>
public class IconInfo
{
    public string Icon16 { get; set; } = string.Empty;
    public string Icon32 { get; set; } = string.Empty;
}

/// <summary>
/// Same two sizes as IconInfo, but stored as Uri. The default! initializer only silences
/// nullability, so a property that is never set is null at run time; ScreenShot sets both.
/// </summary>
public class IconInfo2
{
    public Uri Icon16 { get; set; } = default!;
    public Uri Icon32 { get; set; } = default!;
}

internal static class Icons
{
    /// <summary>
    /// Builds the relative URIs for ScreenShot; the other entries keep strings and leave the
    /// conversion to their callers.
    /// </summary>
    private static Uri CreateUri(string path) => new(path, UriKind.Relative);

    /// <summary>
    /// These are public static fields, not readonly, holding mutable objects, so a change made to
    /// any entry is seen by every consumer of that entry.
    /// </summary>
    public static IconInfo RunbookStudio = new()
    {
        Icon32 = "/Images/RunbookStudio_32x32.png"
    };

    public static IconInfo AmazonAws = new()
    {
        Icon32 = "/Images/Integrations/AWS.png"
    };

    public static IconInfo Azure = new()
    {
        Icon32 = "/Images/Integrations/Azure.png"
    };

    public static IconInfo AzureAd = new()
    {
        Icon32 = "/Images/Integrations/AzureAD.png"
    };

    public static IconInfo AzureDevOps = new()
    {
        Icon32 = "/Images/Integrations/AzureDevOps.png"
    };

    public static IconInfo BMC = new()
    {
        Icon32 = "/Images/Integrations/BMC.png"
    };

    public static IconInfo Cherwell = new()
    {
        Icon32 = "/Images/Integrations/Cherwell.png"
    };

    public static IconInfo DataManipulation = new()
    {
        Icon32 = "/Images/Integrations/DataManipulation.png"
    };

    public static IconInfo EasyVista = new()
    {
        Icon32 = "/Images/Integrations/EasyVista.png"
    };

    public static IconInfo FreshService = new()
    {
        Icon32 = "/Images/Integrations/Freshservice.png"
    };

    public static IconInfo Jira = new()
    {
        Icon32 = "/Images/Integrations/Jira.png"
    };

    public static IconInfo Microsoft = new()
    {
        Icon32 = "/Images/Integrations/Microsoft.png"
    };

    public static IconInfo MicrosoftGraph = new()
    {
        Icon32 = "/Images/Integrations/Microsoft.Graph.png"
    };

    public static IconInfo Oracle = new()
    {
        Icon32 = "/Images/Integrations/Oracle.png"
    };

    public static IconInfo Salesforce = new()
    {
        Icon32 = "/Images/Integrations/Salesforce.png"
    };

    public static IconInfo ServiceDeskPlus = new()
    {
        Icon32 = "/Images/Integrations/ManageEngine.png"
    };

    public static IconInfo ServiceNow = new()
    {
        Icon32 = "/Images/Integrations/ServiceNow.png"
    };

    public static IconInfo Slack = new()
    {
        Icon32 = "/Images/Integrations/Slack.png"
    };

    public static IconInfo Solarwinds = new()
    {
        Icon32 = "/Images/Integrations/Solarwinds.png"
    };

    public static IconInfo SqlServer = new()
    {
        Icon32 = "/Images/Integrations/SQLServer.png"
    };

    public static IconInfo VMware = new()
    {
        Icon32 = "/Images/Integrations/VMware.png"
    };

    public static IconInfo WebAutomation = new()
    {
        Icon32 = "/Images/Integrations/WebAutomation.png"
    };

    public static IconInfo Zendesk = new()
    {
        Icon32 = "/Images/Integrations/Zendesk.png"
    };

    /// <summary>
    /// GraphicalRunbookIconFinder uses this entry as its default icon for activities and modules it
    /// cannot match.
    /// </summary>
    public static IconInfo PowerShellModule = new()
    {
        Icon32 = "/Images/Integrations/PowerShell.png"
    };

    /// <summary>
    /// The four asset entries and RunbookJob set both sizes. The finder reads only Icon32 from
    /// them, for asset cmdlets such as Get-AutomationCertificate and Wait-AutomationJob.
    /// </summary>
    public static IconInfo CertificateAsset = new()
    {
        Icon32 = "/Images/CertificateAsset_32x32.png",
        Icon16 = "/Images/CertificateAsset_16x36.png"
    };


    public static IconInfo ConnectionAsset = new()
    {
        Icon32 = "/Images/ConnectionAsset_32x32.png",
        Icon16 = "/Images/ConnectionAsset_16x36.png"
    };
    
    public static IconInfo CredentialAsset = new()
    {
        Icon32 = "/Images/CredentialAsset_32x32.png",
        Icon16 = "/Images/CredentialAsset_16x36.png"
    };
    
    public static IconInfo VariableAsset = new()
    {
        Icon32 = "/Images/VariableAsset_32x32.png",
        Icon16 = "/Images/VariableAsset_16x36.png"
    };
    
    /// <summary>
    /// Points at the TestDraft images; the finder shows it for Wait-AutomationJob.
    /// </summary>
    public static IconInfo RunbookJob = new()
    {
        Icon32 = "/Images/TestDraft_32x32.png",
        Icon16 = "/Images/TestDraft_16x36.png"
    };
    
    public static IconInfo2 ScreenShot = new()
    {
        Icon32 = CreateUri("/Images/ScreenShot_32x32.png"),
        Icon16 = CreateUri("/Images/ScreenShot_16x16.png")
    };

    /// <summary>
    /// PowerShellWorkflow and PowerShell split code activities by runbook type; GraphPowerShell is
    /// used for runbook activities and Start-AutomationRunbook.
    /// </summary>
    public static IconInfo PowerShellWorkflow = new IconInfo
    {
        Icon32 = "/Images/PowerShellWorkflow_32x32.png",
        Icon16 = "/Images/PowerShellWorkflow_16x16.png"
    };

    public static IconInfo PowerShell = new()
    {
        Icon32 = "/Images/PowerShell_32x32.png",
        Icon16 = "/Images/PowerShell_16x16.png"
    };

    public static IconInfo GraphPowerShell = new()
    {
        Icon32 = "/Images/GraphPowerShell_32x32.png",
        Icon16 = "/Images/GraphPowerShell_16x16.png"
    };
}
