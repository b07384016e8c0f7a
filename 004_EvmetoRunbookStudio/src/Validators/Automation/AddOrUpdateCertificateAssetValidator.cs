/*
 * Checks the certificate form: a name that is required, well-formed and unique, a chosen file, a
 * password for PFX content, and a description within 512 characters.
 */
using FluentValidation;

using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

using System.Security.Cryptography.X509Certificates;

namespace Evmeto.RunbookStudio.Validators.Automation
{
    internal class AddOrUpdateCertificateAssetValidator : AbstractValidator<AddCertificateAssetViewModel>
    {
        public const int MaxDescriptionLength = 512;

        public AddOrUpdateCertificateAssetValidator()
        {
            RuleFor(x => x.CertificateName)
                .NotEmpty()
                .WithMessage(ErrorMessages.CertificateNameRequired);

            // Runs only once a name exists, so an empty name reports just the required message;
            // the pattern bans < > * % & : \ ? . + / and a trailing space, so "web.cert" and "web
            // cert " both fail.
            RuleFor(x => x.CertificateName)
                .Length(1, 128)
                .Matches(@"^[^\<\>\*\%\&\:\\\?\.\+\/]+(?<!\s)$")
                .When(x => x.CertificateName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.InvalidAssetName);

            // Checks the whole model but labels the error as CertificateName, so it shows beside
            // the name field.
            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.CertificateName.IsNotNullOrEmpty())
                .WithMessage(ErrorMessages.CertificateNameMustBeUnique)
                .WithName(nameof(AddCertificateAssetViewModel.CertificateName));

            RuleFor(x => x.FilePath)
                .NotEmpty()
                .WithMessage(ErrorMessages.CertificateFileRequired);

            RuleFor(x => x)
                .Must(x => x.Password?.Length > 0)
                .When(x => x.CertificateType == X509ContentType.Pfx || x.CertificateType == X509ContentType.Pfx)
                .WithMessage(ErrorMessages.PasswordRequired)
                .WithName(nameof(AddCertificateAssetViewModel.Password));

            // Skipped for null or empty text, which also keeps Length from being read on null.
            RuleFor(x => x.Description)
                .Must(x => x.Length <= MaxDescriptionLength)
                .When(x => x.Description.IsNotNullOrEmpty())
                .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
        }
    }
}
