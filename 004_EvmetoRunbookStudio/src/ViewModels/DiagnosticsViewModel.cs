/*
 * Holds a diagnostics text that must be non-empty and offers a Copy command that puts that text on
 * the clipboard through the file service.
 */
using System;
using System.Reactive;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public class DiagnosticsViewModel : DialogWindowBase
{
    public DiagnosticsViewModel(IMessageService messageService, IFileService fileService, string diagnostics)
        : base(messageService)
    {
        // fileService is only checked here and is not stored in a field; the command's lambda
        // captures the parameter.
        Ensure.Any.IsNotNull(fileService, nameof(fileService));

        Diagnostics = Ensure.String.IsNotNullOrEmpty(diagnostics, nameof(diagnostics));
        Copy = ReactiveCommand.Create(() =>
        {
            fileService.CopyTextToClipboard(Diagnostics);
        });
    }

    public ReactiveCommand<Unit, Unit> Copy { get; }
    public string Diagnostics { get; }
}
