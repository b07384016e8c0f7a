/*
 * Backs the editor for a discovered smart activity: the constructor loads the model's design
 * parameters, filters and outputs into keyed DynamicData caches, loads its filter values into a
 * list, and exposes read-only views of all four. Changing ConnectionName writes the id back to the
 * model and, when this activity is the runbook's active element, invokes Refresh. DoRefresh then
 * fetches a new design from the discovery service, and UpdateActivity rebuilds the caches and
 * drops values the new design no longer has. Edits to smart values and filter conditions go to
 * both the local collections and the model, and are flagged through MarkChanged.
 */
using FluentResults;
using FluentValidation.Results;

using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.ComponentModel;
using System.Windows;

using DynamicData;

using EnsureThat;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;
public sealed class SmartActivityViewModel : ParameterizedActivityViewModelBase, ISmartActivityViewModel
{
    /// <summary>
    /// Resolved on first read of ConnectionType, and throws if discovery has no connection type for
    /// the module.
    /// </summary>
    private readonly Lazy<SmartConnectionType> _connectionType;
    private readonly SourceCache<Parameter, string> _parameters;
    private readonly SourceCache<SmartFilter, string> _filters;
    private readonly SourceList<FilterValue> _filterValues;
    private readonly SourceCache<SmartOutput, string> _outputs;
    /// <summary>
    /// Expansion state per filter value, keyed by the value's position in _filterValues rather than
    /// by the value itself.
    /// </summary>
    private readonly Dictionary<int, bool> _expandedFilters = [];
    private readonly IDialogService _dialogService;
    private readonly IDiscoveryService _discoveryService;
    private readonly CompositeDisposable _cleanUp;
    private readonly IViewModelFactory _viewModelFactory;

    /// <summary>
    /// Id of the last smart value set through AssignSmartValue; it is passed to the design call on
    /// refresh and cleared afterwards.
    /// </summary>
    public string ChangedParameterName
    {
        get;
        private set;
    } = string.Empty;

    public SmartActivityViewModel(
        IGraphicalRunbookViewModel runbook,
        SmartActivity activity,
        IDialogService dialogService,
        IDiscoveryService discoveryService,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(runbook, activity, messageService)
    {
        _ = Ensure.Any.IsNotNull(runbook, nameof(runbook));
        _ = Ensure.Any.IsNotNull(activity, nameof(activity));

        _discoveryService = EnsureArg.IsNotNull(discoveryService, nameof(discoveryService));
        _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // Caches are keyed by Id, so duplicate ids in the design keep only the last entry added.
        _parameters = new(x => x.Id);
        _parameters.AddOrUpdate(Model.Design.Parameters);
        _filters = new(x => x.Id);
        _filters.AddOrUpdate(Model.Design.Filters);
        _filterValues = new();
        _filterValues.AddRange(Model.Filters);
        _outputs = new(x => x.Id);
        _outputs.AddOrUpdate(Model.Design.Outputs);

        // Consumers get observable views and cannot edit the underlying sources.
        Outputs = _outputs.AsObservableCache();
        Parameters = _parameters.AsObservableCache();
        Filters = _filters.AsObservableCache();
        FilterValues = _filterValues.AsObservableList();

        Icon = runbook.GetIconUrl(this);
        IconToolTip = activity.ActivityType.ModuleName;

        using (SuppressChangeNotifications())
        {
            // The lazy captures only the module name here; the lookup runs on the first access to
            // ConnectionType.
            string moduleName = Model.ActivityType.ModuleName;
            _connectionType = new(() =>
                discoveryService.Modules.GetSmartConnectionType(moduleName)
                ?? throw ExceptionFactory.ConnectionTypeNotFoundException(moduleName));

            ConnectionName = Model.ConnectionId;
        }

        Reset = ReactiveCommand.Create(OnReset);

        // WhenAnyValue emits the current value on subscription, which Skip(1) drops. Later
        // changes, such as OnReset clearing the name, are stored in the model even when this
        // activity is inactive, but Refresh runs only while it is the active element.
        this.WhenAnyValue(x => x.ConnectionName).Skip(1) // Skip the first time loading
            .Do(x => Model.ConnectionId = x)
            .Where(_ => Runbook.ActiveElement == this)
            .Select(_ => Unit.Default)
            .InvokeCommand(Refresh);

        // Disposes the parameter, filter and filter-value sources along with the view model.
        _cleanUp = new(_parameters, _filters, _filterValues);
    }

    public string ConnectionTypeName =>
        Model.ActivityType.ModuleName;
    public override string Name =>
        Model.ActivityType.CommandName;

    public override IRunbookStudioScreen CreateTaskScreen() =>
        _viewModelFactory.CreateTaskViewModel(this);

    public void MarkExpanded(FilterValue filterValue, bool isExpanded)
    {
        _ = Ensure.Any.IsNotNull(filterValue, nameof(filterValue));

        // IndexOf relies on item equality; a value that is not in the list yields -1, and the
        // state is stored under that key.
        int index = _filterValues.Items.IndexOf(filterValue);
        _expandedFilters[index] = isExpanded;
    }

    public bool IsExpanded(FilterValue filterValue)
    {
        _ = Ensure.Any.IsNotNull(filterValue, nameof(filterValue));

        int index = _filterValues.Items.IndexOf(filterValue);
        // A filter that was never marked reports as collapsed.
        return _expandedFilters.TryGetValue(index, out bool result) && result;
    }

    public override async Task<Unit> DoRefresh()
    {
        // The new design replaces the model's design, and ChangedParameterName is reset so the
        // next design call starts without one. UpdateActivity then resyncs the caches with the new
        // design.
        using (ActivateBusyOverlay($"Discovering {Name}"))
        {
            Model.Design = await GetSmartDesignAsync();
            ChangedParameterName = string.Empty;
            UpdateActivity();

            return Unit.Default;
        }
    }

    public void AddFilterCondition()
    {
        // Select the first filter as a default
        SmartFilter? adding = Filters.Items.OrderBy(x => x.DisplayName).FirstOrDefault();

        // If the design has no filters, there is nothing to add.
        if (adding is null)
        {
            return;
        }

        // A new condition starts with the filter's default relation and a NullDataSource, so no
        // value is bound yet.
        Relations relation = adding.Relations.GetDefault();
        FilterValue filterValue = new(adding.Id, relation, new NullDataSource());
        _filterValues.Add(filterValue);
        Model.Filters.Add(filterValue);
        MarkChanged(true);
    }

    public void AssignSmartValue(string id, string value)
    {
        // A value equal (ordinal) to the stored non-empty value changes nothing and flags nothing.
        // For example, assigning "a" when "a" is stored returns here, but assigning "" when
        // nothing is stored still goes on to remove the key and flag a change.
        if (TryGetSmartValue(id, out string? currentValue) && value.Equals(currentValue, StringComparison.Ordinal))
        {
            return;
        }

        // An empty value removes the key instead of storing an empty string.
        if (string.IsNullOrEmpty(value))
        {
            _ = Model.SmartValues.Remove(id);
        }
        else
        {
            Model.SmartValues[id] = value;
        }

        // Recorded so the next design call knows which parameter changed.
        ChangedParameterName = id;
        MarkChanged(true);
    }

    public string ConnectionName
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public SmartConnectionType ConnectionType =>
        _connectionType.Value;

    /// <summary>
    /// Returns false and leaves both collections untouched when the user declines; otherwise
    /// removes the value from the view list and from the model.
    /// </summary>
    public bool DeleteFilter(FilterValue filterValue)
    {
        if (ShowYesOrNo(CommonStrings.ConfirmDeleteFilterCondition) == MessageBoxResult.No)
        {
            return false;
        }

        _ = _filterValues.Remove(filterValue);
        _ = Model.Filters.Remove(filterValue);
        MarkChanged(true);
        return true;
    }
    /// <summary>
    /// Empties the view list and the model's filters together so the two stay in step.
    /// </summary>
    public void DeleteAllFilters()
    {
        _filterValues.Clear();
        Model.Filters.Clear();
    }

    public override void RunbookParameterNameChanged(string oldName, string newName)
    {
        base.RunbookParameterNameChanged(oldName, newName);

        // Only filters bound to a runbook parameter with the old name (current-culture comparison)
        // are rebound to the new name.
        foreach (FilterValue filterValue in FilterValues.Items)
        {
            if (filterValue.DataSource is RunbookParameterDataSource parameter
                && parameter.ParameterName.Equals(oldName, StringComparison.CurrentCulture))
            {
                parameter.ParameterName = newName;
            }
        }
    }

    public override void ActivityNameChanged(string oldName, string newName)
    {
        base.ActivityNameChanged(oldName, newName);

        foreach (FilterValue filterValue in FilterValues.Items)
        {
            // A null activity name on either side compares as empty, so a null old name matches
            // outputs that have no activity name, and a null new name is stored as empty.
            if (filterValue.DataSource is ActivityOutputDataSource outputDataSource
                && (outputDataSource.ActivityName ?? string.Empty).Equals(oldName ?? string.Empty, StringComparison.CurrentCulture))
            {
                outputDataSource.ActivityName = newName ?? string.Empty;
            }
        }
    }

    public IObservableCache<SmartFilter, string> Filters
    {
        get;
    }

    public IObservableList<FilterValue> FilterValues
    {
        get;
    }

    public new SmartActivity Model
    {
        get => (SmartActivity)base.Model;
    }
    public ReactiveCommand<Unit, Unit> Reset
    {
        get;
    }

    public IObservableCache<SmartOutput, string> Outputs
    {
        get;
    }

    /// <summary>
    /// True only for a present, non-empty value, so an empty stored string counts as unset.
    /// </summary>
    public bool TryGetSmartValue(string id, out string? value) =>
        Model.SmartValues.TryGetValue(id, out value) && !string.IsNullOrEmpty(value);

    /// <summary>
    /// Asks discovery for the design using the last changed parameter, and adds the command's
    /// output types when the design lists no outputs or output types. A missing connection opens
    /// the resolve dialog and retries recursively if the user confirms. Other studio errors are
    /// shown, and the current design (or an empty one) is returned.
    /// </summary>
    private async Task<SmartDesign> GetSmartDesignAsync()
    {
        try
        {
            SmartDesign design = await _discoveryService.DesignSmartActivityAsync(Model, ChangedParameterName);

            if (design.Outputs.Count != 0 || design.OutputTypes.Count != 0)
            {
                return design;
            }

            PowerShellCommand command = await _discoveryService.GetCommandAsync(Model.ActivityType.ModuleName, Model.ActivityType.CommandName);
            design.OutputTypes.Add(command.OutputTypes);
            return design;
        }
        catch (SmartConnectionNotFoundException)
        {
            if (_dialogService.ShowResolveSmartConnectionDialog(this) == true)
            {
                return await GetSmartDesignAsync();
            }
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message, null);
        }

        return Model.Design ?? new SmartDesign();
    }

    public override void AddToFavorites()
    {
        _discoveryService.Favorites.Add(Model.ActivityType.ModuleName, Model.ActivityType.CommandName);
    }

    public override LinkType GetDefaultLinkType()
    {
        // An activity that produces nothing defaults to a sequence link; any output or output type
        // makes pipeline the default.
        return Model.Design.Outputs.Count == 0 && Model.Design.OutputTypes.Count == 0
            ? LinkType.Sequence
            : LinkType.Pipeline;
    }

    protected override void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _cleanUp.Dispose();
        }
        base.Dispose(isDisposing);
    }

    private void OnReset()
    {
        // Clearing the connection name fires the ConnectionName subscription, which stores the
        // empty id in the model and refreshes if the activity is active.
        if (_dialogService.ShowYesOrNo("Are you sure you want to reset the activity?") == MessageBoxResult.Yes)
        {
            ConnectionName = string.Empty;
        }
    }
    /// <summary>
    /// Rebuilds each cache from Model.Design after a refresh.
    /// </summary>
    private void UpdateActivity()
    {
        _parameters.Edit(cache =>
        {
            List<Parameter> design = Model.Design.Parameters;
            cache.Clear();
            cache.AddOrUpdate(design);
            // Smart values are wiped, and only cascading parameters get their default seeded back
            // as text.
            Model.SmartValues.Clear();

            foreach (Parameter parameter in design.Where(x => x.IsCascading))
            {
                Model.SmartValues[parameter.Id] = parameter.DefaultValue?.ToString();
            }

            // Remove any orphaned values from the schema
            int removed = Model.Parameters.RemoveAll(value => cache.Lookup(value.Key) is not { HasValue: true });
            // A change is flagged only when a stored parameter value was actually dropped.
            if (removed != 0)
            {
                MarkChanged(true);
            }
        });

        _filters.Edit(cache =>
        {
            cache.Clear();
            cache.AddOrUpdate(Model.Design.Filters);
        });

        _filterValues.Edit(list =>
        {
            // Filter values whose filter id is gone from the new design are gathered first, then
            // removed from both the list and the model.
            List<FilterValue> removing = [.. list.Where(x => !this._filters.Lookup(x.Id).HasValue)];
            if (removing.Count == 0)
            {
                return;
            }

            list.Remove(removing);
            Model.Filters.Remove(removing);

            if (removing.Count != 0)
            {
                MarkChanged(true);
            }
        });

        _outputs.Edit(cache =>
        {
            // Outputs are replaced wholesale by the design's outputs.
            cache.Clear();
            cache.AddOrUpdate(Model.Design.Outputs);
        });
    }
}
