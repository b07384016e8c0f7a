using System.IO;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Services;
using Splat;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evmeto.RunbookStudio.Tests;

/// <summary>
/// What the bootstrapper sets up before the first database context: the SQLite provider, the
/// resource registry and the key provider, with the user's local data in a new temporary folder.
/// </summary>
public static class AppData
{
    static AppData()
    {
        SQLitePCL.Batteries_V2.Init();
    }

    public static string Use()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        Locator.CurrentMutable.RegisterConstant<IAzureResourceRegistry>(new AzureResourceRegistry());
        Locator.CurrentMutable.RegisterConstant(new DatabaseEncryptionKeyProvider());
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evmeto", "Runbook Studio", "Data");
    }
}
