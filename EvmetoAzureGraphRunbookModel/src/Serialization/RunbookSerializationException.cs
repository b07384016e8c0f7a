using System;

namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    /// <summary>
    /// Thrown when a graph runbook text cannot be read.
    /// </summary>
    public sealed class RunbookSerializationException : Exception
    {
        public RunbookSerializationException(string message)
            : base(message)
        {
        }

        public RunbookSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
