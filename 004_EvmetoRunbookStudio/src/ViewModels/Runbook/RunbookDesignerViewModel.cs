/*
 * Backs the runbook properties panel: name and description edits flow to the runbook view model
 * after a 250 ms pause, and the runbook's validation result flows back as an IsValid flag and a
 * list of failure view models. Validation failures are held in a DynamicData source list that is
 * cleared and refilled for each new error set. That list is then projected on the main thread into
 * a read-only collection for binding. Subscriptions added to the cleanup bag end when the view
 * model is disposed.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

using System.Reactive.Concurrency;

public sealed class RunbookDesignerViewModel : GroupViewModel, IHasValidationResult
{
    private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
    private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
    private readonly ObservableAsPropertyHelper<bool> _isValid;
    private string _description;
    private string _runbookName;
    private readonly SourceList<ValidationFailure> _validationFailures = new();
    private readonly CompositeDisposable _cleanUp = new();

    public RunbookDesignerViewModel(IRunbookViewModel runbook,
                                    IMessageService messageService)
        : base(messageService, "Properties")
    {
        Runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));

        Icon = Glyphs.PropertiesLarge;
        RunbookName = runbook.RunbookName;
        Description = runbook.Description;
        RunbookType = runbook.RunbookType;

        // Bind fills _errors, so this pipeline must be set up before ValidationFailures is read.
        // Observing on the main thread keeps collection changes on the UI thread.
        _validationFailures
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(x => new ValidationFailureViewModel(x))
            .Bind(out _errors)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // The throttle waits for 250 ms without typing before writing to the runbook; the initial
        // value is also pushed once that delay passes.
        this.WhenAnyValue(x => x.RunbookName)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .BindTo(runbook, x => x.RunbookName);

        this.WhenAnyValue(x => x.Description)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .BindTo(runbook, x => x.Description);

        // StartWith supplies an empty result, which has no errors and so is valid, giving IsValid
        // and the error list a value before the runbook reports one. Each result is passed through
        // WithState with the runbook model.
        _validationResult = this.WhenAnyValue(x => x.Runbook.ValidationResult)
                                .StartWith(new ValidationResult())
                                .Select(x => x.WithState(runbook.Runbook))
                                .ToProperty(this, nameof(ValidationResult), scheduler: RxSchedulers.MainThreadScheduler)
                                .DisposeWith(_cleanUp);

        _isValid = this.WhenAnyValue(x => x.ValidationResult)
                       .Select(x => x.IsValid)
                       .ToProperty(this, x => x.IsValid, scheduler: RxSchedulers.MainThreadScheduler)
                       .DisposeWith(_cleanUp);

        // Errors arrive after 100 ms of quiet on Rx's default scheduler; the source-list pipeline
        // above moves the resulting changes to the main thread.
        this.WhenAnyValue(x => x.ValidationResult.Errors)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .Subscribe(errors =>
            {
                // Clear and AddRange inside one Edit form a single change set, so bound views see
                // one update per result.
                this._validationFailures.Edit(updater =>
                {
                    updater.Clear();
                    updater.AddRange(errors);

                });
            });
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public bool IsValid => _isValid.Value;

    public IRunbookViewModel Runbook { get; }

    public string RunbookName
    {
        get => _runbookName;
        set => this.RaiseAndSetIfChanged(ref _runbookName, value);
    }

    public AutomationRunbookType RunbookType { get; }

    public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;
    
    /// <summary>
    /// Falls back to an empty result while the helper has no value.
    /// </summary>
    public ValidationResult ValidationResult => _validationResult.Value ?? new();


    protected override void Dispose(bool disposing)
    {
        // Ends the failure-list projection and both property helpers before the base cleanup runs.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }
}
