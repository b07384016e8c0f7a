/*
 * Requires a credential asset data source to name a credential; a null or empty CredentialName
 * fails.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class CredentialAssetDataSourceValidator : AbstractValidator<CredentialAssetDataSource>
{
    public CredentialAssetDataSourceValidator()
    {
        RuleFor(x => x.CredentialName)
            .NotEmpty().WithMessage("You must specify a credential asset.");
    }
}
