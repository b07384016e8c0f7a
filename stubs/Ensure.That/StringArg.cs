// Stands in for the Ensure.That package: the checks behind Ensure.String.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace EnsureThat;

public sealed class StringArg
{
    public string IsNotNull([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
        => value ?? throw new ArgumentNullException(paramName, "Value can not be null.");

    public string IsNotNullOrEmpty([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        IsNotNull(value, paramName);
        if (value.Length == 0)
        {
            throw new ArgumentException("Empty string is not allowed.", paramName);
        }

        return value;
    }

    public string IsNotEmptyOrWhiteSpace([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        IsNotNull(value, paramName);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Empty or whitespace string is not allowed.", paramName);
        }

        return value;
    }

    public Guid IsGuid([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        IsNotNull(value, paramName);
        if (!Guid.TryParse(value, out var guid))
        {
            throw new ArgumentException($"Value '{value}' is not a valid GUID.", paramName);
        }

        return guid;
    }
}
