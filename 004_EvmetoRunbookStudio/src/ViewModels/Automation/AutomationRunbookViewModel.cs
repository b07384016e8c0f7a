/*
 * Wraps one Automation runbook model for the UI, exposing its name, tags, modified time and state
 * as bindable properties and its operations as ReactiveUI commands. The constructor takes a
 * snapshot of the model: tags, sync status and most command enablement are computed once from the
 * runbook's state. Only the sign-in state and the active document are observed live. Commands
 * route to injected services: documents open through the document manager, dialogs and windows
 * through the dialog service, deletion through the runbook service and publishing through the
 * parent collection. Dispose releases the sign-in subscription.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
    /// This wrapper class is used to access the AutomationRunbook object (the model) from the UI.
    /// </summary>
    public class AutomationRunbookViewModel : ResourceViewModel, IHasTaskScreen, IEnableDragging, IDisposable
    {
        /// <summary>
        /// Owning collection, used here only to carry out publishing.
        /// </summary>
        private readonly AutomationRunbookCollectionViewModel _parent;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;

        private readonly IAutomationRunbookService _runbookService;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IAzureService _azureService;
        /// <summary>
        /// Holds the IsConnected property helper so Dispose releases its subscription to the Azure
        /// service.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;

        private int _selectedGroupIndex;

        public AutomationRunbookViewModel(
            AutomationRunbookCollectionViewModel parent,
            AutomationRunbook runbook,
            IAzureService azureService,
            IAutomationRunbookService runbookService,
            IDialogService dialogService,
            IDocumentManager documentManager,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
            : base(runbook.Name, messageService)
        {
            Runbook = EnsureArg.IsNotNull(runbook);

            _parent = Ensure.Any.IsNotNull(parent);
            _azureService = Ensure.Any.IsNotNull(azureService);
            _runbookService = Ensure.Any.IsNotNull(runbookService);
            _documentManager = Ensure.Any.IsNotNull(documentManager);
            _dialogService = Ensure.Any.IsNotNull(dialogService);
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

            // Converts the cloud timestamp to local time with the invariant "G" pattern; a runbook
            // with no cloud modification time shows "-".
            CloudModifiedTime = Runbook.CloudLastModifiedOn?.ToLocalTime().ToString("G", System.Globalization.CultureInfo.InvariantCulture) ?? "-";

            // Adding this runbook as an activity needs an open document of a matching kind, and
            // Script runbooks can never be added. For other types the active document is watched.
            // The command is enabled when that document is an IRunbookViewModel whose type
            // supports workflow exactly when this runbook's type does. For any other document the
            // nullable comparison yields false.
            var hasDraftDocumentObservable = RunbookType == AutomationRunbookType.Script
                ? Observable.Return(false)
                : this.WhenAnyValue(x => x._documentManager.ActiveDocument)
                .Select(x => (x as IRunbookViewModel)?.RunbookType.SupportsWorkflow() == RunbookType.SupportsWorkflow());

            // Formatted once here, so later tag changes show through IsTagged but not through Tags
            // until a new view model is built.
            Tags = FormatTags();

            SyncStatus = runbook.SyncStatus;
            StatusMessage = runbook.StatusMessage;

            AddToRunbook = ReactiveCommand.Create<Point?>(OnAddActivity, hasDraftDocumentObservable);
            EditTags = ReactiveCommand.Create(OnEditTags);

            Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);

            // Observable.Return emits the current value once, so opening, publishing, starting and
            // scheduling are enabled from the state at construction and do not follow later state
            // changes.
            var hasPublishedVersionObservable = Observable.Return(HasPublishedVersion);
            OpenRunbook = ReactiveCommand.CreateFromTask(OnOpenAsync, hasPublishedVersionObservable);

            var hasDraftVersionObservable = Observable.Return(HasDraftVersion);
            OpenRunbookDraft = ReactiveCommand.CreateFromTask(OnOpenDraftAsync, hasDraftVersionObservable);

            // Mirrors the Azure sign-in flag as a property; it is the only live input to the
            // publish and job commands.
            _isConnected = this
                .WhenAnyValue(x => x._azureService.IsSignedIn)
                .ToProperty(this, x => x.IsConnected);

            // Publishing and test jobs both require a draft version with a valid sync status,
            // combined below with a signed-in connection.
            var isPublishableObservable = Observable.Return(HasDraftVersion && SyncStatus.IsValid());

            var canPublishObservable = Observable.CombineLatest(
                this.WhenAnyValue(x => x.IsConnected),
                isPublishableObservable,
                (x, y) => x && y);

            PublishRunbook = ReactiveCommand.CreateFromTask(OnPublishAsync, canPublishObservable);

            var canStartTestJobObservable = Observable.CombineLatest(
                this.WhenAnyValue(x => x.IsConnected),
                isPublishableObservable,
                (x, y) => x && y);

            StartTestJob = ReactiveCommand.Create(OnStartTestJob, canStartTestJobObservable);

            // A regular job needs a published version rather than a draft, plus a connection.
            var canStartJobObservable = Observable.CombineLatest(
                this.WhenAnyValue(x => x.IsConnected),
                hasPublishedVersionObservable,
                (x, y) => x && y);

            StartJob = ReactiveCommand.Create(OnStartJob, canStartJobObservable);

            // Scheduling does not check the connection, only a published version with a valid sync
            // status.
            var isPublishedAndValidObservable = Observable.Return(HasPublishedVersion && SyncStatus.IsValid());

            ScheduleRunbook = ReactiveCommand.Create(OnCreateJobSchedule, isPublishedAndValidObservable);

            _cleanUp = new CompositeDisposable(_isConnected);
        }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public string CloudModifiedTime { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> EditTags { get; }

        public bool HasDraftVersion => Runbook.State.IsDraftVersionAvailable();

        public bool HasPublishedVersion => Runbook.State.IsPublishedVersionAvailable();

        public bool IsConnected => _isConnected.Value;

        public bool IsTagged => Runbook.Tags.Count != 0;

        public ReactiveCommand<Unit, Unit> OpenRunbook { get; }

        public ReactiveCommand<Unit, Unit> OpenRunbookDraft { get; }

        public ReactiveCommand<Unit, Unit> PublishRunbook { get; }

        public AutomationRunbook Runbook { get; }

        public AutomationRunbookType RunbookType => Runbook.RunbookType;

        public ReactiveCommand<Unit, Unit> ScheduleRunbook { get; }

        public ReactiveCommand<Unit, Unit> StartJob { get; }

        public ReactiveCommand<Unit, Unit> StartTestJob { get; }

        public AutomationRunbookState State => Runbook.State;

        public string Tags { get; }

        public int SelectedGroupIndex
        {
            get { return _selectedGroupIndex; }
            set { this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value); }
        }

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        /// <summary>
        /// Does nothing if the user declines the confirmation; otherwise any errors in the delete
        /// result are shown. ConfigureAwait(true) keeps the continuation on the captured UI
        /// context.
        /// </summary>
        protected async Task OnDeleteAsync()
        {
            if (!_dialogService.ConfirmDeleteAutomationRunbook(Runbook.Name))
            {
                return;
            }

            ShowErrorsIfAny(await _runbookService.DeleteAsync(Runbook).ConfigureAwait(true));
        }

        /// <summary>
        /// Orders tags by key and renders each as "key : value". For example, tags env=prod and
        /// app=web give "app : web, env : prod", and no tags give an empty string.
        /// </summary>
        private string FormatTags()
        {
            var tags = from x in Runbook.Tags
                       orderby x.Key
                       select x.Key + " : " + x.Value;

            return string.Join(", ", tags);
        }

        /// <summary>
        /// Only a graphical runbook can receive the activity; other active documents are ignored.
        /// Each runbook parameter is copied with its type, required flag and default, with the
        /// upper-cased name as the second constructor argument. A missing drop point places the
        /// activity at (100, 100).
        /// </summary>
        private void OnAddActivity(Point? position)
        {
            if (!(_documentManager.ActiveDocument is IGraphicalRunbookViewModel graphicalRunbook))
            {
                return;
            }
            var runbookParameters = Runbook.Parameters.Select(x => new Parameter(x.Name, x.Name.ToUpperInvariant())
            {
                TypeName = x.TypeName,
                IsRequired = x.IsRequired,
                DefaultValue = x.DefaultValue,
            }).ToList();

            var invokeRunbook = new InvokeRunbookActivityType(Name)
            {
                Parameters = runbookParameters,
                OutputTypes = Runbook.OutputTypes
            };

            var activity = new InvokeRunbookActivity(invokeRunbook)
            {
                Position = new Position(position?.X ?? 100, position?.Y ?? 100)
            };

            graphicalRunbook.AddNewActivity(activity);
        }

        private void OnCreateJobSchedule()
        {
            // The schedule view model is disposed once the dialog closes and the method returns.
            using var viewModel = _viewModelFactory.AddOrUpdateJobScheduleViewModel(Runbook);
            _dialogService.ShowDialog(viewModel);
        }

        private void OnEditTags()
        {
            var result = _dialogService.ShowRunbookTagsDialog(Runbook);

            // Only a confirmed dialog (true, not false or null) shows the task screen again, so it
            // reflects the edited tags.
            if (result == true)
            {
                ShowTaskScreen();
            }
        }

        private async Task OnOpenAsync()
        {
            // The busy overlay stays up until the open completes and is removed when the using
            // scope ends, even if the call throws.
            using var statusService = MessageService.ActivateBusyOverlay("Opening runbook ...");
            ShowErrorsIfAny(await _documentManager.OpenRunbookAsync(Runbook).ConfigureAwait(true));
        }

        private async Task OnOpenDraftAsync()
        {
            using var statusService = MessageService.ActivateBusyOverlay("Opening runbook draft ...");
            ShowErrorsIfAny(await _documentManager.OpenRunbookDraftAsync(Runbook).ConfigureAwait(true));
        }

        private async Task OnPublishAsync()
        {
            await _parent.PublishAsync(Runbook).ConfigureAwait(true);
        }

        private void OnStartJob()
        {
            // The dialog view model stays alive until the method returns, so its result can still
            // be read after the dialog closes.
            using var viewModel = _viewModelFactory.StartRunbookJobViewModel(Runbook);

            // Runs only when the start dialog is confirmed. The started job is read from the
            // dialog's result and shown in its own job window.
            if (_dialogService.ShowDialog(viewModel) != true)
            {
                return;
            }

            var job = viewModel.Value.Value;
            var jobViewModel = _viewModelFactory.AutomationJobViewModel(Runbook, job);

            _dialogService.ShowWindow(jobViewModel);
        }

        private void OnStartTestJob()
        {
            // Opens the test job window directly, without a confirmation dialog.
            var viewModel = _viewModelFactory.AutomationTestJobViewModel(Runbook);
            _dialogService.ShowWindow(viewModel);
        }
    }
}
