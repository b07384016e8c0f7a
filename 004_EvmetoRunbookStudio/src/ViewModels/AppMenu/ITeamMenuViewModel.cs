using ReactiveUI;
using System.Reactive;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    /// <summary>
    /// Provides an interface for the authentiation context menu.
    /// </summary>
    public interface ITeamMenuViewModel : System.IDisposable
    {
        /// <summary>
        /// Gets the change authentication command.
        /// </summary>
        ReactiveCommand<Unit, Unit> Authentication { get; }

        /// <summary>
        /// Gets the active tile from the list.
        /// </summary>
        object? CurrentPanel { get; }

        /// <summary>
        /// Manage local profiles.
        /// </summary>
        ReactiveCommand<Unit, Unit> Profiles { get; }
    }
}
