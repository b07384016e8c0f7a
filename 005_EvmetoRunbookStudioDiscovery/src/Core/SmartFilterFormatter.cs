/*
 * Turns the value chosen for one smart filter into text through a visitor over the data source.
 * The constructor indexes the filter definitions by Id. Format looks up the definition and
 * dispatches the data source to a nested visitor bound to that filter and the format provider. For
 * constant values, a string matching an option's display name is swapped for that option's value.
 * The value then goes through the provider's ICustomFormatter when there is one, or ToString
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Shared.Exceptions;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Formats an instance of <see cref="IDataSource"/> into a string.
    /// </summary>
    internal sealed class SmartFilterFormatter
    {
        private readonly IFormatProvider _formatProvider; 
        /// <summary>
        /// Filter definitions keyed by Id; ToDictionary throws ArgumentException when two
        /// definitions share an Id.
        /// </summary>
        private readonly IDictionary<string, SmartFilter> _filters;

        public SmartFilterFormatter(IEnumerable<SmartFilter> filters, IFormatProvider formatProvider)
        {
            _filters = filters?.ToDictionary(x => x.Id, x => x) ?? throw new ArgumentNullException(nameof(filters));
            _formatProvider = formatProvider ?? throw new ArgumentNullException(nameof(formatProvider));
        }

        /// <summary>
        /// Throws DiscoveryException for an unknown filter Id; Accept picks the Visit overload
        /// matching the data source's concrete type.
        /// </summary>
        public string Format(string filterId, IDataSource dataSource)
        {
            if (string.IsNullOrEmpty(filterId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(filterId));
            }

            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            if (!TryGetSmartFilter(filterId, out var smartFilter))
            {
                throw FilterNotFoundException(filterId);
            }

            // A new visitor per call binds it to this filter's options and Id.
            var formatter = new DataSourceFormatter(smartFilter, _formatProvider);
            return dataSource.Accept(formatter);
        }

        private static Exception FilterNotFoundException(string id)
        {
            return new DiscoveryException($"Unable to format value for smart filter with id '{id}'.");
        }

        private bool TryGetSmartFilter(string id, out SmartFilter result)
        {
            return _filters.TryGetValue(id, out result);
        }

        private class DataSourceFormatter : DataSourceFormatterBase
        {
            private readonly IFormatProvider _formatProvider;
            private readonly SmartFilter _smartFilter;

            public DataSourceFormatter(SmartFilter smartFilter, IFormatProvider formatProvider)
            {
                _smartFilter = smartFilter ?? throw new ArgumentNullException(nameof(smartFilter));
                _formatProvider = formatProvider ?? throw new ArgumentNullException(nameof(formatProvider));
            }

            /// <summary>
            /// Only constant values are handled here; other data source kinds fall to the base
            /// class.
            /// </summary>
            public override string Visit(ConstantValueDataSource dataSource)
            {
                if (dataSource == null)
                {
                    throw new ArgumentNullException(nameof(dataSource));
                }

                // If the data source is string, that means it needs to be translated to a non-display value
                var value = dataSource.Value;
                // Display names match ordinally, so a string differing in case or not matching any
                // option passes through unchanged.
                if (value is string s && TryGetOptionByDisplayName(s, out var option))
                {
                    value = option.Value;
                }
                
                // The filter Id is passed as the format string so the custom formatter can choose
                // a format per filter; with no custom formatter, or when it returns null, ToString
                // is used, and a null value gives null.
                return (_formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter)?.Format(_smartFilter.Id, value, CultureInfo.InvariantCulture)
                    ?? value?.ToString();
            }
            
            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
            {
                // The first option with an exact display-name match wins when several share it.
                result = _smartFilter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, StringComparison.Ordinal));
                return result != null;
            }
        }

    }
}
