/*
 * The default value of an AttachedProperty, if one is given, and the callback that runs when the
 * value changes on a host.
 */
namespace MineTro.Extensibility
{
    public class AttachedPropertyMetadata
    {
        public AttachedPropertyMetadata()
        {
        }

        public AttachedPropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public AttachedPropertyMetadata(AttachedPropertyChangedCallback propertyChangedCallback)
        {
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public AttachedPropertyMetadata(object defaultValue, AttachedPropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.DefaultValueSet = true;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public bool DefaultValueSet { get; private set; }

        public AttachedPropertyChangedCallback PropertyChangedCallback { get; private set; }
    }
}
