using System.Collections.Generic;
using System.Linq;

namespace Utilities.Common.Extensions
{
    /// <summary>
    /// Null-safe comparisons of objects, sequences and dictionaries.
    /// </summary>
    public static class EnumerableExtensions
    {
        #region Methods

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        /// <summary>
        /// Two nulls are equal; otherwise the default equality of T decides.
        /// </summary>
        public static bool SafeEquals<T>(this T value, T other) => EqualityComparer<T>.Default.Equals(value, other);

        /// <summary>
        /// Compares in order; two nulls are equal, and null never equals a sequence.
        /// </summary>
        public static bool SafeSequenceEqual<T>(this IEnumerable<T> items, IEnumerable<T> other, IEqualityComparer<T> comparer = null)
        {
            if (ReferenceEquals(items, other))
                return true;
            if (items == null || other == null)
                return false;

            return items.SequenceEqual(other, comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Same keys with equal values, whatever the order of the entries.
        /// </summary>
        public static bool SafeDictionaryEqual<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> items, IReadOnlyDictionary<TKey, TValue> other)
        {
            if (ReferenceEquals(items, other))
                return true;
            if (items == null || other == null || items.Count != other.Count)
                return false;

            foreach (var pair in items)
            {
                if (!other.TryGetValue(pair.Key, out var value) || !pair.Value.SafeEquals(value))
                    return false;
            }
            return true;
        }

        #endregion
    }
}
