using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Extension methods on arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// The index of the first element equal to <paramref name="value"/>, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
