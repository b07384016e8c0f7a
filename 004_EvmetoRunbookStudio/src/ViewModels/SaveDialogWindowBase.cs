/*
 * Base for save dialogs that validate as the user edits and save on command. Tracked property
 * names map, without regard to case, to a flag that turns true once the property changes or a save
 * is attempted. After 250 ms without further changes, DoValidate runs and its result, narrowed to
 * flagged names, is bound to ValidationResult. SaveAndClose is enabled while that result is valid.
 * When it runs, it flags every property, validates again and, if valid, calls DoSave under a busy
 * cursor. DialogResult is then set from the Result property, which subclasses fill in during
 * DoSave.
 */
using EnsureThat;
using FluentResults;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Exceptions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class SaveDialogWindowBase :
    ViewModelBase,
    ISaveDialogViewModel, IHasValidationResult
    {
        /// <summary>
        /// This empty result counts as valid, so SaveAndClose starts out enabled.
        /// </summary>
        private static readonly ValidationResult NoErrors = new();

        private bool? _dialogResult;
        private ValidationResult _validationResult = new();
        /// <summary>
        /// The key is a validated property name and the value tells whether its errors may be shown
        /// yet. The comparer makes "name" and "Name" share one entry.
        /// </summary>
        private readonly Dictionary<string, bool> _validatedProperties;

        /// <summary>
        /// OnSave reads this after DoSave; subclasses set it there to report failure or to add a
        /// SaveCancelled reason.
        /// </summary>
        protected Result Result { get; set; } = Result.Ok();

        protected SaveDialogWindowBase(IMessageService messageService)
            : base(messageService)
        {
            _validatedProperties = GetValidatedProperties(GetType())
                .ToDictionary(
                    x => x.Name,
                    _ => false,
                    StringComparer.OrdinalIgnoreCase);

            // The command is disabled whenever the current ValidationResult is invalid.
            IObservable<bool> canSave = this.WhenAnyValue(x => x.ValidationResult.IsValid);
            SaveAndClose = ReactiveCommand.CreateFromTask(
                OnSave,
                canSave);

            // Exceptions escaping OnSave, other than RunbookStudioException which it catches, are
            // shown as an error message here instead of going to ReactiveUI's default exception
            // handler.
            SaveAndClose
                .ThrownExceptions
                .Subscribe(e => ShowError(e.Message));

            // OnPropertyChanged filters changes and also flags the changed property. The throttle
            // turns rapid typing, for example five keystrokes within 250 ms, into one DoValidate
            // call.
            this.Changed
                .Where(OnPropertyChanged)
                .Throttle(
                    TimeSpan.FromMilliseconds(250),
                    RxSchedulers.MainThreadScheduler)
                .SelectMany(async _ => await OnValidate())
                .StartWith(NoErrors)
                .BindTo(this, x => x.ValidationResult);

            // Skip(1) drops the value that is current when subscribing, so only real changes call
            // OnValidationResultChanged, and they are handled on the main thread.
            this
                .WhenAnyValue(x => x.ValidationResult)
                .Skip(1)
                .WhereNotNull()
                .ObserveOnMainThread()
                .Subscribe(_ => OnValidationResultChanged());
        }

        [NotValidated]
        public ValidationResult ValidationResult
        {
            get => _validationResult;
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        [NotValidated]
        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        [NotValidated]
        public ReactiveCommand<Unit, Unit> SaveAndClose { get; }

        /// <summary>
        /// A name added here starts unflagged; adding a name that is already tracked resets its
        /// flag to false.
        /// </summary>
        protected void AddPropertiesForValidation(params string[] propertyNames)
        {
            Ensure.That(propertyNames, nameof(propertyNames)).IsNotNull();

            foreach (string name in propertyNames)
            {
                _validatedProperties[name] = false;
            }
        }

        protected void AddPropertiesForValidation(IEnumerable<string> propertyNames)
        {
            Ensure.That(propertyNames, nameof(propertyNames)).IsNotNull();

            foreach (string name in propertyNames)
            {
                _validatedProperties[name] = false;
            }
        }

        /// <summary>
        /// The value of the returned task is not read; OnSave checks the Result property instead.
        /// </summary>
        protected virtual Task DoSave()
        {
            return Task.FromResult(Result.Ok());
        }

        protected virtual Task<ValidationResult> DoValidate()
        {
            return Task.FromResult(NoErrors);
        }

        protected virtual void OnValidationResultChanged()
        {
            // no op
        }

        /// <summary>
        /// Names that are not tracked are ignored.
        /// </summary>
        protected void RemovePropertiesForValidation(IEnumerable<string> propertyNames)
        {
            Ensure.That(propertyNames, nameof(propertyNames)).IsNotNull();

            foreach (string name in propertyNames)
            {
                _validatedProperties.Remove(name);
            }
        }

        private static IEnumerable<PropertyInfo> GetValidatedProperties(Type type)
        {
            Ensure.That(type, nameof(type)).IsNotNull();

            while (type.Namespace?.StartsWith("Evmeto", StringComparison.Ordinal) ?? false)
            {
                const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance;
                PropertyInfo[] properties = type.GetProperties(flags);
                // CanWrite alone lets private setters through; the GetSetMethod check below
                // narrows this to public setters.
                foreach (PropertyInfo info in properties.Where(x => x.CanWrite))
                {
                    if (info.GetSetMethod() == null)
                    {
                        continue;
                    }

                    if (info.GetAttribute<NotValidatedAttribute>(false) != null)
                    {
                        continue;
                    }

                    yield return info;
                }

                type = type.BaseType;
            }
        }

        private void MarkTrackedProperties()
        {
            // The keys are copied first so the loop can write into the same dictionary it reads
            // from.
            foreach (string name in _validatedProperties.Keys.ToList())
            {
                _validatedProperties[name] = true;
            }
        }

        private bool OnPropertyChanged(IReactivePropertyChangedEventArgs<IReactiveObject> e)
        {
            string propertyName = e.PropertyName;

            // A change to DialogResult or ValidationResult, for example, is not tracked, returns
            // false and starts no validation.
            if (string.IsNullOrEmpty(propertyName) || !_validatedProperties.ContainsKey(propertyName))
            {
                return false;
            }

            _validatedProperties[propertyName] = true;
            return true;
        }

        private async Task OnSave()
        {
            // Flagging every property makes save-time validation report errors for fields the user
            // never touched.
            MarkTrackedProperties();

            // ConfigureAwait(true) resumes on the UI context, so the property setters and dialogs
            // that follow run there.
            ValidationResult validationResult = await OnValidate().ConfigureAwait(true);

            // A null from validation is treated as no errors.
            ValidationResult = validationResult ?? NoErrors;
            if (!ValidationResult.IsValid)
            {
                return;
            }

            try
            {
                using (ShowBusyCursor())
                {
                    await DoSave().ConfigureAwait(true);

                    // Cancellation is checked first, so a cancelled save leaves DialogResult null
                    // and shows no errors, even if Result has also failed.
                    if (Result.Reasons.Any(r => r is SaveCancelled))
                    {
                        DialogResult = null;
                        return;
                    }

                    // A failed Result sets DialogResult to false and shows its error messages, and
                    // the dialog gets no successful result.
                    DialogResult = Result.IsSuccess;
                    ShowErrorsIfAny(Result);
                }
            }
            catch (RunbookStudioException err)
            {
                // Only RunbookStudioException is handled here; any other exception reaches
                // ThrownExceptions.
                DialogResult = false;
                ShowError(err.Message);
            }
        }

        private async Task<ValidationResult> OnValidate()
        {
            // This query is deferred and is only evaluated by the ToList below, after DoValidate
            // finishes, so flags set while validation runs are counted.
            IEnumerable<string> markedProperties = _validatedProperties
                .Where(x => x.Value)
                .Select(x => x.Key);

            ValidationResult validationResult = await DoValidate()
                .ConfigureAwait(false);

            validationResult = validationResult
                .ForProperties(markedProperties.ToList());
            return validationResult;
        }
    }
}
