using System;
using System.Collections;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Represents a generic list that gets the values from another list.
    /// </summary>
    /// <remarks>
    /// This list should support only get operations, 
    /// while all set operations should throw a NotSupportedException.
    /// </remarks>
    /// <typeparam name="T">The type of the values in the list.</typeparam>
    public interface IListConverter<T> : IList<T>
    {
        /// <summary>
        /// Gets the source list.
        /// </summary>
        IEnumerable SourceList { get; }
    }
}
