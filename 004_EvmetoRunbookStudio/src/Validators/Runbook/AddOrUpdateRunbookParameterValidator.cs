/*
 * Checks a runbook parameter's add/update form with FluentValidation. It requires a name, then
 * checks its format, rejects reserved names and requires the name to be unique. It checks the
 * default value against the parameter type only when the parameter is optional and a default value
 * is used. The format, reserved and uniqueness rules all depend on a non-empty name, so an empty
 * name reports only the "must specify" message. The reserved-name set is built once, on first use,
 * and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class AddOrUpdateRunbookParameterValidator : AbstractValidator<AddOrUpdateRunbookParameterViewModel>
{
    /// <summary>
    /// The set is built by InitReserved on the first access to Value and then reused. Lazy's
    /// default mode lets only one thread build it.
    /// </summary>
    private static readonly Lazy<HashSet<string>> Reserved = new(InitReserved);

    /// <summary>
    /// Init reserved name list
    /// </summary>
    /// <returns>Hashset with reserved names</returns>
    public static HashSet<string> InitReserved()
    {
        // OrdinalIgnoreCase makes the match case-insensitive, so "TRUE", "Pwd" and "psitem" are
        // rejected as well as the listed spellings.
        return new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "args",
            "ConsoleFileName",
            "Error",
            "Event",
            "SourceEventArgs",
            "EventSubscriber",
            "ExecutionContext",
            "false",
            "foreach",
            "HOME",
            "Host",
            "input",
            "LastExitCode",
            "Matches",
            "MyInvocation",
            "NestedPromptLevel",
            "null",
            "PID",
            "PROFILE",
            "PSBoundParameters",
            "PSCmdlet",
            "PSCommandPath",
            "PSCulture",
            "PSDebugContext",
            "PSHOME",
            "PSItem",
            "PSScriptRoot",
            "PSUICulture",
            "PSVersionTable",
            "PWD",
            "Sender",
            "ShellId",
            "StackTrace",
            "switch",
            "this",
            "true"
        };
    }

    public AddOrUpdateRunbookParameterValidator()
    {
        RuleFor(x => x.ParameterName)
            .NotEmpty().WithMessage("You must specify a parameter name.");

        // The When guard keeps an empty name from also failing this rule, so the user sees just
        // the NotEmpty message.
        RuleFor(x => x.ParameterName)
            .Must(IsValidName).When(x => x.ParameterName.IsNotNullOrEmpty())
            .WithMessage("The name can contain only letters, numbers and underscores. The name must begin with a letter.");
            
        RuleFor(x => x.ParameterName)
            .Must(IsNotReservedKeyword).When(x => x.ParameterName.IsNotNullOrEmpty())
            .WithMessage(x => $"The name '{x.ParameterName}' is reserved. Please enter a different name.");

        // Uniqueness is read from IsNameUnique on the whole model, so the rule targets x itself.
        // WithName reports the failure under the ParameterName field.
        RuleFor(x => x)
            .Must(x => x.IsNameUnique).When(x => x.ParameterName.IsNotNullOrEmpty())
            .WithMessage("You must provide a unique parameter name.")
            .WithName(nameof(AddOrUpdateRunbookParameterViewModel.ParameterName));

        // Default-value rules are registered only inside Unless and then When, so they run only
        // when IsRequired is false and IsDefaultValueUsed is true.
        Unless(x => x.IsRequired, AddDefaultValueValidation);
    }

    /// <summary>
    /// Checks if the given value is a valid PowerShell parameter name
    /// PowerShell variable names can contain letters, numbers and underscores, and must start with a letter
    /// </summary>
    /// <param name="value">The name to validate</param>
    /// <returns>True if the name is valid, false otherwise</returns>
    public static bool IsValidName(string value)
    {
        // Null or empty fails before the regex runs. For example, "Count_2" passes, while "2Count"
        // and "my-name" fail. In .NET, \w also matches non-ASCII letters and digits after the
        // first character.
        if (value.IsNullOrEmpty()) return false;
        
        // PowerShell variable names can contain letters, numbers and underscores
        return Regex.IsMatch(value, @"^[A-Za-z]\w*$");
    }
    
    /// <summary>
    /// Checks if the given value is not in the list of reserved PowerShell keywords
    /// </summary>
    private static bool IsNotReservedKeyword(string value)
    {
        // Contains uses the set's case-insensitive comparer.
        return !Reserved.Value.Contains(value);
    }
    
    private void AddDefaultValueValidation()
    {
        When(
            x => x.IsDefaultValueUsed,
            AddDefaultValueRule);
    }

    private void AddDefaultValueRule()
    {
        // For string parameters, only emptiness is checked. Parameter types other than string, int
        // and bool get no default-value check.
        RuleFor(x => x.DefaultValue)
            .NotEmpty().WithMessage("You must provide a default value.")
            .When(x => x.ParameterType == typeof(string));
        
        // The value is turned into text and then parsed. For example, 42 or "42" passes, while
        // "4.2" fails. The null test makes a null value fail instead of calling ToString on it.
        RuleFor(x => x.DefaultValue)
            .Must(x => x != null && int.TryParse(x.ToString(), out _))
            .WithMessage("The default value is not a valid integer.")
            .When(x => x.ParameterType == typeof(int));
        
        // bool.TryParse accepts "True" or "false" in any letter case, but "1" or "yes" fail.
        RuleFor(x => x.DefaultValue)
            .Must(x => x != null && bool.TryParse(x.ToString(), out _))
            .WithMessage("The default value is not a valid boolean.")
            .When(x => x.ParameterType == typeof(bool));
    }
}
