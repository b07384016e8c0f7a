// Stands in for the Ensure.That package: the checks behind Ensure.Any.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace EnsureThat;

public sealed class AnyArg
{
    [return: NotNull]
    public T IsNotNull<T>([NotNull] T value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
        => value ?? throw new ArgumentNullException(paramName, "Value can not be null.");
}
