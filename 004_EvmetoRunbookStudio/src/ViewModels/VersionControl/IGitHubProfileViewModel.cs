/*
 * Adds only a personal access token, with no host domain, to git authentication.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IGitHubProfileViewModel : IGitAuthenticationViewModel, IDisposable
{
    string PersonalAccessToken { get; set; }
}
