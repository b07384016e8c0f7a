/*
 * Validates graphical runbook uploads by adding the graphical-runbook rules to the base upload
 * rules, then checking each activity's asset dependencies through the Azure service.
 */
using FluentValidation;

using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook
{
    public sealed class UploadGraphicalRunbookValidator : UploadRunbookValidator<IGraphicalRunbook>
    {
        public UploadGraphicalRunbookValidator(
            IAzureService azureService,
            ILicenseService licenseService)
            : base(azureService, licenseService)
        {
            Include(new GraphicalRunbookValidator());

            // One instance serves all activities.
            var assetDependencyValidator = new RunbookAssetDependencyValidator(azureService);

            RuleForEach(x => x.Activities)
                .SetValidator(assetDependencyValidator);
        }
    }
}
