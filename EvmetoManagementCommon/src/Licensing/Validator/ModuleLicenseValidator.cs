using System;
using System.Collections.Generic;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Licensing.Model;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Validates the module licences (*.kaml) in a licence folder.
    /// </summary>
    /// <remarks>
    /// No signing key exists to check a licence's signature against, so after the folder and file
    /// checks every licence is refused as not valid: no module is listed and no entitlement given.
    /// </remarks>
    public class ModuleLicenseValidator
    {
        private const string LicenseFilePattern = "*.kaml";
        private readonly string _licenseFolder;

        public ModuleLicenseValidator(string licenseFolder)
        {
            _licenseFolder = licenseFolder ?? throw new ArgumentNullException(nameof(licenseFolder));
        }

        public IEnumerable<Module> GetModules()
        {
            CheckLicenseFiles();
            throw new LicensingException($"The module licence in {_licenseFolder} is not valid.", "LicenseInvalid");
        }

        public Entitlement Validate(string moduleId, string subscriptionId, string tenantId)
        {
            CheckLicenseFiles();
            throw new LicensingException($"The module licence for module {moduleId} in {_licenseFolder} is not valid.", "LicenseInvalid");
        }

        private void CheckLicenseFiles()
        {
            string[] licenseFiles = LicenseFiles.Find(_licenseFolder, LicenseFilePattern);
            if (licenseFiles.Length == 0)
            {
                throw new LicensingException($"No module licence file ({LicenseFilePattern}) was found in {_licenseFolder}.", "LicenseFileNotFound");
            }

            foreach (string licenseFile in licenseFiles)
            {
                LicenseFiles.EnsureReadable(licenseFile);
            }
        }
    }
}
