/*
 * Marks failures from the version-control layer; its three constructors pass message and inner
 * exception unchanged to RunbookStudioException, and the type is serializable.
 */
using Evmeto.RunbookStudio.Shared.Exceptions;

namespace Evmeto.RunbookStudio.VersionControl;

[Serializable]
public sealed class VersionControlException : RunbookStudioException
{
    public VersionControlException()
    {
    }

    public VersionControlException(string message)
        : base(message)
    {
    }

    public VersionControlException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
