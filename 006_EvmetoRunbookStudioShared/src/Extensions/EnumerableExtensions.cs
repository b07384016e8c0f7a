using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The item with the smallest key; the first one where several share it.
        /// </summary>
        public static T MinItem<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.MinBy(keySelector);
        }

        /// <summary>
        /// The items for which the predicate is false.
        /// </summary>
        public static IEnumerable<T> ExceptWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Where(x => !predicate(x));
        }

        /// <summary>
        /// The value followed by the sequence.
        /// </summary>
        public static IEnumerable<T> StartWith<T>(this IEnumerable<T> source, T value)
        {
            return source.Prepend(value);
        }
    }
}
