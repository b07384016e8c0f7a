/*
 * One filter row in the editor. A filter is picked from Filters and a relation from Operations,
 * where each entry pairs a Relations value with a display string. A data source type is also
 * chosen, and it may be left unset.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface ISmartFilterViewModel : IDisposable
{
    IDataSourceViewModel DataSourceDesigner { get; }
    ReadOnlyObservableCollection<DataSourceType> DataSources { get; }
    DataSourceType? DataSourceType { get; set; }
    ReactiveCommand<Unit, Unit> Delete { get; }
    string Description { get; }
    ReadOnlyObservableCollection<SmartFilter> Filters { get; }
    bool IsExpanded { get; set; }
    string Name { get; }
    ReadOnlyObservableCollection<KeyValuePair<Relations, string>> Operations { get; }
    SmartFilter SelectedFilter { get; set; }
    Relations SelectedOperation { get; set; }
    FilterValue Value { get; }
}
