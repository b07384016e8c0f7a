using System;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Provides status messages when the current thread is busy
    /// </summary>
    public interface IBusyStatus : IDisposable
    {
        /// <summary>
        /// Current status message, shown to the user
        /// </summary>
        string StatusMessage { get; set; }
    }
}
