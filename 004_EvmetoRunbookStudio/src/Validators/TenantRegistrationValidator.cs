/*
 * Validates the tenant form with five rules: a required name, a name unique among existing tenants
 * when Tenant is null, GUID-formatted tenant and application IDs, and an absolute redirect URI.
 */
using System;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators;

public sealed class TenantRegistrationValidator : AbstractValidator<AddOrUpdateTenantViewModel>
{
    public TenantRegistrationValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage("You must provide a valid name");

        // This runs only when Tenant is null and a name is entered, so a blank name reports just
        // the required-name error; matching ignores case, so "Prod" clashes with "prod".
        RuleFor(x => x)
            .Must(vm => !vm.Tenants.Any(tenant => tenant.Name.Equals(vm.Name, StringComparison.OrdinalIgnoreCase)))
            .When(vm => vm.Tenant == null && vm.Name.IsNotNullOrEmpty(), ApplyConditionTo.CurrentValidator)
            .OverridePropertyName("Name")
            .WithMessage("You must provide a unique name.");

        RuleFor(x => x.TenantId)
            .Must(x => Guid.TryParse(x, out _))
            .WithMessage("You must provide a valid Tenant ID.");

        RuleFor(x => x.ApplicationId)
            .Must(x => Guid.TryParse(x, out _))
            .WithMessage("You must provide a valid Application ID.");

        RuleFor(x => x.RedirectUri)
            .Must(x => Uri.TryCreate(x, UriKind.Absolute, out _))
            .WithMessage("You must provide a value Redirect URI.");
    }
}
