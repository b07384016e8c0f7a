/*
 * Holds a serialized activity definition string together with the schema version it was written
 * under.
 */
#nullable disable
namespace Evmeto.RunbookStudio.Serialization;


public class RunbookActivityContainer
{
    public RunbookActivityContainer(double schemaVersion, string activityDefinition)
    {
        SchemaVersion = schemaVersion;
        ActivityDefinition = activityDefinition;
    }

    public string ActivityDefinition { get; set; }
    public double SchemaVersion { get; set; }
}
