using System;
using System.IO;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Licensing.Model;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Validates the Runbook Studio licence (*.kasl) in a licence folder.
    /// </summary>
    /// <remarks>
    /// No signing key exists to check a licence's signature against, so after the folder and file
    /// checks every licence is refused as not valid.
    /// </remarks>
    public class RunbookStudioLicenseValidator
    {
        private const string LicenseFilePattern = "*.kasl";
        private readonly string _licenseFolder;

        public RunbookStudioLicenseValidator(string licenseFolder)
        {
            _licenseFolder = licenseFolder ?? throw new ArgumentNullException(nameof(licenseFolder));
        }

        public RunbookStudioLicense Validate()
        {
            string[] licenseFiles = LicenseFiles.Find(_licenseFolder, LicenseFilePattern);
            if (licenseFiles.Length == 0)
            {
                throw new FileNotFoundException($"No Runbook Studio licence file ({LicenseFilePattern}) was found in {_licenseFolder}.");
            }

            foreach (string licenseFile in licenseFiles)
            {
                LicenseFiles.EnsureReadable(licenseFile);
            }

            throw new LicensingException($"The Runbook Studio licence in {_licenseFolder} is not valid.", "LicenseInvalid");
        }
    }
}
