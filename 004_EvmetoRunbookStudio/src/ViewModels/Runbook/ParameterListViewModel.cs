/*
 * Builds the parameter group for a parameterized activity. It turns the parent's non-cascading
 * Parameter models into parameter view models held in a cache. One published stream of that cache
 * feeds two consumers: a filtered, sorted list for display, and a summary that rewrites the header
 * text and the count of unfilled optional parameters. The search text, the optional-parameter
 * toggle and batched changes to IsConfigured each rebuild the filter. The commands act on every
 * cached view model, whether or not it is visible. All subscriptions sit in _cleanUp, which is
 * released on Dispose.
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
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;


/// <summary>  
/// Provides view model for a list of parameters in this activity.  
/// </summary>  
public class ParameterListViewModel : GroupViewModel
{
    private int _optionalParametersCount;
    /// <summary>
    /// Filled on the main thread by the Bind at the end of the filtered and sorted pipeline.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IParameterViewModel> _visibleParameters;
    private readonly IParameterizedActivityViewModel _parent;
    private readonly IViewModelFactory _viewModelFactory;
    private IParameterViewModel _selectedParameterViewModel;
    private string _searchText = string.Empty;
    private bool _showOptionalParameters;
    private readonly CompositeDisposable _cleanUp = new();

    public ParameterListViewModel(IParameterizedActivityViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory) 
        : base(messageService, "Parameters")
    {
        _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        Icon = Glyphs.ParametersLarge;

        // The predicate drops cascading parameters. DisposeMany disposes each view model when it
        // is removed from the cache or when the cache is torn down.
        Parameters = parent.Parameters
            .Connect(x => !x.IsCascading, true)
            .Transform(CreateParameterViewModel)
            .DisposeMany()
            .AsObservableCache()
            .DisposeWith(_cleanUp);

        // Publish shares one subscription to the cache among the three pipelines below. Nothing
        // flows until Connect is called at the end of the constructor.
        var sharedParameters = Parameters
            .Connect()
            .Publish();

        // We need to filter on IsConfigured as well
        var refreshSourceData = sharedParameters
            .AutoRefresh(x => x.IsConfigured)
            .Batch(TimeSpan.FromMilliseconds(500), RxSchedulers.MainThreadScheduler)
            .Select(_ => Unit.Default);

        // CombineLatest emits no predicate until refreshSourceData has produced its first 500 ms
        // batch of parameter changes. Until then, no predicate has been supplied to Filter.
        var filter = this.WhenAnyValue(x => x.SearchText, x => x.ShowOptionalParameters, (_, _) => Unit.Default)
            .CombineLatest(refreshSourceData, (_, _) => BuildFilter());

        // The descending sort on IsRequired puts required parameters first, and each block is then
        // sorted by name. For example, required "Path" comes before optional "Credential".
        sharedParameters
            .Filter(filter)
            .Sort(
                SortExpressionComparer<IParameterViewModel>.Descending(x => x.IsRequired)
                    .ThenByAscending(x => x.DisplayName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _visibleParameters)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Unlike the filter, this path is not batched, so the header summary is recomputed on
        // every IsConfigured change.
        sharedParameters
            .AutoRefresh(x => x.IsConfigured)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => ParametersChanged())
            .DisposeWith(_cleanUp);

        CollapseAll = ReactiveCommand.Create(OnCollapseAll);
        ExpandAll = ReactiveCommand.Create(OnExpandAll);
        ClearAllParameters = ReactiveCommand.Create(OnClearAllParameters);
        ClearAllOptionalParameters = ReactiveCommand.Create(OnClearAllOptionalParameters);
        ClearSearchText = ReactiveCommand.Create(() => { SearchText = string.Empty; });
        // The published stream is connected only after all three subscriptions are attached, so
        // each of them receives the initial set of parameters.
        sharedParameters.Connect().DisposeWith(_cleanUp);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Gets a command to clear all optional parameters.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ClearAllOptionalParameters { get; }

    /// <summary>  
    /// Gets a command to clear all parameters.
    /// </summary>  
    public ReactiveCommand<Unit, Unit> ClearAllParameters { get; }

    /// <summary>
    /// Gets a command to clear the search box.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ClearSearchText { get; }

    /// <summary>
    /// Gets a command to collapse all parameters.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CollapseAll { get; }

    /// <summary>  
    /// Gets a command to expand all parameters.  
    /// </summary>  
    public ReactiveCommand<Unit, Unit> ExpandAll { get; }

    /// <summary>
    /// Count of the remaining optional parameters that haven't been populated.
    /// </summary>
    public int OptionalParametersCount
    {
        get => _optionalParametersCount;
        set => this.RaiseAndSetIfChanged(ref _optionalParametersCount, value);
    }

    /// <summary>
    /// Gets the list view models.  
    /// </summary>  
    public IObservableCache<IParameterViewModel, string> Parameters { get; }

    /// <summary>
    /// Gets or sets the text to search in the list.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    public IParameterViewModel SelectedParameter
    {
        get => _selectedParameterViewModel;
        set => this.RaiseAndSetIfChanged(ref _selectedParameterViewModel, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show parameters which are not populated.
    /// </summary>
    public bool ShowOptionalParameters
    {
        get => _showOptionalParameters;
        set => this.RaiseAndSetIfChanged(ref _showOptionalParameters, value);
    }

    /// <summary>  
    /// Gets the list of parameters.  
    /// </summary>  
    public ReadOnlyObservableCollection<IParameterViewModel> VisibleParameters => _visibleParameters;

    /// <summary>
    /// A non-empty search text overrides the optional-parameter rule. Searching "path" shows every
    /// parameter whose DisplayName contains it, ignoring case, whether it is required or not. With
    /// no text, a parameter is shown if it is required, already configured, or if
    /// ShowOptionalParameters is on.
    /// </summary>
    private Func<IParameterViewModel, bool> BuildFilter()
    {
        if (SearchText.IsNotNullOrEmpty())
        {
            return x => x.DisplayName.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
        }
       
        return x => x.IsRequired || _parent.IsConfigured(x.Id) || ShowOptionalParameters;
    }

    /// <summary>
    /// Sets the new view model's IsExpanded from the state the parent recorded for this parameter
    /// id. Ids the parent has never seen start collapsed.
    /// </summary>
    private IParameterViewModel CreateParameterViewModel(Parameter parameter)
    {
        var vm = _viewModelFactory.ParameterViewModel(_parent, parameter);
        vm.IsExpanded = _parent.IsExpanded(parameter);

        return vm;
    }

    private void OnClearAllOptionalParameters()
    {
        if (ShowYesOrNo("Are you sure you want to clear all optional parameters?") == MessageBoxResult.No)
        {
            return;
        }

        // This covers every non-required view model in the cache, including ones the current
        // filter hides.
        var notMandatory = Parameters.Items.Where(x => !x.IsRequired);
        foreach (var parameter in notMandatory)
        {
            parameter.Clear();
        }
    }
    private void OnClearAllParameters()
    {
        if (ShowYesOrNo("Are you sure you want to clear parameters?") == MessageBoxResult.No)
        {
            return;
        }

        // Clears parameters hidden by the search or by the optional filter as well.
        foreach (var parameter in Parameters.Items)
        {
            parameter.Clear();
        }
    }

    private void OnCollapseAll()
    {
        foreach (var parameter in Parameters.Items)
        {
            parameter.IsExpanded = false;
        }
    }

    private void OnExpandAll()
    {
        foreach (var parameter in Parameters.Items)
        {
            parameter.IsExpanded = true;
        }
    }

    /// <summary>
    /// With 3 required parameters and 1 of them configured, the header reads "Parameters (1 of 3
    /// configured)". With no required parameters, it reads just "Parameters".
    /// </summary>
    private void ParametersChanged()
    {
        var requiredParameterCount = Parameters.Items.Count(x => x.IsRequired);
        if (requiredParameterCount == 0)
        {
            DisplayName = "Parameters";
        }
        else
        {
            var configuredRequiredParameterCount = Parameters.Items.Count(x => x.IsRequired && _parent.IsConfigured(x.Id));
            DisplayName = $"Parameters ({configuredRequiredParameterCount} of {requiredParameterCount} configured)";
        }

        // With 5 optional parameters and 2 of them configured, the count is 3.
        OptionalParametersCount = Parameters.Items.Count(x => !x.IsRequired && !_parent.IsConfigured(x.Id)) ;
    }
}
