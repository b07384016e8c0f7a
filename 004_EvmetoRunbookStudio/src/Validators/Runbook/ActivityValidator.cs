/*
 * Picks the rules for an activity by its runtime type. Each When guard registers its rules only
 * for activities of that subtype, and those rules pass the activity, cast down, to one of five
 * child validators. The child validators are built once in the constructor and reused on every
 * call. The Activity alias selects the model type over System.Diagnostics.Activity, which the
 * first using also brings in.
 */
using System.Diagnostics;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;
using Activity = Evmeto.RunbookStudio.Shared.Models.Activity;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public sealed class ActivityValidator : AbstractValidator<Activity>
{
    private readonly InvokeRunbookActivityValidator _invokeRunbookActivityValidator;
    private readonly CommandActivityValidator _commandActivityValidator;
    private readonly JunctionActivityValidator _junctionActivityValidator;
    private readonly SmartActivityValidator _smartActivityValidator;
    private readonly CodeActivityValidator _codeActivityValidator;

    public ActivityValidator()
    {
        // Each child validator is created once here and shared by every validation run of this
        // instance.
        _invokeRunbookActivityValidator = new InvokeRunbookActivityValidator();
        _commandActivityValidator = new CommandActivityValidator();
        _junctionActivityValidator = new JunctionActivityValidator();
        _smartActivityValidator = new SmartActivityValidator();
        _codeActivityValidator = new CodeActivityValidator();

        // The guard means each cast in the matching On method runs only on an activity of that
        // type, so the cast there yields a non-null value and the CS8603 suppressions only quiet
        // the compiler.
        When(x => x is InvokeRunbookActivity, OnInvokeRunbookActivity);
        When(x => x is JunctionActivity, OnJunctionActivity);
        When(x => x is WorkflowScriptActivity, OnCodeActivity);
        When(x => x is CommandActivity, OnCommandActivity);
        When(x => x is SmartActivity, OnSmartActivity);
    }

    private void OnCodeActivity()
    {
        RuleFor(x => x as WorkflowScriptActivity).SetValidator(_codeActivityValidator);
    }

    private void OnCommandActivity()
    {
        RuleFor(x => x as CommandActivity).SetValidator(_commandActivityValidator);
    }

    private void OnInvokeRunbookActivity()
    {
#pragma warning disable CS8603 // Possible null reference return.
        RuleFor(x => x as InvokeRunbookActivity).SetValidator(_invokeRunbookActivityValidator);
#pragma warning restore CS8603 // Possible null reference return.
    }

    private void OnJunctionActivity()
    {
#pragma warning disable CS8603 // Possible null reference return.
        RuleFor(x => x as JunctionActivity).SetValidator(_junctionActivityValidator);
#pragma warning restore CS8603 // Possible null reference return.
    }

    private void OnSmartActivity()
    {
#pragma warning disable CS8603 // Possible null reference return.
        RuleFor(x => x as SmartActivity).SetValidator(_smartActivityValidator);
#pragma warning restore CS8603 // Possible null reference return.
    }
}
