/*
 * Lists the job schedules of one runbook. It connects to the schedule service's change stream,
 * sorts schedules by name, wraps each in a view model from the factory and binds them on the main
 * thread. A second connection to the same stream counts the schedules. The count feeds Count and,
 * in turn, the "Job Schedules (n)" display name. NewSchedule opens an add-or-update dialog for the
 * runbook.
 */
using EnsureThat;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Aggregation;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Images;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public class JobScheduleListViewModel : GroupViewModel, IJobScheduleListViewModel
{
    private readonly ReadOnlyObservableCollection<AutomationJobScheduleViewModel> _schedules;
    private readonly ObservableAsPropertyHelper<int> _count;
    private readonly IViewModelFactory _viewModelFactory;
    private readonly IDialogService _dialogService;
    private readonly AutomationRunbook _runbook;
    private readonly IDisposable _cleanUp;
    private AutomationJobScheduleViewModel _selectedItem;

    public JobScheduleListViewModel(AutomationRunbook runbook,
                                    IAutomationJobScheduleService jobScheduleService,
                                    IDialogService dialogService,
                                    IMessageService messageService,
                                    IViewModelFactory viewModelFactory)
        : base(messageService, "Job Schedules")
    {
        _viewModelFactory = EnsureArg.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        _dialogService = EnsureArg.IsNotNull(dialogService, nameof(dialogService));
        _runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));
        Icon = Glyphs.ScheduleLarge;

        // Sorting happens on the models, by ScheduleName ascending, before each is transformed
        // into its view model.
        var disposer = jobScheduleService.Connect(runbook)
                                              .Sort(DynamicData.Binding.SortExpressionComparer<AutomationJobSchedule>.Ascending(x => x.ScheduleName))
                                              .Transform(viewModelFactory.AutomationJobScheduleViewModel)
                                              .ObserveOn(RxSchedulers.MainThreadScheduler)
                                              .Bind(out _schedules)
                                              .Subscribe();

        // A separate connection is aggregated into a count and published as the Count property on
        // the main thread scheduler.
        _count = jobScheduleService.Connect(runbook)
                                   .ForAggregation()
                                   .Count()
                                   .ToProperty(this, x => x.Count, scheduler: RxSchedulers.MainThreadScheduler);

        // For example, a count of 3 produces the display name "Job Schedules (3)".
        this.WhenAnyValue(x => x.Count)
            .Select(count => $"Job Schedules ({count})")
            .BindTo(this, x => x.DisplayName);

        // Observable.Return captures the runbook state once, at construction. The command's
        // enabled state therefore does not follow later state changes.
        var isPublishedVersion = Observable.Return(runbook.State.IsPublishedVersionAvailable());
        NewSchedule = ReactiveCommand.Create(OnCreateJobSchedule, isPublishedVersion);

        _cleanUp = new CompositeDisposable(disposer,
                                           _count);
    }

    public int Count => _count.Value;

    public ReadOnlyObservableCollection<AutomationJobScheduleViewModel> JobSchedules => _schedules;

    public ICommand NewSchedule { get; }

    public AutomationJobScheduleViewModel SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    /// <summary>
    /// Subscriptions are disposed whatever the value of disposing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private void OnCreateJobSchedule()
    {
        // The using declaration disposes the dialog view model after ShowDialog returns.
        using var viewModel = _viewModelFactory.AddOrUpdateJobScheduleViewModel(_runbook);
        _dialogService.ShowDialog(viewModel);
    }
}
