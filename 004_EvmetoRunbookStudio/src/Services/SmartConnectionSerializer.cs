/*
 * Exports smart connections to a password-protected zip and imports them back. Export maps each
 * connection to a DTO, serializes the package to JSON with round-trip date kinds, base64-encodes
 * the text, and writes its UTF-8 bytes as a single named zip entry. Import reverses each step. Any
 * failure in either direction is rethrown as RunbookStudioSerializationException wrapping the
 * original exception.
 */
using System.IO;
using System.Security;
using System.Text;
using Evmeto.RunbookStudio.Data;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Evmeto.RunbookStudio.Services;

public class SmartConnectionSerializer
{
    /// <summary>
    /// The writer and the reader both use this name; the reader matches it ignoring case.
    /// </summary>
    private const string EntryName = "RunbookStudio-SmartConnections";
    private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        { DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind };

    public void Export(string filePath, SecureString password, IEnumerable<SmartConnection> connections)
    {
        try
        {
            var package = new SmartConnectionExport
            {
                Connections = connections.Select(c => c.ToDto()).ToList()
            };

            var json = JsonConvert.SerializeObject(package, SerializerSettings);
            var base64 = json.ToBase64String();
            var data = Encoding.UTF8.GetBytes(base64);
            CreateSecureZipFile(data, EntryName, filePath, password);
        }
        catch (Exception ex)
        {
            throw new RunbookStudioSerializationException(ex.Message, ex);
        }
    }

    public List<SmartConnection> Import(string filePath, SecureString password)
    {
        try
        {
            var data = ExtractArchiveWithPassword(filePath, EntryName, password);

            var package = JsonConvert.DeserializeObject<SmartConnectionExport>(
                Encoding.UTF8.GetString(data).FromBase64String()!,
                SerializerSettings);

            // A null package or a null connection list yields an empty list instead of throwing.
            return package?.Connections?.Select(c => c.ToModel()).ToList() ?? [];
        }
        catch (Exception ex)
        {
            throw new RunbookStudioSerializationException(ex.Message, ex);
        }
    }

    internal static void CreateSecureZipFile(byte[] data, string entryName, string filePath, SecureString password)
    {
        // FileMode.Create overwrites any existing file at the path.
        using var fileStream = new FileStream(filePath, FileMode.Create);
        using var zipStream = new ZipOutputStream(fileStream);
        zipStream.Password = password.ConvertToUnsecureString();

        var entry = new ZipEntry(entryName) { DateTime = DateTime.UtcNow };
        zipStream.PutNextEntry(entry);

        using var memoryStream = new MemoryStream(data);
        // Copies the payload into the entry in 4096-byte chunks.
        StreamUtils.Copy(memoryStream, zipStream, new byte[4096]);
        zipStream.CloseEntry();
    }

    internal static byte[] ExtractArchiveWithPassword(string filePath, string entryName, SecureString password)
    {
        using var fileStream = File.OpenRead(filePath);
        using var zipStream = new ZipInputStream(fileStream);
        zipStream.Password = password.ConvertToUnsecureString();

        ZipEntry? entry;
        // Entries with other names are skipped, and the first matching entry's bytes are returned.
        while ((entry = zipStream.GetNextEntry()) != null)
        {
            if (!entry.Name.Equals(entryName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            using var ms = new MemoryStream();
            zipStream.CopyTo(ms);
            return ms.ToArray();
        }

        // An archive without the expected entry is not an export, and Import reports it.
        throw new InvalidDataException("The file is not a smart connection export.");
    }
}
