using System.Collections.Generic;

namespace Utilities.Common
{
    /// <summary>
    /// Fluent hash builder: each Add folds one value into the running hash, and the result
    /// converts implicitly to int.
    /// </summary>
    public readonly struct HashCode
    {
        private readonly int _value;

        #region Constructors

        public HashCode(int seed)
        {
            _value = seed;
        }

        #endregion

        #region Methods

        public HashCode Add<T>(T value) => Add(value, EqualityComparer<T>.Default);

        /// <summary>
        /// A null value counts as 0.
        /// </summary>
        public HashCode Add<T>(T value, IEqualityComparer<T> comparer) =>
            Combine(value == null ? 0 : comparer.GetHashCode(value));

        public HashCode AddEnumerable<T>(IEnumerable<T> items) => AddEnumerable(items, EqualityComparer<T>.Default);

        /// <summary>
        /// Sums the item hashes, so the order of the items does not change the result; equality
        /// that ignores order (TicketTemplate) still hashes equal objects the same.
        /// </summary>
        public HashCode AddEnumerable<T>(IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            if (items == null)
                return Combine(0);

            int sum = 0;
            foreach (var item in items)
                sum = unchecked(sum + (item == null ? 0 : comparer.GetHashCode(item)));

            return Combine(sum);
        }

        private HashCode Combine(int hash) => new HashCode(unchecked(_value * -1521134295 + hash));

        public static implicit operator int(HashCode hashCode) => hashCode._value;

        #endregion
    }
}
