/*
 * Builds a SmartDesign for one activity by handing out fluent builders for discovery parameters,
 * activity parameters, filters and outputs. Each Add method creates the model object, appends it
 * to the design at once and wraps that same object in a builder, so every later builder call
 * changes what the design already holds. The Properties dictionary supplies starting values for
 * discovery parameters. ChangedProperty together with HasPropertyChanged lets a caller test which
 * property a pass was run for. Every nested OptionBuilder sends WithOption back to its parent
 * builder, so a chain of options keeps adding siblings to the same parameter or filter.
 */
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Shared.Models;
using System;

using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    public class DesignContext : IDesignContext
    {
        /// <summary>
        /// A null properties argument becomes an empty dictionary. An activity name that is null,
        /// empty or only whitespace throws ArgumentException. Each context starts with its own new
        /// SmartDesign.
        /// </summary>
        public DesignContext(string activityName, IDictionary<string, string> properties = null)
        {
            // The caller's dictionary is stored by reference, so entries the caller adds later are
            // still seen by AddDiscovery.
            Properties = properties ?? new Dictionary<string, string>();
            ActivityName = !string.IsNullOrWhiteSpace(activityName) 
                ? activityName 
                : throw new ArgumentException("Value cannot be null or empty or whitespace.", nameof(activityName));
            SmartDesign = new SmartDesign();
        }

        public SmartDesign SmartDesign { get; }

        public string ActivityName { get; set; }

        /// <summary>
        /// The default value comes from Properties under the same id. When the key is absent,
        /// TryGetValue leaves value null, so DefaultValue is null. Discovery parameters start out
        /// cascading and required; IsOptional can undo the required flag. Nothing here checks for
        /// an existing id, so calling this twice with one id appends two parameters.
        /// </summary>
        public IDiscoveryParameterBuilder AddDiscovery(string id)
        {
            Properties.TryGetValue(id, out var value);
            var parameter = new Parameter(id)
            {
                IsCascading = true,
                IsRequired = true,
                DefaultValue = value
            };

            // The parameter is added before the builder is returned, so it is part of the design
            // even if the caller never uses the builder.
            SmartDesign.Parameters.Add(parameter);
            return new DiscoveryParameterBuilder(parameter);
         }

        public IActivityFilterBuilder AddFilter(string id)
        {
            var filter = new SmartFilter(id);
            SmartDesign.Filters.Add(filter);
            return new ActivityFilterBuilder(filter);
        }

        public IActivityOutputBuilder AddOutput(string id)
        {
            var output = new SmartOutput(id);
            SmartDesign.Outputs.Add(output);
            return new ActivityOutputBuilder(output);
        }

        /// <summary>
        /// The type is recorded by its FullName string. The Contains check keeps each name once, so
        /// calling this twice with the same type adds one entry. Returning this lets calls be
        /// chained on the context.
        /// </summary>
        public IDesignContext AddOutputType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!SmartDesign.OutputTypes.Contains(type.FullName))
            {
                SmartDesign.OutputTypes.Add(type.FullName);
            }

            return this;
        }

        /// <summary>
        /// Unlike AddDiscovery, no default value, cascading flag or required flag is set here. The
        /// builder's constructor sets TypeName to System.String.
        /// </summary>
        public IActivityParameterBuilder AddParameter(string id)
        {
            var parameter = new Parameter(id);
            SmartDesign.Parameters.Add(parameter);
            return new ActivityParameterBuilder(parameter);
        }

        public string ChangedProperty { get; set; }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, and a null ChangedProperty yields false.
        /// For example, ChangedProperty "Server" with name "server" returns false.
        /// </summary>
        public bool HasPropertyChanged(string name)
        {
            return ChangedProperty?.Equals(name, StringComparison.Ordinal) ?? false;
        }

        public IDictionary<string, string> Properties { get; }

        private class DiscoveryParameterBuilder : IDiscoveryParameterBuilder
        {
            private readonly Parameter _parameter;

            public DiscoveryParameterBuilder(Parameter parameter)
            {
                _parameter = parameter;
            }

            /// <summary>
            /// The flag is inverted. IsOptional() sets IsRequired to false, and IsOptional(false)
            /// sets it back to true.
            /// </summary>
            public IDiscoveryParameterBuilder IsOptional(bool value = true)
            {
                _parameter.IsRequired = !value;
                return this;
            }

            public IDiscoveryParameterBuilder WithDescription(string description)
            {
                _parameter.Description = description;
                return this;
            }

            /// <summary>
            /// A null filter is stored as is. A later WithFolderBrowser replaces BrowserType but
            /// leaves FileFilter unchanged.
            /// </summary>
            public IDiscoveryParameterBuilder WithFileBrowser(string filter = null)
            {
                _parameter.BrowserType = BrowserType.File;
                _parameter.FileFilter = filter;
                return this;
            }

            public IDiscoveryParameterBuilder WithFolderBrowser()
            {
                _parameter.BrowserType = BrowserType.Folder;
                return this;
            }

            /// <summary>
            /// Calls made through IDiscoveryParameterBuilder reach this explicit implementation,
            /// not the public WithOption below. Both add an option holding the value's ToString
            /// result, or null for a null value.
            /// </summary>
            IOptionBuilder IDiscoveryParameterBuilder.WithOption(object value)
            {
                var option = new SmartOption(value?.ToString());
                _parameter.Values.Add(option);
                return new OptionBuilder(this, option);
            }

            public IDiscoveryParameterBuilder WithOptions(params object[] values)
            {
                // The cast selects the IEnumerable overload, so this does not call itself again. A
                // null array stays null and is handled by that overload.
                return WithOptions((IEnumerable<object>)values);
            }

            public IDiscoveryParameterBuilder WithOptions(IEnumerable<object> values)
            {
                // A null sequence adds nothing. A null element still adds an option whose value is
                // null.
                foreach (var value in values ?? Enumerable.Empty<object>())
                {
                    _parameter.Values.Add(new SmartOption(value?.ToString()));
                }

                return this;
            }

            public IDiscoveryParameterBuilder WithValue(object value)
            {
                // This sets the preselected value only and adds no option.
                _parameter.DefaultValue = value?.ToString();
                return this;
            }

            /// <summary>
            /// Despite the name, this adds options in the same way as WithOptions. Because ToList
            /// runs on the array first, a null array throws ArgumentNullException here rather than
            /// adding nothing.
            /// </summary>
            public IDiscoveryParameterBuilder WithValues(params object[] values)
            {
                return WithOptions(values.ToList());
            }

            public IDiscoveryParameterBuilder WithValues(IEnumerable<object> values)
            {
                return WithOptions(values);
            }

            public IOptionBuilder WithOption(object value)
            {
                var option = new SmartOption(value?.ToString());
                _parameter.Values.Add(option);
                return new OptionBuilder(this, option);
            }

            /// <summary>
            /// Returned by WithOption so that a display name can be set on the option just added.
            /// WithOption on this builder goes back to the parent, so the next option lands on the
            /// same parameter.
            /// </summary>
            private class OptionBuilder : IOptionBuilder
            {
                private readonly IDiscoveryParameterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IDiscoveryParameterBuilder parent, SmartOption smartOption)
                {
                    _parent = parent ?? throw new ArgumentNullException(nameof(parent));
                    _smartOption = smartOption ?? throw new ArgumentNullException(nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    // Both null and empty names throw ArgumentNullException.
                    _smartOption.DisplayName = string.IsNullOrEmpty(displayName)
                        ? throw new ArgumentNullException(nameof(displayName))
                        : displayName;

                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        private class ActivityParameterBuilder : IActivityParameterBuilder
        {
            private readonly Parameter _parameter;

            /// <summary>
            /// The initializer reads a static readonly field. That field is set when the type is
            /// initialized, before any instance exists, so the constructor sees typeof(string) even
            /// though the field is declared further down.
            /// </summary>
            private Type ParameterType { get; set; } = DefaultParameterType;

            public ActivityParameterBuilder(Parameter parameter)
            {
                _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
                // Each new activity parameter is typed System.String until WithDataType replaces
                // the type.
                _parameter.TypeName = ParameterType.FullName;
            }

            public IActivityParameterBuilder AllowEmptyString(bool value = true)
            {
                _parameter.AllowEmptyString = value;
                return this;
            }

            public IActivityParameterBuilder AllowNull(bool value = true)
            {
                _parameter.AllowNull = value;
                return this;
            }

            public IActivityParameterBuilder IsDynamic(bool value = true)
            {
                _parameter.IsDynamic = value;
                return this;
            }

            public IActivityParameterBuilder IsMandatory(bool value = true)
            {
                _parameter.IsRequired = value;
                return this;
            }

            public IActivityParameterBuilder IsSecure(bool value = true)
            {
                _parameter.IsPassword = value;
                return this;
            }

            public IActivityParameterBuilder WithDataType(Type type)
            {
                // The Type is stored for this builder, while the design keeps only its FullName.
                ParameterType = type;
                _parameter.TypeName = type.FullName;
                return this;
            }

            public IActivityParameterBuilder WithDefaultValue(object value)
            {
                _parameter.DefaultValue = value?.ToString();
                return this;
            }

            public IActivityParameterBuilder WithDescription(string value)
            {
                _parameter.Description = value;
                return this;
            }

            public IActivityParameterBuilder WithDisplayName(string value)
            {
                _parameter.DisplayName = value;
                return this;
            }

            /// <summary>
            /// The option's value is the argument's ToString result, and null becomes a null value.
            /// Nothing checks for duplicates.
            /// </summary>
            public IOptionBuilder WithOption(object value)
            {
                var option = new SmartOption(value?.ToString());
                _parameter.Values.Add(option);
                return new OptionBuilder(this, option);
            }

            public IActivityParameterBuilder WithOptions(IEnumerable<object> values)
            {
                // Each value goes through WithOption, and the returned option builders are
                // discarded, so display names cannot be set on this path.
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            public IActivityParameterBuilder WithValues(params object[] values)
            {
                // This adds options and does not set DefaultValue; WithDefaultValue does that.
                return WithOptions(values);
            }

            public IActivityParameterBuilder WithOptions(params object[] values)
            {
                foreach (var option in values)
                {
                    WithOption(option);
                }

                return this;
            }

            public IActivityParameterBuilder WithTag(string value)
            {
                _parameter.Tag = value;
                return this;
            }

            public IActivityParameterBuilder WithValues(IEnumerable<object> values)
            {
                return WithOptions(values);
            }

            private static readonly Type DefaultParameterType = typeof(string);

            private class OptionBuilder : IOptionBuilder
            {
                private readonly IActivityParameterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IActivityParameterBuilder parent, SmartOption smartOption)
                {
                    _parent = parent ?? throw new ArgumentNullException(nameof(parent));
                    _smartOption = smartOption ?? throw new ArgumentNullException(nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    _smartOption.DisplayName = string.IsNullOrEmpty(displayName) 
                        ? throw new ArgumentNullException(nameof(displayName)) 
                        : displayName;

                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        /// <summary>
        /// Filters also start as System.String. The builder keeps numeric filter types and listed
        /// options apart by falling back to string whenever both would be present.
        /// </summary>
        private class ActivityFilterBuilder : IActivityFilterBuilder
        {
            public ActivityFilterBuilder(SmartFilter filter)
            {
                _filter = filter;
                _filter.TypeName = FilterType.FullName;
            }

            private static readonly Type DefaultFilterType = typeof(string);
            private readonly SmartFilter _filter;

            private Type FilterType { get; set; } = DefaultFilterType;

            public IActivityFilterBuilder WithDataType(Type type)
            {
                // A type that the IsNumericType extension reports as numeric is replaced by string
                // when options already exist. For example, after WithOption("1") and
                // WithOption("2"), WithDataType(typeof(int)) leaves TypeName as System.String.
                FilterType = type.IsNumericType() && _filter.Values.Any() 
                    ? DefaultFilterType 
                    : type;
                
                _filter.TypeName = FilterType.FullName;
                // Relations come from the requested type and not from FilterType. In the example
                // above they stay those chosen for int even though TypeName is string.
                _filter.Relations = type.SelectFilterRelations();
                return this;
            }

            public IActivityFilterBuilder WithDisplayName(string value)
            {
                _filter.DisplayName = value;
                return this;
            }

            public IActivityFilterBuilder WithIgnoreCase()
            {
                _filter.IsIgnoreCaseSupported = true;
                return this;
            }

            public IActivityFilterBuilder WithOperators(FilterOperator value)
            {
                // The enum value is cast directly, so its underlying number carries over
                // unchanged. This replaces any relations set by WithDataType, so call order
                // decides which one wins.
                _filter.Relations = (Relations)value;
                return this;
            }

            public IOptionBuilder WithOption(object value)
            {
                // Unlike the parameter builders, a filter rejects null options with
                // ArgumentNullException.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                var option = new SmartOption(value.ToString());
                _filter.Values.Add(option);

                // This is the other half of the rule in WithDataType. With
                // WithDataType(typeof(int)) first and WithOption(5) after, TypeName switches to
                // System.String, while Relations stay as set for int.
                if (FilterType.IsNumericType())
                {
                    FilterType = DefaultFilterType;
                    _filter.TypeName = FilterType.FullName;
                }

                return new OptionBuilder(this, option);
            }

            public IActivityFilterBuilder WithOptions(params object[] values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            public IActivityFilterBuilder WithOptions(IEnumerable<object> values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            /// <summary>
            /// This behaves the same as WithOptions.
            /// </summary>
            public IActivityFilterBuilder WithValues(IEnumerable<object> values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            private class OptionBuilder : IOptionBuilder
            {
                private readonly IActivityFilterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IActivityFilterBuilder parent, SmartOption smartOption)
                {
                    _parent = parent ?? throw new ArgumentNullException(nameof(parent));
                    _smartOption = smartOption ?? throw new ArgumentNullException(nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    // This throws ArgumentException, whereas the parameter option builders throw
                    // ArgumentNullException for the same input.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        throw new ArgumentException($"Value cannot be null or empty.", nameof(displayName));
                    }

                    _smartOption.DisplayName = displayName;
                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        /// <summary>
        /// Outputs have no default type. TypeName stays as the SmartOutput constructor left it
        /// until WithDataType is called.
        /// </summary>
        private class ActivityOutputBuilder : IActivityOutputBuilder
        {
            private readonly SmartOutput _output;

            public ActivityOutputBuilder(SmartOutput output)
            {
                _output = output;
            }

            public IActivityOutputBuilder WithDataType(Type value)
            {
                // A null type throws here instead of failing later on FullName.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                _output.TypeName = value.FullName;
                return this;
            }

            public IActivityOutputBuilder WithDescription(string value)
            {
                _output.Description = value;
                return this;
            }

            public IActivityOutputBuilder WithDisplayName(string value)
            {
                _output.DisplayName = value;
                return this;
            }
        }
    }
}
