/*
 * Extension methods that copy PowerShell's live command metadata into the shared model types so it
 * can be serialized. A command becomes a PowerShellCommand whose parameter sets are converted in
 * turn, and each set's parameters are converted with ListAllowedValues supplying pick-list options
 * from the parameter type; aliases are followed to their target first. ToPowerShellModule
 * separately reduces a module to its name, path, version, company and the names of its exported
 * functions and cmdlets. Every converter throws ArgumentNullException on a null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    public static class ConversionMethods
    {
        public static PowerShellCommand Convert(this System.Management.Automation.CommandInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // An alias carries no parameter sets of its own, so the recursion converts the command
            // it resolves to instead, and the result carries the target's name, not the alias
            // name. A null ResolvedCommand reaches the null check above and throws.
            System.Management.Automation.AliasInfo aliasInfo = value as System.Management.Automation.AliasInfo;
            if (aliasInfo != null)
            {
                return ConversionMethods.Convert(aliasInfo.ResolvedCommand);
            }
            // Module fields use null-conditional access, so a command without a module gets null
            // path, id and version. ModuleId is the GUID in the hyphenated "D" form. Output types
            // whose Type is null are dropped, leaving only those that resolve to a .NET type.
            return new PowerShellCommand
            {
                ModuleName = value.ModuleName,
                ModulePath = value.Module?.Path,
                ModuleId = value.Module?.Guid.ToString("D"),
                Version = value.Module?.Version.ToString(),
                Name = value.Name,
                OutputTypes = (from x in value.OutputType
                               where x.Type != null
                               select x.Type.AssemblyQualifiedName).ToList(),
                ParameterSets = value.ParameterSets
                                     .Select((x) => ConversionMethods.Convert(x))
                                     .ToList()
            };
        }

        public static ParameterSet Convert(this System.Management.Automation.CommandParameterSetInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Syntax holds the set's ToString text, which PowerShell renders as the usage line for
            // that parameter set.
            return new ParameterSet(value.Name)
            {
                IsDefault = value.IsDefault,
                Syntax = value.ToString(),
                Parameters = value.Parameters.Select(x => x.Convert()).ToList(),
            };
        }

        public static Parameter Convert(this System.Management.Automation.CommandParameterInfo value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // AllowNull and AllowEmptyString are true only when the matching attribute is on the
            // parameter, and a null Attributes collection counts as false. TypeName is the
            // declared type's full name, so a nullable bool shows as the Nullable generic name
            // while Values still lists True and False.
            return new Parameter(value.Name, null)
            {
                Description = value.HelpMessage,
                IsRequired = value.IsMandatory,
                TypeName = value.ParameterType.FullName,
                AllowNull = value.Attributes?.Any((x) => x is System.Management.Automation.AllowNullAttribute) ?? false,
                AllowEmptyString = value.Attributes?.Any(x => x is System.Management.Automation.AllowEmptyStringAttribute) ?? false,
                Values = ListAllowedValues(value.ParameterType).ToList()
            };
        }

        public static IEnumerable<SmartOption> ListAllowedValues(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Nullable wrappers are unwrapped first, so an int? or a nullable enum gets the same
            // options as its underlying type.
            type = (Nullable.GetUnderlyingType(type) ?? type);
            if (type.IsEnum)
            {
                // Enum options are the declared member names in the order Enum.GetNames returns
                // them; flag combinations are not listed.
                return from x in Enum.GetNames(type)
                       select new SmartOption(x, null);
            }
            // bool and SwitchParameter share the same two options, True and False, built from the
            // framework's own strings. Any other type yields an empty sequence rather than null,
            // so the caller can call ToList directly.
            if (type == typeof(bool) || type == typeof(System.Management.Automation.SwitchParameter))
            {
                return new SmartOption[]
                {
                    new SmartOption(true.ToString(), Boolean.TrueString),
                    new SmartOption(false.ToString(), Boolean.FalseString)
                };
            }
            return Enumerable.Empty<SmartOption>();
        }

        /// <summary>
        /// Converts a module supplied by PowerShell to a JSON serializable instance.
        /// </summary>
        public static PowerShellModule ToPowerShellModule(this System.Management.Automation.PSModuleInfo source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var manifest = new PowerShellModule(source.Name)
            {
                Path = source.Path,
                Version = source.Version?.ToString() ?? string.Empty,
                CompanyName = source.CompanyName ?? string.Empty,
            };

            var commands = source.ExportedCommands;

            if (commands == null)
            {
                return manifest;
            }

            // Only functions and cmdlets are recorded, by name; exported aliases and any other
            // command types are skipped.
            foreach (var command in commands.Values)
            {
                switch (command.CommandType)
                {
                    case System.Management.Automation.CommandTypes.Function:
                    case System.Management.Automation.CommandTypes.Cmdlet:
                        manifest.Commands.Add(command.Name);
                        break;
                }
            }

            return manifest;
        }
    }
}
