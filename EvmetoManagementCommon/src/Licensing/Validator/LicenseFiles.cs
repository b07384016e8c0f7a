/*
 * Checks licence files before they are validated. Find lists the top-level files in a folder that
 * match a pattern, and EnsureReadable reads one whole file. Both report failures as
 * LicensingException with an error code.
 */
using System;
using System.IO;
using Evmeto.Management.Common.Exception;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Finds and reads the licence files the validators are handed.
    /// </summary>
    internal static class LicenseFiles
    {
        internal static string[] Find(string licenseFolder, string searchPattern)
        {
            if (!Directory.Exists(licenseFolder))
            {
                throw new LicensingException($"The licence folder {licenseFolder} does not exist.", "LicenseFolderNotFound");
            }

            // An existing folder with no matching file gives an empty array, not an exception.
            return Directory.GetFiles(licenseFolder, searchPattern);
        }

        internal static void EnsureReadable(string licenseFile)
        {
            try
            {
                // The bytes are discarded; only whether the read succeeds matters. Exceptions
                // other than these two pass through unchanged.
                File.ReadAllBytes(licenseFile);
            }
            catch (System.Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new LicensingException($"The licence file {licenseFile} cannot be read. {ex.Message}", "LicenseFileUnreadable");
            }
        }
    }
}
