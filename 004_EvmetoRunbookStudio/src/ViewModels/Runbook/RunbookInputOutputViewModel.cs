/*
 * Turns the runbook's parameters and output types into sorted view-model collections for display,
 * along with flags saying whether each collection has any items. Each source change set is
 * published so that one connection feeds two consumers: the pipeline that builds the bound
 * collection and the count that drives HasInputs or HasOutputTypes. The publications are connected
 * only at the end of the constructor, after both consumers have subscribed, so neither misses the
 * initial items. Adding a parameter goes through a dialog, while adding an output writes directly
 * to the runbook. The new item then reaches the collections through the same pipelines.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using RunbookParameter = Evmeto.RunbookStudio.Shared.Models.RunbookParameter;
using RunbookOutput = Evmeto.RunbookStudio.Shared.Models.RunbookOutput;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Displays runbook inputs (parameters) and outputs as a singular group
/// </summary>
public class RunbookInputOutputViewModel : GroupViewModel
{
    /// <summary>
    /// Bound on the main thread from the parameter pipeline; it holds required parameters first and
    /// sorts each group by name.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IRunbookParameterViewModel> _inputParameters;
    /// <summary>
    /// Bound from the output pipeline and sorted by type name; CleanupEmptyOrDuplicateOutputTypes
    /// relies on this order.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IRunbookOutputTypeViewModel> _outputTypes;
    private readonly ObservableAsPropertyHelper<bool> _hasOutputTypes;
    private readonly ObservableAsPropertyHelper<bool> _hasInputs;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Holds the two published connections and both count properties, so Dispose detaches the
    /// pipelines from the runbook's sources.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;

    public RunbookInputOutputViewModel(IGraphicalRunbookViewModel runbook, IDialogService dialogService, 
        IMessageService messageService, IViewModelFactory viewModelFactory) : base(messageService, "Input and Output")
    {
        this.Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));

        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        Icon = Glyphs.InputOutputImage;

        AddInputParameter = ReactiveCommand.Create(OnAddInputParameter);
        AddOutputType = ReactiveCommand.Create(OnAddOutputType);

        // Convert the runbook parameters to view models
        var parametersChangeSet = runbook.Parameters.Connect().Publish();

        // ObserveOn comes before Bind so the bound collection only changes on the UI thread.
        // DisposeMany disposes each parameter view model when it leaves the source.
        _ = parametersChangeSet
            .Transform(parameter => viewModelFactory.CreateRunbookParameterViewModel(runbook, parameter))
            .Sort(SortExpressionComparer<IRunbookParameterViewModel>
                .Descending(x => x.IsRequired)
                .ThenByAscending(x => x.Name))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _inputParameters)
            .DisposeMany()
            .Subscribe();

        // convert the runbook outputs to view models, and sort them alphabetically
        var outputTypesChangeSet = runbook.OutputTypes.Connect().Publish();

        _ = outputTypesChangeSet
            .Transform(outputType => viewModelFactory.CreateRunbookOutputTypeViewModel(runbook, outputType))
            .Sort(SortExpressionComparer<IRunbookOutputTypeViewModel>.Ascending(x => x.TypeName))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _outputTypes)
            .DisposeMany()
            .Subscribe();

        // watch the outputs and return true or false if they're 0 or more
        _hasOutputTypes = outputTypesChangeSet.ForAggregation()
            .Count()
            .Select(x => x != 0)
            // Return true if has items - false
            .ToProperty(this, x => x.HasOutputTypes);

        // watch the inputs and return true or false if they're 0 or more
        _hasInputs = parametersChangeSet.ForAggregation()
            .Count()
            .Select(x => x != 0)
            // Return true if has items - false
            .ToProperty(this, x => x.HasInputs);
        
        // Clear the parameter selection if an output is selected
        this.WhenAnyValue(x => x.SelectedOutput)
            .Where(x => x != null)
            .Subscribe(_ => SelectedParameter = null);

        // Clear the output selection if a parameter is selected
        this.WhenAnyValue(x => x.SelectedParameter)
            .Where(x => x != null)
            .Subscribe(_ => SelectedOutput = null);

        // Connecting here, after every subscriber above is attached, starts the flow of items.
        // Connecting earlier would let the initial items pass before the count or bind pipelines
        // existed.
        _cleanUp = new CompositeDisposable(parametersChangeSet.Connect(), outputTypesChangeSet.Connect(), _hasOutputTypes, _hasInputs);
    }

    public ReactiveCommand<Unit, Unit> AddInputParameter { get; }
    public ReactiveCommand<Unit, Unit> AddOutputType { get; }
    public bool HasInputs => _hasInputs.Value;
    public bool HasOutputTypes => _hasOutputTypes.Value;

    public ReadOnlyObservableCollection<IRunbookParameterViewModel> InputParameters => _inputParameters;
    public ReadOnlyObservableCollection<IRunbookOutputTypeViewModel> OutputTypes => _outputTypes;
    public IGraphicalRunbookViewModel Runbook { get; }
    private RunbookOutputTypeViewModel _selectedOutput;
    public RunbookOutputTypeViewModel SelectedOutput
    {
        get => _selectedOutput;
        set => this.RaiseAndSetIfChanged(ref _selectedOutput, value);
    }

    private IRunbookParameterViewModel _selectedParameter;
    public IRunbookParameterViewModel SelectedParameter
    {
        get => _selectedParameter;
        set => this.RaiseAndSetIfChanged(ref _selectedParameter, value);
    }

    /// <summary>
    /// Removes outputs whose type name is null or empty, and removes every repeat of a name after
    /// its first occurrence in the sorted list. For example, with the names "", "", "A" and "A",
    /// both blanks and the second "A" are removed.
    /// </summary>
    public void CleanupEmptyOrDuplicateOutputTypes()
    {
        var emptyTypeNames = OutputTypes.Where(x => string.IsNullOrEmpty(x.TypeName)).ToList();

        var duplicateTypeNames = OutputTypes.GroupBy(x => x.TypeName)
            .Where(group => group.Count() > 1) 
            .SelectMany(x => x.Skip(1)); 

        // Distinct stops an item from being removed twice when it is both blank and a duplicate.
        // ToList takes a snapshot first, so removals made during the loop do not affect the
        // enumeration.
        foreach (var invalid in emptyTypeNames.Concat(duplicateTypeNames).Distinct().ToList())
        {
            invalid.Remove();
        }
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private void OnAddInputParameter()
    {
        _dialogService.ShowAddOrUpdateRunbookParameterDialog(Runbook);
    }

    private void OnAddOutputType()
    {
        // The string cast selects the constructor overload that takes a string. The new output
        // starts with a type name of "System.String".
        var newOutput = new RunbookOutput((string)null)
        {
            TypeName = "System.String"
        };

        // No view model is created here. The output reaches OutputTypes through the runbook's
        // OutputTypes change set.
        Runbook.AddOrUpdate(newOutput);
    }
}
