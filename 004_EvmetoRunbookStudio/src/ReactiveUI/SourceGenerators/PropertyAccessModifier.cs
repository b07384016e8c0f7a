namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access modifiers for a property accessor. This list has no Init.
/// </summary>
internal enum PropertyAccessModifier
{
    Public,
    Protected,
    Internal,
    Private,
    InternalProtected,

    /// <summary>
    /// This access is combination of <see cref="Protected"/> and <see cref="Private"/>.
    /// </summary>
    PrivateProtected
}
