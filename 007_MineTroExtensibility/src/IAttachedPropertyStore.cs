/*
 * Defines typed storage of AttachedProperty values in which each get and set is keyed by both the
 * owning IPlugin and the property, with changes exposed through one event.
 */
#region

using System;

#endregion

namespace MineTro.Extensibility {
    public interface IAttachedPropertyStore {
        void SetValue<T>(IPlugin plugin, AttachedProperty property, T value);
        T GetValue<T>(IPlugin plugin, AttachedProperty property);
        AttachedObject CreateAttachedObject(IPlugin plugin, Type t, string xmlElementName);
        event EventHandler<AttachedPropertyChangedEventArgs> AttachedPropertyChanged;
    }
}
