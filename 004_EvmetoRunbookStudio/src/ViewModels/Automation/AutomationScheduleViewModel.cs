/*
 * Represents one automation schedule in the resources tree. It copies display values from the
 * schedule model once, at construction. Its commands pass the schedule to the schedule service to
 * enable, disable, delete, download or upload it, and each result goes through ShowErrorsIfAny.
 * Enable and Disable are gated by IsEnabled, and Download and Upload by the Azure sign-in state.
 * AddToRunbook places a Get-AutomationSchedule activity, with this schedule's name as a constant
 * parameter, on the active graphical runbook. Update opens an edit dialog.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
   public class AutomationScheduleViewModel : ResourceViewModel, IEnableDragging, IEnableDelete, IEnableUpdate
   {
      private readonly ObservableAsPropertyHelper<bool> _isConnected;
      private readonly IAutomationScheduleService _scheduleService;
      private readonly IViewModelFactory _viewModelFactory;
      private readonly IDocumentManager _documentManager;
      private readonly IDialogService _dialogService;

      public AutomationScheduleViewModel(AutomationSchedule schedule,
                                         IAutomationScheduleService scheduleService,
                                         IDocumentManager documentManager,
                                         IAzureService azureService,
                                         IDialogService dialogService,
                                         IMessageService messageService,
                                         IViewModelFactory viewModelFactory) : base(schedule.Name, messageService)
      {
         Schedule = Ensure.Any.IsNotNull(schedule);
         _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
         _scheduleService = Ensure.Any.IsNotNull(scheduleService);
         _documentManager = Ensure.Any.IsNotNull(documentManager);
         _dialogService = Ensure.Any.IsNotNull(dialogService);

         // IsConnected follows the Azure sign-in state, is delivered on the main thread, and gates
         // Download and Upload.
         _isConnected = azureService.WhenAnyValue(x => x.IsSignedIn)
                                    .ToProperty(this, x => x.IsConnected, scheduler: RxSchedulers.MainThreadScheduler);

         SyncStatus = schedule.SyncStatus;
         StatusMessage = schedule.StatusMessage;
         // These strings are computed once; the get-only properties keep them for the life of this
         // instance.
         CloudModifiedTime = FormatDateTime(schedule.CloudLastModifiedOn);
         LocalModifiedTime = FormatDateTime(schedule.LastModifiedOn);
         IsEnabled = schedule.IsEnabled;
         // A schedule with no next run shows "Expired". Otherwise the local time is formatted with
         // the invariant "G" pattern, month/day/year with 24-hour time, so the text does not
         // depend on the user's culture.
         NextRun = schedule.NextRunOn?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "Expired";

         // Enable can run only while IsEnabled is false, and Disable only while it is true.
         IObservable<bool> canEnable = this.WhenAnyValue(x => x.IsEnabled).SelectInverse();
         Enable = ReactiveCommand.CreateFromTask(OnEnable, canEnable);

         IObservable<bool> canDisable = this.WhenAnyValue(x => x.IsEnabled);
         Disable = ReactiveCommand.CreateFromTask(OnDisable, canDisable);

         // The drop point is optional; the activity gets a default position when it is null.
         AddToRunbook = ReactiveCommand.Create<Point?>(OnAddActivity);
         Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
         Update = ReactiveCommand.Create(OnUpdate);

         IObservable<bool> canAct = this.WhenAnyValue(x => x.IsConnected);
         Download = ReactiveCommand.CreateFromTask(OnDownloadAsync, canAct);
         Upload = ReactiveCommand.CreateFromTask(OnUploadAsync, canAct);
      }

      public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

      public string CloudModifiedTime { get; }

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Disable { get; }

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Download { get; }

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Enable { get; }

      public bool IsConnected => _isConnected.Value;

      public string LocalModifiedTime { get; }

      public string NextRun { get; }

      public AutomationSchedule Schedule { get; }

      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Update { get; }
      public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Upload { get; }

      /// <summary>
      /// A missing timestamp is shown as "-".
      /// </summary>
      private static string FormatDateTime(DateTimeOffset? value)
      {
         return value?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
      }

      private void OnAddActivity(Point? position)
      {
         // Only a graphical runbook document accepts the activity; with any other active document,
         // or none, the command does nothing.
         if (_documentManager.ActiveDocument is not IGraphicalRunbookViewModel document)
         {
            return;
         }

         // The cmdlet is described inline with a single default parameter set whose only
         // parameter, Name, is a required string.
         PowerShellCommand getAutomationSchedule = new()
         {
            Name = "Get-AutomationSchedule",
            ModuleName = "Orchestrator.AssetManagement.Cmdlets",
            ParameterSets =
            [
               new ParameterSet("Default")
               {
                  IsDefault = true,
                  Syntax = "-Name <string> [<CommonParameters>]",
                  Parameters = [new Parameter("Name", null) { IsRequired = true, TypeName = typeof(string).FullName }]
               }
            ]
         };

         document.AddNewActivity(new CommandActivity(new CommandActivityType(getAutomationSchedule), null)
         {
            Position = position is null ? default : new Position(position.Value.X, position.Value.Y),
            Parameters = new()
            {
               ["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName)
            }
         });
      }

      private async Task OnDeleteAsync()
      {
         // The service is called only after the user confirms the deletion.
         if (!_dialogService.ConfirmDeleteAutomationSchedule(Schedule.Name))
         {
            return;
         }

         ShowErrorsIfAny(await _scheduleService.DeleteAsync(Schedule));
      }

      private async Task OnDisable()
      {
         // Enable and Disable send a partial update carrying only IsEnabled.
         ShowErrorsIfAny(await _scheduleService.UpdateAsync(Schedule, new { IsEnabled = false }));
      }

      private async Task OnDownloadAsync()
      {
         ShowErrorsIfAny(await _scheduleService.DownloadAsync(Schedule));
      }

      private async Task OnEnable()
      {
         ShowErrorsIfAny(await _scheduleService.UpdateAsync(Schedule, new { IsEnabled = true }));
      }

      /// <summary>
      /// The edit dialog's view model is disposed by the using declaration after ShowDialog
      /// returns.
      /// </summary>
      private void OnUpdate()
      {
         using UpdateScheduleAssetViewModel viewModel = _viewModelFactory.UpdateScheduleAssetViewModel(Schedule);
         _dialogService.ShowDialog(viewModel);
      }

      private async Task OnUploadAsync()
      {
         // CreateOrUpdateAsync covers a schedule that does not yet exist in the cloud as well as
         // an existing one.
         ShowErrorsIfAny(await _scheduleService.CreateOrUpdateAsync(Schedule));
      }
   }
}
