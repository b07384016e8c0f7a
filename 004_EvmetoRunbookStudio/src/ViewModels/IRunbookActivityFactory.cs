using System.Windows;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Provides a factory to create runbook activities.
    /// </summary>
    public interface IRunbookActivityFactory
    {
        /// <summary>
        /// Gets the command to add to the runbook.
        /// </summary>
        ReactiveCommand<Point?, System.Reactive.Unit> AddToRunbook { get; }
    }
}
