/*
 * Presents an activity's editable properties in a panel and keeps them in step with the activity.
 * The constructor copies the activity's current values into local fields, then binds each field
 * back so edits flow to the activity, with Label and Description passed through ThrottleUserInput
 * first. StrokeColor is also bound back from the activity. Validation flows the other way: the
 * activity's ValidationResult becomes a local property, which drives FailureCount and the
 * ValidationFailures collection.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData;
using EnsureThat;
using FluentResults;
using FluentValidation.Results;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;


namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ActivityPropertiesViewModel : GroupViewModel, IHasValidationResult
    {
        private readonly CompositeDisposable _cleanUp = new();
        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        private readonly ObservableAsPropertyHelper<int> _failureCount;
        /// <summary>
        /// Source for the failures of the latest validation result; its contents are replaced in
        /// full whenever the result's Errors change, and it is projected into _errors.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new();
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private string _description;
        private bool _exceptionsToErrors;
        private bool _isCheckpoint;
        private bool _isEnabled;
        private string _label;
        private Color? _strokeColor;

        public ActivityPropertiesViewModel(IActivityViewModel activity, IMessageService messageService)
            : base(messageService, "Properties")
        {
            Activity = Ensure.Any.IsNotNull(activity, nameof(activity));
            Icon = Glyphs.PropertiesLarge;

            Name = activity.Name;
            Label = activity.Label;
            Description = activity.Description;
            IsEnabled = activity.IsEnabled;
            IsCheckpoint = activity.IsCheckpoint;
            ExceptionsToErrors = activity.ExceptionsToErrors;
            IsCheckpointSupported = activity.Runbook.IsCheckpointSupported;
            IsExceptionHandlingSupported = activity.Runbook.IsExceptionHandlingSupported;
            StrokeColor = activity.StrokeColor;

            // Each change set moves to the main thread before it is wrapped in
            // ValidationFailureViewModel and applied to the read-only collection, so a bound view
            // only sees changes on the UI thread.
            _validationFailures.Connect()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Transform(x => new ValidationFailureViewModel(x))
                .Bind(out _errors)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // WhenAnyValue emits the current value on subscription, so each binding below at once
            // writes the value just copied from the activity back to it, before any user edit.
            this.WhenAnyValue(x => x.Label)
                .ThrottleUserInput()
                .BindTo(activity, x => x.Label);

            this.WhenAnyValue(x => x.IsEnabled)
                .BindTo(activity, x => x.IsEnabled);

            this.WhenAnyValue(x => x.IsCheckpoint)
                .BindTo(activity, x => x.IsCheckpoint);

            this.WhenAnyValue(x => x.Description)
                .ThrottleUserInput()
                .BindTo(activity, x => x.Description);

            this.WhenAnyValue(x => x.ExceptionsToErrors)
                .BindTo(activity, x => x.ExceptionsToErrors);

            this.WhenAnyValue(x => x.StrokeColor)
                .BindTo(activity, x => x.StrokeColor);

            // With the binding above, this makes a two-way link; RaiseAndSetIfChanged ignores an
            // equal value, so a color set on either side settles after one round instead of
            // looping.
            this.WhenAnyValue(x => x.Activity.StrokeColor)
                .BindTo(this, x => x.StrokeColor)
                .DisposeWith(_cleanUp);

            // Results are throttled and published on the main thread, so FailureCount and the
            // failure list follow the activity after a pause in input.
            this.WhenAnyValue(x => x.Activity.ValidationResult)
                .ThrottleUserInput()
                .ToProperty(this, x => x.ValidationResult, out _validationResult, scheduler: RxSchedulers.MainThreadScheduler)
                .DisposeWith(_cleanUp);

            _failureCount = this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.Errors.Count)
                .ToProperty(this, x => x.FailureCount)
                .DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x.ValidationResult.Errors)
                .Subscribe(errors => _validationFailures.Edit(updater =>
                {
                    // Clear and AddRange run inside one Edit, so subscribers get a single change
                    // set per new result instead of a removal followed by separate additions.
                    updater.Clear();
                    updater.AddRange(errors);
                }));
        }

        public IActivityViewModel Activity { get; }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool ExceptionsToErrors
        {
            get => _exceptionsToErrors;
            set => this.RaiseAndSetIfChanged(ref _exceptionsToErrors, value);
        }

        public int FailureCount => _failureCount.Value;

        public bool IsCheckpoint
        {
            get => _isCheckpoint;
            set => this.RaiseAndSetIfChanged(ref _isCheckpoint, value);
        }

        public bool IsCheckpointSupported { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public bool IsExceptionHandlingSupported { get; }

        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        public string Name { get; }

        public Color? StrokeColor
        {
            get => _strokeColor;
            set => this.RaiseAndSetIfChanged(ref _strokeColor, value);
        }

        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;

        /// <summary>
        /// A null published result, such as before the first one arrives, becomes an empty
        /// ValidationResult, so Errors can be read without a null check and FailureCount reads 0.
        /// </summary>
        public ValidationResult ValidationResult => _validationResult.Value ?? new ValidationResult();


        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();

            base.Dispose(disposing);
        }
    }
}
