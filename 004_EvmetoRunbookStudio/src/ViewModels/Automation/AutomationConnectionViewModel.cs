/*
 * Tree-node view model for one automation connection. It reads the name, type, sync status, status
 * message and the formatted cloud and local modified times from the model once, in the
 * constructor. Its commands hand work to the connection service: delete (after the user confirms),
 * download, upload and license-key update, with any errors the service returns passed to
 * ShowErrorsIfAny. Update opens an edit dialog, and AddToRunbook inserts a get-connection activity
 * into the active graphical runbook. Download and Upload are enabled only while the service
 * reports a connection.
 */
using System.Globalization;
using System.Reactive;
using System.Windows;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AutomationConnectionViewModel : ResourceViewModel, IRunbookActivityFactory, IEnableDragging, IEnableDelete, IEnableUpdate
    {
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly IAutomationConnectionService _connectionService;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;

        public AutomationConnectionViewModel(
            AutomationConnection connection,
            IAutomationConnectionService connectionService,
            IDocumentManager documentManager,
            IDialogService dialogService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base(connection.Name, messageService)
        {
            Connection = EnsureArg.IsNotNull(connection, nameof(connection));
            ConnectionType = connection.ConnectionTypeName;

            _connectionService = Ensure.Any.IsNotNull(connectionService);
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);
            _documentManager = Ensure.Any.IsNotNull(documentManager);
            _dialogService = Ensure.Any.IsNotNull(dialogService);

            // Delivered on the main-thread scheduler so that IsConnected changes, and the
            // CanExecute updates of Download and Upload, are raised on the UI thread.
            _isConnected = connectionService
                .ConnectionStateChanged
                .ToProperty(this, x => x.IsConnected, false, RxSchedulers.MainThreadScheduler);

            SyncStatus = connection.SyncStatus;
            StatusMessage = connection.StatusMessage;

            CloudModifiedTime = FormatDateTime(connection.CloudLastModifiedOn);
            LocalModifiedTime = FormatDateTime(connection.LastModifiedOn);

            AddToRunbook = ReactiveCommand.Create<Point?>(OnAddActivity);
            Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
            Update = ReactiveCommand.Create(OnUpdate);

            // Only Download and Upload depend on the connection; Delete, Update, UpdateLicenseKey
            // and AddToRunbook can run at any time.
            var canExecute = this.WhenAnyValue(x => x.IsConnected);
            Download = ReactiveCommand.CreateFromTask(OnDownloadAsync, canExecute);
            Upload = ReactiveCommand.CreateFromTask(OnUploadAsync, canExecute);
            UpdateLicenseKey = ReactiveCommand.CreateFromTask(OnUpdateLicenseKey);
        }

        public string CloudModifiedTime { get; }

        public AutomationConnection Connection { get; }

        public string ConnectionType { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> Download { get; }

        public ReactiveCommand<Unit, Unit> UpdateLicenseKey { get; }

        public bool IsConnected => _isConnected.Value;

        public string LocalModifiedTime { get; }

        public ReactiveCommand<Unit, Unit> Update { get; }

        public ReactiveCommand<Unit, Unit> Upload { get; }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        /// <summary>
        /// A missing value shows as "-"; otherwise the value is converted to local time and
        /// formatted with the invariant general pattern, month/day/year followed by 24-hour time
        /// with seconds.
        /// </summary>
        private static string FormatDateTime(DateTimeOffset? value)
        {
            return value?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
        }

        /// <summary>
        /// Does nothing unless the active document is a graphical runbook; the activity refers to
        /// this connection by Name, and the optional drop position is passed on unchanged.
        /// </summary>
        private void OnAddActivity(Point? position)
        {
            if (_documentManager.ActiveDocument is not IGraphicalRunbookViewModel runbook)
            {
                return;
            }

            runbook.AddGetConnectionActivity(Name, position);
        }

        private async Task OnDeleteAsync()
        {
            // Declining the confirmation leaves the connection untouched.
            if (!_dialogService.ConfirmDeleteAutomationConnection(Connection.Name))
            {
                return;
            }

            ShowErrorsIfAny(await _connectionService.DeleteAsync(Connection));
        }

        private async Task OnDownloadAsync()
        {
            ShowErrorsIfAny(await _connectionService.DownloadAsync(Connection));
        }

        private void OnUpdate()
        {
            // The edit dialog's view model is disposed once ShowDialog has been called and the
            // method exits.
            using var item = _viewModelFactory.AddOrUpdateAutomationConnectionViewMode(Connection);
            _dialogService.ShowDialog(item);
        }

        private async Task OnUploadAsync()
        {
            ShowErrorsIfAny(await _connectionService.CreateOrUpdateAsync(Connection));
        }

        /// <summary>
        /// Updates the license key of this single connection, unlike the account-wide command on
        /// the parent node.
        /// </summary>
        private async Task OnUpdateLicenseKey()
        {
            ShowErrorsIfAny(await _connectionService.UpdateLicenseKeysAsync(Connection));
        }
    }
}
