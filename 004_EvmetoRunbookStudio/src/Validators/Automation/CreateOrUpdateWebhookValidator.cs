/*
 * Validates the add-or-update webhook form: job parameters through RunbookJobParameterValidator,
 * then the name, its uniqueness, the expiry state and the expiration window. Every failure carries
 * error code Webhook and the view model as custom state, including the failure built by hand. The
 * name format and uniqueness rules apply only to new webhooks that have a name, while the expiry
 * rules apply on both create and update.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

/// <summary>
/// Validator for webhook creation and update operations.
/// </summary>
public class CreateOrUpdateWebhookValidator : AbstractValidator<AddOrUpdateWebhookViewModel>
{
    /// <summary>
    /// Maximum length for webhook description field.
    /// </summary>
    public const int MaxDescriptionLength = 512;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateOrUpdateWebhookValidator"/> class.
    /// </summary>
    public CreateOrUpdateWebhookValidator()
    {
        RuleForEach(x => x.Parameters).SetValidator(new RunbookJobParameterValidator());

        RuleFor(x => x.WebhookName)
            .NotEmpty()
            .WithErrorCode("Webhook")
            .WithMessage(ErrorMessages.WebhookNameRequired)
            .WithState(x => x);

        // Format checks apply only on creation, so an existing webhook's name is not rechecked. A
        // 129-character name fails the length limit, and the pattern rejects any of the listed
        // characters as well as trailing whitespace.
        RuleFor(x => x.WebhookName)
            .Length(1, 128)
            .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
            .When(x => x.IsNewWebhook && x.WebhookName.IsNotNullOrEmpty())
            .WithErrorCode("Webhook")
            .WithMessage(ErrorMessages.InvalidAssetName)
            .WithState(x => x);

        // IsNameUnique is supplied by the view model and this rule only reads it; WithName labels
        // the failure as WebhookName.
        RuleFor(x => x)
            .Must(x => x.IsNameUnique)
            .When(x => x.IsNewWebhook && x.WebhookName.IsNotNullOrEmpty())
            .WithName("WebhookName")
            .WithErrorCode("Webhook")
            .WithMessage(ErrorMessages.UniqueNameRequired)
            .WithState(x => x);

        RuleFor(x => x)
            .Must(x => x.IsExpired == false)
            .WithName("ExpiryTime")
            .WithErrorCode("Webhook")
            .WithMessage("The webhook has expired and cannot be updated.")
            .WithState(x => x);

        RuleFor(x => x.ExpiryTime)
            .NotEmpty()
            .WithName("ExpiryTime")
            .WithErrorCode("Webhook")
            .WithMessage("You must provide a valid expiration.")
            .WithState(x => x);

        // The bounds are inclusive, so an expiry exactly at the minimum passes. The check is
        // skipped for expired webhooks, which already fail the rule above, and for a null model,
        // because null == false is false.
        RuleFor(x => x)
            .Custom(
                (viewModel, context) =>
                {
                    var minExpiryDate = Limits.MinWebhookExpiryTime;
                    var maxExpiryDate = Limits.MaxWebhookExpiryTime;

                    if (minExpiryDate <= viewModel.ExpiryTime &&
                        viewModel.ExpiryTime <= maxExpiryDate)
                    {
                        return;
                    }

                    var message = $"Expiration date must be between {minExpiryDate:G} UTC and {maxExpiryDate:G} UTC.";

                    var validationFailure = new ValidationFailure("ExpiryTime", message)
                                                {
                                                    ErrorCode = "Webhook", CustomState = viewModel
                                                };

                    context.AddFailure(validationFailure);
                })
            .When(x => x?.IsExpired == false);
    }
}
