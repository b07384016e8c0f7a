/*
 * Sealed RunbookStudioException subtype with no members of its own; each constructor passes its
 * arguments straight to the base.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class InvalidServiceException : RunbookStudioException
    {
        public InvalidServiceException() { }
        public InvalidServiceException(string message) : base(message) { }
        public InvalidServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
