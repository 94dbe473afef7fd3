/*
 * Stores settings in nested string-keyed dictionaries addressed by dotted keys, where each segment
 * before the last names an inner dictionary that is created on demand. GetSubDictionary returns a
 * view that shares the same root storage and adds a key prefix, so writes through the view land in
 * the root. With an undo source, the root and each inner dictionary it creates are
 * UndoableDictionary instances. GetValue converts values stored as doubles, floats or an enum's
 * underlying type back to the requested type. SetValue stores enums as their underlying integer.
 */
using System;
using System.Collections.Generic;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Utils.Collections.Generic;
using System.Drawing;

namespace MineTro.Data
{
    public class NestedDictionary : INestedDictionary
    {
        private IUndoSource _undoSource;

        public NestedDictionary()
        {
            this.Data = new Dictionary<string, object>();
        }

        public NestedDictionary(IUndoSource undoSource)
        {
            _undoSource = undoSource;
            this.Data = new UndoableDictionary<string, object>(undoSource);
        }

        private NestedDictionary(string keyPrefix, IDictionary<string, object> data, IUndoSource undoSource)
        {
            this.Data = data;
            // The prefix keeps a trailing dot, so "Print" makes key "Width" resolve as
            // "Print.Width". A null or empty prefix means none.
            _keyPrefix = (string.IsNullOrEmpty(keyPrefix)) ? null : keyPrefix + ".";
            _undoSource = undoSource;
        }

        public INestedDictionary GetSubDictionary(string key)
        {
            return new NestedDictionary(key, this.Data, _undoSource);            
        }

        internal IDictionary<string, object> Data { get; set; }

        /// <summary>
        /// Rewrites key in place to its last segment and returns the dictionary that holds it. For
        /// example, prefix "Print." with key "Map.Width" walks Print and then Map, creating them if
        /// absent, and leaves key as "Width". A null key fails here, so callers check it first.
        /// </summary>
        private IDictionary<string, object> GetTarget(ref string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                key = _keyPrefix + key;
            }
            if (key.IndexOf('.') == -1)
            {
                return Data;
            }
            string[] keys = key.Split('.');
            IDictionary<string, object> data = Data;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                string subKey = keys[i];
                if (!data.ContainsKey(subKey))
                {
                    // Inner dictionaries follow the root's kind, so changes inside them are
                    // undoable too.
                    if (Data is UndoableDictionary<string, object>)
                    {
                        data[subKey] = new UndoableDictionary<string, object>(_undoSource);
                    }
                    else
                    {
                        data[subKey] = new Dictionary<string, object>();
                    }
                }
                // A value on the path that is not a dictionary is logged as fatal and then throws
                // InvalidOperationException.
                if (data[subKey] is IDictionary<string, object>)
                {
                    data = data[subKey] as IDictionary<string, object>;
                }
                else
                {
                    string message = string.Format("expected the key {0} to be a Dictionary<string,object> but was {1}",
                        subKey, data[subKey].GetType().ToString());
                    Logger.Shared.Log(LogSeverity.Fatal, message);
                    throw new InvalidOperationException(message);
                }
            }
            key = keys[keys.Length - 1];
            return data;
        }

        public T GetValue<T>(string key)
        {
            return GetValue<T>(key, null);
        }

        /// <summary>
        /// A stored value that is already a T is returned as is. A stored null, a missing key or a
        /// value that cannot be converted ends at defaultValue if that is a T, and otherwise at
        /// default(T).
        /// </summary>
        public T GetValue<T>(string key, object defaultValue)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            IDictionary<string, object> data = GetTarget(ref key);
            object val = null;
            if (data.ContainsKey(key))
            {
                val = data[key];
                Type type = typeof(T);
                if (val is T)
                {
                    return (T)val;
                }
                if (val == null)
                {
                    if (defaultValue != null && defaultValue is T)
                    {
                        return (T)defaultValue;
                    }
                    else
                    {
                        return default(T);
                    }
                }
                else if (type.IsEnum)
                {
                    // An enum accepts its exact underlying type, or a double or float that is
                    // first converted to that type. For example, a stored 2.0 for an int-based
                    // enum gives the member whose value is 2.
                    Type baseType = Enum.GetUnderlyingType(type);
                    if (val.GetType() == baseType)
                    {
                        return (T)Enum.ToObject(type, val);
                    }
                    else if (val.GetType() == typeof(double) || val.GetType() == typeof(float))
                    {
                        return (T)Enum.ToObject(type, Convert.ChangeType(val, baseType));
                    }
                }
                else
                {
                    // this is here because everything is converted back to doubles when 
                    // it is loaded from an EQL file
                    if (val.GetType() == typeof(double) || val.GetType() == typeof(float))
                    {
                        // For bool, only a value equal to 1 is true, so 1.0 gives true while 0.5
                        // and 2.0 give false. Other types go through Convert.ChangeType, which
                        // rounds when converting to integers, so 2.6 becomes 3.
                        if (typeof(T) == typeof(bool))
                        {
                            return (T)Convert.ChangeType(NumericConverter.ConvertTo<float>(val) == 1, type);
                        }
                        return (T)Convert.ChangeType(val, type);
                    }
                    // Special case for NMWinFont to convert to C# Font object
                    else if (val is NMWinFont && typeof(T) == typeof(Font))
                    {
                        // Bold and Italic are combined as style flags. Each call creates a new
                        // Font object.
                        NMWinFont ff = val as NMWinFont;
                        FontStyle style = FontStyle.Regular;
                        if (ff.Bold)
                            style = FontStyle.Bold;
                        if (ff.Italic)
                            style |= FontStyle.Italic;
                        object o = new Font(ff.Name, ff.Size, style);
                        return (T)o;
                    }
                }
            }
            if (defaultValue != null && defaultValue is T)
            {
                return (T)defaultValue;
            }
            return default(T);
        }

        public virtual void SetValue<T>(string key, T value)
        {
            string origKey = key;
            // A null or empty key is ignored without error.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            IDictionary<string, object> data = GetTarget(ref key);
            if (data.ContainsKey(key))
            {
                // origKey is used because GetTarget has already cut key down to its last segment,
                // while GetValue applies the prefix again. An equal value is not rewritten, so an
                // unchanged setting adds no undo entry.
                T prevValue = this.GetValue<T>(origKey);
                if (object.Equals(prevValue, value))
                {
                    // no need to set the same value again
                    return;
                }
            }
            if (typeof(T).IsEnum)
            {
                Type baseType = Enum.GetUnderlyingType(typeof(T));
                // Enums are stored as their underlying integer, so GetValue has to map them back
                // to the enum.
                data[key] = Convert.ChangeType(value, Type.GetTypeCode(baseType));
                
            }
            else
            {
                data[key] = value;
            }
        }

        /// <summary>
        /// Flattens a tree into dotted keys. For example, {a:1, b:{c:2}} under key "k" sets "k.a"
        /// and "k.b.c". Leaves go through SetValue&lt;object&gt;, so null values are stored too,
        /// and a null tree does nothing.
        /// </summary>
        public void AddSubDictionary(string key, IDictionary<string, object> value)
        {
            if (value != null)
            {
                foreach (KeyValuePair<string, object> kvp in value)
                {
                    if (kvp.Value is IDictionary<string, object>)
                    {
                        AddSubDictionary(key + "." + kvp.Key, kvp.Value as IDictionary<string, object>);
                    }
                    else
                    {
                        SetValue<object>(key + "." + kvp.Key, kvp.Value);
                    }
                }
            }
        }

        private string _keyPrefix;
    }
}
