/*
 * Defines a keyed, typed value store with a change event; GetValue takes a default to use as a
 * fallback, and Commit is a separate step from SetValue.
 */
#region

using System;

#endregion

namespace MineTro.Extensibility {
    public interface IPersistedXmlStore {
        bool Contains(string key);
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
        event EventHandler<ValueForKeyChangedArgs> ValueChanged;

        void Commit();
    }
}
