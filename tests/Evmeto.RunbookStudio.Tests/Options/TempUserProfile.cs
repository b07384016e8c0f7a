using System.IO;
using System.Runtime.CompilerServices;

namespace Evmeto.RunbookStudio.Tests.Options;

/// <summary>
/// On Linux, ConfigurationManager puts user.config (UserOptions' Properties.Settings) under
/// XDG_DATA_HOME or ~/.local/share, and fixes that path for the process on first use, as
/// ApplicationFolders fixes its own. Both point at a temporary folder before any test runs, so no
/// test writes into the real user's profile.
/// </summary>
internal static class TempUserProfile
{
    [ModuleInitializer]
    internal static void Use()
    {
        // The folders must exist: for one that doesn't, GetFolderPath gives an empty path.
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(folder, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(folder, "config")).FullName);
    }
}
