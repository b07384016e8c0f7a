using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds a range of values to the collection
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // A null value sequence is treated as empty instead of throwing.
            if (values == null)
                return;

            foreach (var value in values)
            {
                collection.Add(value);
            }
        }

        /// <summary>
        /// Only adds the value to the collection if it isn't already in it
        /// </summary>
        /// <returns>true if the value was added, otherwise false</returns>
        public static bool AddUnique<T>(this ICollection<T> collection, T value)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // Duplicates are detected by the collection's Contains, which for lists means Equals
            // and is linear time.
            if (collection.Contains(value))
                return false;

            collection.Add(value);
            return true;
        }

        /// <summary>
        /// Only adds the values to the collection that aren't already in it
        /// </summary>
        /// <returns>The number of values added</returns>
        public static int AddRangeUnique<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // Count forces the lazy Select, so every value goes through AddUnique in order.
            // Duplicates within values are added once. A null values throws.
            return values.Select(x => collection.AddUnique(x)).Count(x => x);
        }

        public static int RemoveAll<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // Matches are collected into a list first because removing items while enumerating the
            // collection would throw.
            var removed = collection.Where(x => predicate(x)).ToList();

            foreach (var value in removed)
            {
                // Remove deletes the first equal item, so with duplicates or custom Equals a
                // different instance may be removed.
                collection.Remove(value);
            }

            return removed.Count;
        }

        public static bool RemoveFirst<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            if(predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            var matches = collection.Where(x => predicate(x)).Take(1).ToList();
            // Matches are counted rather than compared with default(T), so any item can be found.
            if (matches.Count == 0)
                return false;

            collection.Remove(matches[0]);
            return true;
        }
    }
}
