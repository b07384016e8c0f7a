/*
 * Represents one automation certificate as a tree node. Its commands add a get-certificate
 * activity to the active graphical runbook, delete the certificate after confirmation, open an
 * update dialog, or download or upload the certificate through the certificate service. Download
 * and Upload are enabled only while IsConnected is true, which follows the service's connection
 * state on the main thread. Any errors returned by the service calls for delete, download and
 * upload are shown through ShowErrorsIfAny.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public class AutomationCertificateViewModel : ResourceViewModel, IRunbookActivityFactory, IEnableDragging, IEnableDelete, IEnableUpdate
    {
        public AutomationCertificateViewModel(AutomationCertificate certificate,
            IAutomationCertificateService certificateService,
            IDocumentManager documentManager,
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService)
            : base(certificate.Name, messageService)
        {
            _certificateService = Ensure.Any.IsNotNull(certificateService);
            _documentManager = Ensure.Any.IsNotNull(documentManager);
            _dialogService = Ensure.Any.IsNotNull(dialogService);
            _fileService = Ensure.Any.IsNotNull(fileService);
            // Keeps the latest connection state from the service as IsConnected, delivered on the
            // main thread so that command availability changes there.
            _isConnected = certificateService.ConnectionStateChanged.ToProperty(this, x => x.IsConnected, scheduler: RxSchedulers.MainThreadScheduler);

            Certificate = EnsureArg.IsNotNull(certificate, nameof(certificate));
            SyncStatus = certificate.SyncStatus;
            StatusMessage = certificate.StatusMessage;
            // Each timestamp is converted to local time and formatted once with the invariant
            // general pattern, or shown as "-" when it is missing. These strings are not refreshed
            // if the certificate changes after construction.
            ExpiryTime = certificate.ExpiryTime?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
            CloudModifiedTime = certificate.CloudLastModifiedOn?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";
            LocalModifiedTime = certificate.LastModifiedOn?.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) ?? "-";

            AddToRunbook = ReactiveCommand.Create<Point?>(OnAddActivity);
            Delete = ReactiveCommand.CreateFromTask(OnDeleteAsync);
            Update = ReactiveCommand.Create(OnUpdate);

            // Serves as the canExecute of Download and Upload, so both are disabled whenever the
            // service reports no connection.
            var connectedChanged = this.WhenAnyValue(x => x.IsConnected);

            Download = ReactiveCommand.CreateFromTask(OnDownloadAsync, connectedChanged);
            Upload = ReactiveCommand.CreateFromTask(OnUploadAsync, connectedChanged);
        }

        public AutomationCertificate Certificate { get; }
        public string CloudModifiedTime { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> Download { get; }
        public string ExpiryTime { get; }
        public bool IsConnected => _isConnected.Value;
        public string LocalModifiedTime { get; }
        public ReactiveCommand<Unit, Unit> Update { get; }
        public ReactiveCommand<Unit, Unit> Upload { get; }
        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        private readonly IAutomationCertificateService _certificateService;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;

        private void OnAddActivity(Point? position)
        {
            // Does nothing unless the active document is a graphical runbook. The drop position,
            // which may be null, is passed on unchanged along with this node's Name.
            if (_documentManager.ActiveDocument is not IGraphicalRunbookViewModel runbookViewModel)
            {
                return;
            }

            runbookViewModel.AddGetCertificateActivity(Name, position);
        }

        private async Task OnDeleteAsync()
        {
            // Returns without calling the service when the user declines the confirmation.
            if (!_dialogService.ConfirmDeleteAutomationCertificate(Certificate.Name))
            {
                return;
            }

            ShowErrorsIfAny(await _certificateService.DeleteAsync(Certificate));
        }

        private async Task OnDownloadAsync()
        {
            ShowErrorsIfAny(await _certificateService.DownloadAsync(Certificate));
        }

        private void OnUpdate()
        {
            // The update dialog shares this node's certificate, certificate service, file service
            // and message service.
            var certificateAssetViewModel = new UpdateCertificateAssetViewModel(Certificate, _certificateService, _fileService, MessageService);

            _dialogService.ShowDialog(certificateAssetViewModel);
        }

        private async Task OnUploadAsync()
        {
            ShowErrorsIfAny(await _certificateService.CreateOrUpdateAsync(Certificate));
        }
    }
}
