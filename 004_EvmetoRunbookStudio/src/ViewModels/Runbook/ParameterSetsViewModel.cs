/*
 * Exposes a command activity's parameter sets as view models keyed by set name. It starts with the
 * parent's stored set selected, and writes every later selection back to the parent as a name.
 */
namespace Evmeto.RunbookStudio.ViewModels.Runbook;

using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;

public class ParameterSetsViewModel : GroupViewModel
{
    private readonly IDictionary<string, ParameterSetViewModel> _parameterSets;
    private ParameterSetViewModel _selectedItem;

    public ParameterSetsViewModel(ICommandActivityViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory) 
        : base(messageService, "Parameter Sets")
    {
        ArgumentNullException.ThrowIfNull(parent, nameof(parent));
        ArgumentNullException.ThrowIfNull(viewModelFactory, nameof(viewModelFactory));

        Icon = Glyphs.GearLarge;

        // ToDictionary throws if two parameter sets share a name.
        _parameterSets = parent.ParameterSets.ToDictionary(x => x.Name, x => viewModelFactory.ParameterSetViewModel(parent.Name, x));

        var selectedSet = parent.ParameterSet;
        // A stored name that matches no known set leaves SelectedItem null.
        if (selectedSet.IsNotNullOrEmpty() && _parameterSets.TryGetValue(selectedSet, out ParameterSetViewModel selectedSetViewModel))
        {
            SelectedItem = selectedSetViewModel;
        }
        
        // Skip(1) drops the value present at subscription, so building the view model does not
        // write back to the parent. Clearing the selection stores an empty string.
        this.WhenAnyValue(x => x.SelectedItem)
            .Skip(1)
            .Subscribe(x => parent.ParameterSet = x?.Model.Name ?? string.Empty);
    }

    public IEnumerable<ParameterSetViewModel> ParameterSets => _parameterSets.Values;

    public ParameterSetViewModel SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }
}
