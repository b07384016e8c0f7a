namespace Evmeto.RunbookStudio;

/// <summary>
/// Strongly-typed abstraction of user options to handle Azure and cloud specific options.
/// </summary>
public interface IAzureUserOptions
{
    #region Authentication

    /// <summary>
    /// Gets the URI of the active directory authority.
    ///
    /// This is usually an URI in the following format:
    /// https://login.microsoftonline.com/
    /// </summary>
    string ActiveDirectoryAuthority { get; }

    /// <summary>
    /// Gets the URI of the Automation management endpoint.
    /// </summary>
    Uri? AutomationManagementUri { get; }

    /// <summary>
    /// Gets or sets the user's chosen Automation Account.
    /// </summary>
    string? ActiveAutomationAccount { get; set; }

    /// <summary>
    /// Gets or sets the user's chosen Azure tenant.
    /// </summary>
    string? ActiveTenant { get; set; }

    /// <summary>
    /// Gets the default client ID to use when authenticating with the Azure Management Endpoint
    /// </summary>
    Guid DefaultApplicationId { get; }

    /// <summary>
    /// Gets the default redirect URI to use when authenticating with the Azure Management Endpoint
    /// </summary>
    Uri DefaultRedirectUri { get; }

    /// <summary>
    /// Gets or sets the refresh interval used for Azure resource refreshes.
    /// </summary>
    TimeSpan AzureRefreshInterval { get; set; }

    #endregion Authentication
}
