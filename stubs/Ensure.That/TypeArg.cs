// Stands in for the Ensure.That package: the checks behind Ensure.Type.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace EnsureThat;

public sealed class TypeArg
{
    public void IsOfType([NotNull] object? param, Type expectedType, [CallerArgumentExpression(nameof(param))] string? paramName = null)
    {
        ArgumentNullException.ThrowIfNull(expectedType);
        if (param is null)
        {
            throw new ArgumentNullException(paramName, "Value can not be null.");
        }

        if (param.GetType() != expectedType)
        {
            throw new ArgumentException($"The param is not of expected type. Expected: '{expectedType.FullName}'. Got: '{param.GetType().FullName}'.", paramName);
        }
    }
}
