using System;

namespace Utilities.Common.Extensions
{
    /// <summary>
    /// Null-safe string helpers, callable on a null reference as extension methods.
    /// </summary>
    public static class StringExtensions
    {
        #region Methods

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// Ordinal comparison; two nulls are equal, and null never equals a string.
        /// </summary>
        public static bool OrdinalEquals(this string value, string other) => string.Equals(value, other, StringComparison.Ordinal);

        #endregion
    }
}
