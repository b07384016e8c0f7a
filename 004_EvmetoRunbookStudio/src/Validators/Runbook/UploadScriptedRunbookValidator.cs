/*
 * Combines the shared upload checks (type, name case, license) with the scripted-runbook rules,
 * which Include merges into this validator.
 */
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public sealed class UploadScriptedRunbookValidator : UploadRunbookValidator<IScriptedRunbook>
    {
        public UploadScriptedRunbookValidator(IAzureService azureService, ILicenseService licenseService)
            : base(azureService, licenseService)
        {
            Include(new ScriptedRunbookValidator());
        }
    }
}
