/*
 * Resolves the type names that Json.NET meets during deserialization to runbook model types. A
 * fixed set of fully qualified names maps straight to SmartDesign, Parameter, SmartFilter,
 * SmartOutput or ParameterSet. Any other name is tried with Type.GetType, then by its simple name
 * against the exported types of the loaded Shared model assembly. A name that still does not
 * resolve throws RunbookSerializationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json.Serialization;

namespace Evmeto.RunbookStudio.Serialization
{
    public class RunbookStudioModelBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Built once per binder, on the first fallback lookup, as a map from simple type name to
        /// type for each exported type in a namespace ending in Models.
        /// </summary>
        private readonly Lazy<Dictionary<string, Type?>> _modelTypeDictionary = new Lazy<Dictionary<string, Type?>>(LoadModelTypes);

        public override Type BindToType(string? assemblyName, string typeName)
        {
            switch (typeName)
            {
                case "Evmeto.RunbookStudio.Models.SmartActivityDesign":
                case "Evmeto.RunbookStudio.Discovery.Model.SmartDesign":
                {
                    return typeof(SmartDesign);
                }
                case "Evmeto.Automation.Discovery.Model.Parameter":
                case "Evmeto.RunbookStudio.Discovery.Model.Parameter":
                {
                    return typeof(Parameter);
                }
                case "Evmeto.Automation.Discovery.Model.Filter":
                case "Evmeto.RunbookStudio.Discovery.Model.Filter":
                case "Evmeto.RunbookStudio.Models.Filter":
                {
                    return typeof(SmartFilter);
                }
                case "Evmeto.Automation.Discovery.Model.Output":
                case "Evmeto.RunbookStudio.Discovery.Model.Output":
                case "Evmeto.RunbookStudio.Models.Output":
                {
                    return typeof(SmartOutput);
                }
                case "Evmeto.Automation.Discovery.Model.ParameterSet":
                case "Evmeto.RunbookStudio.Discovery.Model.ParameterSet":
                {
                    return typeof(ParameterSet);
                }
                default:
                {
                    return GetTypeFromName(typeName)
                           ?? throw new RunbookSerializationException($"Could not result type {typeName}");
                }
            }
        }

        private Type? GetTypeFromName(string typeName)
        {
            var type = Type.GetType(typeName);

            if (type is not null)
            {
                return type;
            }

            // Falls back to the part after the last dot, so 'Other.Namespace.Trigger' is looked up
            // as 'Trigger'; a name without dots is used whole.
            var name = typeName.Split(".").Last();

            return _modelTypeDictionary.Value.TryGetValue(name, out var result)
                ? result
                : null;
        }

        private static Assembly LoadModelAssembly()
        {
            // The Shared assembly must already be loaded into the current AppDomain, and the first
            // loaded assembly whose full name starts with that prefix is used.
            return AppDomain.CurrentDomain.GetAssemblies()
                            .First(x => x.FullName?.StartsWith("Evmeto.RunbookStudio.Shared", StringComparison.Ordinal) == true)
                   ?? throw new RunbookSerializationException("Could not find model assembly");
        }

        private static Dictionary<string, Type?> LoadModelTypes()
        {
            var dictionary = new Dictionary<string, Type?>();

            var types = LoadModelAssembly().GetExportedTypes().Where(x => x.Namespace?.EndsWith("Models") == true);
            
            foreach (var type in types)
            {
                // Assigning through the indexer lets a later type with the same simple name
                // replace an earlier one instead of throwing on the duplicate.
                dictionary[type.Name] = type;
            }

            return dictionary;
        }
    }
}
