/*
 * A typed key-value store whose values can be nested dictionaries reached by key, with optional
 * defaults on lookup.
 */
using System.Collections.Generic;

namespace MineTro.Data {
    public interface INestedDictionary
    {
        T GetValue<T>(string key, object defaultValue);
		T GetValue<T>(string key);
		void SetValue<T>(string key, T value);
        INestedDictionary GetSubDictionary(string key);
        void AddSubDictionary(string key, IDictionary<string, object> value);
    }
}
