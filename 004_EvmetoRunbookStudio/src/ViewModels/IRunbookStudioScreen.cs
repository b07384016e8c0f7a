namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// A screen the shell conducts: it has a display name, activates, deactivates and may be asked
    /// whether it can close.
    /// </summary>
    public interface IRunbookStudioScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, INotifyPropertyChangedEx
    {
    }
}
