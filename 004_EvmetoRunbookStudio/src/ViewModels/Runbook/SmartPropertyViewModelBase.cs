/*
 * Holds the state shared by smart property view models: Id, label, description and the mandatory
 * flag are copied once from a Parameter at construction, and Value is the one field that changes
 * and raises notifications.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using EnsureThat;
using System;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class SmartPropertyViewModelBase : ReactiveObject, ISmartPropertyViewModel
    {
        private object _value;

        protected SmartPropertyViewModelBase(Parameter property)
        {
            // Fails before any Parameter member is read, so a null property never reaches the
            // assignments below.
            ArgumentNullException.ThrowIfNull(property, nameof(property));

            Id = property.Id;
            Label = property.DisplayName;
            IsMandatory = property.IsRequired;
            Description = property.Description;
        }

        public string Id { get; }

        public string Description { get; }

        public bool IsMandatory { get; }

        public string Label { get; }

        public object? Value
        {
            get => _value;
            // Assigning an equal value raises no notification, so observers such as
            // SmartPropertyViewModel react only to real edits.
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }
    }
}
