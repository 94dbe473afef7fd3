using System;
using System.ComponentModel;
using System.Linq;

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

        /// <summary>
        /// The setting under the key, read and written as text or as a string dictionary.
        /// </summary>
        public ConfigValue this[string key]
        {
            get { return new ConfigValue(this, key); }
        }

        /// <summary>
        /// The elements stored under the key, one a line; the default while none are stored.
        /// </summary>
        public T[] GetArrayValue<T>(string key, object[] defaultValue)
        {
            string text = GetValue<string>(key);
            if (text == null)
                return (defaultValue ?? new object[0]).Select(v => ConfigurationProvider.ToValue<T>(v)).ToArray();
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => ConfigurationProvider.ToValue<T>(line)).ToArray();
        }

        public void SetArrayValue<T>(string key, T[] value)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            SetValue<string>(key, value == null ? null : string.Join("\n", value.Select(v => converter.ConvertToInvariantString(v))));
        }

        public void Save()
        {
            _provider.Save();
        }
    }
}
