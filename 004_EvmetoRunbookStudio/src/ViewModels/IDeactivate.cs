using System;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Handles deactivation of the conductors descendants.
    /// </summary>
    public interface IDeactivate
    {
        /// <summary>
        /// Raised when a screen is attempting to deactivate itself.
        /// </summary>
        event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

        ///<summary>
        /// Deactivates the implementor.
        ///</summary>
        ///<param name="close">Indicates whether or not to close the item after deactivating it.</param>
        void Deactivate(bool close);

        /// <summary>
        /// Raised after a screen is deactivated.
        /// </summary>
        event EventHandler<DeactivationEventArgs> Deactivated;
    }
}
