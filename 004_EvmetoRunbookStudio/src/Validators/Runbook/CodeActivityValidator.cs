/*
 * Requires a workflow script activity to carry a script in its Process property.
 */
using System.Diagnostics;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class CodeActivityValidator : AbstractActivityValidator<WorkflowScriptActivity>
{
    public CodeActivityValidator()
    {
        // WithState attaches the failing activity to the failure as its custom state.
        RuleFor(x => x.Process)
            .NotEmpty()
            .WithName("Script")
            .WithState(x => x)
            .WithMessage("You must provide a valid PowerShell script.");
    }
}
