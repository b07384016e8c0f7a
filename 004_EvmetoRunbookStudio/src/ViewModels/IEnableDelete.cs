using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides an interface to for types which allow delete opitons.
    /// </summary>
    public interface IEnableDelete
    {
        /// <summary>
        /// Gets the delete command.
        /// </summary>
        ReactiveCommand<Unit, Unit> Delete { get; }
    }
}
