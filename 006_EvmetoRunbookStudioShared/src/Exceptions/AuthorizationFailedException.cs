/*
 * Sealed exception derived from RunbookStudioException, offering the usual constructors: none, a
 * message, or a message plus the inner exception that caused it.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    public sealed class AuthorizationFailedException : RunbookStudioException
    {
        public AuthorizationFailedException()
        {
        }

        public AuthorizationFailedException(string message)
            : base(message)
        {
        }

        public AuthorizationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
