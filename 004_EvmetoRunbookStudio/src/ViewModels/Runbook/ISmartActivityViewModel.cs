/*
 * Adds a named connection, filters and outputs to a parameterized activity. Filter definitions sit
 * in a cache keyed by string, while filter values form an observable list; values can be added,
 * deleted one at a time or all at once, and expanded individually. Smart values are assigned and
 * read back by id, and reading uses the Try pattern with a nullable out value.
 */
#nullable enable
using System.Reactive;
using DynamicData;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ISmartActivityViewModel : IParameterizedActivityViewModel
{
    string? ConnectionName { get; set; }
    SmartConnectionType ConnectionType { get; }
    string ConnectionTypeName { get; }
    /// <summary>
    /// The associated filters.
    /// </summary>
    IObservableCache<SmartFilter, string> Filters { get; }
    IObservableList<FilterValue> FilterValues { get; }
    
    SmartActivity Model { get; }
    
    /// <summary>
    /// The available outputs of the Smart Activity.
    /// </summary>
    IObservableCache<SmartOutput, string> Outputs { get; }
    ReactiveCommand<Unit, Unit> Reset { get; }

    void AddFilterCondition();
    void AssignSmartValue(string id, string value);
    void DeleteAllFilters();
    bool DeleteFilter(FilterValue filterValue);
    public bool IsExpanded(FilterValue filterValue);
    public void MarkExpanded(FilterValue filterValue, bool isExpanded);
    bool TryGetSmartValue(string id, out string? value);
}
