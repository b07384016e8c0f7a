/*
 * Builds a fixed list of three git host profile view models from the factory, in the order Azure
 * DevOps, GitHub, generic, and exposes it read-only for the menu. Disposal runs the base cleanup
 * first and then the held composite.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class GitAuthenticationMenuViewModel : RunbookStudioView
{
    private readonly IDisposable _cleanUp;

    public GitAuthenticationMenuViewModel(IViewModelFactory viewModelFactory, IMessageService messageService)
        : base(messageService)
    {
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        var azureDevOpsViewModel = viewModelFactory.CreateGitHostProfileViewModel(GitProvider.AzureDevOps);
        var gitHubViewModel = viewModelFactory.CreateGitHostProfileViewModel(GitProvider.GitHub);
        var genericGitViewModel = viewModelFactory.CreateGitHostProfileViewModel(GitProvider.Generic);

        ObservableCollection<RunbookStudioView> hosts = [azureDevOpsViewModel, gitHubViewModel, genericGitViewModel];
        Hosts = new ReadOnlyObservableCollection<RunbookStudioView>(hosts);
        // The composite takes each host view model as a disposable, so disposing this menu also
        // disposes all three hosts.
        _cleanUp = new CompositeDisposable(Hosts);
    }

    public ReadOnlyObservableCollection<RunbookStudioView> Hosts { get; }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _cleanUp.Dispose();
    }
}
