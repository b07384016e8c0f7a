/*
 * Validates test job input by applying RunbookJobParameterValidator to each parameter; unlike
 * starting a job, no run target is checked.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators.Automation;

public sealed class TestJobParametersValidator : AbstractValidator<TestJobParametersViewModel>
{
    public TestJobParametersValidator()
    {
        RuleForEach(x => x.Parameters).SetValidator(new RunbookJobParameterValidator());
    }
}
