namespace MineTro.Utils {

    /// <summary>
    /// Represents a container of values stored by key.
    /// </summary>
    public interface IPropertyBag {

        /// <summary>
        /// Gets the value stored under the specified key.
        /// </summary>
        object GetValue(string key);

        /// <summary>
        /// Sets the value stored under the specified key.
        /// </summary>
        void SetValue(string key, object value);
    }
}
