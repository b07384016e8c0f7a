/*
 * Sealed exception type with only the three conventional constructors, which callers can catch
 * apart from other exceptions.
 */
using System;

namespace Evmeto.RunbookStudio.Cloud;

public sealed class AzureIntegrationException : Exception
{
    public AzureIntegrationException()
    {
    }

    public AzureIntegrationException(string message) : base(message)
    {
    }

    public AzureIntegrationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
