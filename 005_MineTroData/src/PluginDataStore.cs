/*
 * Holds one plugin's values in an XML-backed dictionary and raises its own ValueChanged whenever
 * the dictionary reports a change. The owning plugin's id is stored in that same dictionary, and
 * the plugin object is found lazily by matching the id against the enabled plugins of the owner's
 * host. Attached objects read back are given that plugin and report undo through this store.
 * ReadXml replaces the whole dictionary, and WriteXml commits before writing.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Utils;

internal class PluginDataStore : IUndoSource, IXmlSerializable
{
    private IPlugin _owningPlugin;
    private MineTro.Data.BaseObject _owner;
    private XmlBackedDictionary _xmlObject;

    public PluginDataStore()
    {
        // The root element name only matters for a new store, because ReadXml swaps in the loaded
        // element.
        XmlObject = new XmlBackedDictionary(this, new XElement("MineTro.XmlBackedObject"));
        XmlObject.ValueChanged += OnValueChanged;
    }

    public PluginDataStore(IPlugin plugin)
        : this()
    {
        PluginGuid = plugin.PluginId;
    }

    private void OnValueChanged(object sender, GenericEventArgs<string> e)
    {
        if (ValueChanged != null)
            ValueChanged(this, e);
    }

    public event EventHandler<GenericEventArgs<string>> ValueChanged;

    internal BaseObject Owner
    {
        get { return _owner; }
        set { _owner = value; }
    }

    public Guid PluginGuid
    {
        get
        {
            string val = XmlObject.GetValue<string>("OWNING_PLUGIN_ID");
            // A store that was built without a plugin has no stored id and yields Guid.Empty,
            // which only a plugin with an empty id would match.
            if (string.IsNullOrEmpty(val))
                return Guid.Empty;
            return new Guid(val);
        }
        set { XmlObject.SetValue<string>("OWNING_PLUGIN_ID", value.ToString()); }
    }

    public IPlugin OwningPlugin
    {
        get
        {
            // Only a successful match is cached. While there is no owner, no host or no match,
            // every get searches again and returns null.
            if (_owningPlugin == null)
            {
                if (Owner != null)
                {
                    if (Owner.PluginHost != null)
                    {
                        foreach (IPlugin plugin in Owner.PluginHost.EnabledPlugins)
                        {
                            if (plugin.PluginId == PluginGuid)
                            {
                                _owningPlugin = plugin;
                                break;
                            }
                        }
                    }
                }
            }
            return _owningPlugin;
        }
    }

    private XmlBackedDictionary XmlObject
    {
        get { return _xmlObject; }
        set { _xmlObject = value; }
    }


    public void SetAttachedValue<T>(AttachedProperty key, T valueEditMode)
    {
        XmlObject.SetValue<T>(key.XmlElementName, valueEditMode);
    }

    public T GetAttachedValue<T>(AttachedProperty key)
    {
        bool isAttachedObject = typeof(T).IsSubclassOf(typeof(AttachedObject));
        if (!isAttachedObject)
        {
            return XmlObject.GetValue<T>(key.XmlElementName, default(T));
        }

        // The value is read the same way as in the plain branch, but it needs extra wiring when it
        // derives from AttachedObject.
        T ret = XmlObject.GetValue<T>(key.XmlElementName, default(T));

        AttachedObject obj = ret as AttachedObject;
        if (obj == null)
            return ret;
        // An object that already has a plugin is returned unchanged and its undo source is not
        // touched.
        if (obj.OwningPlugin == null)
        {
            if (OwningPlugin != null)
            {
                obj.OwningPlugin = OwningPlugin;
            }
            else
            {
                // An attached object cannot be handed out if neither the object nor this store can
                // supply a plugin.
                throw new ApplicationException(UserMessages.AttachedObjectNotInitialized);
            }

            (obj.DataStore as XmlBackedDictionary).UndoSourceOverride = this;
        }

        return ret;
    }

    public UndoManager UndoManager
    {
        // This is null until Owner is set, so the store has no undo support until it is attached
        // to an object.
        get { return Owner == null ? null : Owner.UndoManager; }
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        // The handler is detached before the replacement so that the discarded dictionary can no
        // longer raise ValueChanged through this store.
        XmlObject.ValueChanged -= OnValueChanged;
        XmlObject = new XmlBackedDictionary(this, XElement.Load(reader));
        XmlObject.ValueChanged += OnValueChanged;
    }

    public void WriteXml(XmlWriter writer)
    {
        // Commit runs before writing so that any pending values are part of the written XML.
        XmlObject.Commit();
        XmlObject.WriteXml(writer);
    }
}
