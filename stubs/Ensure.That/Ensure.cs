// Stands in for the Ensure.That package: the Ensure entry point (Any, String, Type, That).
using System.Runtime.CompilerServices;

namespace EnsureThat;

public static class Ensure
{
    public static AnyArg Any { get; } = new();

    public static StringArg String { get; } = new();

    public static TypeArg Type { get; } = new();

    public static Param<T> That<T>(T value, [CallerArgumentExpression(nameof(value))] string? name = null)
        => new(name, value);
}
