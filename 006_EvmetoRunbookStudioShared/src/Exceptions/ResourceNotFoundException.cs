/*
 * Unlike the sibling exception types, this one is not sealed and can be subclassed. Its
 * constructors just forward to RunbookStudioException.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public class ResourceNotFoundException : RunbookStudioException
    {
        public ResourceNotFoundException() { }

        public ResourceNotFoundException(string message)
          : base(message) { }

        public ResourceNotFoundException(string message, Exception innerException)
          : base(message, innerException) { }
    }
}
