/*
 * Backs the dialog that creates an Automation schedule for one account. Reactive pipelines keep
 * the form consistent during editing: turning recurrence on fills in defaults, turning it off
 * clears expiration, and the dialog's validation errors are split out to the weekly and monthly
 * child view models, whose own changes are re-raised here. DoSave then turns the form into a new
 * schedule and hands it to the schedule service.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using EnsureThat;
using FluentValidation.Results;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddAutomationScheduleViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Holds only the two subscriptions to the child view models' Changed streams; the other
        /// constructor pipelines are not added to it.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly IAutomationScheduleService _scheduleService;
        private static readonly AddOrUpdateScheduleAssetValidator Validator = new AddOrUpdateScheduleAssetValidator();

        public AddAutomationScheduleViewModel(AutomationAccount account, IAutomationScheduleService scheduleService, IMessageService messageService)
            : base(messageService)
        {
            Account = Ensure.Any.IsNotNull(account);
            _scheduleService = Ensure.Any.IsNotNull(scheduleService, nameof(scheduleService));

            using (SuppressChangeNotifications())
            {
                WeeklySchedule = new WeeklyScheduleViewModel(null);
                MonthlySchedule = new MonthlyScheduleViewModel(null);
            }

            // Each non-empty name is checked with the service; StartWith(true) makes the flag true
            // before any check, and clearing the name keeps the last answer.
            this.WhenAnyValue(x => x.ScheduleName)
                .Where(x => x.IsNotNullOrEmpty())
                .Select(name => _scheduleService.IsScheduleNameUnique(Account, name))
                .StartWith(true)
                .BindTo(this, x => x.IsScheduleNameUnique);

            // Switching recurrence on sets a missing interval to 1 and turns OneTime into Day; an
            // interval or frequency already chosen is kept.
            this.WhenAnyValue(x => x.IsRecurring)
                .WhereTrue()
                .Subscribe(_ =>
                    {
                        Interval ??= 1;

                        if (Frequency == ScheduleFrequency.OneTime)
                        {
                            Frequency = ScheduleFrequency.Day;
                        }
                    });

            // Expiry defaults to one year after StartTime when none is set yet, for example a
            // start at 09:30 gives 09:30 on the same day a year later.
            this.WhenAnyValue(x => x.IsExpirationSet)
                .Where(x => x)
                .Select(_ => this.ExpiryTime ?? ((DateTime?)(StartTime?.AddYears(1))))
                .BindTo(this, x => x.ExpiryTime);

            // Skip(1) drops the initial false emitted at construction, so only an actual switch to
            // non-recurring clears the expiration flag.
            this.WhenAnyValue(x => x.IsRecurring)
                .Skip(1)
                .Where(x => !x)
                .Subscribe(_ => this.IsExpirationSet = false);

            // Edits inside a child change only the child's own properties, so they are re-raised
            // here as a change of the child property for observers of this view model.
            WeeklySchedule
                .Changed
                .Subscribe(_ => this.RaisePropertyChanged(nameof(WeeklySchedule)))
                .DisposeWith(_cleanUp);

            MonthlySchedule
                .Changed
                .Subscribe(_ => this.RaisePropertyChanged(nameof(MonthlySchedule)))
                .DisposeWith(_cleanUp);

            // Covers a null StartTime, where the pipeline above leaves the expiry null; it then
            // becomes one year from now in UTC, passed through TrimMilliseconds.
            this.WhenAnyValue(x => x.IsExpirationSet)
                .Where(x => x && ExpiryTime == null)
                .Subscribe(_ => ExpiryTime = DateTime.UtcNow.AddYears(1).TrimMilliseconds());

            // The full result is filtered to errors named WeeklySchedule and pushed into that
            // child; the next pipeline does the same for MonthlySchedule.
            this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.ForProperty(nameof(WeeklySchedule)))
                .BindTo(this, x => x.WeeklySchedule.ValidationResult);

            this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x.ForProperty(nameof(MonthlySchedule)))
                .BindTo(this, x => x.MonthlySchedule.ValidationResult);

            AddPropertiesForValidation(
                nameof(WeeklySchedule),
                nameof(MonthlySchedule));
        }

        protected override async Task DoSave()
        {
            // A new schedule object is made on every save, so its values always come from the
            // current form.
            Schedule = Account.NewSchedule(ScheduleName);
            Schedule.IsEnabled = true;
            Schedule.Description = Description;
            // One-time schedules get interval 0; otherwise the double is cast to byte, dropping
            // any fraction, so 2.7 gives 2 and a null interval stays null.
            Schedule.Interval = (byte?)(IsRecurring ? Interval : 0);
            Schedule.ExpireOn = IsRecurring && IsExpirationSet ? ExpiryTime : null;

            // A non-recurring form saves as OneTime whatever Frequency still holds from earlier
            // editing.
            Schedule.Frequency = IsRecurring ? Frequency : ScheduleFrequency.OneTime;

            if (StartTime.HasValue)
            {
                // The picked time gets a zero offset, so it is read as UTC.
                Schedule.StartOn = new DateTimeOffset(StartTime.Value, TimeSpan.Zero);
            }

            // When expiration is set and a time exists, the expiry is rebuilt with a zero offset,
            // replacing the value assigned above.
            if (IsExpirationSet)
            {
                if (ExpiryTime.HasValue)
                {
                    Schedule.ExpireOn = new DateTimeOffset(ExpiryTime.Value, TimeSpan.Zero);
                }
            }

            // This switch uses the schedule's frequency, so a one-time schedule gets no week
            // days or month occurrences.
            switch (Schedule.Frequency)
            {
                case ScheduleFrequency.Month:
                    // Only these two monthly types add data; any other value leaves ScheduleType
                    // and both collections untouched.
                    if (MonthlySchedule.ScheduleType == ScheduleType.MonthlyOccurrences)
                    {
                        Schedule.ScheduleType = ScheduleType.MonthlyOccurrences;

                        var monthlyOccurrence = new MonthlyOccurrence(MonthlySchedule.Day, MonthlySchedule.Occurrence);

                        Schedule.MonthlyOccurrences.Add(monthlyOccurrence);
                    }
                    else if (MonthlySchedule.ScheduleType == ScheduleType.MonthDays)
                    {
                        Schedule.ScheduleType = ScheduleType.MonthDays;

                        if (MonthlySchedule.LastDayOfMonth)
                        {
                            // -1 marks the last day of the month and goes before the chosen days,
                            // so LastDayOfMonth with days 1 and 15 gives -1, 1, 15.
                            Schedule.MonthDays.Add(-1);
                        }

                        Schedule.MonthDays.AddRange(MonthlySchedule.MonthDays);
                    }

                    break;

                case ScheduleFrequency.Week:
                    Schedule.ScheduleType = ScheduleType.WeekDays;
                    Schedule.WeekDays = WeeklySchedule.GetDaysOfWeek();
                    break;
            }

            Result = await _scheduleService.CreateOrUpdateAsync(Schedule);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        public AutomationAccount Account { get; }

        public string Description
        {
            get => _Description;
            set => this.RaiseAndSetIfChanged(ref _Description, value);
        }
        private string _Description = string.Empty;

        public DateTime? ExpiryTime
        {
            get => _ExpiryTime;
            set => this.RaiseAndSetIfChanged(ref _ExpiryTime, value);
        }
        private DateTime? _ExpiryTime;

        public ScheduleFrequency Frequency
        {
            get => _Frequency;
            set => this.RaiseAndSetIfChanged(ref _Frequency, value);
        }
        private ScheduleFrequency _Frequency = ScheduleFrequency.OneTime;

        public double? Interval
        {
            get => _Interval;
            set => this.RaiseAndSetIfChanged(ref _Interval, value);
        }
        private double? _Interval;

        public bool IsExpirationSet
        {
            get => _IsExpirationSet;
            set => this.RaiseAndSetIfChanged(ref _IsExpirationSet, value);
        }
        private bool _IsExpirationSet;

        /// <summary>
        /// Becomes false once DoSave assigns Schedule, which happens before the service call and so
        /// stays assigned even if that call fails.
        /// </summary>
        public bool IsNewSchedule => Schedule == null;

        public bool IsRecurring
        {
            get => _IsRecurring;
            set => this.RaiseAndSetIfChanged(ref _IsRecurring, value);
        }
        private bool _IsRecurring;

        public bool IsScheduleNameUnique
        {
            get => _IsScheduleNameUnique;
            set => this.RaiseAndSetIfChanged(ref _IsScheduleNameUnique, value);
        }
        private bool _IsScheduleNameUnique;

        public MonthlyScheduleViewModel MonthlySchedule { get; }

        public AutomationSchedule Schedule { get; private set; }

        public string ScheduleName
        {
            get => _ScheduleName;
            set => this.RaiseAndSetIfChanged(ref _ScheduleName, value);
        }
        private string _ScheduleName = string.Empty;

        public DateTime? StartTime
        {
            get => _StartTime;
            set => this.RaiseAndSetIfChanged(ref _StartTime, value);
        }
        /// <summary>
        /// Each dialog defaults to 30 minutes after the current UTC time as rounded by
        /// ToNearestMinute.
        /// </summary>
        private DateTime? _StartTime = DateTime.UtcNow.ToNearestMinute().AddMinutes(30);

        public WeeklyScheduleViewModel WeeklySchedule { get; }
    }
}
