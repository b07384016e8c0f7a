/*
 * Gives the runbook's verbose, progress and activity-trace logging settings as an editable group.
 * Each value is copied from the runbook once and then pushed back whenever it changes here.
 * Changes made to the runbook elsewhere after construction are not reflected in this group.
 */
using ReactiveUI;
using EnsureThat;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Displays logging options as a singular group
/// </summary>
public class RunbookLoggingViewModel : GroupViewModel
{
    public RunbookLoggingViewModel(IRunbookViewModel runbook, IMessageService messageService) : base(messageService, "Logging and Tracing")
    {
        Ensure.Any.IsNotNull(runbook, nameof(runbook));

        Icon = Glyphs.LogLarge;

        // The fields must be seeded before the bindings below. WhenAnyValue emits the current
        // value at once, and an unseeded default would overwrite the runbook's setting.
        LogVerbose = runbook.LogVerbose;
        LogProgress = runbook.LogProgress;
        LogActivityTrace = runbook.LogActivityTrace;

        this.WhenAnyValue(x => x.LogVerbose).BindTo(runbook, x => x.LogVerbose);
        this.WhenAnyValue(x => x.LogProgress).BindTo(runbook, x => x.LogProgress);
        this.WhenAnyValue(x => x.LogActivityTrace).BindTo(runbook, x => x.LogActivityTrace);
    }

    private LogActivityTrace _logActivityTrace;
    public LogActivityTrace LogActivityTrace
    {
        get => _logActivityTrace;
        set => this.RaiseAndSetIfChanged(ref _logActivityTrace, value);
    }

    private bool _logProgress;
    public bool LogProgress
    {
        get => _logProgress;
        set => this.RaiseAndSetIfChanged(ref _logProgress, value);
    }

    private bool _logVerbose;
    public bool LogVerbose
    {
        get => _logVerbose;
        set => this.RaiseAndSetIfChanged(ref _logVerbose, value);
    }
}
