/*
 * Provides an abstract base for data objects whose state lives in an XML element wrapped by an
 * XmlBackedDictionary. A static weak table maps each element to the object built from it, so
 * parents and top-level objects are found by climbing the XML tree and looking up each ancestor.
 * Typed property values, and per-plugin values kept in PluginDataStore instances, are read and
 * written through that dictionary. Before XML is written, CommitPluginData folds the plugin stores
 * back into the persisted data. Undo managers are inherited from the nearest parent that has one,
 * and value changes from the dictionary or plugin stores are forwarded as property change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
	public abstract class BaseObject : AttachedPropertyHost, IUndoSource, IResourceReferences, IStyleReferences, IAttachedPropertyStore, IFilter
	{
		private const string PluginDataElementName = "plugin-data";

		/// <summary>
		/// Keys are held weakly, so an element alone does not keep its entry alive. The value is
		/// itself a weak reference, so the object can be collected while its element survives;
		/// lookups then yield null.
		/// </summary>
		private static readonly ConditionalWeakTable<XElement, MineTro.Utils.WeakReference<BaseObject>> _objectCache = new ConditionalWeakTable<XElement, MineTro.Utils.WeakReference<BaseObject>>();
		/// <summary>
		/// Shared by all instances. It records which properties each plugin has used, so that a
		/// plugin store change, which reports only an element name, can be mapped back to an
		/// AttachedProperty.
		/// </summary>
		private static Dictionary<IPlugin, List<AttachedProperty>> _pluginProperties = new Dictionary<IPlugin, List<AttachedProperty>>();

		private BaseObject _parent;
		private UndoManager _undoManager;
		private Dictionary<Guid, PluginDataStore> _pluginDataStores;
		private XmlBackedDictionary _persistedData;

		static BaseObject()
		{
			// Installs the factory delegates that ObjectFactory uses to build undo-aware lists;
			// for attached objects, the owner passed on is the object's DataStore.
			ObjectFactory.CreateUndoawareListFunctionFromAttachedPropertyHost = (host, itemType, items) => CreateUndoAwareList(host, itemType, items);
			ObjectFactory.CreateUndoAwareListFunctionFromAttachedObject = (attachedObject, itemType, items) => CreateUndoAwareList(attachedObject.DataStore, itemType, items);
		}

		/// <summary>
		/// Copies the items into an array typed by itemType, so that Activator finds the
		/// NMList&lt;T&gt; constructor taking (T[], owner). Example: itemType string with items
		/// "a","b" gives a string[2] and an NMList&lt;string&gt;. Null items give an empty list,
		/// and an item not assignable to itemType makes SetValue throw.
		/// </summary>
		private static object CreateUndoAwareList(object owner, Type itemType, IEnumerable<object> items)
		{
			Type listType = typeof(NMList<>).MakeGenericType(itemType);
			object[] source = items != null ? items.ToArray() : new object[0];
			Array typedItems = Array.CreateInstance(itemType, source.Length);
			for (int i = 0; i < typedItems.Length; i++)
			{
				typedItems.SetValue(source[i], i);
			}

			return Activator.CreateInstance(listType, typedItems, owner);
		}

		protected BaseObject(string name)
		{
			PersistedData = new XmlBackedDictionary(this, new XElement(name));
			HookPersistedData();
		}

		protected BaseObject(XElement node)
		{
			PersistedData = new XmlBackedDictionary(this, node);
			HookPersistedData();
			// ConditionalWeakTable.Add throws if the key already exists, so the old entry is
			// removed first; a newer object built over the same element replaces the earlier
			// mapping.
			_objectCache.Remove(node);
			_objectCache.Add(node, new MineTro.Utils.WeakReference<BaseObject>(this));
		}

		private void HookPersistedData()
		{
			PersistedData.ValueChanged += PersistedData_ValueChanged;
		}

		protected static BaseObject GetBaseObjectForNode(XElement node)
		{
			if (node == null)
			{
				return null;
			}

			MineTro.Utils.WeakReference<BaseObject> wr;
			if (!_objectCache.TryGetValue(node, out wr))
			{
				return null;
			}

			return wr.IsAlive ? (BaseObject)wr.Target : null;
		}

		/// <summary>
		/// Starts from the node's parent, not the node itself, and climbs until it finds a
		/// registered live object; it returns null once it passes the root. The node itself must
		/// not be null.
		/// </summary>
		protected static BaseObject GetFirstParentObject(XElement node)
		{
			XElement tempNode = node.Parent;
			BaseObject result = GetBaseObjectForNode(tempNode);
			while (result == null && tempNode != null)
			{
				tempNode = tempNode.Parent;
				result = GetBaseObjectForNode(tempNode);
			}

			return result;
		}

		protected static BaseObject GetTopLevelParent(BaseObject obj)
		{
			BaseObject temp = obj;
			while (temp.Parent != null)
			{
				temp = temp.Parent;
			}

			return temp;
		}

		/// <summary>
		/// Only the root element is looked up, so this returns null when the root has no registered
		/// object, even if an intermediate ancestor has one.
		/// </summary>
		protected static BaseObject GetTopLevelParent(XElement node)
		{
			while (node != null && node.Parent != null)
			{
				node = node.Parent;
			}

			return GetBaseObjectForNode(node);
		}

		public virtual BaseObject Parent
		{
			get
			{
				// A found parent is cached, but a null result is not, so later reads retry after
				// the element is attached to a tree.
				if (_parent == null)
				{
					_parent = GetFirstParentObject(Node);
				}

				return _parent;
			}

			internal set
			{
				_parent = value;
				// Clearing the parent also detaches the element, so GetFirstParentObject will no
				// longer find the old parent through the XML tree. Setting a non-null parent does
				// not move the element.
				if (value == null && Node != null && Node.Parent != null)
				{
					Node.Remove();
				}
			}
		}

		internal XElement Node
		{
			get
			{
				return PersistedData.Element;
			}
		}

		protected XmlBackedDictionary PersistedData
		{
			get
			{
				return _persistedData;
			}
			private set
			{
				_persistedData = value;
			}
		}

		protected virtual void OnCommitData()
		{
		}

		internal void CommitPluginData()
		{
			// Suppresses undo registration, so the writes made while committing are not recorded
			// as user changes.
			using (UndoManager.DisableRegistrations(this))
			{
				OnCommitData();
				// && binds tighter than ||. Reading PluginDataStores loads the stores from
				// persisted data if needed. The stored key is removed when there are no stores and
				// the key is present; otherwise any stores are written back as one array.
				if (PluginDataStores == null || PluginDataStores.Values.IsEmpty() && PersistedData.Contains(PayloadLoader.LookupString(7492)))
				{
					PersistedData.RemoveValue(PayloadLoader.LookupString(7492));
				}
				else if (PluginDataStores != null && !PluginDataStores.Values.IsEmpty())
				{
					StoredPluginData = PluginDataStores.Values.ToArray();
				}

				// Runs after the plugin writes, so the committed element includes them.
				PersistedData.Commit();
			}
		}

		protected virtual T GetValue<T>(AttachedProperty property)
		{
			RegisterProperty(property);
			// The default comes from the metadata when one is set, otherwise default(T); the cast
			// throws if the metadata default is not a T.
			return PersistedData.GetValue<T>(property.XmlElementName, property.PropertyMetadata.DefaultValueSet
				? (T)property.PropertyMetadata.DefaultValue
				: default(T));
		}

		protected virtual void SetValue<T>(AttachedProperty property, T value)
		{
			RegisterProperty(property);
			PersistedData.SetValue<T>(property.XmlElementName, value);
		}

		protected virtual void SetOrRemoveValue<T>(AttachedProperty property, T value)
		{
			RegisterProperty(property);
			// A value equal to the default is removed instead of written, so defaults are never
			// persisted and HasValue then reports false. Example: with default 0, setting 0
			// removes the element, while setting 5 stores it.
			if (IsDefaultValue(property, value))
			{
				RemoveValue(property);
				return;
			}

			PersistedData.SetValue<T>(property.XmlElementName, value);
		}

		private static bool IsDefaultValue<T>(AttachedProperty property, T value)
		{
			T defaultValue = property.PropertyMetadata.DefaultValueSet
				? (T)property.PropertyMetadata.DefaultValue
				: default(T);
			object boxedDefault = defaultValue;
			// A null value matches only a null default; otherwise the value's own Equals compares
			// it with the boxed default.
			if (value == null)
			{
				return boxedDefault == null;
			}

			return value.Equals(boxedDefault);
		}

		protected virtual bool HasValue(AttachedProperty property)
		{
			return PersistedData.Contains(property.XmlElementName);
		}

		protected virtual void RemoveValue(AttachedProperty property)
		{
			PersistedData.RemoveValue(property.XmlElementName);
		}

		public void WriteXml(XmlWriter writer)
		{
			// Committing first ensures that OnCommitData overrides and the plugin stores are
			// reflected in the element before it is serialized.
			CommitPluginData();
			PersistedData.WriteXml(writer);
		}

		public string ToXml()
		{
			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder))
			{
				WriteXml(writer);
			}

			return builder.ToString();
		}

		public UndoManager UndoManager
		{
			get
			{
				if (_undoManager != null)
				{
					return _undoManager;
				}

				// An object's own manager wins; otherwise the lookup recurses up the Parent chain
				// and yields null if no ancestor has one.
				return Parent != null ? Parent.UndoManager : null;
			}
			set { _undoManager = value; }
		}

		public virtual IEnumerable<string> ResourcesInUse
		{
			get
			{
				yield break;
			}
		}

		public virtual void RenameResource(string oldKey, string newKey)
		{
		}

		public virtual IEnumerable<string> StylesInUse
		{
			get
			{
				yield break;
			}
		}

		public virtual void RenameStyle(string oldKey, string newKey)
		{
			// Unlike RenameResource, which does nothing, this throws unless a subclass overrides
			// it.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Static, so one host is shared by every object. EnabledPlugins dereferences it, which
		/// means SetPluginHost must be called first.
		/// </summary>
		private static IPluginHost SharedPluginHost { get; set; }

		public static void SetPluginHost(IPluginHost pluginHost)
		{
			SharedPluginHost = pluginHost;
		}

		public IPluginHost PluginHost
		{
			get { return SharedPluginHost; }
		}

		public IEnumerable<IPlugin> EnabledPlugins
		{
			get { return PluginHost.EnabledPlugins; }
		}

		private PluginDataStore[] StoredPluginData
		{
			get
			{
				return PersistedData.GetValue<PluginDataStore[]>(PayloadLoader.LookupString(7492), null);
			}
			set
			{
				PersistedData.SetValue<PluginDataStore[]>(PayloadLoader.LookupString(7492), value);
			}
		}

		private Dictionary<Guid, PluginDataStore> PluginDataStores
		{
			get
			{
				// Built on first access from the stored array. Each store gets this object as its
				// owner and has its change event hooked; with duplicate PluginGuid values, the
				// last store wins.
				if (_pluginDataStores == null)
				{
					_pluginDataStores = new Dictionary<Guid, PluginDataStore>();
					PluginDataStore[] storedData = StoredPluginData;
					if (storedData != null)
					{
						foreach (PluginDataStore store in storedData)
						{
							store.Owner = this;
							HookPluginDataStore(store);
							_pluginDataStores[store.PluginGuid] = store;
						}
					}
				}

				return _pluginDataStores;
			}
		}

		private void HookPluginDataStore(PluginDataStore store)
		{
			store.ValueChanged += PluginDataStore_ValueChanged;
		}

		private void PluginDataStore_ValueChanged(object sender, GenericEventArgs<string> e)
		{
			IPlugin plugin = (sender as PluginDataStore).OwningPlugin;
			// Change events from plugins with no registered properties, and names that match no
			// property, are ignored; only the first matching property raises a change.
			if (plugin == null || !_pluginProperties.ContainsKey(plugin))
			{
				return;
			}

			foreach (AttachedProperty item in _pluginProperties[plugin])
			{
				if (item.XmlElementName == e.Value)
				{
					OnPropertyChanged(item);
					return;
				}
			}
		}

		protected override void OnPropertyChanged(AttachedProperty property)
		{
			// The base handling runs before AttachedPropertyChanged subscribers are notified.
			base.OnPropertyChanged(property);
			AttachedPropertyChanged.RaiseEvent(this, new AttachedPropertyChangedEventArgs(property));
		}

		public event EventHandler<AttachedPropertyChangedEventArgs> AttachedPropertyChanged;

		private static void RegisterPluginProperty(IPlugin plugin, AttachedProperty property)
		{
			if (!_pluginProperties.ContainsKey(plugin))
			{
				_pluginProperties[plugin] = new List<AttachedProperty>();
			}

			if (!_pluginProperties[plugin].Contains(property))
			{
				_pluginProperties[plugin].Add(property);
			}
		}

		public void SetValue<T>(IPlugin plugin, AttachedProperty property, T value)
		{
			RegisterPluginProperty(plugin, property);
			// A plugin's store is created on its first write and keyed by PluginId.
			if (!PluginDataStores.ContainsKey(plugin.PluginId))
			{
				PluginDataStore store = new PluginDataStore(plugin) { Owner = this };
				HookPluginDataStore(store);
				PluginDataStores[plugin.PluginId] = store;
			}

			PluginDataStores[plugin.PluginId].SetAttachedValue<T>(property, value);
		}

		/// <summary>
		/// A value stored under the key, or the default when there is none.
		/// </summary>
		public T GetValue<T>(string key, T defaultValue)
		{
			return PersistedData.GetValue(key, defaultValue);
		}

		public T GetValue<T>(IPlugin plugin, AttachedProperty property)
		{
			RegisterPluginProperty(plugin, property);
			if (!PluginDataStores.ContainsKey(plugin.PluginId))
			{
				// With no store, this returns default(T), not the property's metadata default.
				return default(T);
			}

			return PluginDataStores[plugin.PluginId].GetAttachedValue<T>(property);
		}

		public AttachedObject CreateAttachedObject(IPlugin plugin, Type t, string xmlElementName)
		{
			if (!t.IsSubclassOf(typeof(AttachedObject)))
			{
				throw new ApplicationException(string.Format(PayloadLoader.LookupString(7496), t));
			}

			// The new element is not added under Node; the attached object receives the plugin and
			// its own dictionary, whose owner is this object.
			XmlBackedDictionary attachedPersistedData = new XmlBackedDictionary(this, new XElement(xmlElementName));
			return Activator.CreateInstance(t, plugin, attachedPersistedData) as AttachedObject;
		}

		internal AttachedBaseObject CreateAttachedBaseObject(Type attachedType, string attachedName)
		{
			if (!attachedType.IsSubclassOf(typeof(AttachedBaseObject)))
			{
				throw new ApplicationException(string.Format(PayloadLoader.LookupString(7565), attachedType));
			}

			var attachedPersistedData = new XmlBackedDictionary(this, new XElement(attachedName));
			return Activator.CreateInstance(attachedType, this, attachedPersistedData) as AttachedBaseObject;
		}

		public virtual IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
		{
			yield break;
		}

		public virtual IEnumerable<IFilter> GetChildFilters(FilterOptions options)
		{
			yield break;
		}

		public event EventHandler FilterTextChanged;

		protected virtual void OnFilterTextChanged()
		{
			FilterTextChanged.RaiseEvent(this, EventArgs.Empty);
		}

		private void PersistedData_ValueChanged(object sender, GenericEventArgs<string> e)
		{
			// Forwards the changed element name to the base class handler.
			OnValueChangedForXmlElement(e.Value);
		}
	}
}
