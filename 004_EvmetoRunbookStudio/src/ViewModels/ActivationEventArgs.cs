/*
 * Event arguments that carry one settable flag, WasInitialized, for an activation.
 */
namespace Evmeto.RunbookStudio.ViewModels;

public class ActivationEventArgs : EventArgs
{
    public bool WasInitialized { get; set; }
}
