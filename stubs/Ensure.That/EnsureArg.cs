// Stands in for the Ensure.That package: the static EnsureArg checks.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace EnsureThat;

public static class EnsureArg
{
    [return: NotNull]
    public static T IsNotNull<T>([NotNull] T value, [CallerArgumentExpression(nameof(value))] string? paramName = null, OptsFn? optsFn = null)
    {
        if (value is null && optsFn != null)
            throw optsFn(new ArgumentNullException(paramName, "Value can not be null."));
        return Ensure.Any.IsNotNull(value, paramName);
    }

    public static string IsNotNullOrEmpty([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
        => Ensure.String.IsNotNullOrEmpty(value, paramName);

    public static string IsNotNullOrWhiteSpace([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
        => Ensure.String.IsNotEmptyOrWhiteSpace(value, paramName);
}
