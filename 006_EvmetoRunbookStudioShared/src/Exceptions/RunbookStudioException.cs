using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    /// <summary>
    /// Base class for Runbook Studio exceptions
    /// </summary>
    [Serializable]
    public class RunbookStudioException : Exception
    {
        /// <summary>
        /// Default constructor override
        /// </summary>
        public RunbookStudioException() { }

        /// <summary>
        /// Default constructor override
        /// </summary>
        /// <param name="message">Exception message</param>
        public RunbookStudioException(string message)
          : base(message) { }

        /// <summary>
        /// Default constructor override
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public RunbookStudioException(string message, Exception innerException)
          : base(message, innerException) { }
    }
}
