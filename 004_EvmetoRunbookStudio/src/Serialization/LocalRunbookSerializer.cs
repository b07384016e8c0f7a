/*
 * Reads and writes the studio's own runbook file format: a JSON container holding the schema
 * version, the runbook type and a compressed definition string. Reading chooses a definition
 * deserializer by schema version, decides between graphical and scripted by the container's type,
 * and converts numeric constant values in graphical runbooks. Writing always stamps version 1.4
 * and uses converters and a contract resolver for graphical runbooks. JsonException becomes
 * RunbookStudioException in both directions.
 */
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Serialization;

using System.Globalization;
using System.Management.Automation;
using EnsureThat;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Shared.Exceptions;
using Shared.Extensions;
using Shared.Models;

public sealed class LocalRunbookSerializer : RunbookSerializerBase
{
    /// <summary>
    /// Written into every saved container, and also the lower bound of the 1.4 range when reading.
    /// </summary>
    public const double CurrentRunbookSchemaVersion = 1.4;

    public override IRunbook Deserialize(string content)
    {
        try
        {
            var container = DeserializeRunbookContainer(content);
            var deserializer = CreateRunbookDefinitionDeserializer(container.SchemaVersion);

            var data = container.RunbookDefinition;

            // determine how to deserialize based on runbook type

            if (container.RunbookType.IsGraphical())
            {
                var graphicalRunbook = deserializer.DeserializeGraphicalRunbook(data)!;
                // Constants read from JSON may not match their parameter's numeric type, so they
                // are converted to that type here.
                CleanupConstantValueDataSource(graphicalRunbook);

                return graphicalRunbook;
            }

            return deserializer.DeserializeScriptedRunbook(data)!;
        }
        catch (JsonException exception)
        {
            throw new RunbookStudioException($"Failed to deserialize the runbook. {exception.Message}");
        }
    }

    public override string Serialize(IRunbook runbook)
    {
        EnsureArg.IsNotNull(runbook);

        try
        {
            var data = runbook is IGraphicalRunbook graphicalRunbook
                ? SerializeRunbookDefinition(graphicalRunbook)
                : JsonConvert.SerializeObject(runbook, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }).Compress();
            // Only the definition is compressed. The container itself is plain JSON.
            return SerializeRunbookContainer(new RunbookContainer(CurrentRunbookSchemaVersion, runbook.RunbookType)
            {
                RunbookDefinition = data
            });
        }
        catch (JsonException exception)
        {
            throw new RunbookStudioException($"Failed to serialize the runbook. {exception.Message}");
        }
    }

    /// <summary>
    /// Converts constant values bound to numeric parameters into that numeric type. For example,
    /// the string "42" bound to a System.Int32 parameter becomes the integer 42. A failed
    /// conversion leaves the value unchanged.
    /// </summary>
    private static void CleanupConstantValueDataSource(IGraphicalRunbook graphicalRunbook)
    {
        var parameterizedActivities = graphicalRunbook.Activities.OfType<ParameterizedActivity>();
        foreach (var activity in parameterizedActivities)
        {
            foreach (var (parameterName, dataSource) in activity.Parameters)
            {
                if (dataSource is not ConstantValueDataSource constantValueDataSource)
                {
                    continue;
                }

                // Skips bindings whose name does not match a declared parameter of the activity.
                if (!activity.TryGetParameter(parameterName, out var parameter))
                {
                    continue;
                }

                var parameterType = GetParameterType(parameter!.TypeName);
                var value = constantValueDataSource.Value;

                // Parameters whose type cannot be resolved fall back to object, which is skipped
                // here.
                if (!parameterType.IsNumericType() || !TryChangeType(value, parameterType, out var newValue))
                {
                    continue;
                }

                constantValueDataSource.Value = newValue;
            }
        }

        return;

        static Type GetParameterType(string? typeName)
        {
            // SwitchParameter is matched by its full name, ignoring case, before Type.GetType is
            // tried.
            if (typeName!.Equals(typeof(SwitchParameter).FullName, StringComparison.OrdinalIgnoreCase))
            {
                return typeof(SwitchParameter);
            }

            var parameterType = Type.GetType(typeName!, false) ?? typeof(object);

            // For arrays the element type is used, so System.Int32[] is checked as Int32.
            return parameterType.IsArray
                ? parameterType.GetElementType()!
                : parameterType;
        }
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same way in every locale. Cast, format and
    /// overflow failures return false with the original value, for example "300" converted to Byte.
    /// Other exception types are not caught.
    /// </summary>
    internal static bool TryChangeType(object value, Type conversionType, out object result)
    {
        Ensure.That(conversionType).IsNotNull();

        try
        {
            result = Convert.ChangeType(value, conversionType, CultureInfo.InvariantCulture);
            return true;
        }
        catch (InvalidCastException)
        {
            result = value;
            return false;
        }
        catch (FormatException)
        {
            result = value;
            return false;
        }
        catch (OverflowException)
        {
            result = value;
            return false;
        }
    }

    private static IRunbookDefinitionDeserializer CreateRunbookDefinitionDeserializer(double version)
    {
        // Version ranges: below 1.3 uses the 1.2 reader, 1.3 up to but not including 1.4 uses the
        // 1.3 reader, and 1.4 up to but not including 1.5 uses the 1.4 reader. For example, 1.35
        // selects RunbookDefinitionSerializer13.
        if (version < 1.3)
        {
            return new RunbookDefinitionSerializer12();
        }

        if (version < CurrentRunbookSchemaVersion)
        {
            return new RunbookDefinitionSerializer13();
        }

        if (version < 1.5)
        {
            return new RunbookDefinitionSerializer14();
        }

        // Version 1.5 and above are rejected with a message asking the user to update.
        throw new RunbookStudioException(
            $"Runbook schema {version} is not supported by this version of Runbook Studio. You need to update to a newer version of Runbook Studio to open this runbook file.");
    }

    private static RunbookContainer DeserializeRunbookContainer(string text)
    {
        return JsonConvert.DeserializeObject<RunbookContainer>(text)!;
    }

    private static string SerializeRunbookContainer(RunbookContainer container)
    {
        return JsonConvert.SerializeObject(container);
    }

    private static string SerializeRunbookDefinition(IGraphicalRunbook runbook)
    {
        // The contract resolver limits which Parameter fields are written. Decimal float handling
        // and round-trip date handling match the settings in RunbookDefinitionSerializer14.
        var settings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter>
            {
                new SmartActivityConverter(),
                new PositionConverter()
            },
            TypeNameHandling = TypeNameHandling.Auto,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            FloatParseHandling = FloatParseHandling.Decimal,
            ContractResolver = new GraphicalRunbookContractResolver()
        };

        return JsonConvert.SerializeObject(runbook, settings).Compress();
    }
}

/// <summary>
/// Reads version 1.4 definitions. Both graphical and scripted content are decompressed first and
/// resolve embedded type names through RunbookStudioModelBinder.
/// </summary>
public sealed class RunbookDefinitionSerializer14 : IRunbookDefinitionDeserializer
{
    public IGraphicalRunbook DeserializeGraphicalRunbook(string text)
    {
        var jsonReaderSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Converters = new List<JsonConverter>
            {
                new GraphicalRunbookConverter(),
                new PositionConverter()
            },
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            FloatParseHandling = FloatParseHandling.Decimal,
            SerializationBinder = new RunbookStudioModelBinder()
        };

        // GraphicalRunbookConverter handles the root object because GraphicalRunbook is assignable
        // to IGraphicalRunbook.
        return JsonConvert.DeserializeObject<GraphicalRunbook>(text.Decompress(), jsonReaderSettings)!;
    }

    public IScriptedRunbook DeserializeScriptedRunbook(string content)
    {
        var settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new RunbookStudioModelBinder()
        };

        return JsonConvert.DeserializeObject<ScriptedRunbook>(content.Decompress(), settings)!;
    }
}
