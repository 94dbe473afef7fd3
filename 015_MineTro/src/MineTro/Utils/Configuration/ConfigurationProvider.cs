using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// Keeps named setting values as invariant strings in an XML file. The shared provider uses
    /// the user's application data folder.
    /// </summary>
    public class ConfigurationProvider
    {
        private static ConfigurationProvider _shared;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigurationProvider(string filePath)
        {
            FilePath = filePath;
            if (System.IO.File.Exists(filePath))
            {
                var xml = new XmlDocument();
                xml.Load(filePath);
                foreach (XmlElement setting in xml.DocumentElement.SelectNodes("setting"))
                    _values[setting.GetAttribute("key")] = setting.InnerText;
            }
        }

        public static ConfigurationProvider Shared
        {
            get
            {
                if (_shared == null)
                    _shared = new ConfigurationProvider(Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                        Path.Combine("MineTro", "settings.xml")));
                return _shared;
            }
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the value stored under the key, or the default when there is none. A default
        /// that is a string is converted to <typeparamref name="T"/> like a stored value.
        /// </summary>
        public T GetValue<T>(string key, object defaultValue)
        {
            string text;
            lock (_values)
            {
                if (!_values.TryGetValue(key, out text))
                    return ToValue<T>(defaultValue);
            }
            return ToValue<T>(text);
        }

        internal static T ToValue<T>(object value)
        {
            if (value is string && typeof(T) != typeof(string))
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString((string)value);
            return value == null ? default(T) : (T)value;
        }

        public void SetValue<T>(string key, T value)
        {
            lock (_values)
            {
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            }
        }

        public void Save()
        {
            var xml = new XmlDocument();
            var root = xml.AppendChild(xml.CreateElement("settings"));
            lock (_values)
            {
                foreach (var pair in _values)
                {
                    var setting = xml.CreateElement("setting");
                    setting.SetAttribute("key", pair.Key);
                    setting.InnerText = pair.Value;
                    root.AppendChild(setting);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            xml.Save(FilePath);
        }
    }
}
