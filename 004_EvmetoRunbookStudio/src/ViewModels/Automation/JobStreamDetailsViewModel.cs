/*
 * Dialog model that shows one job stream's type, summary and full text, and copies the text to the
 * clipboard.
 */
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class JobStreamDetailsViewModel : DialogWindowBase
{
    private readonly AutomationJobStream _jobStream;

    public JobStreamDetailsViewModel(AutomationJobStream jobStream, IFileService fileService, IMessageService messageService)
        : base(messageService)
    {
        ArgumentNullException.ThrowIfNull(fileService);
        _jobStream = EnsureArg.IsNotNull(jobStream);
        // Copies the full stream text. Any failure while copying goes to ShowError instead of
        // leaving the command.
        CopyToClipboard = ReactiveCommand.Create(() => { fileService.CopyTextToClipboard(Details); });
        CopyToClipboard.ThrownExceptions.Subscribe(ShowError);
    }

    public ReactiveCommand<Unit, Unit> CopyToClipboard { get; }
    public string Details => _jobStream.StreamText;
    public JobStreamType StreamType => _jobStream.StreamType;
    public string Summary => _jobStream.Summary;
}
