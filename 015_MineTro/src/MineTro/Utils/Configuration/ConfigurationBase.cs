namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// A group of settings kept by a <see cref="ConfigurationProvider"/>, each key prefixed by the
    /// class's full name so that classes do not share keys.
    /// </summary>
    public abstract class ConfigurationBase
    {
        private readonly ConfigurationProvider _provider;

        protected ConfigurationBase(ConfigurationProvider provider)
        {
            _provider = provider;
        }

        private string FullKey(string key)
        {
            return GetType().FullName + "." + key;
        }

        public T GetValue<T>(string key)
        {
            return _provider.GetValue<T>(FullKey(key), default(T));
        }

        public T GetValue<T>(string key, object defaultValue)
        {
            return _provider.GetValue<T>(FullKey(key), defaultValue);
        }

        public void SetValue<T>(string key, T value)
        {
            _provider.SetValue(FullKey(key), value);
        }

        /// <summary>
        /// Sets the value; the key is dropped while the value equals the default.
        /// </summary>
        public void SetValue<T>(string key, object defaultValue, T value)
        {
            if (object.Equals(value, ConfigurationProvider.ToValue<T>(defaultValue)))
                _provider.SetValue<string>(FullKey(key), null);
            else
                _provider.SetValue(FullKey(key), value);
        }

        public void Save()
        {
            _provider.Save();
        }
    }
}
