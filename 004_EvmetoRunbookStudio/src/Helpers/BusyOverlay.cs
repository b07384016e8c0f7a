using EnsureThat;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Using this class blocks the shell from performing explorer operations while
/// a busy operation is in process.
/// </summary>
public sealed class BusyOverlay : IBusyStatus
{
    private readonly IShellViewModel _screen;

    /// <summary>
    /// Sets the message before raising IsBusy. Wrap the busy work in a using block so that Dispose
    /// runs.
    /// </summary>
    public BusyOverlay(IShellViewModel screen, string statusMessage)
    {
        _screen = Ensure.Any.IsNotNull(screen, nameof(screen));
        _screen.BusyStatus = statusMessage;
        _screen.IsBusy = true;
    }

    public string StatusMessage
    {
        get { return _screen.BusyStatus; }
        set { _screen.BusyStatus = value; }
    }

    /// <summary>
    /// Resets the shell unconditionally. Nothing is counted, so the first Dispose among nested
    /// overlays ends the busy state.
    /// </summary>
    public void Dispose()
    {
        _screen.BusyStatus = string.Empty;
        _screen.IsBusy = false;
    }
}
