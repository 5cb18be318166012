using System.Collections.Concurrent;
using System.Text;

namespace Utilities.Common
{
    /// <summary>
    /// A small shared pool of StringBuilder instances, so short-lived builders are reused.
    /// </summary>
    public static class StringBuilderPool
    {
        // Builders grown past this capacity are dropped rather than kept alive in the pool.
        private const int MaxCapacity = 4096;
        private const int MaxPooled = 16;

        private static readonly ConcurrentBag<StringBuilder> _pool = new ConcurrentBag<StringBuilder>();

        #region Methods

        public static StringBuilder Allocate() => _pool.TryTake(out var builder) ? builder : new StringBuilder();

        /// <summary>
        /// Clears the builder and keeps it for the next Allocate; it must not be used afterwards.
        /// </summary>
        public static void ReturnAndFree(StringBuilder builder)
        {
            if (builder == null || builder.Capacity > MaxCapacity || _pool.Count >= MaxPooled)
                return;

            builder.Clear();
            _pool.Add(builder);
        }

        #endregion
    }
}
