/*
 * Pairs a serialized runbook definition, empty by default, with its schema version and runbook
 * type. StringEnumConverter writes the runbook type as its enum name instead of its number.
 */
namespace Evmeto.RunbookStudio.Serialization;

using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class RunbookContainer
{
    public RunbookContainer(double schemaVersion, AutomationRunbookType runbookType)
    {
        SchemaVersion = schemaVersion;
        RunbookType = runbookType;
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public AutomationRunbookType RunbookType { get; set; }

    public double SchemaVersion { get; set; }
    public string RunbookDefinition { get; set; } = string.Empty;
}
