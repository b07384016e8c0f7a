using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// The streams of a job, oldest first, with a toggle and a count for each of the error, warning,
/// output and verbose kinds; other kinds are always shown.
/// </summary>
public sealed class RunbookJobStreamsViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<JobStreamViewModel> _jobStreams;
    private readonly ObservableAsPropertyHelper<int> _errorCount;
    private readonly ObservableAsPropertyHelper<int> _outputCount;
    private readonly ObservableAsPropertyHelper<int> _verboseCount;
    private readonly ObservableAsPropertyHelper<int> _warningCount;

    private bool _showErrorStreams = true;
    private bool _showOutputStreams = true;
    private bool _showVerboseStreams = true;
    private bool _showWarningStreams = true;

    public RunbookJobStreamsViewModel(IObservableCache<AutomationJobStream, string> jobStreams, IViewModelFactory viewModelFactory)
    {
        Ensure.Any.IsNotNull(jobStreams, nameof(jobStreams));
        Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        // The filter is rebuilt whenever a toggle changes, and the list is filtered again.
        var filter = this.WhenAnyValue(
            x => x.ShowErrorStreams,
            x => x.ShowWarningStreams,
            x => x.ShowOutputStreams,
            x => x.ShowVerboseStreams,
            (error, warning, output, verbose) => new Func<AutomationJobStream, bool>(stream => stream.StreamType switch
            {
                JobStreamType.Error => error,
                JobStreamType.Warning => warning,
                JobStreamType.Output => output,
                JobStreamType.Verbose => verbose,
                _ => true
            }));

        jobStreams.Connect()
            .Filter(filter)
            .Transform(viewModelFactory.JobStreamViewModel)
            .Sort(SortExpressionComparer<JobStreamViewModel>.Ascending(x => x.CreationTime ?? DateTimeOffset.MinValue))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _jobStreams)
            .Subscribe()
            .DisposeWith(_cleanUp);

        _errorCount = CountOf(jobStreams, JobStreamType.Error, x => x.ErrorCount);
        _outputCount = CountOf(jobStreams, JobStreamType.Output, x => x.OutputCount);
        _verboseCount = CountOf(jobStreams, JobStreamType.Verbose, x => x.VerboseCount);
        _warningCount = CountOf(jobStreams, JobStreamType.Warning, x => x.WarningCount);
    }

    public int ErrorCount => _errorCount.Value;

    public ReadOnlyObservableCollection<JobStreamViewModel> JobStreams => _jobStreams;

    public int OutputCount => _outputCount.Value;

    public bool ShowErrorStreams
    {
        get => _showErrorStreams;
        set => this.RaiseAndSetIfChanged(ref _showErrorStreams, value);
    }

    public bool ShowOutputStreams
    {
        get => _showOutputStreams;
        set => this.RaiseAndSetIfChanged(ref _showOutputStreams, value);
    }

    public bool ShowVerboseStreams
    {
        get => _showVerboseStreams;
        set => this.RaiseAndSetIfChanged(ref _showVerboseStreams, value);
    }

    public bool ShowWarningStreams
    {
        get => _showWarningStreams;
        set => this.RaiseAndSetIfChanged(ref _showWarningStreams, value);
    }

    public int VerboseCount => _verboseCount.Value;

    public int WarningCount => _warningCount.Value;

    public void Dispose()
    {
        _cleanUp.Dispose();
    }

    private ObservableAsPropertyHelper<int> CountOf(
        IObservableCache<AutomationJobStream, string> jobStreams,
        JobStreamType streamType,
        System.Linq.Expressions.Expression<Func<RunbookJobStreamsViewModel, int>> property)
    {
        // Counts every stream of the kind, whether or not its toggle hides it.
        return jobStreams.Connect(x => x.StreamType == streamType)
            .ForAggregation()
            .Count()
            .ToProperty(this, property, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);
    }
}
