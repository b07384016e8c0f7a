/*
 * A base view model for one open runbook document. The constructor copies the runbook's metadata
 * into bindable properties and wires reactive pipelines: edits are written back to the runbook
 * model, edits mark the document changed, and the changed state triggers throttled validation. It
 * also builds the commands for closing, saving, zooming, pan/select mode and Azure draft
 * upload/test. Derived classes supply the diagram-specific parts (clipboard commands, validation,
 * reload, draft content, AcceptChanges), and this class calls them at fixed points in the save,
 * reload and upload flows. Saving and uploading show dialogs through the injected services and
 * return false rather than throw on the failures they catch.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class RunbookViewModelBase : RunbookStudioScreen, IRunbookViewModel
    {
        /// <summary>
        /// Owns the two ObservableAsPropertyHelper instances so Dispose can tear them down
        /// together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new();

        private readonly IMessageService _messageService;
        private readonly IRunbookSerializer _runbookSerializer;
        private readonly ObservableAsPropertyHelper<bool> _isAzureConnected;
        private readonly ObservableAsPropertyHelper<AutomationAccount> _automationAccount;
        /// <summary>
        /// Mirror of ValidationResult.Errors, refilled each time ValidationResult is replaced;
        /// consumers see it only through the read-only ValidationFailures.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new();

        protected RunbookViewModelBase(
            IRunbook runbook,
            IAutomationRunbookService runbookService,
            IAzureService azureService,
            IDialogService dialogService,
            IDiscoveryService discoveryService,
            IDocumentManager documentManager,
            IFileService fileService,
            IMessageService messageService,
            IRunbookSerializer runbookSerializer,
            IViewModelFactory viewModelFactory)
            : base(messageService)
        {
            // Each dependency is null-checked with EnsureThat, so a missing service fails here at
            // construction rather than later inside a command.
            RunbookService = Ensure.Any.IsNotNull(runbookService);
            AzureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
            DialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            DiscoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            FileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            ViewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _runbookSerializer = Ensure.Any.IsNotNull(runbookSerializer, nameof(runbookSerializer));
            DocumentManager = Ensure.Any.IsNotNull(documentManager);

            // Null name or description become empty strings, so the RunbookName checks in
            // canUploadDraft and FormatDisplayName see a string, not null.
            RunbookName = runbook.Name ?? string.Empty;
            Description = runbook.Description ?? string.Empty;
            RunbookType = runbook.RunbookType;
            LogActivityTrace = runbook.LogActivityTrace;
            LogVerbose = runbook.LogVerbose;
            LogProgress = runbook.LogProgress;

            RunbookType = runbook.RunbookType;

            ValidationResult = new ValidationResult();
            ValidationFailures = _validationFailures.AsObservableList();

            // Default zoom range; the setters are protected so derived views can widen or narrow
            // it, and ZoomIn/ZoomOut clamp against whatever values are current.
            MinZoomLevel = 0.5;
            MaxZoomLevel = 1.8;
            ZoomLevel = 1.0;

            // Tracks the Azure service's sign-in state as a read-only property; it updates
            // whenever IsSignedIn raises a change on the current AzureService.
            _isAzureConnected = this
                .WhenAnyValue(x => x.AzureService.IsSignedIn)
                .ToProperty(this, x => x.IsAzureConnected)
                .DisposeWith(_cleanUp);

            _automationAccount = this
                .WhenAnyValue(x => x.AzureService.ActiveAutomationAccount)
                .ToProperty(this, x => x.AutomationAccount)
                .DisposeWith(_cleanUp);

            Close = ReactiveCommand.Create(() => TryClose())!;
            Close.ThrownExceptions.Subscribe(ShowError);

            CloseAll = ReactiveCommand.Create(OnCloseAll);
            CloseAll.ThrownExceptions.Subscribe(ShowError);

            CloseAllButThis = ReactiveCommand.Create(OnCloseAllButThis);
            CloseAllButThis.ThrownExceptions.Subscribe(ShowError);

            // Both the folder and clipboard commands need a path, so they stay disabled until the
            // document has been saved or loaded from a file.
            var canShowFolderLocation = this.WhenAnyValue(x => x.FilePath).Select(x => x.IsNotNullOrEmpty());
            OpenFolderLocation = ReactiveCommand.Create(OnOpenFolderLocation, canShowFolderLocation);
            CopyFilePathToClipboard = ReactiveCommand.Create(OnCopyFilePathToClipboard, canShowFolderLocation);

            // Save is enabled only while there are unsaved changes; SaveAs stays available
            // regardless.
            IObservable<bool> canSave = this.WhenAnyValue(x => x.IsChanged);

            Save = ReactiveCommand.Create(OnSave, canSave);
            Save.ThrownExceptions.Subscribe(ShowError);

            SaveAs = ReactiveCommand.Create(OnSaveAs);
            SaveAs.ThrownExceptions.Subscribe(ShowError);

            // Select mode can be turned on only when the pointer is enabled and the view is
            // currently panning; pan mode below is the mirror case, so at most one of the two
            // commands is enabled at a time.
            IObservable<bool> enableSelectMode = this
                .WhenAnyValue(
                    x => x.IsPointerEnabled,
                    x => x.IsPanning,
                    (x, y) => x && y);

            EnableSelectMode = ReactiveCommand.Create(
                () =>
                {
                    IsPanning = false;
                }, enableSelectMode);

            IObservable<bool> enablePanMode = this
                .WhenAnyValue(
                    x => x.IsPointerEnabled,
                    x => x.IsPanning,
                    (x, y) => x && !y);

            EnablePanMode = ReactiveCommand.Create(
                () =>
                {
                    IsPanning = true;
                }, enablePanMode);


            ZoomIn = ReactiveCommand.Create(OnZoomIn);
            ZoomOut = ReactiveCommand.Create(OnZoomOut);
            Zoom100 = ReactiveCommand.Create(OnZoom100);

            IObservable<string> runbookName = this.WhenAnyValue(x => x.RunbookName);
            IObservable<bool> isAzureConnected = this.WhenAnyValue(x => x.IsAzureConnected);
            IObservable<AutomationAccount?> automationAccount = this.WhenAnyValue(x => x.AutomationAccount);

            // CombineLatest re-evaluates on any change of the three inputs; upload and test both
            // need a non-empty name, a signed-in service and an active Automation account.
            IObservable<bool> canUploadDraft = Observable.CombineLatest(
                runbookName,
                isAzureConnected,
                automationAccount,
                (runbookName, isConnected, automationAccount) => runbookName.IsNotNullOrEmpty() && isConnected && automationAccount != null);

            UploadDraft = ReactiveCommand.CreateFromTask(OnUploadRunbookDraft, canUploadDraft);
            TestDraft = ReactiveCommand.CreateFromTask(OnTestRunbookDraft, canUploadDraft);

            // WhenAnyValue emits the current value on subscribe; Skip(1) drops that first value so
            // construction does not write back into the model. Each later edit is written to
            // whatever object Runbook points to at that moment, including one swapped in by a
            // reload.
            this.WhenAnyValue(x => x.RunbookName)
                .Skip(1)
                .Subscribe(x => Runbook.Name = x);

            this.WhenAnyValue(x => x.Description)
                .Skip(1)
                .Subscribe(x => Runbook.Description = x);

            this.WhenAnyValue(x => x.LogActivityTrace)
                .Skip(1)
                .Subscribe(x => Runbook.LogActivityTrace = x);

            this.WhenAnyValue(x => x.LogProgress)
                .Skip(1)
                .Subscribe(x => Runbook.LogProgress = x);

            this.WhenAnyValue(x => x.LogVerbose)
                .Skip(1)
                .Subscribe(x => Runbook.LogVerbose = x);

            // Property changes whose names IsTracked accepts are collapsed by a 250 ms throttle,
            // so a burst of edits (typing a name) results in one MarkChanged call after the edits
            // pause.
            this
                .Changed
                .Where(x => this.IsTracked(x.PropertyName))
                .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => MarkChanged());

            // Validation requests are throttled by 500 ms, then the flag is reset before
            // OnValidate runs. The reset emits false, which the Where filter drops after its own
            // throttle, so it does not cause a second validation.
            this
                .WhenAnyValue(x => x.ValidationRequested)
                .Throttle(TimeSpan.FromMilliseconds(500), RxSchedulers.MainThreadScheduler)
                .Where(x => x)
                .Do(_ => ValidationRequested = false)
                .Subscribe(_ => OnValidate());

            // Reacts when ValidationResult is assigned a new object; the whole list is replaced
            // inside one Edit so subscribers get a single change set.
            this.WhenAnyValue(x => x.ValidationResult.Errors)
                .Subscribe(errors => _validationFailures.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddRange(errors);
                }));

            // Keeps DisplayName in step with name and dirty state, e.g. "Nightly" with IsChanged
            // true shows as "Nightly*".
            this.WhenAnyValue(x => x.RunbookName, x => x.IsChanged, FormatDisplayName)
                .BindTo(this, x => x.DisplayName);
        }

        [NoChangeTracking]
        public AutomationAccount? AutomationAccount => _automationAccount.Value;

        public IDialogService DialogService { get; }

        [NoChangeTracking]
        public bool IsAzureConnected => _isAzureConnected.Value;

        [NoChangeTracking]
        public bool IsPointerEnabled
        {
            // Gates both pan and select mode; while false, neither EnableSelectMode nor
            // EnablePanMode can execute.
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        [NoChangeTracking]
        public double MaxZoomLevel { get; protected set; }

        [NoChangeTracking]
        public double MinZoomLevel { get; protected set; }

        public IObservableList<ValidationFailure> ValidationFailures { get; }

        [NoChangeTracking]
        public bool ValidationRequested
        {
            // Raising this flag is how any caller asks for validation; the throttled pipeline in
            // the constructor consumes it and resets it to false.
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        protected IAutomationRunbookService RunbookService { get; }

        protected IAzureService AzureService { get; }

        protected IDiscoveryService DiscoveryService { get; }

        protected IFileService FileService { get; }

        protected IViewModelFactory ViewModelFactory { get; }

        public LogActivityTrace LogActivityTrace
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        [NoChangeTracking]
        public IRunbook Runbook { get; protected set; }

        public AutomationRunbookType RunbookType { get; }

        public abstract ReactiveCommand<Unit, Unit> Paste { get; }

        public abstract ReactiveCommand<Unit, Unit> Copy { get; }

        public abstract ReactiveCommand<Unit, Unit> Cut { get; }

        public abstract ReactiveCommand<Unit, Unit> Delete { get; }

        public abstract ReactiveCommand<Unit, Unit> ScaleToFit { get; }

        public abstract ReactiveCommand<Unit, Unit> SelectAll { get; }

        public ReactiveCommand<Unit, Unit> Close { get; }

        public ReactiveCommand<Unit, Unit> CloseAll { get; }

        public ReactiveCommand<Unit, Unit> CloseAllButThis { get; }

        public ReactiveCommand<Unit, bool> Save { get; }

        public ReactiveCommand<Unit, bool> SaveAs { get; }

        [NoChangeTracking]
        public AutomationRunbook? RunbookAsset
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public ReactiveCommand<Unit, Unit> TestDraft { get; }

        public ReactiveCommand<Unit, bool> UploadDraft { get; }

        public ReactiveCommand<Unit, Unit> CopyFilePathToClipboard { get; }

        public ReactiveCommand<Unit, Unit> OpenFolderLocation { get; }

        [NoChangeTracking]
        public bool IsChanged
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// The dialogResult argument is ignored; closing is delegated to the document manager,
        /// which is given this document.
        /// </summary>
        public override void TryClose(bool? dialogResult = null)
        {
            DocumentManager.TryClose(this);
        }

        public IDocumentManager DocumentManager { get; set; }

        [NoChangeTracking]
        public string? FilePath
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        [NoChangeTracking]
        public bool IsPanning
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Even MarkChanged(false) requests validation, so clearing the dirty flag this way still
        /// revalidates.
        /// </summary>
        public void MarkChanged(bool isChanged = true)
        {
            IsChanged = isChanged;
            ValidationRequested = true;
        }

        public ReactiveCommand<Unit, Unit> EnablePanMode { get; }

        /// <summary>
        /// Does nothing when there is no file path. Otherwise it loads the file and, when the
        /// stored name is null or empty, names the runbook after the file, e.g. a file Nightly.ps1
        /// gives "Nightly".
        /// </summary>
        public async Task ReloadAsync()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return;
            }

            IRunbook deserializedModel = await _runbookSerializer.DeserializeFromFileAsync(FilePath);

            deserializedModel.Name = deserializedModel.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(FilePath));
            Runbook = deserializedModel;

            // Copying the loaded fields into the bindable properties refreshes the UI and the
            // display name; the write-back subscriptions then store the same values on the new
            // model.
            RunbookName = deserializedModel.Name;
            Description = deserializedModel.Description;
            LogActivityTrace = deserializedModel.LogActivityTrace;
            LogVerbose = deserializedModel.LogVerbose;
            LogProgress = deserializedModel.LogProgress;

            // The derived class rebuilds its view from the new Runbook before AcceptChanges clears
            // the dirty state, and an active document re-runs activation to revalidate and refresh
            // the task screen.
            OnReload();
            AcceptChanges();

            if (IsActive)
            {
                OnActivate();
            }
        }

        public ReactiveCommand<Unit, Unit> ZoomIn { get; }

        public ReactiveCommand<Unit, Unit> ZoomOut { get; }

        public ReactiveCommand<Unit, Unit> Zoom100 { get; }

        public ReactiveCommand<Unit, Unit> EnableSelectMode { get; }

        [NoChangeTracking]
        public double ZoomLevel
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Unsaved documents prompt Yes/No/Cancel. Yes closes only if the save succeeds, so a
        /// cancelled Save As dialog or a failed write keeps the document open. No discards by
        /// accepting changes, and Cancel keeps it open.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            Ensure.Any.IsNotNull(callback, nameof(callback));

            if (!IsChanged)
            {
                callback(true);
                return;
            }

            MessageBoxResult result = DialogService.ShowYesNoCancel($"Save changes to runbook '{RunbookName}' before closing?", "Save Changes?");

            switch (result)
            {
                case MessageBoxResult.Yes:
                    callback(OnSave());
                    break;
                case MessageBoxResult.No:
                    AcceptChanges();
                    callback(true);
                    break;
                case MessageBoxResult.Cancel:
                    callback(false);
                    break;
            }
        }

        [NoChangeTracking]
        public int SelectedGroupIndex
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public string Description
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Depends only on RunbookType, which is fixed at construction, so these flags never change
        /// for a given document.
        /// </summary>
        public bool IsCheckpointSupported => RunbookType.SupportsWorkflow();

        public bool IsExceptionHandlingSupported => RunbookType == AutomationRunbookType.PowerShell;

        public bool LogProgress
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        public bool LogVerbose
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Goes through the same 500 ms throttle as any other request, so validation runs after a
        /// short delay rather than immediately.
        /// </summary>
        public void ForceValidation()
        {
            ValidationRequested = true;
        }

        public string RunbookName
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        [NoChangeTracking]
        public ValidationResult ValidationResult
        {
            get; set => this.RaiseAndSetIfChanged(ref field, value);
        }

        /// <summary>
        /// Used as the suggested name in the save dialogs; it is only the runbook name, with no
        /// directory or extension.
        /// </summary>
        public string GetDefaultFilePath()
        {
            return RunbookName;
        }

        /// <summary>
        /// Testing always uploads the current draft first. It stops quietly when there is no active
        /// account, the upload fails or is declined, or the post-upload lookup left RunbookAsset
        /// null, and otherwise opens a test-job window for the uploaded runbook.
        /// </summary>
        public async Task OnTestRunbookDraft()
        {
            if (AzureService.ActiveAutomationAccount == null)
            {
                return;
            }

            bool isUploaded = await OnUploadRunbookDraft();

            if (!isUploaded)
            {
                return;
            }

            if (RunbookAsset == null)
            {
                return;
            }

            AutomationTestJobViewModel viewModel = ViewModelFactory.AutomationTestJobViewModel(RunbookAsset);
            DialogService.ShowWindow(viewModel);
        }

        /// <summary>
        /// Synchronous counterpart of ReloadAsync run under a busy cursor. Unlike ReloadAsync, it
        /// does not copy the loaded fields into RunbookName, Description or the logging properties,
        /// and it does not re-run activation.
        /// </summary>
        public void Reload()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return;
            }

            using (ShowBusyCursor())
            {
                IRunbook deserializedModel = _runbookSerializer.DeserializeFromFile(FilePath);
                deserializedModel.Name = deserializedModel.Name.IfNullOrEmpty(Path.GetFileNameWithoutExtension(FilePath));
                Runbook = deserializedModel;

                OnReload();
                AcceptChanges();
            }
        }

        public virtual void ResolveSmartConnections()
        {
        }

        public abstract IRunbookStudioScreen CreateTaskScreen();

        /// <summary>
        /// Called on every activation, so each time the document becomes active the message service
        /// receives a fresh task screen from the derived class.
        /// </summary>
        public void ShowTaskScreen()
        {
            IRunbookStudioScreen taskScreen = CreateTaskScreen();
            _messageService.ActivateTaskScreen(taskScreen);
        }

        public override string ToString()
        {
            return DisplayName;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the Azure-connection and account property helpers registered with _cleanUp.
            _cleanUp.Dispose();
        }

        /// <summary>
        /// Reuses the cloud runbook with this name when one exists, otherwise creates one whose
        /// ResourceId extends the account's, e.g. ".../runbooks/Nightly". Either way, the local
        /// description, logging flags and the draft content from the derived class overwrite what
        /// was there.
        /// </summary>
        protected async Task<AutomationRunbook> BuildRunbookAsset(AutomationAccount account)
        {
            AutomationRunbook? runbook = await RunbookService.FindByNameAsync(account, RunbookName);

            if (runbook == null)
            {
                runbook = new AutomationRunbook(RunbookName)
                {
                    AccountId = account.Id,
                    ResourceId = $"{account.ResourceId}/runbooks/{RunbookName}",
                    Location = account.Location,
                    RunbookType = RunbookType
                };
            }

            runbook.Description = Description;
            runbook.LogActivityTrace = LogActivityTrace;
            runbook.LogProgress = LogProgress;
            runbook.LogVerbose = LogVerbose;

            string draftContent = await GetRunbookDraftContent();

            runbook.Draft = new AutomationRunbookDraft
            {
                Content = draftContent
            };

            return runbook;
        }

        public abstract void AcceptChanges();

        public abstract void AddNewActivity(Activity activity);

        protected abstract Task<string> GetRunbookDraftContent();

        /// <summary>
        /// The default result has no errors and so is valid, which lets uploads proceed unless a
        /// derived class adds checks.
        /// </summary>
        protected virtual ValidationResult GetUploadValidationResult()
        {
            return new ValidationResult();
        }

        protected override void OnActivate()
        {
            // Revalidates each time the document becomes active, then shows its task screen.
            ValidationRequested = true;

            ShowTaskScreen();
        }

        protected abstract void OnReload();

        protected abstract void OnValidate();

        /// <summary>
        /// Returns true when upload validation passes; otherwise the user decides in the validation
        /// dialog, and a null dialog result counts as refusal.
        /// </summary>
        private bool CheckForUploadErrors()
        {
            ValidationResult validationResult = GetUploadValidationResult();

            if (validationResult.IsValid)
            {
                return true;
            }

            return DialogService.ShowValidationResultDialog(RunbookName, validationResult) ?? false;
        }

        private bool ConfirmUploadDraft()
        {
            // Asks before overwriting only when the cloud runbook already exists with a creation
            // time and its draft cannot be matched to the one last read back into RunbookAsset. A
            // draft missing on either side, or a differing last-modified time, means the cloud
            // copy may have changed since then. The account is non-null here because
            // OnUploadRunbookDraft checks it first.
            AutomationRunbook? existingRunbook = RunbookService.FindByName(AzureService.ActiveAutomationAccount!, RunbookName);

            if (existingRunbook == null)
            {
                return true;
            }

            if (!existingRunbook.CloudCreatedOn.HasValue)
            {
                return true;
            }

            if (RunbookAsset?.Draft == null || existingRunbook.Draft == null)
            {
                return ShowConfirmationMessage();
            }

            if (existingRunbook.Draft.CloudLastModifiedOn != RunbookAsset.Draft.CloudLastModifiedOn)
            {
                return ShowConfirmationMessage();
            }

            return true;

            bool ShowConfirmationMessage()
            {
                AutomationAccount account = AzureService.ActiveAutomationAccount!;
                string warning = $"The Automation account '{account}' has a runbook named '{RunbookName}' which may be different from this version. Do you want to overwrite it?";
                MessageBoxResult result = DialogService.ShowYesOrNo(warning);
                return result == MessageBoxResult.Yes;
            }
        }

        private static string FormatDisplayName(string runbookName, bool isChanged)
        {
            // Appends an asterisk to mark unsaved changes.
            return isChanged ? $"{runbookName}*" : runbookName;
        }

        private void OnCloseAll()
        {
            DocumentManager.CloseAllDocuments();
        }

        private void OnCloseAllButThis()
        {
            DocumentManager.CloseAllButThis(this);
        }

        private void OnCopyFilePathToClipboard()
        {
            Ensure.String.IsNotNull(FilePath);

            FileService.CopyTextToClipboard(FilePath);
        }

        private void OnOpenFolderLocation()
        {
            Ensure.String.IsNotNull(FilePath);
            // Path.GetDirectoryName returns null for a root path, which is turned into a
            // RunbookStudioException that the command's own exception handling receives.
            string directory = Path.GetDirectoryName(FilePath) ?? throw new RunbookStudioException($"Could not get directory name from  '{FilePath}'");

            FileService.OpenFolderLocation(directory);
        }

        /// <summary>
        /// Saves in place only when there is a path and NotEqualsIgnoreCase reports false for its
        /// file name against RunbookName. Otherwise, e.g. a file Nightly.ps1 for a runbook renamed
        /// Weekly, the user picks a new path, so the renamed runbook does not overwrite the old
        /// file.
        /// </summary>
        private bool OnSave()
        {
            string? filePath = FilePath;

            if (!string.IsNullOrEmpty(filePath))
            {
                string? filename = Path.GetFileNameWithoutExtension(filePath);
                if (!filename.NotEqualsIgnoreCase(RunbookName))
                {
                    return filePath.IsNotNullOrEmpty() && OnSave(filePath);
                }
            }

            // Otherwise, fall back on the Save As dialog
            string defaultFileFilter = RunbookType.GetDefaultExtension();
            string fileFilter = RunbookType.GetRunbookFileFilter();
            // An empty result means the dialog was cancelled, which returns false without writing.
            filePath = DialogService.ShowSaveFileDialog(GetDefaultFilePath(), fileFilter, defaultFileFilter);
            return !string.IsNullOrEmpty(filePath) && OnSave(filePath);
        }

        /// <summary>
        /// Writes the model, adopts the new path, clears the dirty state and records the document
        /// as recently saved. Only RunbookStudioException is reported here as false; other
        /// exceptions reach the caller, which for the Save commands is their ThrownExceptions
        /// handler.
        /// </summary>
        private bool OnSave(string filePath)
        {
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            using (ShowBusyCursor())
            {
                try
                {
                    _runbookSerializer.SerializeToFile(Runbook, filePath, true);
                    FilePath = filePath;
                    AcceptChanges();

                    AcceptChanges();

                    DocumentManager.UpdateRecentlySaved(this);

                    return true;
                }
                catch (RunbookStudioException ex)
                {
                    ShowError($"Failed to save runbook {RunbookName}. {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Always shows the dialog, even when the document already has a path, and returns false if
        /// it is cancelled.
        /// </summary>
        private bool OnSaveAs()
        {
            string defaultFileFilter = RunbookType.GetDefaultExtension();
            string fileFilter = RunbookType.GetRunbookFileFilter();
            string filePath = DialogService.ShowSaveFileDialog(GetDefaultFilePath(), fileFilter, defaultFileFilter);

            return !string.IsNullOrEmpty(filePath) && OnSave(filePath);
        }

        /// <summary>
        /// The steps run in order: active account, upload validation, overwrite confirmation, then
        /// the upload under a busy overlay. After a successful upload the runbook is fetched again
        /// so RunbookAsset holds the cloud copy that later confirmations compare against. Any
        /// exception is shown to the user and reported as false.
        /// </summary>
        private async Task<bool> OnUploadRunbookDraft()
        {
            try
            {
                AutomationAccount? account = AzureService.ActiveAutomationAccount;

                if (account == null || !CheckForUploadErrors())
                {
                    return false;
                }

                bool allowedToOverwrite = ConfirmUploadDraft();

                if (!allowedToOverwrite)
                {
                    return false;
                }

                using (ShowBusyOverlay($"Uploading runbook draft to {account} ..."))
                {
                    AutomationRunbook runbook = await BuildRunbookAsset(account);

                    FluentResults.Result result = await RunbookService.UploadDraftAsync(runbook);

                    if (result.IsFailed)
                    {
                        // The service's error list is shown, and no fetch or task-screen refresh
                        // follows.
                        ShowError(result.Errors);
                        return false;
                    }

                    AutomationRunbook? uploadedRunbook = await RunbookService.FindByNameAsync(account, RunbookName);
                    RunbookAsset = uploadedRunbook;

                    MessageService.RefreshTaskScreen();

                    return true;
                }
            }
            catch (Exception ex)
            {
                ShowError($"Failed to upload runbook draft to Azure. {ex.Message}");
                return false;
            }
        }

        private void OnZoom100()
        {
            ZoomLevel = 1.0;
        }

        private void OnZoomIn()
        {
            // Steps by 0.1 and clamps at the maximum, e.g. 1.75 becomes 1.8 rather than 1.85.
            ZoomLevel = Math.Min(MaxZoomLevel, ZoomLevel + 0.1);
        }

        private void OnZoomOut()
        {
            // Steps down by 0.1 and clamps at the minimum, e.g. 0.55 becomes 0.5 rather than 0.45.
            ZoomLevel = Math.Max(MinZoomLevel, ZoomLevel - 0.1);
        }
    }
}
