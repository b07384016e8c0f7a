using System.IO;
using Microsoft.Data.Sqlite;

namespace Evmeto.RunbookStudio.Database;

/// <summary>
/// Handles the one-time conversion of the local SQLite database from plain unencrypted
/// storage to SQLCipher encrypted storage. The original plaintext file is preserved as a
/// <c>.preencryption.bak</c> backup alongside the encrypted database. The operation is
/// idempotent - databases that are already encrypted are left untouched.
/// </summary>
public static class SqlCipherMigrator
{
    private const string PreEncryptionBackupSuffix = ".preencryption.bak";

    /// <summary>
    /// Migrates a plaintext database to SQLCipher if needed. No-op when the file doesn't
    /// exist or is already encrypted with the supplied passphrase.
    /// </summary>
    public static void MigrateIfPlaintext(string databasePath, string passphrase)
    {
        if (!File.Exists(databasePath))
        {
            return;
        }

        // A wrong passphrase on an encrypted file also lands here as not encrypted, and the
        // conversion then fails opening it as plain.
        if (IsAlreadyEncrypted(databasePath, passphrase))
        {
            return;
        }

        var encryptedPath = databasePath + ".rekeyed";

        // Leftovers from an interrupted earlier run are removed so ATTACH starts from an empty
        // file.
        if (File.Exists(encryptedPath))
        {
            File.Delete(encryptedPath);
        }

        // No password, so the source is opened as plain SQLite.
        using (var sourceConnection = new SqliteConnection($"Data Source={databasePath}"))
        {
            sourceConnection.Open();

            using (var attachCommand = sourceConnection.CreateCommand())
            {
                // ATTACH with KEY creates the target as a SQLCipher database keyed with the
                // passphrase.
                attachCommand.CommandText = "ATTACH DATABASE $path AS encrypted KEY $key;";
                attachCommand.Parameters.AddWithValue("$path", encryptedPath);
                attachCommand.Parameters.AddWithValue("$key", passphrase);
                attachCommand.ExecuteNonQuery();
            }

            using (var exportCommand = sourceConnection.CreateCommand())
            {
                exportCommand.CommandText = "SELECT sqlcipher_export('encrypted');";
                exportCommand.ExecuteNonQuery();
            }

            // Detach and close before the file moves, so no handle stays open on either file.
            using (var detachCommand = sourceConnection.CreateCommand())
            {
                detachCommand.CommandText = "DETACH DATABASE encrypted;";
                detachCommand.ExecuteNonQuery();
            }
        }

        SqliteConnection.ClearAllPools();

        var backupPath = databasePath + PreEncryptionBackupSuffix;
        // The original is renamed first; if the second move fails, only the backup and the
        // .rekeyed file remain.
        File.Move(databasePath, backupPath, overwrite: true);
        File.Move(encryptedPath, databasePath);
    }

    private static bool IsAlreadyEncrypted(string databasePath, string passphrase)
    {
        // Opening the connection alone may not check the key; reading sqlite_master forces a
        // decrypt.
        using var connection = new SqliteConnection($"Data Source={databasePath};Password={passphrase}");

        try
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT count(*) FROM sqlite_master;";
            command.ExecuteScalar();
            return true;
        }
        catch (SqliteException)
        {
            return false;
        }
    }
}
