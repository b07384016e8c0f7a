/*
 * Sealed, serializable RunbookStudioException subtype whose constructors simply forward an
 * optional message and inner exception to the base class.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class FileServiceException : RunbookStudioException
    {
        public FileServiceException()
        {
        }

        public FileServiceException(string message) : base(message)
        {
        }

        public FileServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
