/*
 * Shows the application's license state and the two identifiers read from the license service, and
 * offers commands to import a license file, request client or server licenses, and copy either
 * identifier to the clipboard. LicenseStatus is fed by an observable on the service's
 * AppLicenseStatus, which is held in a disposable group that Dispose releases. Each command
 * handler calls ApplicationStatus.IsBusy() before its service call and turns a
 * RunbookStudioException into an error dialog; other exception types are not caught here.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class AppLicenseInformationViewModel : RunbookStudioView
{
    /// <summary>
    /// Dialog filter pairs: the first entry limits the picker to .kasl files and the second allows
    /// any file.
    /// </summary>
    private const string RunbookStudioFileFilter = "Runbook Studio License (*.kasl)|*.kasl|All Files (*.*)|*.*";
    private readonly IFileService _fileService;
    private readonly IDialogService _dialogService;
    private readonly ILicenseService _licenseService;
    private readonly ObservableAsPropertyHelper<AppLicenseStatus> _appLicenseStatus;
    private readonly CompositeDisposable _cleanUp = new();

    public AppLicenseInformationViewModel(IDialogService dialogService, IFileService fileService, ILicenseService licenseService, IMessageService messageService)
        : base(messageService)
    {
        _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        // WhenAnyValue follows the nested path through the license service, so LicenseStatus
        // updates only when the service raises change notification for AppLicenseStatus; the
        // helper goes into _cleanUp so the subscription ends with this view model.
        _appLicenseStatus = this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
            .ToProperty(this, x => x.LicenseStatus)
            .DisposeWith(_cleanUp);

        AddLicense = ReactiveCommand.Create(OnAddLicense);
        RequestClientLicense = ReactiveCommand.Create(OnRequestClientLicense);
        RequestServerLicense = ReactiveCommand.Create(OnRequestServerLicense);
        CopyServerIdToClipboard = ReactiveCommand.Create(OnCopyServerIdToClipboard);
        CopyClientIdToClipboard = ReactiveCommand.Create(OnCopyClientIdToClipboard);
    }

    public ReactiveCommand<Unit, Unit> AddLicense { get; }
    public string ClientId => _licenseService.FingerPrint;
    public ReactiveCommand<Unit, Unit> CopyClientIdToClipboard { get; }
    public ReactiveCommand<Unit, Unit> CopyServerIdToClipboard { get; }

    public AppLicenseStatus LicenseStatus => _appLicenseStatus.Value;
    public ReactiveCommand<Unit, Unit> RequestClientLicense { get; }
    public ReactiveCommand<Unit, Unit> RequestServerLicense { get; }

    public string ServerId => _licenseService.SystemId.ToString("D");
    protected override void Dispose(bool disposing)
    {
        // Disposes the status subscription before the base class tears down.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    private void OnAddLicense()
    {
        try
        {
            // FirstOrDefault yields null when the dialog returns no paths, such as on cancel, and
            // the next check turns that into an early return without touching the service.
            var licenseFilePath = _dialogService.ShowOpenFileDialog(multiSelect: false, filter: RunbookStudioFileFilter).FirstOrDefault();
            if (string.IsNullOrEmpty(licenseFilePath))
            {
                return;
            }

            ApplicationStatus.IsBusy();
            _licenseService.AddApplicationLicense(licenseFilePath);
        }
        catch (RunbookStudioException ex)
        {
            // Only RunbookStudioException is shown to the user; any other exception leaves this
            // handler unhandled.
            _dialogService.ShowError(ex.Message);
        }
    }

    private void OnCopyClientIdToClipboard()
    {
        try
        {
            ApplicationStatus.IsBusy();
            // ClientId is read at the time of the copy, so it reflects the service's current
            // FingerPrint.
            _fileService.CopyTextToClipboard(ClientId);
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message);
        }
    }

    private void OnCopyServerIdToClipboard()
    {
        try
        {
            ApplicationStatus.IsBusy();
            _fileService.CopyTextToClipboard(ServerId);
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message);
        }
    }

    private void OnRequestClientLicense()
    {
        try
        {
            ApplicationStatus.IsBusy();
            _licenseService.RequestClientLicense();
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message);
        }
    }

    private void OnRequestServerLicense()
    {
        try
        {
            ApplicationStatus.IsBusy();
            _licenseService.RequestServerLicense();
        }
        catch (RunbookStudioException ex)
        {
            _dialogService.ShowError(ex.Message);
        }
    }
}
