/*
 * Builds a GraphRunbook from an IGraphicalRunbook in a fixed order: parameters, output types,
 * enabled activities via OnPremActivityConverter, then enabled links whose two ends both survived.
 * Links must follow activities, because their filter reads the converted activity ids. The last
 * step adds a script activity that carries the whole serialized source runbook inside a PowerShell
 * block comment. All steps write into one GraphRunbook field that is created once per converter
 * and never reset, so a second Convert call on the same instance adds to the same runbook.
 */
#nullable disable
namespace Evmeto.RunbookStudio.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Activity = Evmeto.Azure.GraphRunbook.Model.Activity;
using ActivityLink = Evmeto.RunbookStudio.Shared.Models.ActivityLink;
using LinkStreamType = Evmeto.Azure.GraphRunbook.Model.ExecutableView.LinkStreamType;
using LinkType = Evmeto.Azure.GraphRunbook.Model.ExecutableView.LinkType;
using Parameter = Evmeto.Azure.GraphRunbook.Model.Parameter;
using WorkflowScriptActivity = Evmeto.Azure.GraphRunbook.Model.WorkflowScriptActivity;
using Point = System.Windows.Point;
using Resources = Evmeto.RunbookStudio.Resources;

public class OnPremRunbookConverter
{
    /// <summary>
    /// Fixed entity id for the metadata script activity, so every converted runbook gives it the
    /// same id.
    /// </summary>
    private const string AlertId = "046E5C84-1F3A-4ED8-95D6-557AA15C3827";
    private readonly IDiscoveryService _discoveryService;
    private IGraphicalRunbook _sourceRunbook;
    private readonly GraphRunbook _azureRunbook = new GraphRunbook();

    public OnPremRunbookConverter(IDiscoveryService discoveryService)
    {
        ArgumentNullException.ThrowIfNull(discoveryService);

        _discoveryService = discoveryService;
    }

    /// <summary>
    /// AddMetadataComment runs last so that it can find the root activities among the converted
    /// links and place itself relative to the existing activities.
    /// </summary>
    public GraphRunbook Convert(IGraphicalRunbook sourceRunbook, bool force = false)
    {
        _sourceRunbook = sourceRunbook;

        ConvertInputParameters();
        ConvertOutputTypes();
        ConvertActivities(force);
        ConvertLinks();

        AddMetadataComment();

        return _azureRunbook;
    }

    /// <summary>
    /// Roots are activities that no link points to. With links A→B and B→C plus an unlinked D, the
    /// roots are A and D. Results are meaningful only after Convert has filled the runbook.
    /// </summary>
    public IEnumerable<IActivity> GetRootActivities()
    {
        var childActivityIds = _azureRunbook.Links
            .Select(x => x.DestinationActivityEntityId)
            .ToHashSet();

        return _azureRunbook.Activities
            .Where(activity => !childActivityIds.Contains(activity.EntityId));
    }

    private void AddMetadataComment()
    {
        var metadataCommentPosition = GetMetadataCommentPosition();
        // Wrapping the serialized text in <# #> makes it a PowerShell comment, so the script
        // activity holds the source without running it.
        var serializedSource = new LocalRunbookSerializer().Serialize(_sourceRunbook);
        var source = new WorkflowScriptActivity("ALERT: Changes should only be made in Evmeto Runbook Studio", AlertId)
        {
            Description = Resources.CommonStrings.SmartRunbookWarning,
            PositionX = (int)metadataCommentPosition.X,
            PositionY = (int)metadataCommentPosition.Y,
            Process = "<#" + serializedSource + "#>"
        };

        // Only link to real activities in workflow runbooks
        if(_sourceRunbook.RunbookType.SupportsWorkflow())
        {
            // This runs before source is added, so the metadata activity cannot pick itself.
            // "First" follows the order of the Activities collection.
            var firstRootActivity = GetRootActivities()
                .FirstOrDefault();

            if(firstRootActivity is not null)
            {
                var link = new Link(source, firstRootActivity);

                _azureRunbook.AddActivity(source);
                _azureRunbook.AddLink(link);

                // We've added the activity and link, leave the process
                return;
            }
        }

        // Reached for non-workflow runbooks or when there is no root, leaving the metadata
        // activity unlinked.
        _azureRunbook.AddActivity(source);
    }

    /// <summary>
    /// Optional is the inverse of IsRequired; the other fields copy across unchanged.
    /// </summary>
    private static Parameter Convert(RunbookParameter parameter)
    {
        return new Parameter(parameter.Name)
        {
            DefaultValue = parameter.DefaultValue,
            Description = parameter.Description,
            Optional = !parameter.IsRequired,
            TypeName = parameter.TypeName
        };
    }

    /// <summary>
    /// Sequence links become control links and pipeline links conditional ones; any other type
    /// falls back to a standard link.
    /// </summary>
    private static LinkType Convert(Shared.Models.LinkType source)
    {
        return source switch
        {
            Shared.Models.LinkType.Sequence => LinkType.Control,
            Shared.Models.LinkType.Pipeline => LinkType.IfOutcomeIsTrue,
            _ => LinkType.Standard,
        };
    }

    private static LinkStreamType Convert(Shared.Models.LinkStreamType value)
    {
        // Only Output maps to the standard stream; every other value maps to Error.
        return value switch
        {
            Shared.Models.LinkStreamType.Output => LinkStreamType.Standard,
            _ => LinkStreamType.Error,
        };
    }

    private static Link Convert(ActivityLink source)
    {
        return new Link(source.ParentActivity, source.ChildActivity, Convert(source.LinkType))
        {
            Condition = Convert(source.Condition),
            Description = source.Description,
            LinkStreamType = Convert(source.LinkStreamType)
        };
    }

    private static Condition Convert(ConditionalExpression value)
    {
        // A disabled condition is kept with Disabled mode rather than dropped.
        return new Condition(value.Expression)
        {
            Mode = value.IsEnabled ? ConditionMode.Default : ConditionMode.Disabled,
        };
    }

    private void ConvertActivities(bool force)
    {
        var activityConverter = new OnPremActivityConverter(_discoveryService);

        // Disabled activities are dropped. Links that point at one are dropped with them.
        var enabledActivities = _sourceRunbook.Activities.Where(x => x.IsEnabled);
        var convertedActivities = activityConverter.Convert(enabledActivities, force);
        foreach(var activity in convertedActivities)
        {
            _azureRunbook.AddActivity(activity);
        }
    }

    private void ConvertInputParameters()
    {
        var runbookParameters = _sourceRunbook
            .Parameters
            .Select(Convert);

        foreach(var parameter in runbookParameters)
        {
            _azureRunbook.AddParameter(parameter);
        }
    }

    private void ConvertLinks()
    {
        // A link survives only when both its source and destination are among the converted
        // activities. This drops links to disabled activities and to any activity the activity
        // converter did not return.
        var activityIds = _azureRunbook.Activities
                                       .Select(x => x.EntityId)
                                       .ToHashSet();
        var enabledLinks = _sourceRunbook.Links
                                         .Where(x => x.IsEnabled)
                                         .Select(Convert)
                                         .Where(x => activityIds.Contains(x.SourceActivityEntityId)
                                                     && activityIds.Contains(x.DestinationActivityEntityId));

        foreach(var link in enabledLinks)
        {
            _azureRunbook.AddLink(link);
        }
    }

    private void ConvertOutputTypes()
    {
        foreach(var output in _sourceRunbook.OutputTypes)
        {
            _azureRunbook.AddOutputType(output.TypeName);
        }
    }

    private Point GetMetadataCommentPosition()
    {
        // Positions come from all source activities, disabled ones included.
        if(!_sourceRunbook.Activities.Any())
        {
            // Default to 25,25 to avoid covering any elements placed at 0,0
            return new Point(25, 25);
        }

        // 150 units left of and above the top-left extremes. For activities at (200,100) and
        // (50,300) this gives (-100,-50), and the result can be negative. The int casts above
        // truncate any fractions.
        var xPosition = _sourceRunbook.Activities.Min(activity => activity.Position.X) - 150;
        var yPosition = _sourceRunbook.Activities.Min(activity => activity.Position.Y) - 150;

        return new Point(xPosition, yPosition);
    }
}
