/*
 * Produces the string value of a data source for one smart filter, found by ID in a dictionary
 * built once from the supplied filters. Format looks up the filter and passes a nested visitor to
 * the data source's Accept method. For constant values, the visitor replaces a string matching an
 * option's display name with that option's underlying value. It then formats the value through the
 * provider's ICustomFormatter, passing the filter ID as the format string.
 */
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using System.Globalization;

namespace Evmeto.RunbookStudio.Services
{
    internal sealed class SmartFilterFormatter
    {
        private readonly IDictionary<string, SmartFilter> _filters;
        private readonly IFormatProvider _formatProvider;

        public SmartFilterFormatter(IEnumerable<SmartFilter> filters, IFormatProvider formatProvider)
        {
            // ToDictionary throws on duplicate keys, so each filter ID must be unique.
            _filters = EnsureThat.Ensure.Any.IsNotNull(filters).ToDictionary(x => x.Id, x => x);
            _formatProvider = EnsureThat.Ensure.Any.IsNotNull(formatProvider);
        }

        public string Format(string filterId, IDataSource dataSource)
        {
            EnsureThat.Ensure.String.IsNotNullOrEmpty(filterId);
            EnsureThat.Ensure.Any.IsNotNull(dataSource);

            if (!TryGetSmartFilter(filterId, out var filter))
            {
                // An unknown filter ID raises a DiscoveryException rather than returning an empty
                // string.
                throw FilterNotFoundException(filterId);
            }

            return dataSource.Accept(new DataSourceFormatter(filter, _formatProvider));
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
                _formatProvider = EnsureThat.Ensure.Any.IsNotNull(formatProvider);
                _smartFilter = EnsureThat.Ensure.Any.IsNotNull(smartFilter);
            }

            public override string Visit(ConstantValueDataSource dataSource)
            {
                EnsureThat.Ensure.Any.IsNotNull(dataSource);

                var value = dataSource.Value;

                // If the value matches a enum translated display name then we use the actual value. This is required because external
                // services may only only accept the original enum value, not the displayed version.
                if (value is string s && TryGetOptionByDisplayName(s, out var option))
                {
                    value = option.Value;
                }

                // If the provider offers no custom formatter, the value's own ToString is used,
                // and a null value becomes an empty string.
                if (_formatProvider.GetFormat(typeof(ICustomFormatter)) is not ICustomFormatter formatter)
                {
                    return value?.ToString() ?? string.Empty;
                }

                // The filter ID is passed as the format string, so the formatter knows which
                // filter it is formatting. The culture is fixed to invariant.
                return formatter.Format(_smartFilter.Id, value, CultureInfo.InvariantCulture);
            }

            private bool TryGetOptionByDisplayName(string value, out SmartOption result)
            {
                // Display names are matched case-sensitively with an ordinal comparison, and the
                // first matching option wins.
                result = _smartFilter.Values.FirstOrDefault(x => x.DisplayName.Equals(value, StringComparison.Ordinal));
                return result != null;
            }
        }
    }
}
