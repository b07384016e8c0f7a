namespace Evmeto.RunbookStudio;

/// <summary>
/// Strongly-typed abstraction of user options to handle the local SQLite database.
/// </summary>
public interface IDatabaseUserOptions
{
    #region Database

    /// <summary>
    /// Gets the local path to the SQLite database, which should include a trailing "\" such that only the filename needs to be appended.
    /// </summary>
    string DatabasePath { get; }

    #endregion Database
}
