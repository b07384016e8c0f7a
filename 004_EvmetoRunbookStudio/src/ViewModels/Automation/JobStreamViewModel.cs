/*
 * Wraps one automation job stream record for display: the summary is fixed once at construction,
 * the other properties read straight through to the wrapped stream, and a command hands the whole
 * stream to the dialog service for a details view, with any failure shown as an error.
 */
using System;
using System.Reactive;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public sealed class JobStreamViewModel
{
    private readonly AutomationJobStream _jobStream;

    public JobStreamViewModel(AutomationJobStream jobStream, IDialogService dialogService)
    {
        _jobStream = Ensure.Any.IsNotNull(jobStream, nameof(jobStream));
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        // Taken once here, unlike the other properties, which read the stream on each access.
        Summary = _jobStream.Summary.GetFirstLine();

        ShowStreamDetails = ReactiveCommand.Create(() => dialogService.ShowJobStreamDetails(jobStream));
        ShowStreamDetails.ThrownExceptions.Subscribe(dialogService.ShowError);
    }

    public ReactiveCommand<Unit, Unit> ShowStreamDetails { get; }

    public DateTimeOffset? CreationTime => _jobStream.CreateTime;
    public JobStreamType StreamType => _jobStream.StreamType;
    public string StreamText => _jobStream.StreamText;
    public string Summary { get; }

}
