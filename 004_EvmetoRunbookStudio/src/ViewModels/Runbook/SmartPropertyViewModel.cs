using System.Reactive;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using EnsureThat;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Represents a smart property's view in the properties view
    /// </summary>
    public class SmartPropertyViewModel : SmartPropertyViewModelBase
    {
        /// <summary>
        /// Optional properties offer this entry so the user can clear a choice; its empty value is
        /// what gets stored when nothing is picked.
        /// </summary>
        private static readonly SmartOption NoneSelected = new(string.Empty, "(None)");
        private readonly List<SmartOption> _values;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartPropertyViewModel"/> class
        /// displaying a SmartProperty
        /// </summary>
        public SmartPropertyViewModel(ISmartActivityViewModel parent, Parameter property)
            : base(property)
        {
            EnsureArg.IsNotNull(parent, nameof(parent));
            EnsureArg.IsNotNull(property, nameof(property));

            _values = new List<SmartOption>(property.Values);

            parent.TryGetSmartValue(property.Id, out var smartValue);

            if (IsMandatory)
            {
                Value = smartValue;
            }
            else
            {
                // Only non-mandatory properties get the none entry, so a required property cannot
                // be set back to empty from the list.
                _values.Add(NoneSelected);
                Value = string.IsNullOrEmpty(smartValue) ? NoneSelected.Value : smartValue;
            }

            // Skip(1) drops the initial value set above, so opening the view does not write back
            // to the parent or trigger a refresh.
            this.WhenAnyValue(x => x.Value)
                .Skip(1)
                .ThrottleUserInput()
                .Do(x => parent.AssignSmartValue(Id, x?.ToString() ?? string.Empty))
                .Select(_ => Unit.Default)
                .InvokeCommand(parent.Refresh);
        }

        /// <summary>
        /// The possible values to which this property can be set
        /// </summary>
        public IEnumerable<SmartOption> Values => _values;
    }
}
