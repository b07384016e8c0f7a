/*
 * Checks only the connection fields of an update, running SmartConnectionFieldViewModelValidator
 * on each entry. Name, tenant and type are not checked here.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Validators.Runbook;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Validators
{
    public class UpdateSmartConnectionValidator : AbstractValidator<UpdateSmartConnectionViewModel>
    {
        public UpdateSmartConnectionValidator()
        {
            RuleForEach(x => x.ConnectionFields)
                .SetValidator(new SmartConnectionFieldViewModelValidator());
        }
    }
}
