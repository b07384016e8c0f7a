/*
 * Extension methods that map Azure Automation graph model types (conditions, link kinds, parameter
 * sets and parameters) onto the studio's shared models, each converting one value and building new
 * result objects.
 */
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Serialization;

using EnsureThat;
using Shared.Extensions;
using Shared.Models;

public static class CloudToOnPremisesRunbookMixins
{
    /// <summary>
    /// A null condition still produces a result: an empty expression that is disabled. Only the
    /// Assert mode enables it.
    /// </summary>
    public static ConditionalExpression? Convert(this Azure.GraphRunbook.Model.Condition value)
    {
        return new ConditionalExpression
        {
            Expression = value?.Expression ?? string.Empty,
            IsEnabled = value?.Mode == Azure.GraphRunbook.Model.ConditionMode.Assert
        };
    }

    public static LinkType Convert(this Azure.GraphRunbook.Model.ExecutableView.LinkType source)
    {
        // Control links become Sequence links. Every other Azure link type becomes Pipeline.
        return source == Azure.GraphRunbook.Model.ExecutableView.LinkType.Control ? LinkType.Sequence : LinkType.Pipeline;
    }

    public static LinkStreamType Convert(this Azure.GraphRunbook.Model.ExecutableView.LinkStreamType value)
    {
        // Success maps to Output. Every other stream maps to Error.
        return value == Azure.GraphRunbook.Model.ExecutableView.LinkStreamType.Success
            ? LinkStreamType.Output
            : LinkStreamType.Error;
    }

    public static InvokeRunbookActivityType Convert(this Evmeto.Azure.GraphRunbook.Model.InvokeRunbookActivityType source)
    {
        EnsureArg.IsNotNull(source);

        var result = new InvokeRunbookActivityType(source.CommandName);

        // Only the first input parameter set is read. When there are no sets, the result keeps an
        // empty parameter list.
        var parameters = source.InputParameterSets?.FirstOrDefault()?.Parameters.Select(ConvertParameter);

        if (parameters != null)
        {
            result.Parameters.AddRange(parameters);
        }

        return result;
    }

    public static ICollection<ParameterSet> Convert(this IEnumerable<Azure.GraphRunbook.Model.ParameterSet> source)
    {
        // The list is materialised here, so later changes to the source do not affect the result.
        return source.Select(Convert).ToList();
    }

    public static ParameterSet Convert(this Azure.GraphRunbook.Model.ParameterSet source)
    {
        EnsureArg.IsNotNull(source);

        return new ParameterSet(source.Name)
        {
            OutputTypeName = source.OutputTypeName,
            Parameters = source.Parameters.Select(Convert).ToList()
        };
    }

    public static Parameter Convert(this Evmeto.Azure.GraphRunbook.Model.Parameter source)
    {
        EnsureArg.IsNotNull(source);

        // Optional is inverted into IsRequired, and the default value is stored as a string.
        return new Parameter(source.Name.ToString(), null)
        {
            DefaultValue = source.DefaultValue?.ToString(),
            Description = source.Description,
            IsRequired = !source.Optional,
            TypeName = source.TypeName
        };
    }

    public static Parameter ConvertParameter(this Azure.GraphRunbook.Model.Parameter value)
    {
        Ensure.That(value).IsNotNull();

        return new Parameter(value.Name.ToString(), null)
        {
            DefaultValue = value.DefaultValue?.ToString(),
            Description = value.Description,
            IsRequired = !value.Optional,
            TypeName = value.TypeName
        };
    }

    public static RunbookParameter ToRunbookParameter(this Evmeto.Azure.GraphRunbook.Model.Parameter source)
    {
        EnsureArg.IsNotNull(source);

        // Unlike Convert, this keeps DefaultValue as the original object instead of turning it
        // into a string.
        return new RunbookParameter((string?)null)
        {
            Name = source.Name.ToString(),
            DefaultValue = source.DefaultValue,
            IsRequired = !source.Optional,
            TypeName = source.TypeName,
            Description = source.Description
        };
    }
}
