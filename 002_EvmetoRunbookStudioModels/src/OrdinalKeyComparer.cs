namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Compares items by one string key, ordinal and case-sensitive. Two nulls are equal.
    /// </summary>
    internal sealed class OrdinalKeyComparer<T> : IEqualityComparer<T>
        where T : class
    {
        private readonly Func<T, string> _key;

        public OrdinalKeyComparer(Func<T, string> key)
        {
            _key = key;
        }

        public bool Equals(T? x, T? y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x is not null && y is not null && string.Equals(_key(x), _key(y), StringComparison.Ordinal);
        }

        public int GetHashCode(T obj) => StringComparer.Ordinal.GetHashCode(_key(obj));
    }
}
