/*
 * Hosts a clone dialog that offers a fixed list of clone sources, each wrapping a lazily built
 * repository selector, and clones through whichever selector Repsository currently holds. The
 * current selector's ValidationResult is mirrored into this view model, and its IsValid value
 * enables or disables SaveAndClose. Running that command awaits the selector's Clone and stores
 * the outcome in DialogResult. Disposing the dialog disposes every option, which in turn disposes
 * any selector that was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation.Results;
using LibGit2Sharp;
using ReactiveUI;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class CloneRepositoryViewModel : ReactiveObject, IDialogViewModel, IDisposable
{
    private readonly CompositeDisposable _cleanUp;
    private IRepositorySelectorViewModel? repository;
    private ValidationResult validationResult = new();
    private bool? dialogResult;

    public CloneRepositoryViewModel(IViewModelFactory viewModelFactory)
    {
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // WhenAnyValue follows the whole property chain, so assigning a different selector to
        // Repsository rebinds ValidationResult to that selector's result.
        this.WhenAnyValue(x => x.Repsository!.ValidationResult)
            .BindTo(this, x => x.ValidationResult);

        // Until a selector publishes a result, the initial empty ValidationResult has no errors
        // and so counts as valid.
        var canClone = this.WhenAnyValue(x => x.ValidationResult.IsValid);
        SaveAndClose = ReactiveCommand.CreateFromTask(OnClone, canClone);

        CloneOptions = new List<CloneRepositoryOption>
        {
            new(viewModelFactory.CloneFromUriViewModel)
            {
                Name = "Clone with URL",
                ImageUri = new Uri("/Evmeto.RunbookStudio;component/Images/Global_32x32.png", UriKind.Relative)
            },
            new(viewModelFactory.CloneFromAzureViewModel)
            {
                Name = "Azure DevOps",
                ImageUri = new Uri("/Evmeto.RunbookStudio;component/Images/Light/Devops_Light_32x32.png", UriKind.Relative)
            },
            new(viewModelFactory.CloneFromGitHubViewModel)
            {
                Name = "GitHub",
                ImageUri = new Uri("/Evmeto.RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative)
            },
            new (viewModelFactory.CloneFromGitHubEnterpriseViewModel)
            {
                Name = "GitHub Enterprise",
                ImageUri = new Uri("/Evmeto.RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative)
            }
        };

        // Only the first option's selector is created here; Reset is called on it right after it
        // becomes current.
        Repsository = CloneOptions.First().ViewModel;
        Repsository.Reset();

        // Each option is added to the composite, so its Dispose runs when this view model is
        // disposed.
        _cleanUp = new CompositeDisposable(CloneOptions);
    }

    public IEnumerable<CloneRepositoryOption> CloneOptions { get; }

    public IRepositorySelectorViewModel? Repsository
    {
        get => repository;
        set => this.RaiseAndSetIfChanged(ref repository, value);
    }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveAndClose { get; }

    public ValidationResult ValidationResult
    {
        get => validationResult;
        set => this.RaiseAndSetIfChanged(ref validationResult, value);
    }

    public bool? DialogResult
    {
        get => dialogResult;
        set => this.RaiseAndSetIfChanged(ref dialogResult, value);
    }

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    private async Task OnClone()
    {
        // The null-forgiving access relies on Repsository having been set in the constructor.
        DialogResult = await Repsository!.Clone();
    }
}
