/*
 * Turns the value supplied for one smart parameter into text through a visitor over the data
 * source, following the same steps as the filter formatter. The constructor indexes parameter
 * definitions by Id. Format looks up the definition and has the data source accept a nested
 * visitor bound to that parameter and the format provider. For constants, a string equal to an
 * option's display name is swapped for that option's value. The value is then passed to the
 * provider's ICustomFormatter, with ToString as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Shared.Exceptions;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Formats an instance of <see cref="IDataSource"/> into a string.
    /// </summary>
    internal sealed class SmartParameterFormatter
    {
        private readonly IFormatProvider _formatProvider;

        /// <summary>
        /// Parameter definitions keyed by Id; ToDictionary throws ArgumentException on duplicate
        /// Ids.
        /// </summary>
        private readonly IDictionary<string, Parameter> _parameters;

        public SmartParameterFormatter(IEnumerable<Parameter> parameters, IFormatProvider formatProvider)
        {
            _parameters = parameters?.ToDictionary(x => x.Id, x => x) ?? throw new ArgumentNullException(nameof(parameters));
            _formatProvider = formatProvider ?? throw new ArgumentNullException(nameof(formatProvider));
        }

        /// <summary>
        /// Validates both arguments, then throws DiscoveryException when the Id is not among the
        /// definitions.
        /// </summary>
        public string Format(string parameterId, IDataSource dataSource)
        {
            if (string.IsNullOrEmpty(parameterId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(parameterId));
            }

            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            if (!TryGetParameter(parameterId, out var parameter))
            {
                throw ParameterNotFoundException(parameterId);
            }

            // A visitor per call ties formatting to this parameter's options and Id.
            var formatter = new DataSourceFormatter(parameter, _formatProvider);
            return dataSource.Accept(formatter);
        }

        private static Exception ParameterNotFoundException(string id)
        {
            return new DiscoveryException($"Unable to format value for smart filter with id '{id}'.");
        }

        private bool TryGetParameter(string id, out Parameter result)
        {
            return _parameters.TryGetValue(id, out result);
        }

        /// <summary>
        /// Only constant values are handled here; other data source kinds use the base class's
        /// Visit overloads.
        /// </summary>
        private class DataSourceFormatter : DataSourceFormatterBase
        {
            private readonly IFormatProvider _formatProvider;
            private readonly Parameter _parameter;

            public DataSourceFormatter(Parameter parameter, IFormatProvider formatProvider)
            {
                _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
                _formatProvider = formatProvider ?? throw new ArgumentNullException(nameof(formatProvider));
            }

            public override string Visit(ConstantValueDataSource dataSource)
            {
                if (dataSource == null)
                {
                    throw new ArgumentNullException(nameof(dataSource));
                }

                // If the data source is string, that means it needs to be translated to a non-display value
                var value = dataSource.Value;
                // Ordinal display-name match, e.g. display name "High" with option value 3 turns
                // "High" into 3, while "high" is kept as text.
                if (value is string s && TryGetOptionByDisplayName(s, out var option))
                {
                    value = option.Value;
                }
                
                // The parameter Id is passed as the format string, letting the custom formatter
                // vary output per parameter; when no formatter exists or it returns null, ToString
                // is used.
                return (_formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter)?.Format(_parameter.Id, value, CultureInfo.InvariantCulture)
                    ?? value?.ToString();
            }

            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
            {
                // Returns the first option whose display name matches exactly.
                result = _parameter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, StringComparison.Ordinal));
                return result != null;
            }
        }
    }
}
