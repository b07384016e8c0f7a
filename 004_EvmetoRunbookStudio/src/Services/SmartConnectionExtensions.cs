/*
 * Linear lookups over smart connection collections: by numeric Id, by connection type name
 * ignoring case, and by field name matching exactly. Each returns the first match, or null or
 * false when nothing matches.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services;

public static class SmartConnectionExtensions
{
    public static bool Contains(this IEnumerable<SmartConnection> values, int id)
    {
        return values.Any(x => x.Id == id);
    }

    public static SmartConnection? FindById(this IEnumerable<SmartConnection> values, int id)
    {
        return values.FirstOrDefault(x => x.Id == id);
    }

    public static SmartConnectionType? FindByName(this IEnumerable<SmartConnectionType> connectionTypes, string name)
    {
        return connectionTypes.FirstOrDefault(x =>
            x.ConnectionTypeName.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    public static bool TryGetValue(this List<SmartConnectionFieldValue> source,
        string name,
        out SmartConnectionFieldValue? result)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(name);

        // The comparison is ordinal and case-sensitive, unlike FindByName. A null source or name
        // throws before any search.
        result = source.FirstOrDefault(x => x.Name.Equals(name, StringComparison.Ordinal));
        return result != null;
    }
}
