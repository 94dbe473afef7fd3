using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic {
    /// <summary>
    /// A method that swaps items in a list.
    /// </summary>
    /// <typeparam name="T">Type of the list items.</typeparam>
    /// <param name="list">The source list.</param>
    /// <param name="index0">The index of the first item.</param>
    /// <param name="index1">The index of the second item.</param>
    public delegate void Swap<T>(IList<T> list, int index0, int index1);
}
