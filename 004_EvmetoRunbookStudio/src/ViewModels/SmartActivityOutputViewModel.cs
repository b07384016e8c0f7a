/*
 * Lets a user pick one output from a list sorted by display name, and exposes the pick as an
 * optional name and type pair. The constructor preselects the output whose name matches the given
 * path, and later selections update Result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public class SmartActivityOutputViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
    {
        private readonly List<SmartOutput> _properties;
        private SmartOutput _selectedProperty;
        private Optional<OutputPathInfo> _result = Optional.None<OutputPathInfo>();

        public SmartActivityOutputViewModel(IEnumerable<SmartOutput> outputs, string path)
        {
            _properties = new List<SmartOutput>(outputs.OrderBy(x => x.DisplayName));
            // With no match, SelectedProperty stays null, so nothing is preselected.
            SelectedProperty = _properties.FirstOrDefault(x => x.DisplayName.EqualsIgnoreCase(path));

            // Skip(1) ignores the preselection, so Result stays None until the selection changes.
            // Clearing the selection sets it back to None.
            this.WhenAnyValue(x => x.SelectedProperty)
                .Skip(1)
                .Select(property => property == null
                    ? Optional.None<OutputPathInfo>()
                    : Optional.Some(new OutputPathInfo(property.DisplayName, property.TypeName)))
                .BindTo(this, x => x.Result);
        }

        public IEnumerable<SmartOutput> Properties => _properties;

        public SmartOutput SelectedProperty
        {
            get => _selectedProperty;
            set => this.RaiseAndSetIfChanged(ref _selectedProperty, value);
        }

        public Optional<OutputPathInfo> Result
        {
            get => _result;
            set => this.RaiseAndSetIfChanged(ref _result, value);
        }
    }
}
