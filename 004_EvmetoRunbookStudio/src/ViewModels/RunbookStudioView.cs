/*
 * Validates a view model as the user edits it. Reflection collects the public settable properties
 * declared on Evmeto types, leaving out any marked NotValidated. A change to one of those
 * properties enables it for validation. After 100 ms without further changes, ValidateAsync runs
 * on the main-thread scheduler. Its result is narrowed to the enabled properties and stored in
 * ValidationResult, so errors show only for fields the user has touched until
 * ValidateAllProperties is called.
 */
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class RunbookStudioView :
    ViewModelBase,
    IHasValidationResult
    {
        /// <summary>
        /// One shared empty result stands for "no errors" in the seed value, the reset and the
        /// default ValidateAsync.
        /// </summary>
        protected static readonly ValidationResult NoErrors = new();

        private readonly Dictionary<string, PropertyInfo> _validatedProperties;
        /// <summary>
        /// Holds the names of properties that have changed since the last reset; only their errors
        /// survive filtering.
        /// </summary>
        private readonly Dictionary<string, bool> _enabledProperties = new();
        private readonly IDisposable _cleanup;
#pragma warning disable IDE0032 // Use auto property
        private ValidationResult _validationResult = new();
#pragma warning restore IDE0032 // Use auto property

        [NotValidated]
        public ValidationResult ValidationResult
        {
            // If a null was assigned, the getter replaces it with an empty result, so readers
            // always get an object.
            get => _validationResult ?? (_validationResult = new());
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        protected RunbookStudioView(IMessageService messageService)
            : base(messageService)
        {
            _validatedProperties = GetValidatedProperties(GetType()).ToDictionary(x => x.Name, x => x);

            // Each change to a tracked property enables it at once. The throttle then merges a
            // burst of changes, for example three edits within 100 ms, into a single validation.
            // StartWith seeds ValidationResult with no errors, and the subscription is kept so
            // Dispose can end it.
            _cleanup = this
                .Changed
                .Select(x => x.PropertyName ?? string.Empty)
                .Where(x => _validatedProperties.ContainsKey(x))
                .Do(x => _enabledProperties[x] = true)
                .Throttle(
                TimeSpan.FromMilliseconds(100),
                RxSchedulers.MainThreadScheduler)
                .SelectMany(async _ => await ValidateEnabledPropertiesAsync())
                .StartWith(NoErrors)
                .BindTo(this, x => x.ValidationResult);
        }

        /// <summary>
        /// This only marks the properties; validation does not run until the next change or until
        /// ValidateAllProperties.
        /// </summary>
        public void EnableAllProperties()
        {
            foreach (KeyValuePair<string, PropertyInfo> pair in _validatedProperties)
            {
                _enabledProperties[pair.Key] = true;
            }
        }

        public void ResetValidation()
        {
            _enabledProperties.Clear();
            // Clearing the enabled set means later edits start from an empty error list again.
            ValidationResult = NoErrors;
        }

        public async Task<ValidationResult> ValidateAllProperties()
        {
            EnableAllProperties();
            ValidationResult validationResult = await ValidateAsync();
            // The full result is stored without filtering, so every property's errors show, not
            // only the touched ones.
            return ValidationResult = validationResult;
        }

        protected override void Dispose(bool disposing)
        {
            // Ending the subscription stops further validation runs; the disposing flag is not
            // checked.
            _cleanup.Dispose();
        }

        protected void IsDisposing(bool isDisposing)
        {
            if (isDisposing)
            {
                _cleanup.Dispose();
            }
        }

        /// <summary>
        /// Override this to supply real validation; the default reports no errors.
        /// </summary>
        protected virtual Task<ValidationResult> ValidateAsync()
        {
            return Task.FromResult(NoErrors);
        }

        private static IEnumerable<PropertyInfo> GetValidatedProperties(Type type)
        {
            Ensure.That(type, nameof(type)).IsNotNull();

            // Walks up the hierarchy only while types stay in namespaces starting with "Evmeto",
            // so properties of ReactiveUI or framework base classes are never validated.
            while (type.Namespace?.StartsWith("Evmeto", StringComparison.Ordinal) ?? false)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

                foreach (PropertyInfo info in type.GetProperties(flags))
                {
                    // GetSetMethod() with no arguments returns only a public setter, so read-only
                    // properties and those with non-public setters are skipped.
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

                // For example, for a subclass in an Evmeto namespace the walk covers the subclass,
                // then RunbookStudioView, then ViewModelBase, and stops at ReactiveObject, which
                // is in ReactiveUI.
                type = type.BaseType;
            }
        }

        private async Task<ValidationResult> ValidateEnabledPropertiesAsync()
        {
            ValidationResult validationResult = await ValidateAsync();

            // The full result from ValidateAsync is narrowed by ForProperties to the currently
            // enabled names.
            return ValidationResult = validationResult.ForProperties(_enabledProperties.Keys);
        }
    }
}
