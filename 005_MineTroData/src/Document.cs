/*
 * The document: its maps, the topics their nodes show, the themes, colour sets and font sets the
 * maps refer to by id, the project resources, the presentation slides and settings, the print
 * settings, the view state and the descriptive data (title, description, tags). It owns the undo
 * manager that all its objects reach through their parents. Saved, it is a zip package: the
 * document XML, the metadata and, when any are used, the resource manifest and files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using MineTro.Data.ProjectManagement;
using MineTro.Data.Resources;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
    public class Document : HierarchyBaseObject, IDocument
    {
        #region Attached properties

        private static readonly AttachedProperty MapsProperty = AttachedProperty.RegisterProperty(null, "Maps", typeof(Map[]));
        private static readonly AttachedProperty TopicsProperty = AttachedProperty.RegisterProperty(null, "Topics", typeof(Topic[]));
        private static readonly AttachedProperty ThemesProperty = AttachedProperty.RegisterProperty(null, "Themes", typeof(Theme[]));
        private static readonly AttachedProperty ColorSetsProperty = AttachedProperty.RegisterProperty(null, "ColorSets", typeof(ColorSet[]));
        private static readonly AttachedProperty FontSetsProperty = AttachedProperty.RegisterProperty(null, "FontSets", typeof(FontSet[]));
        private static readonly AttachedProperty ProjectResourcesProperty = AttachedProperty.RegisterProperty(null, "ProjectResources", typeof(ProjectResource[]));
        private static readonly AttachedProperty PresentationSlidesProperty = AttachedProperty.RegisterProperty(null, "PresentationSlides", typeof(PresentationSlide[]));
        private static readonly AttachedProperty PresentationSettingsProperty = AttachedProperty.RegisterProperty(null, "PresentationSettings", typeof(PresentationSettings));
        private static readonly AttachedProperty PrintSettingsProperty = AttachedProperty.RegisterProperty(null, "PrintSettings", typeof(PrintSettings));
        private static readonly AttachedProperty ViewProperty = AttachedProperty.RegisterProperty(null, "View", typeof(DocumentView));
        private static readonly AttachedProperty TitleProperty = AttachedProperty.RegisterProperty("Title", "Title", typeof(string));
        private static readonly AttachedProperty DescriptionProperty = AttachedProperty.RegisterProperty("Description", "Description", typeof(string));
        private static readonly AttachedProperty TagsProperty = AttachedProperty.RegisterProperty("Tags", "Tags", typeof(string[]));
        private static readonly AttachedProperty ConnectIdProperty = AttachedProperty.RegisterProperty("ConnectId", "ConnectId", typeof(string));

        #endregion

        #region Constructors

        public Document()
            : base("Document")
        {
            Init();
        }

        internal Document(XElement node)
            : base(node)
        {
            Init();
        }

        /// <summary>
        /// Gives the document its undo manager; every change that can be undone marks the document
        /// as changed.
        /// </summary>
        private void Init()
        {
            UndoManager = new UndoManager();
            UndoManager.Changed += (s, e) => _hasChanges = true;
        }

        #endregion

        #region Maps

        private NMList<Map> _maps;

        public NMList<Map> Maps
        {
            get
            {
                if (_maps == null)
                {
                    _maps = new NMList<Map>(GetValue<Map[]>(MapsProperty), this);
                    foreach (Map map in _maps)
                    {
                        map.Parent = this;
                    }

                    _maps.ItemAdded += OnMapAdded;
                    _maps.ItemRemoved += OnMapRemoved;
                }

                return _maps;
            }
        }

        public void AddMap(Map map)
        {
            Maps.Add(map);
        }

        void IDocument.AddMap(IMap map)
        {
            AddMap((Map)map);
        }

        private void OnMapAdded(object sender, GenericEventArgs<Map> e)
        {
            Map map = e.Value;
            map.Parent = this;
            foreach (Topic topic in TopicsOf(map).Where(t => !ContainsTopic(t)))
            {
                AddTopic(topic);
            }
        }

        private void OnMapRemoved(object sender, GenericEventArgs<Map> e)
        {
            foreach (Topic topic in TopicsOf(e.Value))
            {
                RemoveTopic(topic);
            }

            e.Value.Parent = null;
        }

        private static IEnumerable<Topic> TopicsOf(Map map)
        {
            return map.AllTopicNodes.Concat(map.LinkLines).Select(n => n.Topic).Where(t => t != null);
        }

        public Map SelectedMap
        {
            get { return Maps.FirstOrDefault(m => m.Id == View.SelectedMapId) ?? Maps.FirstOrDefault(); }
        }

        public event EventHandler<GenericEventArgs<Map>> MapNameChanged;

        internal void RaiseMapNameChanged(Map map)
        {
            MapNameChanged.RaiseEvent(this, new GenericEventArgs<Map>(map));
        }

        #endregion

        #region Topics

        private Dictionary<string, Topic> _topics;

        private Dictionary<string, Topic> TopicsById
        {
            get
            {
                if (_topics == null)
                {
                    _topics = new Dictionary<string, Topic>();
                    foreach (Topic topic in GetValue<Topic[]>(TopicsProperty) ?? new Topic[0])
                    {
                        topic.Parent = this;
                        _topics[topic.Id] = topic;
                    }
                }

                return _topics;
            }
        }

        public IEnumerable<Topic> Topics
        {
            get { return TopicsById.Values; }
        }

        internal void AddTopic(Topic topic)
        {
            topic.Parent = this;
            TopicsById[topic.Id] = topic;
        }

        internal void RemoveTopic(Topic topic)
        {
            Topic stored;
            if (topic != null && TopicsById.TryGetValue(topic.Id, out stored) && stored == topic)
            {
                TopicsById.Remove(topic.Id);
                topic.Parent = null;
            }
        }

        internal bool ContainsTopic(Topic topic)
        {
            Topic stored;
            return topic != null && TopicsById.TryGetValue(topic.Id, out stored) && stored == topic;
        }

        internal Topic GetTopic(string id)
        {
            Topic topic;
            return TopicsById.TryGetValue(id, out topic) ? topic : null;
        }

        /// <summary>
        /// The internal hyperlinks of the document's topics that point at one of the given topics,
        /// by the topic that holds them; with outgoingLinksOnly, links held by the given topics
        /// themselves are left out.
        /// </summary>
        public Dictionary<Topic, List<NMLink>> GetAllInternalHyperlinksPointingToTopics(IEnumerable<Topic> topics, bool outgoingLinksOnly)
        {
            var targets = new HashSet<string>(topics.Select(t => t.Id));
            var result = new Dictionary<Topic, List<NMLink>>();
            foreach (Topic topic in Topics.Where(t => !outgoingLinksOnly || !targets.Contains(t.Id)))
            {
                var links = topic.Links.Where(l => l.IsInternalHyperlink && targets.Contains(l.GetTopicReferenceForInternalTopicLink())).ToList();
                if (links.Count > 0)
                {
                    result[topic] = links;
                }
            }

            return result;
        }

        IEnumerable<ITopic> IDocument.Topics
        {
            get { return Topics.Cast<ITopic>(); }
        }

        IEnumerable<IMap> IDocument.Maps
        {
            get { return Maps.Cast<IMap>(); }
        }

        public ITopicNode GetTopicNode(string id)
        {
            return Maps.SelectMany(m => m.AllTopicNodes.Concat(m.LinkLines)).FirstOrDefault(n => n.Id == id);
        }

        #endregion

        #region Themes, colour sets and font sets

        private List<Theme> _themes;
        private List<ColorSet> _colorSets;
        private List<FontSet> _fontSets;

        private List<T> LoadList<T>(AttachedProperty property) where T : BaseObject
        {
            var list = new List<T>(GetValue<T[]>(property) ?? new T[0]);
            list.ForEach(item => item.Parent = this);
            return list;
        }

        private List<Theme> Themes
        {
            get { return _themes ?? (_themes = LoadList<Theme>(ThemesProperty)); }
        }

        private List<ColorSet> ColorSets
        {
            get { return _colorSets ?? (_colorSets = LoadList<ColorSet>(ColorSetsProperty)); }
        }

        private List<FontSet> FontSets
        {
            get { return _fontSets ?? (_fontSets = LoadList<FontSet>(FontSetsProperty)); }
        }

        /// <summary>
        /// Stores a copy of the item in the list, in place of one with the same id; the item
        /// itself may belong to another document or be a shared built-in one.
        /// </summary>
        private void Store<T>(List<T> list, T item, T copy, Func<T, string> id) where T : BaseObject
        {
            if (list.Contains(item))
            {
                return;
            }

            list.RemoveAll(existing => id(existing) == id(item));
            copy.Parent = this;
            list.Add(copy);
        }

        public Theme LoadTheme(string id)
        {
            return Themes.FirstOrDefault(t => t.Id == id);
        }

        public bool HasTheme(string id)
        {
            return LoadTheme(id) != null;
        }

        public void SaveTheme(Theme theme)
        {
            Store(Themes, theme, new Theme(XElement.Parse(theme.ToXml())), t => t.Id);
        }

        public ColorSet LoadColorSet(string id)
        {
            return ColorSets.FirstOrDefault(c => c.Id == id);
        }

        public void SaveColorSet(ColorSet colorSet)
        {
            Store(ColorSets, colorSet, colorSet.Clone(), c => c.Id);
        }

        public FontSet LoadFontSet(string id)
        {
            return FontSets.FirstOrDefault(f => f.Id == id);
        }

        public void SaveFontSet(FontSet fontSet)
        {
            Store(FontSets, fontSet, fontSet.Clone(), f => f.Id);
        }

        #endregion

        #region Project resources

        private NMList<ProjectResource> _projectResources;

        public NMList<ProjectResource> ProjectResources
        {
            get
            {
                if (_projectResources == null)
                {
                    var stored = GetValue<ProjectResource[]>(ProjectResourcesProperty) ?? new ProjectResource[0];
                    foreach (ProjectResource resource in stored)
                    {
                        resource.UndoParent = this;
                    }

                    _projectResources = new NMList<ProjectResource>(stored, this);
                }

                return _projectResources;
            }
        }

        public ProjectResource CreateProjectResource()
        {
            return CreateAttachedBaseObject(typeof(ProjectResource), "ProjectResource") as ProjectResource;
        }

        /// <summary>
        /// Adds the resources whose id the document does not hold yet.
        /// </summary>
        internal void AddProjectResources(ProjectResource[] resources)
        {
            foreach (ProjectResource resource in resources.Where(r => !ProjectResources.Any(p => p.ResourceID == r.ResourceID)))
            {
                resource.UndoParent = this;
                ProjectResources.Add(resource);
            }
        }

        #endregion

        #region Presentation, printing and view

        private NMList<PresentationSlide> _presentationSlides;

        public NMList<PresentationSlide> PresentationSlides
        {
            get
            {
                if (_presentationSlides == null)
                {
                    _presentationSlides = new NMList<PresentationSlide>(GetValue<PresentationSlide[]>(PresentationSlidesProperty), this);
                    foreach (PresentationSlide slide in _presentationSlides)
                    {
                        slide.Parent = this;
                    }

                    _presentationSlides.ItemAdded += (s, e) => e.Value.Parent = this;
                    _presentationSlides.ListChanged += (s, e) => NumberSlides();
                    NumberSlides();
                }

                return _presentationSlides;
            }
        }

        /// <summary>
        /// Gives each slide its page number, its place in the list counted from 1.
        /// </summary>
        private void NumberSlides()
        {
            for (int i = 0; i < _presentationSlides.Count; i++)
            {
                _presentationSlides[i].SequenceNumber = i + 1;
            }
        }

        /// <summary>
        /// A new slide for the caller to place in the list, after the welcome slide.
        /// </summary>
        public PresentationSlide CreatePresentationSlide()
        {
            EnsureWelcomeScreenSlide();
            return new PresentationSlide();
        }

        /// <summary>
        /// Creates the welcome slide when the list is empty. It shows no topic nodes, and saying so
        /// keeps its element from being empty, which a load would skip.
        /// </summary>
        private void EnsureWelcomeScreenSlide()
        {
            if (PresentationSlides.Count == 0)
            {
                using (UndoManager.DisableRegistrations(this))
                {
                    PresentationSlides.Add(new PresentationSlide { TopicNodeIds = new string[0] });
                }
            }
        }

        private T GetOrCreate<T>(AttachedProperty property, Func<T> create) where T : BaseObject
        {
            var value = GetValue<T>(property);
            if (value == null)
            {
                using (UndoManager.DisableRegistrations(this))
                {
                    value = create();
                    SetValue(property, value);
                }
            }

            value.Parent = this;
            return value;
        }

        private T GetOrCreateAttached<T>(AttachedProperty property) where T : AttachedBaseObject
        {
            var value = GetValue<T>(property);
            if (value == null)
            {
                using (UndoManager.DisableRegistrations(this))
                {
                    value = CreateAttachedBaseObject(typeof(T), property.XmlElementName) as T;
                    SetValue(property, value);
                }
            }

            value.UndoParent = this;
            return value;
        }

        /// <summary>
        /// The first slide of the presentation, created with the list.
        /// </summary>
        public PresentationSlide WelcomeScreenSlide
        {
            get
            {
                EnsureWelcomeScreenSlide();
                return PresentationSlides[0];
            }
        }

        public PresentationSettings PresentationSettings
        {
            get { return GetOrCreate(PresentationSettingsProperty, () => new PresentationSettings()); }
        }

        public PrintSettings PrintSettings
        {
            get { return GetOrCreateAttached<PrintSettings>(PrintSettingsProperty); }
        }

        public DocumentView View
        {
            get { return GetOrCreateAttached<DocumentView>(ViewProperty); }
        }

        #endregion

        #region Descriptive data

        public string Title
        {
            get { return GetValue<string>(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return GetValue<string>(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string[] Tags
        {
            get { return GetValue<string[]>(TagsProperty) ?? new string[0]; }
            set { SetValue(TagsProperty, value); }
        }

        public string ConnectId
        {
            get { return GetValue<string>(ConnectIdProperty); }
            set { SetValue(ConnectIdProperty, value); }
        }

        /// <summary>
        /// The title, or the name of the first map when no title is set.
        /// </summary>
        public string GetDocumentTitle()
        {
            if (!string.IsNullOrEmpty(Title))
            {
                return Title;
            }

            Map first = Maps.FirstOrDefault();
            return first != null ? first.Name : null;
        }

        public string DocumentSourcePath { get; set; }

        public string GetResourcePath(string resourceId)
        {
            return ResourceManager.GetResourcePath(resourceId);
        }

        private bool _hasChanges;

        public bool HasChanges
        {
            get { return _hasChanges; }
        }

        public void SetManualChangesFlag(bool value)
        {
            _hasChanges = value;
        }

        #endregion

        #region Saving and loading

        /// <summary>
        /// The version of the package format written here; older files are upgraded on opening.
        /// </summary>
        private const int FileVersion = 6;

        protected override void OnCommitData()
        {
            base.OnCommitData();
            if (_maps != null)
            {
                SetValue(MapsProperty, _maps.ToArray());
            }

            if (_topics != null)
            {
                SetValue(TopicsProperty, _topics.Values.ToArray());
            }

            if (_themes != null)
            {
                SetValue(ThemesProperty, _themes.ToArray());
            }

            if (_colorSets != null)
            {
                SetValue(ColorSetsProperty, _colorSets.ToArray());
            }

            if (_fontSets != null)
            {
                SetValue(FontSetsProperty, _fontSets.ToArray());
            }

            if (_projectResources != null)
            {
                SetValue(ProjectResourcesProperty, _projectResources.ToArray());
            }

            if (_presentationSlides != null)
            {
                SetValue(PresentationSlidesProperty, _presentationSlides.ToArray());
            }
        }

        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                return Maps.SelectMany(m => m.ResourcesInUse)
                    .Concat(Topics.SelectMany(t => t.ResourcesInUse))
                    .Concat(Themes.SelectMany(t => t.ResourcesInUse))
                    .Distinct();
            }
        }

        /// <summary>
        /// Writes the package to the stream and leaves the stream open.
        /// </summary>
        public void SaveDocument(Stream stream)
        {
            using (UndoManager.DisableRegistrations(this))
            {
                CommitPluginData();
            }

            using (var zip = new ZipOutputStream(stream) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry(MineTro.Data.PersistedData.DocumentContentsPath));
                Node.Save(zip);
                zip.CloseEntry();

                var metadata = new Metadata { FileVersion = FileVersion };
                zip.PutNextEntry(new ZipEntry(MineTro.Data.PersistedData.MetadataPath));
                metadata.ToXElement().Save(zip);
                zip.CloseEntry();

                Resource[] resources = ResourcesInUse.Select(ResourceManager.GetResourceWithId).Where(r => r != null).ToArray();
                if (resources.Length > 0)
                {
                    ResourcePackager.WriteResourceArchive(zip, resources);
                    zip.PutNextEntry(new ZipEntry(MineTro.Data.PersistedData.DocumentResourcesPath));
                    ResourcePackager.SaveManifest(zip, resources);
                    zip.CloseEntry();
                }
            }
        }

        public static Document LoadDocument(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                Document document = LoadDocument(stream);
                document.DocumentSourcePath = path;
                return document;
            }
        }

        public static Document LoadDocument(Stream stream)
        {
            using (var archive = new ZipArchiveReader(stream))
            {
                Document document;
                using (Stream content = archive.OpenEntry(MineTro.Data.PersistedData.DocumentContentsPath))
                {
                    document = new Document(XElement.Load(content));
                }

                using (Stream manifest = archive.OpenEntry(MineTro.Data.PersistedData.DocumentResourcesPath))
                {
                    if (manifest != null)
                    {
                        ResourcePackager.FetchResources(archive, ResourcePackager.LoadManifest(manifest));
                    }
                }

                return document;
            }
        }

        /// <summary>
        /// The package's metadata; null when it has none, as a file of the older format (a tar.gz
        /// package, not a zip) has none.
        /// </summary>
        public static Metadata LoadMetadata(Stream stream)
        {
            ZipArchiveReader reader;
            try
            {
                reader = new ZipArchiveReader(stream);
            }
            catch (ZipException)
            {
                return null;
            }

            using (var archive = reader)
            using (Stream metadata = archive.OpenEntry(MineTro.Data.PersistedData.MetadataPath))
            {
                return metadata != null ? new Metadata(XElement.Load(metadata)) : null;
            }
        }

        #endregion
    }
}
