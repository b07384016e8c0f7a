/*
 * Adds a host domain and a personal access token to git authentication.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IAzureDevOpsProfileViewModel : IGitAuthenticationViewModel, IDisposable
{
    string HostDomain { get; set; }
    string PersonalAccessToken { get; set; }
}
