using System;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Exception thrown when an Azure resource cannot be found.
/// </summary>
/// <seealso cref="System.Exception" />
public sealed class AzureResourceNotFoundException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AzureResourceNotFoundException"/> class.
    /// </summary>
    public AzureResourceNotFoundException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureResourceNotFoundException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public AzureResourceNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureResourceNotFoundException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public AzureResourceNotFoundException(string message) : base(message)
    {
    }
}
