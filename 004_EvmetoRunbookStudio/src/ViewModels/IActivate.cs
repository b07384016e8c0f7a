using System;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
	/// Handles activation of the conductors descendants.
	/// </summary>
    public interface IActivate
    {
        /// <summary>
        /// True once Activate has run and the Activated event has been raised.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Activates the implementor.
        /// </summary>
        void Activate();

        /// <summary>
        /// Raised after activation occurs.
        /// </summary>
        event EventHandler<ActivationEventArgs> Activated;
    }
}
