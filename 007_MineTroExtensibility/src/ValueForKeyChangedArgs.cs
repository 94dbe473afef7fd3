/*
 * Names the key whose value has changed in an IPersistedXmlStore.
 */
using System;

namespace MineTro.Extensibility
{
    public class ValueForKeyChangedArgs : EventArgs
    {
        public ValueForKeyChangedArgs(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }
    }
}
