/*
 * Converts between the Azure Automation graphical runbook format and the studio's runbook models,
 * in both directions. Reading parses the outer container, then the graph definition, and then
 * either returns a local runbook stored inside a marker activity or converts the graph with
 * AzureRunbookConverter. Writing sends graphical runbooks through OnPremRunbookConverter and the
 * library serializer, returns a scripted runbook's script text unchanged, and returns an empty
 * string for any other runbook. Both directions rethrow RunbookSerializationException as
 * RunbookStudioException.
 */
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Serialization;

using Converters;
using EnsureThat;
using Services;
using Shared.Exceptions;
using Shared.Models;
using RunbookType = Azure.GraphRunbook.Model.Serialization.RunbookType;

public sealed class AzureRunbookSerializer : RunbookSerializerBase
{
    /// <summary>
    /// Matched case-insensitively against activity EntityId values to find the activity that
    /// carries an embedded local runbook.
    /// </summary>
    private const string AlertId = "046E5C84-1F3A-4ED8-95D6-557AA15C3827";
    private readonly IDiscoveryService _discoveryService;
    private readonly AzureSerializerOptions _options;

    public AzureRunbookSerializer(IDiscoveryService discoveryService, AzureSerializerOptions options)
    {
        _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        _options = Ensure.Any.IsNotNull(options, nameof(options));
    }

    public override IRunbook Deserialize(string content)
    {
        try
        {
            var runbookContainer = DeserializeRunbookContainer(content);
            var azureRunbook = DeserializeRunbookDefinition(runbookContainer.RunbookDefinition);

            // An embedded local runbook takes precedence, so when one is found the graph
            // conversion below is skipped entirely.
            if (TryDeserializeSmartRunbookComment(azureRunbook, out var smartRunbook) && smartRunbook is not null)
            {
                return smartRunbook;
            }

            var graphicalRunbook = new AzureRunbookConverter(azureRunbook, _discoveryService)
            {
                ActivityStrokeColor = _options.ActivityStrokeColor,
                LinkStrokeColor = _options.LinkStrokeColor
            }.Convert();

            // A null container type falls back to Graph in GetOnPremRunbookType.
            graphicalRunbook.RunbookType = GetOnPremRunbookType(runbookContainer.RunbookType);

            return graphicalRunbook;
        }
        catch (RunbookSerializationException exception)
        {
            throw new RunbookStudioException(
                $"Failed to deserialize the runbook. Serializer version {exception.Message}");
        }
    }

    public override string Serialize(IRunbook sourceRunbook)
    {
        Ensure.That(sourceRunbook).IsNotNull();

        try
        {
            switch (sourceRunbook)
            {
                case IGraphicalRunbook graphicalRunbook:
                    {
                        var converter = new OnPremRunbookConverter(_discoveryService);
                        // The Force option is passed through to the converter unchanged.
                        var runbook = converter.Convert(graphicalRunbook, _options.Force);
                        var runbookType = GetAzureRunbookType(graphicalRunbook.RunbookType);
                        return Serialize(runbook, runbookType);
                    }
                case IScriptedRunbook scriptedRunbook:
                    return scriptedRunbook.Script;
                default:
                    // Runbooks that are neither graphical nor scripted produce an empty string
                    // rather than an exception.
                    return string.Empty;
            }
        }
        catch (RunbookSerializationException exception)
        {
            throw new RunbookStudioException($"Failed to serialize the runbook. {exception.Message}");
        }
    }

    private static Azure.GraphRunbook.Model.Serialization.RunbookContainer DeserializeRunbookContainer(string content)
    {
        return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.DeserializeRunbookContainer(content);
    }

    private static Azure.GraphRunbook.Model.GraphRunbook
        DeserializeRunbookDefinition(string content)
    {
        return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.Deserialize(content);
    }

    private static RunbookType GetAzureRunbookType(AutomationRunbookType runbookType)
    {
        // All three graphical on-premises types map to the single Azure Graph type, so this
        // mapping cannot be reversed exactly. Any other type throws, which the caller's catch
        // block does not intercept.
        return runbookType switch
        {
            AutomationRunbookType.GraphPowerShell => RunbookType.Graph,
            AutomationRunbookType.GraphPowerShellWorkflow => RunbookType.Graph,
            AutomationRunbookType.Graph => RunbookType.Graph,
            AutomationRunbookType.Unknown => RunbookType.Unknown,
            _ => throw new InvalidOperationException("Expected a graphical runbook type.")
        };
    }

    private static AutomationRunbookType GetOnPremRunbookType(RunbookType? value)
    {
        if (value == null) return AutomationRunbookType.Graph;

        // The mapping works by enum member name, so RunbookType.Graph becomes
        // AutomationRunbookType.Graph. An Azure name with no matching member throws.
        if (!Enum.TryParse<AutomationRunbookType>(value.ToString(), out var result))
        {
            throw new InvalidOperationException("Failed to determine runbook type.");
        }

        return result;
    }

    private static string Serialize(Azure.GraphRunbook.Model.GraphRunbook runbook, RunbookType runbookType)
    {
        return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.Serialize(runbook, runbookType);
    }

    private static bool TryDeserializeSmartRunbookComment(Azure.GraphRunbook.Model.GraphRunbook sourceRunbook,
        out IRunbook? result)
    {
        // Only a WorkflowScriptActivity counts as a match. An activity with the marker id but any
        // other type is treated as absent.
        if (sourceRunbook.Activities.FirstOrDefault(x => x.EntityId.Equals(AlertId, StringComparison.OrdinalIgnoreCase))
            is Azure.GraphRunbook.Model.WorkflowScriptActivity commentActivity)
        {
            // Removes two characters from each end of the script text before parsing. For example,
            // a Process of length 10 gives Substring(2, 6), which keeps characters 2 through 7.
            var length = commentActivity.Process.Length - 4;
            var data = commentActivity.Process.Substring(2, length);

            var serializer = new LocalRunbookSerializer();
            // The inner text is read as a local container, so it goes through the same
            // schema-version selection as a local file.
            result = serializer.Deserialize(data);
            return true;
        }

        result = null;
        return false;
    }
}
