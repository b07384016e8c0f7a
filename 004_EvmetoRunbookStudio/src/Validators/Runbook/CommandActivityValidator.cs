/*
 * Checks a command activity: a parameter set must be chosen, and every required parameter of that
 * set must be bound to a data source other than NullDataSource.
 */
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class CommandActivityValidator : ParameterizedActivityValidator<CommandActivity>
{
    public CommandActivityValidator()
    {
        RuleFor(x => x.ParameterSet)
            .NotEmpty()
            .WithState(x => x)
            .WithMessage("You must select a parameter set.");

        // Validates the whole activity because the check spans ParameterSet, ActivityType and
        // Parameters.
        RuleFor(x => x)
            .Must(MustConfigureMandatoryParameters)
            .WithState(x => x)
            .WithMessage("You must configure all mandatory parameters.");
    }

    /// <summary>
    /// Example: if the chosen set requires A and B, and Parameters maps A to a data source but maps
    /// B to a NullDataSource or has no entry for it, this returns false. A set with no required
    /// parameters returns true.
    /// </summary>
    private static bool MustConfigureMandatoryParameters(CommandActivity activity)
    {
        var parameterSetName = activity.ParameterSet;
        var parameterSet = activity.ActivityType.ParameterSets.FirstOrDefault(x => x.Name == parameterSetName);
        if (parameterSet == null)
        {
            // A set name that matches no parameter set of the activity type fails this rule too.
            return false;
        }

        var requiredParameters = parameterSet.Parameters.Where(x => x.IsRequired);
        return requiredParameters.All(x =>
        {
            activity.Parameters.TryGetValue(x.Id, out var dataSource);
            return dataSource is not null && dataSource is not NullDataSource;
        });
    }
}
