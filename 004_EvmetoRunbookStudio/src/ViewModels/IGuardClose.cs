using System;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Indicates that the implementor should be notified before closing and may cancel the close operation.
    /// </summary>
    public interface IGuardClose : IClose
    {
        /// <summary>
        /// Determines whether the implementor can close.
        /// </summary>
        /// <param name="callback">The implementor passes its decision to the callback.</param>
        void CanClose(Action<bool> callback);
    }
}
