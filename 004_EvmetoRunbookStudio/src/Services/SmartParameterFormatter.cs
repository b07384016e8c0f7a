/*
 * Turns a smart filter parameter's data source into a string. The constructor indexes the given
 * parameters by Id, and Format looks up one parameter and passes a new DataSourceFormatter to the
 * data source's Accept, so the data source picks the Visit overload that runs. For constant values
 * the visitor replaces a matching option display name with that option's value, then formats it
 * with the provider's ICustomFormatter or with ToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Formats smart filter parameters, with human-readable option names being
    /// converted to the appropriate values using the list of parameters.
    /// </summary>
    internal sealed class SmartParameterFormatter
    {
        private readonly IDictionary<string, Parameter> _parameters;
        private readonly IFormatProvider _formatProvider;

        public SmartParameterFormatter(IEnumerable<Parameter> parameters, IFormatProvider formatProvider)
        {
            // ToDictionary throws if two parameters share an Id; lookups then use case-sensitive
            // string keys.
            _parameters = Ensure.Any.IsNotNull(parameters).ToDictionary(x => x.Id, x => x);
            _formatProvider = Ensure.Any.IsNotNull(formatProvider);
        }

        public string Format(string parameterId, IDataSource dataSource)
        {
            Ensure.String.IsNotNullOrEmpty(parameterId, nameof(parameterId));
            Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

            if (!TryGetParameter(parameterId, out var parameter))
            {
                // An unknown Id is reported as a DiscoveryException.
                throw ParameterNotFoundException(parameterId);
            }

            // A new visitor per call binds it to the one parameter found, so nothing is shared
            // between calls.
            var formatter = new DataSourceFormatter(parameter, _formatProvider);
            // Any Visit overload not overridden below comes from DataSourceFormatterBase.
            return dataSource.Accept(formatter);
        }

        private static Exception ParameterNotFoundException(string id) => new DiscoveryException($"Unable to format value for smart filter with id '{id}'.");

        private bool TryGetParameter(string id, out Parameter result) => _parameters.TryGetValue(id, out result!);

        private class DataSourceFormatter : DataSourceFormatterBase
        {
            private readonly IFormatProvider _formatProvider;
            private readonly Parameter _parameter;

            public DataSourceFormatter(Parameter parameter, IFormatProvider formatProvider)
            {
                _parameter = Ensure.Any.IsNotNull(parameter);
                _formatProvider = Ensure.Any.IsNotNull(formatProvider);
            }

            public override string Visit(ConstantValueDataSource dataSource)
            {
                Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

                var value = dataSource.Value;

                // For example, if the constant is "High" and an option has DisplayName "High" and
                // Value 3, then 3 is formatted instead; "high" would not match, and non-string
                // values pass through unchanged.
                if (value is string displayName &&
                    TryGetOptionByDisplayName(displayName, out var option))
                {
                    value = option.Value;
                }

                // If the provider supplies no ICustomFormatter, a null value becomes an empty
                // string; otherwise the formatter gets the parameter Id as its format string and
                // the invariant culture.
                var customFormatter = _formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;

                return customFormatter == null
                    ? value?.ToString() ?? string.Empty
                    : customFormatter.Format(_parameter.Id, value, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// When several options share a display name, the first one in Values wins.
            /// </summary>
            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
                => (result = _parameter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, StringComparison.Ordinal))) != null;
        }
    }
}
