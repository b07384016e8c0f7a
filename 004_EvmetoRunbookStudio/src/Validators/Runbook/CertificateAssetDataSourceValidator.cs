/*
 * Checks that a certificate asset data source names a certificate.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class CertificateAssetDataSourceValidator : AbstractValidator<CertificateAssetDataSource>
{
    public const int MaxDescriptionLength = 512;

    /// <summary>
    /// Initializes a new instance of the <see cref="CertificateAssetDataSourceValidator" /> class.
    /// </summary>
    public CertificateAssetDataSourceValidator()
    {
        // NotEmpty rejects a null, empty or whitespace-only name, and each case gives the same
        // message.
        RuleFor(x => x.CertificateName)
            .NotEmpty().WithMessage("You must specify a certificate asset.");
    }
}
