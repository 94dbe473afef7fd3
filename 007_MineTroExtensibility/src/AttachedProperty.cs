/*
 * Describes a value that an AttachedPropertyHost keeps under an XML element name: its name, or, for
 * a property registered without one, the element name given beside it (the group that callers name
 * there is shared by several properties). Name, when set, is the CLR property name raised in
 * PropertyChanged; the metadata holds the default value and the callback that runs when the stored
 * value changes.
 */
using System;

namespace MineTro.Extensibility
{
    public class AttachedProperty
    {
        private AttachedProperty(string name, string xmlElementName, Type propertyType, AttachedPropertyMetadata propertyMetadata)
        {
            this.Name = name;
            this.XmlElementName = name ?? xmlElementName;
            this.Type = propertyType;
            this.PropertyMetadata = propertyMetadata;
        }

        public string Name { get; private set; }

        public string XmlElementName { get; private set; }

        public Type Type { get; private set; }

        public AttachedPropertyMetadata PropertyMetadata { get; private set; }

        public static AttachedProperty RegisterProperty(string name, string xmlElementName, Type propertyType)
        {
            return RegisterProperty(name, xmlElementName, propertyType, new AttachedPropertyMetadata());
        }

        public static AttachedProperty RegisterProperty(string name, string xmlElementName, Type propertyType, AttachedPropertyMetadata propertyMetadata)
        {
            return new AttachedProperty(name, xmlElementName, propertyType, propertyMetadata);
        }

        // A property registered for its owner type is stored under its own name.
        public static AttachedProperty RegisterProperty(string name, Type ownerType, Type propertyType)
        {
            return RegisterProperty(name, name, propertyType);
        }

        public static AttachedProperty RegisterProperty(string name, Type ownerType, Type propertyType, AttachedPropertyMetadata propertyMetadata)
        {
            return RegisterProperty(name, name, propertyType, propertyMetadata);
        }

        internal void OnPropertyChanged(object sender, AttachedPropertyChangedEventArgs e)
        {
            if (this.PropertyMetadata.PropertyChangedCallback != null)
            {
                this.PropertyMetadata.PropertyChangedCallback(sender, e);
            }
        }
    }
}
