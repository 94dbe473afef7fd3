namespace MineTro.Utils.Collections.Generic {
    /// <summary>
    /// A method that compares two objects of generic types.
    /// </summary>
    /// <typeparam name="T">The type of the first object.</typeparam>
    /// <typeparam name="K">The type of the second object.</typeparam>
    /// <param name="item1">The first object to compare.</param>
    /// <param name="item2">The second object to compare.</param>
    /// <returns>Less than 0, if item1 appears before item2.<br/>
    /// 0, if item1 appears the same as item2.<br/>
    /// Greater than 0, if item1 appears after item2.</returns>
    public delegate int Comparison<K, T>(K item1, T item2);
}
