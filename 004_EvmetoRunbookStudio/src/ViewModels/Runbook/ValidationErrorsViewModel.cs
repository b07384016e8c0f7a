/*
 * Backs a dialog that lists a runbook's validation failures, with error and warning counts, two
 * toggles that hide either kind, and a Continue command. Failures are copied into a SourceList
 * once. The list is filtered by a predicate that is rebuilt whenever ShowWarnings or ShowErrors
 * changes, and the result is bound into Issues on the main-thread scheduler. Continue sets
 * DialogResult to true and is enabled only when there are no errors.
 */
using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using EnsureThat;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using System;
using System.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Viewmodel for the validation errors dialog
    /// </summary>
    public sealed class ValidationErrorsViewModel : DialogWindowBase, IDialogViewModel
    {
        private readonly ReadOnlyObservableCollection<ValidationFailure> _failures;
        private readonly CompositeDisposable _cleanUp = new();
        private bool _showErrors;
        private bool _showWarnings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationErrorsViewModel"/> class.
        /// </summary>
        public ValidationErrorsViewModel(
            string runbookName,
            ValidationResult validationResult,
            IMessageService messageService) : base(messageService)
        {
            RunbookName = Ensure.String.IsNotNullOrEmpty(runbookName, nameof(runbookName));
            Ensure.Any.IsNotNull(validationResult, nameof(validationResult));

            // A failure that is neither an error nor a warning is counted in neither total and
            // never passes the filter below.
            ErrorCount = validationResult.Errors.Count(x => x.IsError());
            WarningCount = validationResult.Errors.Count(x => x.IsWarning());
            // Both flags start true, so the first predicate shows every error and warning.
            ShowErrors = true;
            ShowWarnings = true;

            var filterChanged = this
                .WhenAnyValue(x => x.ShowWarnings, x => x.ShowErrors, BuildValidationFailureFilter);

            var validationFailureSourceList = new SourceList<ValidationFailure>();
            validationFailureSourceList.AddRange(validationResult.Errors);

            // CalculateDiff re-evaluates items when the predicate changes and adds or removes only
            // those whose result flipped. ObserveOn makes Issues change on the UI thread.
            validationFailureSourceList
                .Connect()
                .Filter(filterChanged, ListFilterPolicy.CalculateDiff)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _failures)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // ErrorCount has no setter, so this is decided once. For example, 0 errors and 3
            // warnings enable Continue, while 1 error disables it for the life of the dialog.
            var canContinue = this.WhenAnyValue(x => x.ErrorCount).Select(x => x == 0);
            Continue = ReactiveCommand.Create(() => { DialogResult = true; }, canContinue);
        }

        public ReactiveCommand<Unit, Unit> Continue { get; }

        public int ErrorCount { get; }

        public ReadOnlyObservableCollection<ValidationFailure> Issues => _failures;

        public string RunbookName { get; }

        public bool ShowErrors
        {
            get => _showErrors;
            set => this.RaiseAndSetIfChanged(ref _showErrors, value);
        }

        public bool ShowWarnings
        {
            get => _showWarnings;
            set => this.RaiseAndSetIfChanged(ref _showWarnings, value);
        }

        public int WarningCount { get; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the predicate reads (warning and ShowWarnings) or
        /// (error and ShowErrors). With ShowErrors false and ShowWarnings true, only warnings
        /// remain.
        /// </summary>
        private static Func<ValidationFailure, bool> BuildValidationFailureFilter(bool showWarnings, bool showErrors) => validationFailure => validationFailure.IsWarning() && showWarnings || validationFailure.IsError() && showErrors;
    }

    /// <summary>
    /// Snapshot of one failure's message and severity, copied at construction.
    /// </summary>
    public class ValidationFailureViewModel : ReactiveObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationFailureViewModel"/> class.
        /// </summary>
        public ValidationFailureViewModel(ValidationFailure validationFailure)
        {
            EnsureThat.Ensure.Any.IsNotNull(validationFailure, nameof(validationFailure));

            ErrorMessage = validationFailure.ErrorMessage;
            Severity = validationFailure.Severity;
        }

        public string ErrorMessage { get; }

        public Severity Severity { get; }
    }
}
