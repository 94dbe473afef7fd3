namespace MineTro.Utils
{
    /// <summary>
    /// Provides a value that is given once.
    /// </summary>
    public class DirectValueProvider<T> : IValueProvider<T>
    {
        private readonly T _value;

        public DirectValueProvider(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
        }
    }
}
