/*
 * Sealed RunbookStudioException subtype whose three constructors only forward the message and
 * inner exception to the base class.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class InvalidRunbookException : RunbookStudioException
    {
        public InvalidRunbookException() { }
        public InvalidRunbookException(string message) : base(message) { }
        public InvalidRunbookException(string message, Exception innerException) : base(message, innerException) { }
    }
}
