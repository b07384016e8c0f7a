/*
 * Wraps one automation credential as a tree leaf. Its sync status, status message and modified
 * times are read from the model once, at construction. Commands add a get-credential activity to
 * the active graphical runbook, delete after confirmation, open the edit dialog, and download or
 * upload through the credential service. Download and Upload are enabled only while IsConnected is
 * true; IsConnected follows the service's ConnectionStateChanged stream on the main thread. Every
 * service result is passed to ShowErrorsIfAny so failures reach the user.
 */
using System.Globalization;
using System.Reactive;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AutomationCredentialViewModel : ResourceViewModel, IRunbookActivityFactory, IEnableDragging, IEnableDelete, IEnableUpdate
    {
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly IAutomationCredentialService _credentialService;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;

        public AutomationCredentialViewModel(
            AutomationCredential credential,
            IAutomationCredentialService credentialService,
            IDocumentManager documentManager,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory)
            : base(credential.Name, messageService)
        {
            Credential = EnsureThat.EnsureArg.IsNotNull(credential, nameof(credential));
            _credentialService = EnsureThat.Ensure.Any.IsNotNull(credentialService);
            _documentManager = EnsureThat.Ensure.Any.IsNotNull(documentManager);
            _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService);
            _viewModelFactory = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

            // ToProperty keeps the default false until the first connection-state value arrives,
            // so Download and Upload start disabled.
            _isConnected = credentialService.ConnectionStateChanged
                .ToProperty(this, x => x.IsConnected, scheduler: RxSchedulers.MainThreadScheduler);

            // These values are copied from the model only here; nothing in this class refreshes
            // them later.
            SyncStatus = credential.SyncStatus;
            StatusMessage = credential.StatusMessage;
            CloudModifiedTime = FormatDateTime(credential.CloudLastModifiedOn);
            LocalModifiedTime = FormatDateTime(credential.LastModifiedOn);

            AddToRunbook = ReactiveCommand.Create<Point?>(OnAddActivity);
            Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
            Update = ReactiveCommand.Create(OnUpdate);

            IObservable<bool> connected = this.WhenAnyValue(x => x.IsConnected);
            // Passing the connected stream as canExecute disables both commands while
            // disconnected.
            Download = ReactiveCommand.CreateFromTask(OnDownloadAsync, connected);
            Upload = ReactiveCommand.CreateFromTask(OnUploadAsync, connected);
        }

        public string CloudModifiedTime { get; }

        public AutomationCredential Credential { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> Download { get; }

        public bool IsConnected => _isConnected.Value;

        public string LocalModifiedTime { get; }

        public ReactiveCommand<Unit, Unit> Update { get; }

        public ReactiveCommand<Unit, Unit> Upload { get; }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        private static string FormatDateTime(DateTimeOffset? value)
        {
            // Null yields "-"; otherwise the value is converted to the local offset and printed
            // with the invariant "G" pattern, month/day/year followed by 24-hour time.
            return value?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
        }

        private void OnAddActivity(Point? position)
        {
            // When the active document is not a graphical runbook, the command does nothing.
            if (_documentManager.ActiveDocument is not IGraphicalRunbookViewModel runbook)
            {
                return;
            }

            // The activity references the credential by its Name; a null position is passed
            // through unchanged.
            runbook.AddGetCredentialActivity(Name, position);
        }

        private async Task OnDeleteAsync()
        {
            // Declining the confirmation returns before any service call is made.
            if (!_dialogService.ConfirmDeleteAutomationCredential(Credential.Name))
            {
                return;
            }

            ShowErrorsIfAny(await _credentialService.DeleteAsync(Credential));
        }

        private async Task OnDownloadAsync()
        {
            ShowErrorsIfAny(await _credentialService.DownloadAsync(Credential));
        }

        private void OnUpdate()
        {
            using AddOrUpdateAutomationCredentialViewModel viewModel = _viewModelFactory.AddOrUpdateAutomationCredentialViewModel(Credential);
            _dialogService.ShowDialog(viewModel);
        }

        private async Task OnUploadAsync()
        {
            // Upload goes through CreateOrUpdateAsync, so it creates the cloud credential or
            // overwrites an existing one.
            ShowErrorsIfAny(await _credentialService.CreateOrUpdateAsync(Credential));
        }
    }
}
