/*
 * Keeps a per-instance list of attached properties, each with a unique XML element name, and turns
 * a changed element key into notifications. OnValueChangedForXmlElement walks the list inside a
 * Begin/EndEnumerateRegisteredProperties pair. Any RegisterProperty call a handler makes during
 * that walk is queued and applied when the outermost walk ends. A second counter, driven directly
 * or through a disposable suspend object, silences the attached and the standard PropertyChanged
 * events while it is above zero.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MineTro.Extensibility
{
    public abstract class AttachedPropertyHost : INotifyPropertyChanged
    {
        protected AttachedPropertyHost()
        {
            RegisteredProperties = new List<AttachedProperty>();
        }

        protected List<AttachedProperty> RegisteredProperties { get; private set; }

        /// <summary>
        /// Registering the same instance again does nothing. A different instance with an existing
        /// XmlElementName throws NotSupportedException. The name check looks only at the live list,
        /// and queued properties are checked again when they are flushed.
        /// </summary>
        protected void RegisterProperty(AttachedProperty property)
        {
            if (!RegisteredProperties.Contains(property))
            {
                // only one property per xml element name supported!
                foreach (var registeredProperty in RegisteredProperties)
                {
                    if (registeredProperty.XmlElementName == property.XmlElementName)
                    {
                        throw new System.NotSupportedException("cannot register property. property with same XmlElementName already exists: " + property.XmlElementName);
                    }
                }

                // Adding to RegisteredProperties while a foreach walks it would make List throw
                // InvalidOperationException, so during a walk the property is queued instead.
                if (DelayAddingProperties)
                {
                    if (!Properties2Register.Contains(property))
                    {
                        Properties2Register.Add(property);
                    }
                }
                else
                {
                    RegisteredProperties.Add(property);
                }
            }
        }

        List<AttachedProperty> Properties2Register = new List<AttachedProperty>();
        private int DelayAddingPropertiesCounter { get; set; }
        private bool DelayAddingProperties { get { return DelayAddingPropertiesCounter > 0; } }       
        /// <summary>
        /// Calls nest, so two Begins need two Ends before the queue is applied.
        /// </summary>
        protected void BeginEnumerateRegisteredProperties()
        {
            DelayAddingPropertiesCounter++;
        }
        
        protected void EndEnumerateRegisteredProperties()
        {
            DelayAddingPropertiesCounter--;
            // Only the outermost End flushes the queue. With the counter at zero, each queued
            // property goes through RegisterProperty straight into the list. For example, a
            // counter going from 2 to 1 keeps the queue, and going from 1 to 0 flushes it.
            if (DelayAddingPropertiesCounter == 0)
            {
                try
                {
                    Properties2Register.ForEach(RegisterProperty);
                }
                finally
                {
                    Properties2Register.Clear();
                }
            }
        }

        protected void OnValueChangedForXmlElement(string key)
        {
            // The finally block balances this Begin even on the early return or when a handler
            // throws.
            BeginEnumerateRegisteredProperties();
            try
            {
                foreach (var registeredProperty in RegisteredProperties)
                {
                    if (registeredProperty.XmlElementName == key)
                    {
                        // The property's own notification comes first, then the host's attached
                        // event, then PropertyChanged by Name. This host's ignore counter is
                        // checked only for the last two.
                        registeredProperty.OnPropertyChanged(this, new AttachedPropertyChangedEventArgs(registeredProperty));
                        OnPropertyChanged(registeredProperty);
                        if (!string.IsNullOrEmpty(registeredProperty.Name))
                        {
                            OnPropertyChanged(registeredProperty.Name);
                        }

                        // Element names are unique in the list, so the first match is the only
                        // one.
                        return;
                    }
                }
            }
            finally
            {
                EndEnumerateRegisteredProperties();
            }
        }

        #region Property Changed Events Handling

        private event System.EventHandler<AttachedPropertyChangedEventArgs> AttachedPropertyChanged;

        protected virtual void OnPropertyChanged(AttachedProperty property)
        {
            if (_ignorePropertyChangedEventsCounter > 0)
            {
                return;
            }
            
            if (AttachedPropertyChanged != null)
            {
                AttachedPropertyChanged(this, new AttachedPropertyChangedEventArgs(property));
            }
        }

        private int _ignorePropertyChangedEventsCounter = 0;

        protected void BeginIgnorePropertyChangedEvents()
        {
            _ignorePropertyChangedEventsCounter = _ignorePropertyChangedEventsCounter + 1;
        }

        protected void EndIgnorePropertyChangedEvents()
        {
            _ignorePropertyChangedEventsCounter = _ignorePropertyChangedEventsCounter - 1;
        }

        /// <summary>
        /// The constructor raises the ignore counter and Dispose lowers it. Wrapping updates in a
        /// using block therefore silences notifications until the block exits, and nested suspends
        /// stack.
        /// </summary>
        protected SuspendPropertyChangedEventsObject SuspendPropertyChangedEvents()
        {
            return new SuspendPropertyChangedEventsObject(this);
        }

        public class SuspendPropertyChangedEventsObject : System.IDisposable
        {
            internal SuspendPropertyChangedEventsObject(AttachedPropertyHost host)
            {
                Owner = host;
                Owner.BeginIgnorePropertyChangedEvents();
            }

            private AttachedPropertyHost Owner { get; set; }

            public void Dispose()
            {
                Owner.EndIgnorePropertyChangedEvents();
            }
        }
        
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (_ignorePropertyChangedEventsCounter != 0)
            {
                return;
            }
            
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
