using System.Collections.Generic;
using System.Linq;

namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// One setting of a <see cref="ConfigurationBase"/>, as text (empty while unset) or as a
    /// dictionary of strings kept one pair a line, its key and value split by a tab.
    /// </summary>
    public class ConfigValue
    {
        private readonly ConfigurationBase _owner;
        private readonly string _key;

        internal ConfigValue(ConfigurationBase owner, string key)
        {
            _owner = owner;
            _key = key;
        }

        public string Value
        {
            get { return _owner.GetValue<string>(_key) ?? ""; }
            set { _owner.SetValue(_key, value); }
        }

        public IDictionary<string, string> stringDictionary
        {
            get
            {
                var result = new Dictionary<string, string>();
                foreach (string line in Value.Split('\n'))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                        result[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
                return result;
            }
            set
            {
                Value = value == null ? null : string.Join("\n", value.Select(pair => pair.Key + "\t" + pair.Value));
            }
        }
    }
}
