/*
 * An object a plug-in or the data model attaches to a host, whose attached property values live in
 * an IPersistedXmlStore. A value changed in the store, by this object or by undo, is raised as a
 * change of the attached property stored under that key.
 */
namespace MineTro.Extensibility
{
    public abstract class AttachedObject : AttachedPropertyHost
    {
        protected AttachedObject(IPersistedXmlStore dataStore)
            : this(null, dataStore)
        {
        }

        protected AttachedObject(IPlugin owningPlugin, IPersistedXmlStore dataStore)
        {
            this.OwningPlugin = owningPlugin;
            this.DataStore = dataStore;
            this.DataStore.ValueChanged += (sender, e) => OnValueChangedForXmlElement(e.Key);
        }

        public IPlugin OwningPlugin { get; set; }

        public IPersistedXmlStore DataStore { get; private set; }

        protected T GetValue<T>(AttachedProperty property)
        {
            RegisterProperty(property);
            return DataStore.GetValue<T>(property.XmlElementName, property.PropertyMetadata.DefaultValueSet
                ? (T)property.PropertyMetadata.DefaultValue
                : default(T));
        }

        protected void SetValue<T>(AttachedProperty property, T value)
        {
            RegisterProperty(property);
            DataStore.SetValue<T>(property.XmlElementName, value);
        }

        protected virtual void OnCommitData()
        {
        }

        public void Commit()
        {
            OnCommitData();
            DataStore.Commit();
        }
    }
}
