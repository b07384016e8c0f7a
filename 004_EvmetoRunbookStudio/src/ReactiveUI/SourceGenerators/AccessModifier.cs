namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access modifiers a generated member can be given.
/// </summary>
internal enum AccessModifier
{
    Public,
    Protected,
    Internal,
    Private,

    /// <summary>
    /// This access is combination of <see cref="Protected"/> and <see cref="Internal"/>.
    /// </summary>
    InternalProtected,

    /// <summary>
    /// This access is combination of <see cref="Protected"/> and <see cref="Private"/>.
    /// </summary>
    PrivateProtected,
    /// <summary>
    /// Init stands in the same list as the access modifiers, although it is an accessor rather than
    /// an access level.
    /// </summary>
    Init
}
