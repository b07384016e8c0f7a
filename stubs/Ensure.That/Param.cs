// Stands in for the Ensure.That package: the Param<T> returned by Ensure.That(...).
using System.Diagnostics.CodeAnalysis;

namespace EnsureThat;

public readonly struct Param<T>
{
    public Param(string? name, T value)
    {
        Name = name;
        Value = value;
    }

    public string? Name { get; }

    public T Value { get; }

    [return: NotNull]
    public T IsNotNull()
        => Value ?? throw new ArgumentNullException(Name, "Value can not be null.");
}
