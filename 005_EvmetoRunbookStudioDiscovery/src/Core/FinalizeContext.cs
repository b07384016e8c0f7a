/*
 * Builds the finished command activity from what the user entered for a smart activity, and
 * renders filter values and dynamic parameters as PowerShell literal text. It reads the user's
 * definitions and values from the source activity and writes results into the CommandActivity.
 * UseParameterSet has to run before SetParameter: parameter lookup goes through the selected
 * ParameterSet, and with no set selected every SetParameter call throws. SetParameter returns a
 * nested builder bound to one command parameter. Its To* methods store a data source through the
 * parent's private SetParameter overloads and return the parent, so calls chain.
 * IsSplattingEnabled switches the generated literals from one line to a multi-line, tab-indented
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Provides a mutable context for finalizing an activity created during the discovery process.
    /// </summary>
    public sealed class FinalizeContext : IFinalizeContext, ICommandActivityBuilder
    {
        /// <summary>
        /// Holds the user's design definitions and values; the four definition and value properties
        /// below return its members directly on every access.
        /// </summary>
        private readonly SmartActivity _source;

        /// <summary>
        /// Created lazily by the getter; assigning null makes the next get create a fresh empty
        /// dictionary.
        /// </summary>
        private IDictionary<string, string> _properties;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalizeContext"/> class.
        /// </summary>
        /// <param name="smartActivity">An instance of <see cref="SmartActivity"/> that contains information provided by the user.</param>
        /// <param name="commandActivity">An instance of <see cref="CommandActivity"/> that will be modified during the discovery process.</param>
        public FinalizeContext(SmartActivity smartActivity, CommandActivity commandActivity)
        {
            _source = smartActivity ?? throw new ArgumentNullException(nameof(smartActivity));
            CommandActivity = commandActivity ?? throw new ArgumentNullException(nameof(commandActivity));
        }

        /// <inheritdoc />
        public CommandActivity CommandActivity { get; }

        /// <inheritdoc />
        public IDictionary<string, string> Properties
        {
            get => _properties ?? (_properties = new Dictionary<string, string>());
            set => _properties = value;
        }

        /// <inheritdoc />
        public IList<Parameter> ParameterDefinitions => _source.Design.Parameters;

        /// <inheritdoc />
        public IList<SmartFilter> FilterDefinitions => _source.Design.Filters;

        /// <inheritdoc />
        public IDictionary<string, IDataSource> ParameterValues => _source.Parameters;

        /// <inheritdoc />
        public IList<FilterValue> FilterValues => _source.Filters;

        /// <inheritdoc />
        public bool IsSplattingEnabled { get; set; }

        /// <inheritdoc />
        public ParameterSet ParameterSet { get; private set; }

        /// <inheritdoc />
        public ICommandActivityBuilder UseParameterSet(string name)
        {
            // GetParameterSet falls back to the command's default set when no name matches, so the
            // exception is thrown only when that fallback is also null; the chosen set's name, not
            // the requested one, is copied onto the CommandActivity.
            ParameterSet = GetParameterSet(name) ?? throw InvalidParameterSetException(name);
            CommandActivity.ParameterSet = ParameterSet.Name;
            return this;
        }

        /// <inheritdoc />
        string IFinalizeContext.ActivityName => CommandActivity.ActivityType.CommandName;
        
        /// <inheritdoc />
        public bool IsParameterSet(string id)
        {
            // A key that maps to a NullDataSource counts as not set, whereas
            // ListParametersThatAreSet returns every key, including those.
            return ParameterValues.TryGetValue(id, out var item) && !(item is NullDataSource);
        }

        /// <inheritdoc />
        public string GenerateFilterExpression(IFormatProvider formatProvider)
        {
            // The literal "@()" for no filters is checked by exact text in ToFilterExpression, so
            // both places must agree.
            if (!FilterValues.Any())
            {
                return "@()";
            }

            var formatter = new SmartFilterFormatter(FilterDefinitions, formatProvider);
            // Sorting by Id keeps the output the same whatever order the filters were entered in;
            // the projection runs lazily when string.Join enumerates it, and Format throws
            // DiscoveryException for an Id not in FilterDefinitions.
            var values = FilterValues
                .OrderBy(x => x.Id)
                .Select(x =>
                {
                    var value = formatter.Format(x.Id, x.DataSource);
                    if (!IsSplattingEnabled)
                    {
                        // Double braces emit literal braces; Id and Operation are single-quoted,
                        // but the formatted value is inserted as-is, e.g. Id Status, Operation Eq,
                        // value 5 gives [PSCustomObject]@{Id = 'Status'; Operator = 'Eq'; Value =
                        // 5}.
                        return $"[PSCustomObject]@{{Id = '{x.Id}'; Operator = '{x.Operation}'; Value = {value}}}";
                    }

                    // Same object with each property on its own line indented by two tabs and the
                    // closing brace by one, matching the outer array layout below.
                    return $"[PSCustomObject]@{{{Environment.NewLine}\t\tId = '{x.Id}'{Environment.NewLine}\t\tOperator = '{x.Operation}'{Environment.NewLine}\t\tValue = {value}{Environment.NewLine}\t}}";
                });

            if (!IsSplattingEnabled)
            {
                // Two objects a and b give "@(a,b)".
                return "@(" + string.Join(",", values) + ")";
            }

            // Each object starts on its own line indented by one tab, and the closing parenthesis
            // sits on a line of its own.
            return "@(" + Environment.NewLine + "\t" + string.Join(Environment.NewLine + "\t", values) + Environment.NewLine + ")";
        }

        /// <inheritdoc />
        public bool IsFilterSet(string id)
        {
            // Ids compare case-insensitively, and any number of entries with the id counts.
            return FilterValues.Any(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc />
        public IEnumerable<string> ListFiltersThatAreSet()
        {
            // GroupBy yields each distinct Id once, in first-seen order, comparing
            // case-sensitively.
            return FilterValues.GroupBy(x => x.Id).Select(x => x.Key);
        }

        /// <inheritdoc />
        public IEnumerable<string> ListParametersThatAreSet()
        {
            return ParameterValues.Keys;
        }

        /// <summary>
        /// Sets the parameter in the <see cref="CommandActivity"/> instance. The <paramref name="name"/> must match
        /// an existing parameter, otherwise an exception is thrown.
        /// </summary>
        /// <param name="name">The name of the command parameter in the selected parameter set.</param>
        /// <returns>An instance of the <see cref="ICommandParameterBuilder"/> interface used to assign a value to the parameter.</returns>
        ICommandParameterBuilder ICommandActivityBuilder.SetParameter(string name)
        {
            // GetCommandParameter gives null both when no parameter set was selected yet and when
            // the name is not in the selected set; either way an InvalidOperationException is
            // thrown.
            var parameter = GetCommandParameter(name) ?? throw InvalidParameterSetException(name);
            return new CommandParameterBuilder(this, parameter);
        }

        /// <summary>
        /// The indexer replaces any value set earlier for the same name, so the last assignment
        /// wins.
        /// </summary>
        private ICommandActivityBuilder SetParameter(string name, IDataSource value)
        {
            CommandActivity.Parameters[name] = value;
            return this;
        }

        /// <summary>
        /// Copies the user's value stored under sourceName onto the command parameter parameter.Id;
        /// when the user gave no such value the command is left unchanged and no error is raised.
        /// </summary>
        private ICommandActivityBuilder SetParameter(Parameter parameter, string sourceName, IFormatProvider formatProvider = null)
        {
            if (!ParameterValues.TryGetValue(sourceName, out var dataSource))
            {
                return this;
            }

            // Only constant values are rewritten, and only when the provider supplies an
            // ICustomFormatter; the formatted text becomes a new constant with a null type name,
            // while other data source kinds are copied unchanged.
            if (formatProvider != null && dataSource is ConstantValueDataSource constant && formatProvider.GetFormat(typeof(ICustomFormatter)) is ICustomFormatter formatter)
            {
                dataSource = new ConstantValueDataSource(formatter.Format(parameter.Id, constant.Value, CultureInfo.InvariantCulture), null);
            }
            
            CommandActivity.Parameters[parameter.Id] = dataSource;
            return this;
        }

        /// <summary>
        /// Returns rather than throws so callers can use it on the right of "?? throw".
        /// </summary>
        private Exception InvalidParameterSetException(string name)
        {
            return new InvalidOperationException($"The parameter set {name} is not valid for the {CommandActivity.ActivityType.CommandName} command.");
        }

        private ParameterSet GetParameterSet(string name)
        {
            // Names match case-insensitively, and "Default" also selects a set named
            // "__AllParameterSets"; an unmatched name yields the command's default set rather than
            // null.
            return CommandActivity.ActivityType.ParameterSets.FirstOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase) || (x.Name.Equals("__AllParameterSets", StringComparison.InvariantCultureIgnoreCase) && name.Equals("Default", StringComparison.InvariantCultureIgnoreCase)))
                ?? CommandActivity.ActivityType.GetDefaultParameterSet();
        }

        private Parameter GetCommandParameter(string name)
        {
            // The null-conditional makes this return null before UseParameterSet has selected a
            // set.
            return ParameterSet?.Parameters.FirstOrDefault(x => x.Id.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Binds one parameter of the selected set; UsingTag returns this builder so a tag can be
        /// set before the terminal To* call, which returns the parent activity builder.
        /// </summary>
        private class CommandParameterBuilder : ICommandParameterBuilder
        {
            private readonly FinalizeContext _parent;
            /// <summary>
            /// Only read by GetHashTableExpression, to choose which tagged dynamic parameters are
            /// included.
            /// </summary>
            private string _tag;

            public CommandParameterBuilder(FinalizeContext parent, Parameter parameter)
            {
                _parent = parent ?? throw new ArgumentNullException(nameof(parent));
                Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            }

            private Parameter Parameter { get; }
            
            public ICommandActivityBuilder ToParameter(string name)
            {
                return _parent.SetParameter(Parameter, name);
            }

            public ICommandActivityBuilder ToParameter(string name, IFormatProvider formatProvider)
            {
                return _parent.SetParameter(Parameter, name, formatProvider);
            }

            public ICommandActivityBuilder ToConstantValue(object value)
            {
                // An optional parameter given null is left out entirely, while a required one
                // receives a constant holding null.
                if (!Parameter.IsRequired && value == null)
                {
                    return _parent;
                }

                // The constant carries the parameter's TypeName with the raw value, unlike the
                // formatted constants SetParameter creates.
                return _parent.SetParameter(Parameter.Id, new ConstantValueDataSource(value, Parameter.TypeName));
            }

            public ICommandActivityBuilder ToPowerShellExpression(string expression)
            {
                return _parent.SetParameter(Parameter.Id, new PowerShellExpressionDataSource(expression));
            }

            public ICommandParameterBuilder UsingTag(string name)
            {
                _tag = name;
                return this;
            }

            public ICommandActivityBuilder ToFilterExpression(IFormatProvider formatProvider)
            {
                var expression = _parent.GenerateFilterExpression(formatProvider);
                // An empty filter list leaves an optional parameter unset but still passes "@()"
                // to a required one.
                if (expression.Equals("@()", StringComparison.Ordinal) && !Parameter.IsRequired)
                {
                    return _parent;
                }

                return ToPowerShellExpression(expression);
            }

            public ICommandActivityBuilder ToHashTableExpression(IFormatProvider formatProvider)
            {
                var expression = GetHashTableExpression(formatProvider);
                // Same rule as for filters: "@{}" is assigned only when the parameter is required.
                if (expression.Equals("@{}", StringComparison.Ordinal) && !Parameter.IsRequired)
                {
                    return _parent;
                }

                return ToPowerShellExpression(expression);
            }

            private string GetHashTableExpression(IFormatProvider formatProvider)
            {
                var parameterValues = new Dictionary<string, string>();
                var formatter = new SmartParameterFormatter(_parent.ParameterDefinitions, formatProvider);
                // Only dynamic definitions are considered, and each is included only when the user
                // supplied a value under its Id.
                var dynamicParameters = _parent.ParameterDefinitions.Where(x => x.IsDynamic);
                foreach (var parameter in dynamicParameters)
                {
                    if (!_parent.ParameterValues.TryGetValue(parameter.Id, out var value))
                    {
                        // Parameter is not defined. Continue
                        continue; 
                    }

                    if (_tag.IsNullOrEmpty() && parameter.Tag.IsNotNullOrEmpty())
                    {
                        // Without a tag, only dynamic parameters that do not have a tag are selected.
                        continue;
                    }

                    // Tags compare ordinally, so tags differing only in case do not match.
                    if (_tag.IsNotNullOrEmpty() && !_tag.Equals(parameter.Tag, StringComparison.Ordinal))
                    {
                        // If the parameter has a tag specified, ensure the parameter is only selected if the tag matches.
                        continue;
                    }

                    // Keys are single-quoted PowerShell strings, e.g. Id Name becomes 'Name'.
                    var key = "'" + parameter.Id + "'";
                    var parameterInput = formatter.Format(parameter.Id, value);

                    parameterValues[key] = parameterInput;
                }

                // Sorting the quoted keys gives a fixed order independent of definition order.
                var names = parameterValues.Keys.OrderBy(x => x).ToList();
                if (!names.Any())
                {
                    return "@{}";
                }

                if (_parent.IsSplattingEnabled)
                {
                    // Splatting layout puts each "key = value" entry on its own tab-indented line
                    // between "@{" and "}".
                    return "@{" + Environment.NewLine + "\t" + string.Join(Environment.NewLine + "\t", names.Select(x => x + " = " + parameterValues[x])) + Environment.NewLine + "}";
                }
                
                // Single-line form, e.g. Ids A and B formatted as 1 and 2 give "@{'A' = 1; 'B' =
                // 2}".
                return "@{" + string.Join("; ", names.Select(x => x + " = " + parameterValues[x])) + "}";
            }
        }
    }
}
