/*
 * Presents one job schedule link as a row with Delete and Update commands. The constructor
 * resolves the AutomationSchedule named by the job schedule through the service for the job
 * schedule's account. A WhenAnyValue subscription then copies that schedule's name, enabled flag
 * and next run time into separate bindable properties, and it repeats the copy whenever Schedule
 * is assigned again. Delete removes the job schedule through the service and reports any failures
 * through the message service. Update opens the add-or-update dialog for the job schedule.
 */
using System.Reactive;
using ReactiveUI;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AutomationJobScheduleViewModel : ReactiveObject, IJobScheduleViewModel
    {
        private readonly IAutomationJobScheduleService _jobScheduleService;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IDialogService _dialogService;
        private readonly IMessageService _messageService;

        private AutomationSchedule _schedule;
        private string _scheduleName = string.Empty;
        private DateTimeOffset? _nextRun;
        private bool _isEnabled;

        public AutomationJobScheduleViewModel(
            AutomationJobSchedule jobSchedule,
            IAutomationJobScheduleService jobScheduleService,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
        {
            _jobScheduleService = EnsureThat.Ensure.Any.IsNotNull(jobScheduleService);
            _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);
            _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
            _messageService = EnsureThat.Ensure.Any.IsNotNull(messageService);
            JobSchedule = EnsureThat.Ensure.Any.IsNotNull(jobSchedule);

            Schedule = jobScheduleService.GetSchedule(jobSchedule.Account, jobSchedule.ScheduleName);

            // WhenAnyValue emits the current value at once, so the three mirrored properties are
            // filled during construction and refilled on each later Schedule change.
            this.WhenAnyValue(x => x.Schedule).Subscribe(x =>
            {
                ScheduleName = x.Name;
                IsEnabled = x.IsEnabled;
                NextRun = x.NextRunOn;
            });

            Delete = ReactiveCommand.CreateFromTask(OnDelete);
            Update = ReactiveCommand.Create(OnUpdate);
        }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public AutomationJobSchedule JobSchedule { get; private set; }

        public AutomationSchedule Schedule
        {
            get => _schedule;
            set => this.RaiseAndSetIfChanged(ref _schedule, value);
        }

        public ReactiveCommand<Unit, Unit> Update { get; }

        public string ScheduleName
        {
            get => _scheduleName;
            set => this.RaiseAndSetIfChanged(ref _scheduleName, value);
        }

        public DateTimeOffset? NextRun
        {
            get => _nextRun;
            set => this.RaiseAndSetIfChanged(ref _nextRun, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        private async Task OnDelete()
        {
            // Deletes the job schedule itself, not the AutomationSchedule it points to.
            FluentResults.Result result = await _jobScheduleService.DeleteAsync(JobSchedule);
            // Failed results are shown to the user; a successful result produces no message.
            _messageService.ShowErrorsIfAny(result);
        }

        private void OnUpdate()
        {
            using AddOrUpdateJobScheduleViewModel viewModel = _viewModelFactory.AddOrUpdateJobScheduleViewModel(JobSchedule);
            // The dialog view model is disposed as soon as ShowDialog returns.
            _dialogService.ShowDialog(viewModel);
        }
    }
}
