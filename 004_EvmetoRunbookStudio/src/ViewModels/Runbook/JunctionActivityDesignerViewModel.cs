using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class JunctionActivityDesignerViewModel : GroupViewModel, IHasValidationResult
{
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
    private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;

    public JunctionActivityDesignerViewModel(IActivityViewModel activity, IMessageService messageService)
        : base(messageService, "Properties")
    {
        Ensure.Any.IsNotNull(activity);

        Icon = Glyphs.PropertiesLarge;
        Description = activity.Description;
        Label = activity.Label;
        Name = activity.Name;
        StrokeColor = activity.StrokeColor;

        var validationFailures = new SourceList<ValidationFailure>().DisposeWith(_cleanUp);
        // Failures are transformed on the main thread scheduler because _errors is bound to the
        // UI.
        validationFailures
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(x => new ValidationFailureViewModel(x))
            .Bind(out _errors)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // These bindings push designer edits straight to the activity; their subscriptions are not
        // added to _cleanUp.
        this.WhenAnyValue(x => x.Label).BindTo(activity, x => x.Label);
        this.WhenAnyValue(x => x.Description).BindTo(activity, x => x.Description);
        this.WhenAnyValue(x => x.StrokeColor).BindTo(activity, x => x.StrokeColor);

        // StartWith gives ValidationResult an empty result at once, so the Errors binding below
        // never sees a null result before the first throttled value arrives.
        activity.WhenAnyValue(x => x.ValidationResult)
            .ThrottleUserInput()
            .StartWith(new ValidationResult())
            .ToProperty(this, x => x.ValidationResult, out _validationResult, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.ValidationResult.Errors)
            .Subscribe(errors =>
            {
                // The list is replaced in one edit, clearing then adding, so the bound collection
                // gets a single change set per validation result and never keeps stale failures.
                validationFailures.Edit(updater =>
                {
                    updater.Clear();
                    updater.AddRange(errors);
                });
            });
    }

    /// <summary>
    /// Gets and sets the description.
    /// </summary>
    public string Description
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Gets and sets the friendly name which identifies the activity in the designer.
    /// </summary>
    public string Label
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Gets the name of the activity.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets and sets the color with which the borders of the activity should be drawn.
    /// </summary>
    public Color? StrokeColor
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///  Gets any validation failures for this activity.
    /// </summary>
    public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

    /// <summary>
    /// Gets the validation result of the activity.
    /// </summary>
    public ValidationResult ValidationResult => _validationResult.Value;

    protected override void Dispose(bool disposing)
    {
        // All subscriptions and the failure list are released regardless of the disposing flag.
        _cleanUp.Dispose();

        base.Dispose(disposing);
    }
}
