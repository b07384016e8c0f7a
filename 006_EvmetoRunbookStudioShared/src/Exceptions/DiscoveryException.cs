/*
 * Sealed, serializable RunbookStudioException subtype; ExceptionFactory returns it when a
 * PowerShell activity's parameter set is missing or not a valid choice.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class DiscoveryException : RunbookStudioException
    {
        public DiscoveryException()
        {
        }

        public DiscoveryException(string message)
            : base(message)
        {
        }

        public DiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
