/*
 * Holds one diagram's data in attached properties: its id, an optional name, the root topic node,
 * the link-line nodes, the background fill and the ids of its theme, colour set and font set. The
 * root topic setter and the link-line list handlers keep parent links and the owning document's
 * topic list in step, register undo actions and raise events. Changing the theme id drops the
 * cached theme, colour set and font set and clears every node's style cache. Copying writes every
 * topic, the project resources their tasks use and the map itself into one container. Pasting
 * rebuilds the topics, reattaches them to nodes by the id kept in TopicId, then gives everything fresh
 * ids before the map is added to a document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Utils.Logging;
using MineTro.Common;
using MineTro.Data.ProjectManagement;
using MineTro.Search;
using IMap = MineTro.Extensibility.ObjectModel.IMap;

namespace MineTro.Data
{
	/// <summary>
	/// Represents a map
	/// </summary>
	public class Map : HierarchyBaseObject, IMap, IColorSetProvider, IFontSetProvider
	{
		#region .ctor

		/// <summary>
		/// Static descriptors shared by all maps; the static constructor registers them before any
		/// instance reads or writes a value.
		/// </summary>
		private static AttachedProperty IdProperty;
		private static AttachedProperty NameProperty;
		private static AttachedProperty RootTopicProperty;
		private static AttachedProperty BackgroundThemeIdProperty;
		private static AttachedProperty BackgroundStyleProperty;
		private static AttachedProperty ColorSetIdProperty;
		private static AttachedProperty FontSetIdProperty;

		/// <summary>
		/// Unlike the descriptors above, this is registered once per instance by the field
		/// initializer; it keeps the link-line nodes as an array, which OnCommitData refreshes from
		/// the live list.
		/// </summary>
		private AttachedProperty LinkLinesDataProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(7168), typeof(TopicNode[]));

		static Map()
		{
			IdProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(7275), PayloadLoader.LookupString(7284), typeof(string));
			NameProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(5970), PayloadLoader.LookupString(5977), typeof(string));
			RootTopicProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(2852), PayloadLoader.LookupString(7370), typeof(TopicNode));
			BackgroundThemeIdProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(2862), typeof(string));
			BackgroundStyleProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6036), PayloadLoader.LookupString(6537), typeof(FillStyle));
			ColorSetIdProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(2884), typeof(string));
			FontSetIdProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(2910), typeof(string));

			// register object construction
			MineTro.Extensibility.ObjectFactory.CreateMapFunction =
				() => (Context.Instance.IsViewer) ? null : new Map();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Map"/>
		/// class with a new root topic with no text and an empty worksheet.
		/// </summary>
		public Map()
			: this(new TopicNode(new Topic(LocalizeStringExtension.Localize("Central Topic"))))
		{

		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Map"/>
		/// class using the given topic as a root topic and an empty worksheet.
		/// </summary>
		/// <param name="rootTopic">The map's root topic.</param>
		public Map(TopicNode rootTopic)
			: base("Map")
		{
			// Goes through the RootTopic setter, so the node gets this map as its parent, the
			// text-change handler is attached and an undo action is registered.
			RootTopic = rootTopic;

			Init();
		}

		/// <summary>
		/// Reads a map back from XML, as Paste does. The root topic comes from the stored attached
		/// property and not through the setter, so the text-change handler has to be attached here
		/// by hand.
		/// </summary>
		internal Map(XElement xml)
			: base(xml)
		{

			if (RootTopic.Topic != null)
			{
				RootTopic.Topic.PropertyChanged += OnRootTopicPropertyChanged;
			}

			// Runs after the stored values are loaded, so an id read from XML is kept and only a
			// missing one is generated.
			Init();
		}

		#endregion

		#region Core

		/// <summary>
		/// Gives the map an id only when none is stored. A map read from XML that carries an id
		/// keeps it until AssignNewIds replaces it.
		/// </summary>
		private void Init()
		{
			// generate new Id (for paste operation)
			if (String.IsNullOrEmpty(Id))
			{
				Id = Guid.NewGuid().ToString();
			}
		}

		/// <summary>
		/// Turns a change of the root topic's Text into a Name change, because Name falls back to
		/// that text when no explicit name is set.
		/// </summary>
		private void OnRootTopicPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "Text")
			{
				OnPropertyChanged("Name");
			}
		}

		public string Id
		{
			get { return GetValue<string>(Map.IdProperty); }
			private set { SetValue(Map.IdProperty, value); }
		}

		/// <summary>
		/// Replaces the ids of every topic node, its topic and the map itself. Link lines refer to
		/// their end nodes by node id, so the old ids are collected first and then used to
		/// translate each link's endpoints. An endpoint id that matches no collected node makes the
		/// dictionary lookup throw KeyNotFoundException.
		/// </summary>
		internal void AssignNewIds()
		{
			// Keyed by each node's old id. By the time the second loop reads it, each node it
			// holds already carries its new id.
			Dictionary<string, TopicNode> topicById = new Dictionary<string, TopicNode>();


			// Assign all topic nodes a new id
			foreach (var node in AllTopicNodes.Union(LinkLines))
			{
				// Give the referenced topic a new id first
				if (node.Topic != null)
				{
					// The same new id goes to the topic and to the node's TopicId; Paste matches nodes
					// to topics through TopicId.
					string newTopicId = Guid.NewGuid().ToString();
					node.Topic.Id = newTopicId;
					node.TopicId = newTopicId;
				}

				// Save the nodes for reference 
				// The key is the old Id because the link lines still reference it
				topicById[node.Id] = node;

				// Assign a new id for the node
				node.Id = Guid.NewGuid().ToString();
			}

			// Fix links
			foreach (var node in LinkLines)
			{
				// Example: a link from node A (old id a1, now a2) to node B (old id b1, now b2)
				// gets its start set to topicById[a1].Id, which is a2, and its end set to b2.
				node.LinkLineData.StartTopicNodeID = topicById[node.LinkLineData.StartTopicNodeID].Id;
				node.LinkLineData.EndTopicNodeID = topicById[node.LinkLineData.EndTopicNodeID].Id;
			}

			// New map id
			Id = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Gets or sets the map name
		/// </summary>
		public string Name
		{
			// An explicit name wins. Otherwise the root topic's plain text is used, with each
			// carriage return turned into a space and leading white space trimmed, so "Plan\r\nQ3"
			// becomes "Plan \nQ3". The result is null when no name is set and there is no root
			// topic or topic.
			get
			{
				string name = GetValue<string>(NameProperty);
				if (string.IsNullOrEmpty(name))
				{
					name = (RootTopic != null && RootTopic.Topic != null) ? RootTopic.Topic.PlainText : null;
					if (name != null && name.IndexOf("\r") != -1)
					{
						name = name.Replace("\r", " ").TrimStart(new char[0]);
					}
				}
				return name;
			}
			set { SetValue(NameProperty, value); }
		}

		#endregion

		#region Root Topic

		private TopicNode _rootTopic;


		/// <summary>
		/// Gets the map's root topic.
		/// </summary>
		public TopicNode RootTopic
		{
			get
			{
				// Caches the node in _rootTopic. For a map read from XML, the first read pulls the
				// node from the attached property.
				return _rootTopic ?? (_rootTopic = GetValue<TopicNode>(RootTopicProperty));
			}

			// Order matters. The old root is detached first (parent cleared, handler removed, its
			// topics dropped from the document). Then an undo action that restores it is
			// registered, the new value is stored, and the new root is attached. Last, the style
			// caches are cleared and RootTopicChanged is raised.
			internal set
			{
				// Setting the same node again returns early, so it adds no undo step and raises no
				// event.
				if (Equals(value, _rootTopic)) return;

				TopicNode oldValue = _rootTopic;

				// disable XML parenting
				if (_rootTopic != null)
				{
					_rootTopic.Parent = null;

					// remove old topic events
					_rootTopic.Topic.PropertyChanged -= OnRootTopicPropertyChanged;

					// update the topics list
					if (Document != null)
					{
						foreach (var topic in _rootTopic.AllTopicsIncludingSelf)
							Document.RemoveTopic(topic);
					}
				}

				// register undo
				AddUndoAction(() => { RootTopic = oldValue; });

				// set new value
				using (UndoManager.DisableRegistrations(this))
				{
					// Registrations are disabled so that this store does not add a second undo
					// entry beside the one just registered.
					SetValue(RootTopicProperty, value);

					_rootTopic = value;
				}

				// enable XML parenting
				if (value != null)
				{
					value.Parent = this;

					// attach to events
					value.Topic.PropertyChanged += OnRootTopicPropertyChanged;

					// update the topics list
					if (Document != null)
					{
						foreach (var topic in value.AllTopicsIncludingSelf)
							Document.AddTopic(topic);
					}
				}

				// Clears the cached styles of the background and of every node, including those in
				// the new root's tree.
				UpdateTopicNodeStyleCache();

				rootTopicChanged.RaiseEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets the map's root topic.
		/// </summary>
		/// <param name="node">The node to use as the new root.</param>
		public void SetRootTopicUnsafe(TopicNode node)
		{
			// Public entry to the internal setter; it does the same undo, parenting and document
			// bookkeeping.
			RootTopic = node;
		}

		/// <summary>
		/// Raised when the map's root topic changes.
		/// </summary>		
		public event EventHandler RootTopicChanged
		{
			add { rootTopicChanged = (EventHandler)Delegate.Combine(rootTopicChanged, value); }
			remove { rootTopicChanged = (EventHandler)Delegate.Remove(rootTopicChanged, value); }
		}

		EventHandler rootTopicChanged;

		#endregion Root Topic

		#region LinkLines

		/// <summary>
		/// Stored form of the link lines. It is read once to seed the live list and written back
		/// only in OnCommitData.
		/// </summary>
		private TopicNode[] LinkLinesData
		{
			get { return GetValue<TopicNode[]>(LinkLinesDataProperty); }

			set { SetValue(LinkLinesDataProperty, value); }
		}

		NMList<TopicNode> _linkLines;

		private NMList<TopicNode> LinkLinesCollection
		{
			get
			{
				// Built lazily from the stored array on first access. The handlers attached here
				// keep parenting, the document's topic list and the events in step for every add
				// and remove.
				if (_linkLines == null)
				{
					_linkLines = new NMList<TopicNode>(LinkLinesData, this);
					_linkLines.ItemAdded += OnLinkLineAdded;
					_linkLines.ItemRemoving += OnLinkLineListRemoving;
					_linkLines.ItemRemoved += OnLinkLineRemoved;
				}
				return _linkLines;
			}
		}

		/// <summary>
		/// Rejects nodes that are not link lines and nodes whose id is already in the list, so node
		/// ids in the list stay unique.
		/// </summary>
		public void AddLinkLine(TopicNode linkLineNode)
		{
			if (!linkLineNode.IsLinkLine)
				throw new ApplicationException("Node must be a legal link line to be added to the LinkLine Collection");

			if (LinkLinesCollection.Any( a => a.Id == linkLineNode.Id))
				throw new ApplicationException("Node with the same Id already exists");

			// set the parent
			linkLineNode.Parent = this;

			LinkLinesCollection.Add(linkLineNode);
		}

		/// <summary>
		/// Only the link-line check is made here. The list's handlers then detach the node's topic
		/// from the document and raise LinkLineRemoved.
		/// </summary>
		public void RemoveLinkLine(TopicNode linkLineNode)
		{
			if (!linkLineNode.IsLinkLine)
				throw new ApplicationException("Node must be a legal link line to be added to the LinkLine Collection");

			// remove
			linkLineNode.Parent = null; ;

			LinkLinesCollection.Remove(linkLineNode);
		}

		/// <summary>
		/// Passes the node to the base removal hook before it leaves the list.
		/// </summary>
		void OnLinkLineListRemoving(object s, NMList<TopicNode>.ItemCanExecuteEventArgs e)
		{
			OnTopicNodeRemoving(this, e.Value);
		}

		void OnLinkLineRemoved(object sender, GenericEventArgs<TopicNode> e)
		{
			TopicNode topicNode = e.Value;
			topicNode.Parent = null;
			// The topic is removed only while the document still holds it.
			if (Document.ContainsTopic(topicNode.Topic))
			{
				Document.RemoveTopic(topicNode.Topic);
			}
			linkLineNodeRemoved.RaiseEvent(this, new GenericEventArgs<TopicNode>(e.Value));

			OnTopicNodeRemoved(this, new TopicNodeRemovedEventArgs(e.Value, null));
		}

		void OnLinkLineAdded(object sender, GenericEventArgs<TopicNode> e)
		{
			TopicNode topicNode = e.Value;
			topicNode.Parent = this;
			// A link line may have no topic. One that has a topic is added to the document only if
			// the document does not hold it already.
			if (topicNode.Topic != null && !Document.ContainsTopic(topicNode.Topic))
			{
				Document.AddTopic(topicNode.Topic);
			}
			linkLineNodeCreated.RaiseEvent(this, new GenericEventArgs<TopicNode>(e.Value));
		}

		/// <summary>
		/// Returns the link lines collection
		/// </summary>
		public IEnumerable<TopicNode> LinkLines
		{
			get { return LinkLinesCollection; }
		}


		public event EventHandler<GenericEventArgs<TopicNode>> LinkLineAdded
		{
			add { linkLineNodeCreated = (EventHandler<GenericEventArgs<TopicNode>>)Delegate.Combine(linkLineNodeCreated, value); }
			remove { linkLineNodeCreated = (EventHandler<GenericEventArgs<TopicNode>>)Delegate.Remove(linkLineNodeCreated, value); }
		}

		/// <summary>
		/// Raised when a link line is added.
		/// </summary>		
		EventHandler<GenericEventArgs<TopicNode>> linkLineNodeCreated;

		public event EventHandler<GenericEventArgs<TopicNode>> LinkLineRemoved
		{
			add { linkLineNodeRemoved = (EventHandler<GenericEventArgs<TopicNode>>)Delegate.Combine(linkLineNodeRemoved, value); }
			remove { linkLineNodeRemoved = (EventHandler<GenericEventArgs<TopicNode>>)Delegate.Remove(linkLineNodeRemoved, value); }
		}

		EventHandler<GenericEventArgs<TopicNode>> linkLineNodeRemoved;

		/// <summary>
		/// Copies the live link-line list back into the attached property before data is committed.
		/// If the list was never built, the array stays as it was loaded.
		/// </summary>
		protected override void OnCommitData()
		{
			base.OnCommitData();

			// line lines 
			if (_linkLines != null)
				LinkLinesData = _linkLines.ToArray();
		}

		#endregion

		#region Theming / Styling

		/// <summary>
		/// Holds the id of the map's theme. Theme loads and saves through it, and OnPropertyChanged
		/// reacts when it changes.
		/// </summary>
		internal string BackgroundStyleName
		{
			get { return GetValue<string>(BackgroundThemeIdProperty); }
			set { SetValue(BackgroundThemeIdProperty, value); }
		}

		FillStyle backgroundFill;

		/// <summary>
		/// Gets the background fill style.
		/// </summary>
		public FillStyle BackgroundStyle
		{
			get
			{
				// Creates a white default fill on first read, with undo registrations off so that
				// merely reading the property leaves no undo step.
				var fill = GetValue<FillStyle>(Map.BackgroundStyleProperty);

				if (fill == null)
				{
					using (UndoManager.DisableRegistrations(this))
					{
						fill = new FillStyle(Map.BackgroundStyleProperty.XmlElementName);
						fill.SolidFillColor = new SolidColor(new NMColor(System.Windows.Media.Colors.White)); // default background style is white
						fill.Parent = this;
						BackgroundStyle = fill;
					}
				}

				// Same fill as on the last read: the handler is already attached and there is
				// nothing to move.
				if (backgroundFill == fill)
				{
					return fill;
				}

				// Moves the change handler from the fill seen last time to the one stored now, so
				// BackgroundStyleChanged follows edits inside whichever fill is current.
				if (backgroundFill != fill && backgroundFill != null)
				{
					backgroundFill.AttachedPropertyChanged -= BackgroundFillAttachedPropertyChanged;
				}

				if (fill != null)
				{
					fill.AttachedPropertyChanged += BackgroundFillAttachedPropertyChanged;
				}

				backgroundFill = fill;
				return fill;
			}
			private set { SetValue(Map.BackgroundStyleProperty, value); }
		}

		void BackgroundFillAttachedPropertyChanged(object s, AttachedPropertyChangedEventArgs e)
		{
			backgroundFillChanged.RaiseEvent(this, EventArgs.Empty);
		}

		public event EventHandler BackgroundStyleChanged
		{
			add { backgroundFillChanged = (EventHandler)Delegate.Combine(backgroundFillChanged, value); }
			remove { backgroundFillChanged = (EventHandler)Delegate.Remove(backgroundFillChanged, value); }
		}

		EventHandler backgroundFillChanged;

		#endregion

		/// <summary>
		/// A theme id change drops the cached theme, colour set and font set, because both sets
		/// fall back to the theme when unset, and raises every related event. A colour set or font
		/// set id change drops only its own cache.
		/// </summary>
		protected override void OnPropertyChanged(AttachedProperty property)
		{
			base.OnPropertyChanged(property);

			// Handle document background 
			if (property == Map.BackgroundThemeIdProperty)
			{
				profileTheme = null;
				_colorSet = null;
				_fontSet = null;
				colorSetChanged.RaiseEvent(this, EventArgs.Empty);
				fontSetChanged.RaiseEvent(this, EventArgs.Empty);
				UpdateTopicNodeStyleCache();

				OnPropertyChanged("Theme");

				_themeChanged.RaiseEvent(this, EventArgs.Empty);
			}
			else if (property == Map.ColorSetIdProperty)
			{
				_colorSet = null;
				OnPropertyChanged("ColorSet");
				colorSetChanged.RaiseEvent(this, EventArgs.Empty);
			}
			else if (property == Map.FontSetIdProperty)
			{
				_fontSet = null;
				OnPropertyChanged(PayloadLoader.LookupString(6021));
				fontSetChanged.RaiseEvent(this, EventArgs.Empty);
			}

			// Handle background 
			if (property == Map.BackgroundStyleProperty)
			{
				backgroundFillChanged.RaiseEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Name changes, including those triggered by the root topic's text, are also reported
		/// through MapNameChanged and to the owning document.
		/// </summary>
		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);

			if (name == "Name")
			{
				mapNameChanged.RaiseEvent(this, EventArgs.Empty);

				if (Document != null)
				{
					Document.RaiseMapNameChanged(this);
				}
			}
		}

		public event EventHandler MapNameChanged
		{
			add { mapNameChanged = (EventHandler)Delegate.Combine(mapNameChanged, value); }
			remove { mapNameChanged = (EventHandler)Delegate.Remove(mapNameChanged, value); }
		}

		EventHandler mapNameChanged;

		/// <summary>
		/// Calls ClearCache on the background fill's style, on every tree node's style and on every
		/// link line's style.
		/// </summary>
		private void UpdateTopicNodeStyleCache()
		{
			if (BackgroundStyle != null)
			{
				BackgroundStyle.ClearCache();
			}
			foreach (TopicNode node in AllTopicNodes)
			{
				node.View.TopicNodeStyle.ClearCache();
			}

			if (!LinkLines.IsEmpty())
			{
				foreach (TopicNode linkLine in LinkLines)
				{
					linkLine.View.TopicNodeStyle.ClearCache();
				}
			}
		}

		Theme profileTheme;

		/// <summary>
		/// Resolves the theme lazily. A missing id is first set to the default theme's id; then the
		/// document loads the theme by id and the result is cached until the id changes. An id the
		/// document cannot load is replaced by the default theme's id and logged. During undo or
		/// redo the default is returned instead, without caching it or changing the id.
		/// </summary>
		public Theme Theme
		{
			get
			{
				// cache map theme
				if (profileTheme == null)
				{
					string id = BackgroundStyleName;
					if (id == null && Document != null)
					{
						using (UndoManager.DisableRegistrations(this))
						{
							// Goes through the setter, which saves the default theme into the
							// document and stores its id. Registrations are off, so this lazy
							// default cannot be undone.
							Theme = Theme.DefaultTheme;
						}
					}
					// With no document nothing is loaded, and the getter returns null.
					if (Document != null && BackgroundStyleName != null)
					{
						profileTheme = Document.LoadTheme(BackgroundStyleName);

						// default back color if not set
						if (profileTheme == null)
						{
							if (UndoManager != null && UndoManager.IsUndoingOrRedoing)
							{
								return Theme.DefaultTheme;
							}

							// if no such theme, it's reasonable to pull the default
							var defaultTheme = Theme.DefaultTheme;
							string invalidId = BackgroundStyleName;
							// and save it
							BackgroundStyleName = defaultTheme.Id;
							profileTheme = defaultTheme;

							// log a warning (we aren't expecting this to happen but it may happen during an undo)

							Logger.Shared.Log(LogSeverity.Warning, "Invalid Background Theme Id: '{0}'".FormatWith(invalidId), "This represents an invalid operation so it has been fixed.");
						}
					}
				}

				// cache query result
				return profileTheme;
			}
			// Null clears the id, which also drops the cache through OnPropertyChanged. Any other
			// theme is first saved into the document and then referenced by its id.
			set
			{
				// clean the cache
				if (value == null)
				{
					BackgroundStyleName = null;
					return;
				}

				Document.SaveTheme(value);
				BackgroundStyleName = value.Id.ToString();
			}
		}

		public event EventHandler ThemeChanged
		{
			add { _themeChanged = (EventHandler)Delegate.Combine(_themeChanged, value); }
			remove { _themeChanged = (EventHandler)Delegate.Remove(_themeChanged, value); }
		}

		EventHandler _themeChanged;


		internal string ColorSetName
		{
			get { return GetValue<string>(Map.ColorSetIdProperty); }
			set { SetValue(Map.ColorSetIdProperty, value); }
		}

		ColorSet _colorSet;

		/// <summary>
		/// Gets the colour scheme.
		/// </summary>
		public ColorSet ColorSet
		{
			// With no colour set id, the theme's colour set is used, or the default set when the
			// theme has none. With an id and a document, the set is loaded from the document. The
			// result is cached until the theme id or the colour set id changes.
			get
			{
				// cache map theme
				if (_colorSet == null)
				{
					if (ColorSetName == null)
					{
						_colorSet = (Theme != null ? Theme.ColorSet : null) ?? ColorSet.DefaultColorSet;
					}

					if (Document != null && ColorSetName != null)
					{
						_colorSet = Document.LoadColorSet(ColorSetName);
					}
				}

				// cache query result
				return _colorSet;
			}
			// Null clears the id so the getter falls back to the theme. Any other set is saved
			// into the document and then referenced by its id.
			set
			{
				// clean the cache
				if (value == null)
				{
					ColorSetName = null;
					return;
				}


				Document.SaveColorSet(value);
				ColorSetName = value.Id.ToString();
			}
		}

		public event EventHandler ColorSetChanged
		{
			add { colorSetChanged = (EventHandler)Delegate.Combine(colorSetChanged, value); }
			remove { colorSetChanged = (EventHandler)Delegate.Remove(colorSetChanged, value); }
		}

		EventHandler colorSetChanged;

		public IEnumerable<TopicNode> AllTopicNodes
		{
			get
			{
				// Yields the root first, then the nodes under the root and under each floating
				// topic. Union drops any node that both sources yield.
				yield return RootTopic;

				foreach (TopicNode node in RootTopic.AllTopicNodes.Union(FloatingTopics.SelectMany(a => a.AllTopicNodes)))
					yield return node;
			}
		}

		/// <summary>
		/// Ids are passed on as each source yields them; nothing here removes repeats across nodes.
		/// </summary>
		public override IEnumerable<string> ResourcesInUse
		{
			get
			{
				if (BackgroundStyle != null)
				{
					foreach (string resxUuid in BackgroundStyle.ResourcesInUse)
						yield return resxUuid;
				}

				foreach (TopicNode node in AllTopicNodes)
				{
					foreach (string resxUuid in node.ResourcesInUse)
						yield return resxUuid;
				}
			}
		}

		public override IEnumerable<string> StylesInUse
		{
			get
			{
				foreach (TopicNode node in AllTopicNodes)
				{
					foreach (string resxUuid in node.StylesInUse)
						yield return resxUuid;
				}
			}
		}

		/// <summary>
		/// Does nothing for a map that has no document.
		/// </summary>
		public void Remove()
		{
			if (Document != null)
			{
				Document.Maps.Remove(this);
			}
		}

		public TopicNode GetTopicNodeWithIdOrDefault(string id)
		{
			// Searches only the topic tree, not the link lines, and returns null when no node has
			// the id.
			return AllTopicNodes.FirstOrDefault(a => a.Id == id);
		}

		ITopicNode IMap.RootTopic
		{
			get { return RootTopic; }
		}

		internal string FontSetName
		{
			get { return GetValue<string>(Map.FontSetIdProperty); }
			set { SetValue(Map.FontSetIdProperty, value); }
		}

		FontSet _fontSet;

		/// <summary>
		/// Gets the font set.
		/// </summary>
		public FontSet FontSet
		{
			// Resolves the font set the same way ColorSet does: the theme's set or the default
			// when no id is set, otherwise the document's set with that id, cached until either id
			// changes.
			get
			{
				// cache map theme
				if (_fontSet == null)
				{
					if (FontSetName == null)
					{
						_fontSet = (Theme != null ? Theme.FontSet : null) ?? FontSet.DefaultFontSet;
					}

					if (Document != null && FontSetName != null)
					{
						_fontSet = Document.LoadFontSet(FontSetName);
					}
				}

				// cache query result
				return _fontSet;
			}
			set
			{
				// clean the cache
				if (value == null)
				{
					FontSetName = null;
					return;
				}


				Document.SaveFontSet(value);
				FontSetName = value.Id.ToString();
			}
		}

		public event EventHandler FontSetChanged
		{
			add { fontSetChanged = (EventHandler)Delegate.Combine(fontSetChanged, value); }
			remove { fontSetChanged = (EventHandler)Delegate.Remove(fontSetChanged, value); }
		}

		EventHandler fontSetChanged;

		/// <summary>
		/// Round-trips through the copy format. The returned map keeps the original ids and belongs
		/// to no document, because only the public Paste assigns new ids.
		/// </summary>
		public Map Clone()
		{
			return Paste(XmlCopy());
		}

		/// <summary>
		/// Builds one container holding every topic's XML under AllTopics, the project resources
		/// assigned to any task under Resources (left out when none are used), and the map's own
		/// XML under MapContainer. Topics are written separately so that Paste can rebuild them and
		/// attach them to nodes by id.
		/// </summary>
		public string XmlCopy()
		{
			XElement PastedXml = new XElement("MapPasteContainer");
			var allTopics = new XElement("AllTopics");
			foreach (var topic in RootTopic.AllTopicsIncludingSelf)
			{
				allTopics.Add(XElement.Parse(topic.ToXml()));
			}
			PastedXml.Add(allTopics);


			// augment it with needed resources
			var resourcesUsed = (from a in RootTopic.AllTopicsIncludingSelf
								where a.TaskData != null && !a.TaskData.AssignedResources.IsEmpty()
								from b in a.TaskData.AssignedResources
								select b).Distinct();

			if (!resourcesUsed.IsEmpty())
			{
				// Needs Document to be set. Only resources whose id appears in some topic's task
				// assignments are copied.
				XmlHelper.WriteGeneric(PastedXml, "Resources", Document.ProjectResources.Where(a => resourcesUsed.Contains(a.ResourceID)));
			}
			// add in the map itself
			XElement mapXml = XElement.Parse(ToXml());
			PastedXml.Add(new XElement("MapContainer", mapXml));

			return PastedXml.ToString();
		}

		/// <summary>
		/// Rebuilds the map and gives it fresh ids so it can sit beside its source in the same
		/// document. It then adds the map to the document and merges in the copied project
		/// resources.
		/// </summary>
		public static Map Paste(Document document, string mapXml)
		{
			XElement element = XElement.Parse(mapXml);
			Map newMap = Paste(mapXml);
			newMap.AssignNewIds(); // generate new id
			document.Maps.Add(newMap);

			var resources = element.Element("Resources");

			if (resources != null)
			{
				ProjectResource[] res = resources.Elements().Cast<XElement>().Select(
					a => XmlHelper.Read<ProjectResource>(a)).ToArray();
				document.AddProjectResources(res);
			}

			return newMap;
		}

		private static Map Paste(string xml)
		{
			// Builds the topics first, keyed by id, then the map from its XML. Each node in the
			// root's tree then gets the topic whose id equals its TopicId; a TopicId that matches no
			// copied topic throws KeyNotFoundException.
			XElement PastedXml = XElement.Parse(xml);

			// parse all topics as their new representation
			var allTopics = new Dictionary<string, Topic>();

			foreach (var t in PastedXml.Element("AllTopics").Elements())
			{
				XElement e = t;
				// Parses each topic from a fresh copy of its element, so the topic is independent
				// of the container.
				var topic = new Topic(XElement.Parse(e.ToString()));
				allTopics[topic.Id] = topic;
			}

			// parse the map and assign all the topis' representatives
			Map map = new Map(PastedXml.Element("MapContainer").Element("Map"));

			foreach (TopicNode node in map.RootTopic.AllTopicNodesIncludingSelf)
				node.Topic = allTopics[node.TopicId];

			if (map.RootTopic.Topic != null)
			{
				map.RootTopic.Topic.PropertyChanged += map.OnRootTopicPropertyChanged;
			}

			return map;
		}

		public IEnumerable<TopicNode> FindAllLinkLinesConnectedToTree(TopicNode topicNode)
		{
			// Walks every node in the subtree and yields each link line that starts or ends at
			// that node. A line that joins two nodes of the same subtree is yielded twice.
			foreach (var child in topicNode.AllTopicNodesIncludingSelf)
			{
			    // Copies the loop variable for the lambda, because in C# 4 a foreach variable is
			    // shared across iterations.
			    var child1 = child;
			    foreach (var node in LinkLines.Where(a => a.LinkLineData.StartTopicNodeID == child1.Id || a.LinkLineData.EndTopicNodeID == child1.Id))
					yield return node;
			}
		}

		public override IEnumerable<IFilter> GetChildFilters(FilterOptions options)
		{
			// Filtering descends only through the root topic.
			yield return RootTopic;
		}

		/// <summary>
		/// Floating Topics
		/// </summary>
		public IEnumerable<TopicNode> FloatingTopics
		{
			get
			{
				// Floating topics are the root's direct subtopics marked as floating; the result
				// is null when there is no root.
				if (RootTopic == null)
					return null;

				return RootTopic.SubTopics.Where(a => a.IsFloatingTopic);
			}
		}

		/// <summary>
		/// All visible topic nodes in this map
		/// </summary>
		public IEnumerable<TopicNode> AllVisibleTopicNodes
		{
			get
			{
				// Returns null when there is no root; otherwise it joins the visible nodes of the
				// root's tree and of each floating topic, without repeats.
				if (RootTopic == null)
					return null;

				return RootTopic.AllVisibleTopicNodesIncludingSelf.Union(FloatingTopics.SelectMany(a => a.AllVisibleTopicNodesIncludingSelf));
			}
		}

		/// <summary>
		/// Thumbnail image data
		/// </summary>
		public byte[] ThumbnailImageData
		{
			get;
			set;
		}


		/// <summary>
		/// Resets any style to the default styles of the style set.
		/// </summary>
		public void ResetStyles()
		{

			// Grouped so that one undo reverts the background reset and every node reset together.
			// Shape nodes keep their visual styles.
			using (BeginUndoGroup(null))
			{
				// get rid of backround style
				if (BackgroundStyle != null)
				{
					BackgroundStyle.Reset();
				}

				// reset all visual topicnode styles
				foreach (TopicNode node in AllTopicNodes)
				{
					if (!node.IsShape)
					{
						node.View.TopicNodeStyle.ResetVisualStyles();
					}
				}
			}
		}
	}
}
