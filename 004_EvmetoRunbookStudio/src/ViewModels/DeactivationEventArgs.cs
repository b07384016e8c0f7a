/*
 * Event arguments carrying a settable flag telling whether a deactivation was a close.
 */
namespace Evmeto.RunbookStudio.ViewModels;

public class DeactivationEventArgs : EventArgs
{
    public bool WasClosed { get; set; }
}
