/*
 * Sealed RunbookStudioException subtype adding nothing beyond the parameterless, message and
 * message-plus-inner constructors that forward to the base.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class RunbookStudioSerializationException : RunbookStudioException
    {
        public RunbookStudioSerializationException() { }
        public RunbookStudioSerializationException(string message) : base(message) { }
        public RunbookStudioSerializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
