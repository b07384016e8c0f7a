/*
 * Read-only Json.NET converter that rebuilds a GraphicalRunbook from a JSON object. It reads the
 * identity fields first, then the optional flags and runbook type, and then fills in parameters,
 * activities, links and outputs through AddOrUpdate.
 */
namespace Evmeto.RunbookStudio.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models;
using System;
using System.Collections.Generic;

public class GraphicalRunbookConverter : JsonConverter
{
    /// <summary>
    /// Has no initializer, so it is always false, which tells Json.NET not to use this converter
    /// for writing.
    /// </summary>
    public override bool CanWrite { get; }

    public override bool CanConvert(Type objectType)
    {
        return typeof(IGraphicalRunbook).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Json.NET calls this for any type that can be assigned to IGraphicalRunbook, including
        // GraphicalRunbook itself.
        return ReadGraphicalRunbook(reader, serializer)!;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    private static IEnumerable<Activity> ReadActivities(JObject value, JsonSerializer serializer)
    {
        // A missing or null Activities property gives an empty sequence.
        return value.Property("Activities", StringComparison.Ordinal)?.Value?.ToObject<IList<Activity>>(serializer)
               ?? Array.Empty<Activity>();
    }

    private static IGraphicalRunbook? ReadGraphicalRunbook(JsonReader reader, JsonSerializer serializer)
    {
        var value = JObject.Load(reader);

        // Id, SchemaVersion, Name and Description are looked up with case-sensitive names.
        var id = (string)value.GetValue("Id", StringComparison.Ordinal);

        var runbook = new GraphicalRunbook(id)
        {
            SchemaVersion = (double)value.GetValue("SchemaVersion", StringComparison.Ordinal),
            Name = (string?)value.GetValue("Name", StringComparison.Ordinal),
            Description = (string?)value.GetValue("Description", StringComparison.Ordinal)
        };

        if (value.TryGetValue(nameof(runbook.LogVerbose), out var logVerbose))
        {
            runbook.LogVerbose = (bool)logVerbose!;
        }

        if (value.TryGetValue(nameof(runbook.LogProgress), out var logProgress))
        {
            runbook.LogProgress = (bool)logProgress!;
        }

        if (value.TryGetValue(nameof(runbook.LogActivityTrace), out var logActivityTrace))
        {
            // A value that does not parse as a trace level becomes None rather than causing an
            // error.
            runbook.LogActivityTrace = Enum.TryParse<LogActivityTrace>((string?)logActivityTrace, out var result)
                ? result
                : LogActivityTrace.None;
        }

        if (value.TryGetValue(nameof(runbook.RunbookType), out var runbookType))
        {
            // A RunbookType that is present but cannot be parsed becomes Graph, while a missing
            // property becomes GraphPowerShellWorkflow.
            runbook.RunbookType = Enum.TryParse<AutomationRunbookType>((string?)runbookType, out var result)
                ? result
                : AutomationRunbookType.Graph;
        }
        else
        {
            runbook.RunbookType = AutomationRunbookType.GraphPowerShellWorkflow;
        }

        // Content is added in a fixed order: parameters, then activities, then links, then output
        // types.
        var parameters = ReadParameters(value, serializer);
        foreach (var runbookParameter in parameters)
        {
            runbook.AddOrUpdate(runbookParameter);
        }

        var activities = ReadActivities(value, serializer);
        foreach (var runbookActivity in activities)
        {
            runbook.AddOrUpdate(runbookActivity);
        }

        var links = ReadLinks(value, serializer);
        foreach (var activityLink in links)
        {
            runbook.AddOrUpdate(activityLink);
        }

        var outputTypes = ReadOutputTypes(value, serializer);
        foreach (var output in outputTypes)
        {
            runbook.AddOrUpdate(output);
        }

        return runbook;
    }

    private static IEnumerable<ActivityLink> ReadLinks(JObject value, JsonSerializer serializer)
    {
        // A missing Links property gives an empty list.
        return value.Property("Links", StringComparison.Ordinal)?.Value?.ToObject<IList<ActivityLink>>(serializer) ??
               new List<ActivityLink>();
    }

    private static IEnumerable<RunbookOutput> ReadOutputTypes(JObject value, JsonSerializer serializer)
    {
        return value.Property("OutputTypes", StringComparison.Ordinal)?.Value
            ?.ToObject<IList<RunbookOutput>>(serializer) ?? new List<RunbookOutput>();
    }

    private static IEnumerable<RunbookParameter> ReadParameters(JObject value, JsonSerializer serializer)
    {
        return value.Property("Parameters", StringComparison.Ordinal)?.Value
            ?.ToObject<IList<RunbookParameter>>(serializer) ?? new List<RunbookParameter>();
    }
}
