using System.IO;

namespace Evmeto.RunbookStudio.Exceptions;

/// <summary>
/// The folders in which the program keeps the user's own files. They sit beside the databases'
/// Data folder under the user's local application data.
/// </summary>
public static class ApplicationFolders
{
    /// <summary>
    /// Holds MostRecentFiles.json and the favourite activities.
    /// </summary>
    public static string UserDataFolder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evmeto", "Runbook Studio");

    /// <summary>
    /// Holds the licence files; the bootstrapper creates it before the licence service reads it.
    /// </summary>
    public static string Licenses { get; } = Path.Combine(UserDataFolder, "Licenses");
}
