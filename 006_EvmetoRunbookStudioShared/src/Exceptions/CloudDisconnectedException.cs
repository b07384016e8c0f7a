/*
 * Sealed, serializable RunbookStudioException subtype; its three constructors only pass the
 * message and any inner exception on to the base class.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class CloudDisconnectedException : RunbookStudioException
    {
        public CloudDisconnectedException()
        {
        }

        public CloudDisconnectedException(string message)
            : base(message)
        {
        }

        public CloudDisconnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
