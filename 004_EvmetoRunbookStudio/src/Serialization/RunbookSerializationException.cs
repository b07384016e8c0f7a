/*
 * Exception for runbook serialization failures, derived from RunbookStudioException, with
 * constructors taking no arguments, a message, or a message and an inner exception.
 */
namespace Evmeto.RunbookStudio.Serialization;

using Evmeto.RunbookStudio.Shared.Exceptions;

using System;

public sealed class RunbookSerializationException : RunbookStudioException
{
    public RunbookSerializationException()
    {
    }

    public RunbookSerializationException(string message)
        : base(message)
    {
    }

    public RunbookSerializationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
