using System.IO;
using System.Security.Cryptography;

namespace Evmeto.RunbookStudio.Database;

/// <summary>
/// Supplies and persists the passphrase used to encrypt the local SQLite database.
/// The key is held in a DPAPI-protected (current Windows user scope) file alongside the
/// database, so ciphertext on disk cannot be decrypted by a different Windows account.
/// </summary>
public class DatabaseEncryptionKeyProvider
{
    private const string KeyFileName = "db.key";
    private const int KeySizeInBytes = 32;

    private readonly byte[] _entropy;

    public DatabaseEncryptionKeyProvider(byte[] entropy = null)
    {
        _entropy = entropy ?? DefaultEntropy;
    }

    /// <summary>
    /// Returns the database passphrase, creating and persisting a new one in the given folder
    /// if it doesn't exist yet. Key files protected without this provider's entropy are
    /// accepted and rewritten with it.
    /// </summary>
    public string GetOrCreatePassphrase(string dataFolder)
    {
        // The key file sits in the same folder as the database, so a different folder yields a
        // different key.
        var keyPath = Path.Combine(dataFolder, KeyFileName);

        if (File.Exists(keyPath))
        {
            var protectedBytes = File.ReadAllBytes(keyPath);
            byte[] passphraseBytes;

            try
            {
                // First try with this provider's entropy; a mismatch throws
                // CryptographicException.
                passphraseBytes = ProtectedData.Unprotect(protectedBytes, _entropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                // Fallback for files protected with no entropy. If this also fails, the exception
                // propagates to the caller.
                passphraseBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                // Rewrite with the current entropy so later reads succeed on the first attempt.
                var reprotected = ProtectedData.Protect(passphraseBytes, _entropy, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(keyPath, reprotected);
            }

            // 32 random bytes encode to a 44-character Base64 passphrase.
            return Convert.ToBase64String(passphraseBytes);
        }

        // Only reached when no key file exists; a new key makes any existing encrypted database
        // unreadable.
        var newKey = RandomNumberGenerator.GetBytes(KeySizeInBytes);
        var protectedNewKey = ProtectedData.Protect(newKey, _entropy, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(keyPath, protectedNewKey);
        return Convert.ToBase64String(newKey);
    }

    private static readonly byte[] DefaultEntropy = System.Text.Encoding.UTF8.GetBytes("Evmeto.RunbookStudio.DatabaseEncryptionKey.v1");
}
