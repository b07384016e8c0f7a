/*
 * Edit dialog for an automation certificate in which only the description can change; expiry,
 * thumbprint and exportability are copied once from the certificate for display. Saving writes the
 * edited description onto the same certificate object, sends it through the certificate service
 * and keeps the returned value in Result. A copy command puts the thumbprint on the clipboard
 * through the file service.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class UpdateCertificateAssetViewModel : SaveDialogWindowBase
{
    private readonly IAutomationCertificateService _certificateService;
    private string _description;

    public UpdateCertificateAssetViewModel(AutomationCertificate certificate,
                                           IAutomationCertificateService certificateService,
                                           IFileService fileService,
                                           IMessageService messageService) : base(messageService)
    {
        _certificateService = certificateService;

        Certificate = Ensure.Any.IsNotNull(certificate, nameof(certificate));
        Description = certificate.Description;
        Expiration = certificate.ExpiryTime;
        Thumbprint = certificate.Thumbprint;
        IsExportable = certificate.IsExportable;

        // Thumbprint has no setter, so this observable reports only its value at construction; the
        // copy command is enabled for the dialog's life only if that thumbprint was neither null
        // nor empty.
        IObservable<bool> thumbPrintValidation = this.WhenAnyValue(x => x.Thumbprint)
                                                   .SelectNotNullOrEmpty();
        CopyThumbprint = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(Thumbprint), thumbPrintValidation);
    }

    public AutomationCertificate Certificate { get; }

    public string CertificateName => Certificate.Name;

    public ReactiveCommand<Unit, Unit> CopyThumbprint { get; }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public DateTimeOffset? Expiration { get; }

    public bool IsExportable { get; }

    public string Thumbprint { get; }

    protected override async Task DoSave()
    {
        // The certificate is changed in place before the service call, so the caller's instance
        // holds the new description even if the call then fails.
        Certificate.Description = Description;
        Result = await _certificateService.CreateOrUpdateAsync(Certificate);
    }
}
