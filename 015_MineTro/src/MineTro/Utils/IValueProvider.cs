namespace MineTro.Utils {
    /// <summary>
    /// Represents a value provider of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the scolor value.</typeparam>
    public interface IValueProvider<T> {

        /// <summary>
        /// Gets the value that was stored in this container. 
        /// </summary>
        T Value { get; }
    }
}
