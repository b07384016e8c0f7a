/*
 * Sealed RunbookStudioException subtype that adds no members. Its message-only, parameterless and
 * message-plus-inner constructors all forward straight to the base class.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public sealed class PowerShellCommandNotFoundException : RunbookStudioException
    {
        public PowerShellCommandNotFoundException(string message) : base(message)
        {
        }
        public PowerShellCommandNotFoundException() { }
        public PowerShellCommandNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
