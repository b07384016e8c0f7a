/*
 * Sealed RunbookStudioException subtype with no extra members; its three constructors hand the
 * message and inner exception to the base unchanged.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class SmartConnectionNotFoundException : RunbookStudioException
    {
        public SmartConnectionNotFoundException(string message) : base(message)
        {
        }
        public SmartConnectionNotFoundException() { }
        public SmartConnectionNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
