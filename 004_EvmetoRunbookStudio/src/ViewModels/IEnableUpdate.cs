using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface to for types which allow update opitons.
    /// </summary>
    public interface IEnableUpdate
    {
        /// <summary>
        /// Gets the update command.
        /// </summary>
        ReactiveCommand<Unit, Unit> Update { get; }
    }
}
