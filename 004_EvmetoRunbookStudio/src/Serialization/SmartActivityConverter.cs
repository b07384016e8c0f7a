/*
 * Writes a SmartActivity to JSON by hand, in one direction only, since reading it back is not
 * supported here. WriteJson emits a fixed $type entry and the activity's own fields in a set
 * order, handing nested objects to the serializer. It then calls WriteSmartDesign to add a Design
 * object built from the activity's Design. The design helpers cut that design down to what the
 * activity uses: filters are limited to ids present on the activity, and non-cascading optional
 * parameters are dropped unless the activity holds a value for them.
 */
using System;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using System.Linq;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class SmartActivityConverter : JsonConverter<SmartActivity>
    {
        public override SmartActivity ReadJson(JsonReader reader, Type objectType, SmartActivity existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading is rejected outright, so deserializing through this converter fails and only
            // writing is provided.
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, SmartActivity value, JsonSerializer serializer)
        {
            // A null writer, value or serializer throws before any output is written, so no
            // half-open object is left in the writer.
            Ensure.Any.IsNotNull(writer, nameof(writer));
            Ensure.Any.IsNotNull(value, nameof(value));
            Ensure.Any.IsNotNull(serializer, nameof(serializer));
            Ensure.Any.IsNotNull(serializer, nameof(serializer));

            writer.WriteStartObject();

            // The type name is a fixed string rather than value's runtime type, so every
            // SmartActivity, subclasses included, gets the same $type entry.
            writer.WritePropertyName("$type");
            writer.WriteValue("Evmeto.RunbookStudio.Models.Runbook.SmartActivity, Evmeto.RunbookStudio.Models.Runbook");

            writer.WritePropertyName("Id");
            writer.WriteValue(value.Id);

            writer.WritePropertyName("IsEnabled");
            writer.WriteValue(value.IsEnabled);

            writer.WritePropertyName("Description");
            writer.WriteValue(value.Description);

            writer.WritePropertyName("Name");
            writer.WriteValue(value.Name);

            writer.WritePropertyName("StrokeColor");
            writer.WriteValue(value.StrokeColor);

            writer.WritePropertyName("IsCheckpoint");
            writer.WriteValue(value.IsCheckpoint);

            writer.WritePropertyName("Position");
            // Nested members go through serializer.Serialize so that the serializer's settings and
            // registered converters apply to them, while scalars are written directly with
            // WriteValue.
            serializer.Serialize(writer, value.Position);

            writer.WritePropertyName("LoopExitCondition");
            serializer.Serialize(writer, value.LoopExitCondition);

            writer.WritePropertyName("LoopDelay");
            writer.WriteValue(value.LoopDelay);

            writer.WritePropertyName("Parameters");
            serializer.Serialize(writer, value.Parameters);

            writer.WritePropertyName("CustomParameters");
            writer.WriteValue(value.CustomParameters);

            writer.WritePropertyName("ExceptionsToErrors");
            writer.WriteValue(value.ExceptionsToErrors);

            writer.WritePropertyName("ActivityType");
            serializer.Serialize(writer, value.ActivityType);

            writer.WritePropertyName("ConnectionId");
            writer.WriteValue(value.ConnectionId);

            writer.WritePropertyName("SmartValues");
            serializer.Serialize(writer, value.SmartValues);

            writer.WritePropertyName("Filters");
            serializer.Serialize(writer, value.Filters);

            // The design section is written last, so it is the final property inside the activity
            // object.
            WriteSmartDesign(writer, value);

            writer.WriteEndObject();
        }

        private static void WriteFilters(JsonWriter writer, SmartActivity value)
        {
            writer.WritePropertyName("Filters");
            writer.WriteStartArray();

            // Builds a lookup of the filter ids the activity uses, and DistinctBy keeps
            // ToDictionary from throwing on a repeated id. For example, activity filters with ids
            // 1, 1 and 3 give the keys 1 and 3, so design filters 1, 2 and 3 are written as 1 and
            // 3, in design order.
            var activityFilterIds = value.Filters.DistinctBy(x => x.Id).ToDictionary(x => x.Id, a => true);
            foreach (var filter in value.Design.Filters.Where(x => activityFilterIds.ContainsKey(x.Id)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(filter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(filter.DisplayName);

                writer.WritePropertyName("Relations");
                writer.WriteValue(filter.Relations);

                writer.WritePropertyName("TypeName");
                writer.WriteValue(filter.TypeName);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        private static void WriteOutputs(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("Outputs");
            writer.WriteStartArray();

            // Every design output is written, keeping only Id and DisplayName.
            foreach (var output in activity.Design.Outputs)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(output.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(output.DisplayName);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        private static void WriteOutputTypes(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("OutputTypes");
            writer.WriteStartArray();

            foreach (var type in activity.Design.OutputTypes)
            {
                // Output types are written as a flat array of plain values, not as objects.
                writer.WriteValue(type);
            }
            writer.WriteEndArray();
        }

        private static void WriteParameters(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("Parameters");
            writer.WriteStartArray();

            // Cascading parameters always come first in the array, with IsDynamic forced to false
            // and IsCascading to true, and they carry DefaultValue but no TypeName.
            foreach (var parameter in activity.Design.Parameters.Where(x => x.IsCascading))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(parameter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(parameter.DisplayName);

                writer.WritePropertyName("DefaultValue");
                writer.WriteValue(parameter.DefaultValue);

                writer.WritePropertyName("IsDynamic");
                writer.WriteValue(false);

                writer.WritePropertyName("IsCascading");
                writer.WriteValue(true);

                writer.WritePropertyName("IsRequired");
                writer.WriteValue(parameter.IsRequired);

                writer.WriteEndObject();
            }

            // Non-cascading parameters follow, carrying TypeName instead of DefaultValue.
            foreach (var parameter in activity.Design.Parameters.Where(x => !x.IsCascading))
            {
                // For example, an optional parameter whose Id is absent from activity.Parameters
                // is skipped, while a required one is written even with no value.
                if (!parameter.IsRequired && !activity.Parameters.ContainsKey(parameter.Id))
                {
                    // Do not persist parameters unless required or populated - otherwise we end up with a ton of
                    // optional placeholder parameters
                    continue;
                }

                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(parameter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(parameter.DisplayName);

                writer.WritePropertyName("TypeName");
                writer.WriteValue(parameter.TypeName);

                writer.WritePropertyName("IsDynamic");
                writer.WriteValue(parameter.IsDynamic);

                writer.WritePropertyName("IsCascading");
                writer.WriteValue(false);

                writer.WritePropertyName("IsRequired");
                writer.WriteValue(parameter.IsRequired);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Opens the Design object and fills it in a fixed order: Parameters, Filters, Outputs,
        /// OutputTypes. Each helper writes its own property name, so the helpers must be called
        /// while this object is open.
        /// </summary>
        private static void WriteSmartDesign(JsonWriter writer, SmartActivity value)
        {
            writer.WritePropertyName("Design");
            writer.WriteStartObject();

            WriteParameters(writer, value);
            WriteFilters(writer, value);
            WriteOutputs(writer, value);
            WriteOutputTypes(writer, value);

            writer.WriteEndObject();
        }
    }
}
