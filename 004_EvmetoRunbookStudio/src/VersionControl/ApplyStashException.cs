/*
 * Exception type for failures when applying a stash, with the standard three constructors passing
 * message and inner exception to the base.
 */
using Evmeto.RunbookStudio.Shared.Exceptions;

namespace Evmeto.RunbookStudio.VersionControl;

[Serializable]
public sealed class ApplyStashException : RunbookStudioException
{
    public ApplyStashException()
    {
    }

    public ApplyStashException(string message)
        : base(message)
    {
    }

    public ApplyStashException(
        string message,
        Exception innerException)
        : base(
            message,
            innerException)
    {
    }

}
