using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MineTro.Utils;
using System.Threading;
using System.Xml.Linq;
using MineTro.Extensibility;
using System.Collections;
using System.Diagnostics;
using System.IO;
using MineTro.Data.ProjectManagement;
using MineTro.Utils.Collections.Generic;
using MineTro.Search;
using MineTro.Extensibility.ObjectModel;
using Environment = System.Environment;

namespace MineTro.Data
{
	/// <summary>
	/// This class represents the main element of the software which is the topic or bubble
	/// this are the main action points
	/// </summary>
	[DebuggerDisplay("Topic:Text = {PlainText}")]
	public class Topic:HierarchyBaseObject, ITopic, ISearchReplaceTarget
	{
		#region Static Properties

		/// <summary>
		/// The AttachedProperty which contains the Topic's id.
		/// </summary>
		private static readonly AttachedProperty IdProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(7275), PayloadLoader.LookupString(7284), typeof(string));

		/// <summary>
		/// Gets the AttachedProperty which contains the Topic's rich text.
		/// </summary>
		public static readonly AttachedProperty NMTextProperty = AttachedProperty.RegisterProperty("NMText", "nmText", typeof(XElement), new AttachedPropertyMetadata(OnNMTextChanged));

		#endregion


		#region Constructors


		/// <summary>
		/// Initializes a new instance of the Topic class.
		/// </summary>
		public Topic():base(PayloadLoader.LookupString(2601))
		{
			this.Init();
		}

		/// <summary>
		/// Initializes a new instance of the Topic class.
		/// </summary>
		/// <param name="text">The text of the new topic.</param>
		public Topic(string text)
			: this()
		{
			if (!string.IsNullOrEmpty(text))
				PlainText = text;
		}


		internal Topic(XElement node):base(node)
		{
			this.Init();
		}

		#endregion

		private void Init()
		{
			if (string.IsNullOrEmpty(Id))
				Id = Guid.NewGuid().ToString();
		}


		#region Properties

		/// <summary>
		/// Gets or sets the Id of the Topic.
		/// </summary>
		public string Id
		{
			get { return GetValue<string>(IdProperty); }
			internal set { this.SetValue(IdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rich text of the Topic.
		/// </summary>
		public XElement NMText
		{
			get { return GetValue<XElement>(NMTextProperty); }
			set { SetValue(NMTextProperty, value); }
		}

		/// <summary>
		/// Gets whether the Topic has text.
		/// </summary>
		public bool HasText
		{
			get
			{
				var t = this.NMText;
				return t != null && t.IsEmpty == false;
			}
		}

		/// <summary>
		/// Gets whether the Topic has coloured text or a background marker applied.
		/// </summary>
		public bool HasAutomaticColoredText
		{
			get
			{
				if (!this.HasText)
					return false;

				foreach (XNode node in this.NMText.Nodes())
				{
					if (node is XElement)
					{
						var e = node as XElement;
						var attribute = e.Attribute("style");
						if (attribute != null && attribute.Value.Equals("color:#bbbbbb", StringComparison.OrdinalIgnoreCase))
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the plain text of the Topic.
		/// </summary>
		public string PlainText
		{
			get
			{
				if (NMText == null)
					return null;
				return GetTopicText(NMText);
			}
			set
			{
				// Set NMText to something.
				if (NMText == null)
				{
					// Create a minimal NMText.
					XElement nmText = new XElement("nmText");
					nmText.SetAttributeValue(XName.Get("space", XNamespace.Xml.NamespaceName), "preserve");
					NMText = nmText;
				}

				// Remove all text nodes and replace them with a new one.
				XElement text = new XElement("t", new XText(value.Replace(PayloadLoader.LookupString(2952), "")));
				NMText.ReplaceNodes(text);

				OnPropertyChanged("NMText");
				OnPropertyChanged("PlainText");
			}
		}

		private static string GetTopicText(XElement nmText)
		{
			StringBuilder sb = new StringBuilder();
			GetChildrenValue(nmText, sb);
			return sb.ToString();
		}

		private static void GetChildrenValue(XElement element, StringBuilder sb, bool textFound = false)
		{
			foreach (XNode node in element.Nodes())
			{
				if (node is XText)
				{
					if (textFound)
						sb.Append((node as XText).Value);
				}
				else if (node is XElement)
				{
					string value = (node as XElement).Name.LocalName;
					switch (value)
					{
						case "t":
							GetChildrenValue(node as XElement, sb, true);
							break;
						default:
							{
								if (value.IsEqualToAny("p", "ol"))
									sb.Append(Environment.NewLine);
								else
									sb.Append((node as XElement).Value);
								break;
							}
					}
				}
			}
		}
		#endregion

		public event EventHandler TextChanged;

		protected override void OnPropertyChanged(AttachedProperty property)
		{
			base.OnPropertyChanged(property);

			if (property == NMTextProperty)
				TextChanged.RaiseEvent(this, EventArgs.Empty);
			else if (property == NotesProperty)
				NotesChanged.RaiseEvent(this, EventArgs.Empty);
		}

		#region Images

		/// <summary>
		/// Gets the Image of the specified NMImageLocation.
		/// </summary>
		/// <param name="location">One of the NMImageLocation values.</param>
		/// <returns>NMImage that is assigned to the specified location.</returns>
		public NMImage GetTopicImage(NMImageLocation location)
		{
			switch (location)
			{
				case NMImageLocation.Left:
				case NMImageLocation.Content:
					return LeftImage;
				case NMImageLocation.Right:
					return RightImage;
				case NMImageLocation.Top:
				case NMImageLocation.Shape:
					return TopImage;
				case NMImageLocation.Bottom:
					return BottomImage;
				default:
					throw new NotSupportedException("Unknown Image Location");
			}
		}

		/// <summary>
		/// Gets the image location.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <returns>NMImageLocation.</returns>
		public NMImageLocation GetImageLocation(NMImage image)
		{
			if (image == LeftImage)
				return NMImageLocation.Left;
			if (image == RightImage)
				return NMImageLocation.Right;
			if (image == TopImage)
				return NMImageLocation.Top;
			if (image == BottomImage)
				return NMImageLocation.Bottom;
			return NMImageLocation.Unknown;
		}

		#region LeftImageProperty

		private static readonly AttachedProperty LeftImageProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(983), PayloadLoader.LookupString(985), typeof(NMImage));

		/// <summary>
		/// Gets or sets the image associated with this Topic on the left.
		/// </summary>
		public NMImage LeftImage
		{
			get
			{
				NMImage image = GetValue<NMImage>(LeftImageProperty);
				if (image != null && image.Topic == null)
					image.Topic = this;
				if(image==null)
				using (UndoManager.DisableRegistrations(this))
				{
					image = new NMImage();
					LeftImage = image;
				}
				return image;
				
			}
			private set
			{ 
				value.Topic = this;
				SetValue<NMImage>(LeftImageProperty, value); 
			}
		}
		#endregion

		#region RightImageProperty

		private static readonly AttachedProperty RightImageProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(994), PayloadLoader.LookupString(1015), typeof(NMImage));

		/// <summary>
		/// Gets or sets the image associated with this Topic on the right.
		/// </summary>
		public NMImage RightImage
		{
			get
			{

				NMImage image = GetValue<NMImage>(RightImageProperty);
				if (image != null && image.Topic == null)
					image.Topic = this;
				if (image == null)
					using (UndoManager.DisableRegistrations(this))
					{
						image = new NMImage();
						RightImage = image;
					}
				return image;
			}
			private set
			{
				value.Topic = this;
				SetValue<NMImage>(RightImageProperty, value); 
			}
		}
		#endregion

		#region TopImageProperty

		private static readonly AttachedProperty TopImageProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(1019), PayloadLoader.LookupString(514), typeof(NMImage));

		/// <summary>
		/// Gets or sets the image associated with this Topic at the top.
		/// </summary>
		public NMImage TopImage
		{
			get
			{

				NMImage image = GetValue<NMImage>(TopImageProperty);
				if (image != null && image.Topic == null)
					image.Topic = this;
				if (image == null)
					using (UndoManager.DisableRegistrations(this))
					{
						image = new NMImage();
						TopImage = image;
					}
				return image;
			}
			private set
			{
				value.Topic = this;
				SetValue<NMImage>(TopImageProperty, value);
			}
		}
		#endregion

		#region BottomImageProperty

		private static readonly AttachedProperty BottomImageProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(532), PayloadLoader.LookupString(536), typeof(NMImage));

		/// <summary>
		/// Gets or sets the image associated with this Topic on the bottom.
		/// </summary>
		public NMImage BottomImage
		{
			get
			{
				NMImage image = GetValue<NMImage>(BottomImageProperty);
				if (image != null && image.Topic == null)
					image.Topic = this;
				if (image == null)
					using (UndoManager.DisableRegistrations(this))
					{
						image = new NMImage();
						BottomImage = image;
					}
				return image;
			}
			private set
			{
				value.Topic = this;
				SetValue<NMImage>(BottomImageProperty, value);
			}
		}
		#endregion
		#endregion

		#region Notes

		/// <summary>
		/// Notes Property
		/// </summary>
		public static readonly AttachedProperty NotesProperty = AttachedProperty.RegisterProperty("Notes", PayloadLoader.LookupString(6959), typeof(XElement));

		/// <summary>
		/// Gets or sets the Notes for this Topic.
		/// </summary>
		public XElement Notes
		{
			get { return GetValue<XElement>(NotesProperty); }

			set { SetValue(NotesProperty, value); }
		}

		/// <summary>
		/// Determines whether the instance has notes.
		/// </summary>
		public bool HasNotes
		{
			get
			{
				var notes = Notes;
				var nmText = notes == null ? null : Notes.Element("Paragraphs");
				return nmText != null && nmText.IsEmpty == false;
			}
		}

		/// <summary>
		/// Occurs when [notes changed].
		/// </summary>
		public event EventHandler NotesChanged;
		#endregion

		#region Task Data

		private TaskData taskData;

		public TaskData TaskData
		{
			get
			{
				if (taskData == null)
				{
					using (UndoManager.DisableRegistrations(this))
					{
						taskData = PersistedData.GetValue<TaskData>("TaskData");
						if (taskData == null)
						{
							taskData = CreateAttachedBaseObject(typeof(TaskData), "TaskData") as TaskData;
							PersistedData.SetValue("TaskData", taskData);
						}
						else
							taskData.UndoParent = this;
					}
				}

				return taskData;
			}
		}
		#endregion

		#region AutomaticCheckState

		private static readonly AttachedProperty ShowCheckboxProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(8048), PayloadLoader.LookupString(565), typeof(bool));

		private static readonly AttachedProperty RealCheckedStateProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(591), PayloadLoader.LookupString(606), typeof(ThreeState), new AttachedPropertyMetadata(ThreeState.Unchecked, OnRealCheckedStateChanged));

		private static readonly AttachedProperty IsAutomaticCheckProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(8074), PayloadLoader.LookupString(624), typeof(bool), new AttachedPropertyMetadata(true));

		public bool ShowCheckbox 
		{
			get { return GetValue<bool>(ShowCheckboxProperty); }
			set
			{
				if (value == this.ShowCheckbox) return;
				SetOrRemoveValue(ShowCheckboxProperty, value);
				if (!value)//in case this is false remove valule so we don't save it
				    this.RealCheckedState = ThreeState.Unchecked;
				
			}
		}

		public ThreeState RealCheckedState
		{
			get { return GetValue<ThreeState>(RealCheckedStateProperty); }
			set { this.SetOrRemoveValue(RealCheckedStateProperty, value); }
		}

		internal delegate bool CheckValueCallBack(ref ThreeState state);

		internal CheckValueCallBack checkValueCallback = null;
		public ThreeState CheckedState 
		{
			get { return this.RealCheckedState; }
			set
			{
				ThreeState workingValue = value;
				using (var ugroup = UndoManager.BeginGroup())
				{
					if (checkValueCallback != null)
					{

						if (!checkValueCallback(ref workingValue))
						{
							System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(OnCheckValueRefused));
							return;
						}
						this.RealCheckedState = workingValue;

						if (workingValue != value)
							System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(OnCheckValueChanged));
					}
					else if(workingValue != RealCheckedState)
						this.RealCheckedState = workingValue;
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the Topic is checked automatically.
		/// </summary>
		public bool IsAutomaticCheck
		{
			get { return GetValue<bool>(IsAutomaticCheckProperty); }
			set { this.SetOrRemoveValue(IsAutomaticCheckProperty, value); }
		}
		#endregion



		/// <summary>
		/// Gets a named value for the specified AttachedProperty.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="property">The property to get the value for.</param>
		/// <returns>The named value for the property.</returns>
		public T GetPropertyData<T>(AttachedProperty property)
		{
			return GetValue<T>(property);
		}

		/// <summary>
		/// Sets a named value for the specified AttachedProperty.
		/// </summary>
		/// <param name="property">The property to set the value for.</param>
		/// <param name="value">A value.</param>
		public void SetPropertyData(AttachedProperty property, object value)
		{
			SetValue(property, value);
		}

		#region LinksProperty
		/// <summary>
		/// Gets the AttachedProperty which contains the Topic's links.
		/// </summary>
		internal static readonly AttachedProperty LinksProperty = AttachedProperty.RegisterProperty(null, "NMLinks", typeof(NMLink[]));

		private NMLink[] Links_XML
		{
			get { return GetValue<NMLink[]>(LinksProperty); }
			set { SetValue(LinksProperty, value); }
		}

		private NMList<NMLink> links;

		/// <summary>
		/// Gets the NMLinks of the Topic.
		/// </summary>
		public NMList<NMLink> Links
		{
			get
			{
				if (links == null)
				{
					links = new NMList<NMLink>(Links_XML, this);
					links.ItemAdded += item_update;
					links.ItemRemoved += item_update;
				}
				return links;
			}
		}

		/// <summary>
		/// Creates a link to the specified topic.
		/// </summary>
		/// <param name="targetTopic">The target topic.</param>
		/// <param name="displayName">The display name of the Link.</param>
		public void AddTopicLink(Topic targetTopic, string displayName = null)
		{
			if (targetTopic == null)
				throw new ArgumentNullException("targetTopic");

			if (targetTopic.Document != Document)
				throw new ApplicationException("Topics need to be in the same document.");

			Links.Add(new NMLink { Url = @"nm://go?topic=" + targetTopic.Id, Name = displayName });
		}
		#endregion

		private void item_update(object sender, GenericEventArgs<NMLink> e)
		{
			if (LinksChanged!=null)
				LinksChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when the Topics links changed.
		/// </summary>
		public static event EventHandler LinksChanged;

		#region LabelsProperty

		/// <summary>
		/// Gets the AttachedProperty which contains the Topic's Labels.
		/// </summary>
		internal static readonly AttachedProperty LabelsProperty = AttachedProperty.RegisterProperty(null, "Labels", typeof(String[]));

		internal string[] StoredLabels
		{
			get { return GetValue<string[]>(LabelsProperty); }
			set { SetValue(LabelsProperty, value); }
		}

		private NMList<string> labels;

		/// <summary>
		/// Gets the topic's labels.
		/// </summary>
		/// <value>The labels.</value>
		public NMList<string> Labels
		{
			get
			{
				if (labels == null)
					labels = new NMList<string>(StoredLabels, this);
				return labels;
			}
		}
		#endregion

		#region AttachmentsProperty
		/// <summary>
		/// Gets the AttachedProperty which stores the Topic's Attachments.
		/// </summary>
		static readonly AttachedProperty AttachmentsProperty = AttachedProperty.RegisterProperty(null, "Attachments", typeof(Attachment[]));

		/// <summary>
		/// Occurs when the NMAttachments had changed.
		/// </summary>
		public static event EventHandler AttachmentsChanged;

		private Attachment[] Attachments_XML
		{
			get { return GetValue<Attachment[]>(AttachmentsProperty); }
			set { SetValue(AttachmentsProperty, value); }
		}

		private NMList<Attachment> attachments;

		/// <summary>
		/// Gets the Attachments that this Topic has.
		/// </summary>
		public NMList<Attachment> Attachments
		{
			get
			{
				if (attachments == null)
				{
					attachments = new NMList<Attachment>(Attachments_XML, this);
					attachments.ItemAdded += item_updateAtt;
					attachments.ItemRemoved += item_updateAtt;
				}
				return attachments;
			}
		}

		private void item_updateAtt(object sender, GenericEventArgs<Attachment> e)
		{
			if (AttachmentsChanged != null)
				AttachmentsChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Adornment

		private static readonly AttachedProperty AdornmentsProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(680), PayloadLoader.LookupString(696), typeof(Adornment[]));

		/// <summary>
		/// Adornments Changed
		/// </summary>
		public event EventHandler AdornmentsChanged;
		private Adornment[] Adornments_XML
		{
			get { return GetValue<Adornment[]>(AdornmentsProperty); }
			set { SetValue(AdornmentsProperty, value); }
		}
		internal void RaiseAdornmentsChanged()
		{
			AdornmentsChanged.RaiseEvent(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adornments attached to this Topics.
		/// </summary>
		NMList<Adornment> adornments;

		/// <summary>
		/// Gets the Adornments
		/// </summary>
		public NMList<Adornment> Adornments
		{
			get
			{
				if (adornments == null)
				{
					adornments = new NMList<Adornment>(Adornments_XML, this);
					adornments.ItemAdded += ItemAdded;
					adornments.ItemAdding += ItemAdding;
					adornments.ItemRemoved += adornmentList_Removed;
					adornments.ListChanged += adornmentList_ListChanged;
				}
				return adornments;
			}
		}

		private void adornmentList_ListChanged(object sender, EventArgs e)
		{
			this.RaiseAdornmentsChanged();
		}

		private void ItemAdded(object sender, GenericEventArgs<Adornment> e)
		{
			e.Value.Parent = this;
		}
		private void ItemAdding(object sender, NMList<Adornment>.ItemAddingEventArgs e)
		{
			if (e.Value.Parent != null && e.Value.Parent != this)
				throw new ArgumentException(PayloadLoader.LookupString(846));
		}

		private void adornmentList_Removed(object sender, GenericEventArgs<Adornment> e)
		{
			e.Value.Parent = null;
		}

		protected override void OnCommitData()
		{
			base.OnCommitData();

			if (adornments != null)
				Adornments_XML = Adornments.Where(x => x != null && x.IsCollapsed == false).ToArray();

			if (links != null)
				Links_XML = Links.IsEmpty() ? null : Links.ToArray();

			if (attachments != null)
				Attachments_XML = attachments.IsEmpty() ? null : Attachments.ToArray();
		}
		#endregion

		#region Dirty Flag

		public override IEnumerable<string> ResourcesInUse
		{
			get
			{
				List<XElement> nmTextBoxes = new List<XElement>();

				nmTextBoxes.Add(NMText);

				if (HasNotes)
					nmTextBoxes.Add(Notes.Element("Paragraphs"));

				foreach (var nmText in nmTextBoxes)
				{
					if (nmText == null || nmText.IsEmpty) continue;
					foreach (var image in nmText.Descendants("Image"))
						yield return image.Attribute("src").Value;
				}

				NMImage[] images = { LeftImage, RightImage, TopImage, BottomImage };
				foreach (NMImage image in images)
				{
					if (image != null && image.ResourceID != null)
						yield return image.ResourceID;
				}

				foreach (var adornment in Adornments)
					yield return adornment.ResourceId;

				foreach (var attachment in Attachments)
				{
					yield return attachment.ResourceID;
				}
			}
		}
		#endregion



		#region IFilter Members

		/// <summary>
		/// Gets each chunk of text for the element.
		/// </summary>
		/// <param name="options">The filter options to apply on the search.</param>
		/// <returns></returns>
		public override IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
		{
			if (!string.IsNullOrEmpty(PlainText))
				yield return new TextChunk { Text = new StringReader(PlainText), Category = SearchCategory.Topic };

			if (Notes != null && !string.IsNullOrEmpty(Notes.Value))
				yield return new TextChunk { Text = new StringReader(GetTopicText(Notes.Element("Paragraphs"))), Category = SearchCategory.Note };
		}

		/// <summary>
		/// Gets child filters.
		/// </summary>
		/// <param name="options">The filter options to apply on the search.</param>
		/// <returns>The collection of child filters.</returns>
		public override IEnumerable<IFilter> GetChildFilters(FilterOptions options)
		{
			yield break;
		}

		#endregion

		internal Topic CreateCopy()
		{
			Topic ret = new Topic(XElement.Parse(ToXml()));

			if (this.TaskData != null && !this.TaskData.AssignedResources.IsEmpty())
			{
				throw new NotImplementedException(PayloadLoader.LookupString(879));
			}

			return ret;
		}

		/// <summary>
		/// Occurs when the check box visible changed.
		/// </summary>
		public event EventHandler CheckBoxVisibleChanged;

		/// <summary>
		/// Occurs when check box is automatically checked or unchecked.
		/// </summary>
		public event EventHandler CheckBoxStatus;

		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);
			
			if(name == PayloadLoader.LookupString(8048))
				CheckBoxVisibleChanged.RaiseEvent(this, EventArgs.Empty);
			if(name == PayloadLoader.LookupString(8071) || name == PayloadLoader.LookupString(8074))
				CheckBoxStatus.RaiseEvent(this, EventArgs.Empty);

		}

		public void Replace(SearchCategory category, int index, int length, string newValue)
		{
			if (category == SearchCategory.Note)
			{
				XElement beforeReplace = Notes;
				XElement newX = new XElement(this.Notes);
				var nmText = newX.Element("Paragraphs");
				ReplaceTextInNMText(nmText, index, length, newValue);
				UndoManager.Add("Find/Replace in Notes", new System.Action(() =>
				{
					this.IsTextChanging = true;
					this.Notes = beforeReplace;
					this.IsTextChanging=false;
					this.OnFilterTextChanged();
				}));
				IsTextChanging = true;
				Notes = newX;
				IsTextChanging = false;
			}
			else
			{
				XElement beforeReplace = NMText;
				XElement nodes = new XElement(beforeReplace);
				ReplaceTextInNMText(nodes, index, length, newValue);
				UndoManager.Add("Find/Replace in Topic Text", new System.Action(() =>
				{
					this.IsTextChanging = true; this.NMText = beforeReplace;
					this.IsTextChanging = false;
					this.OnFilterTextChanged();
				}));
				IsTextChanging = true;
				NMText = nodes;
				IsTextChanging = false;
			}
			this.OnFilterTextChanged();
		}

		private static void ReplaceTextInNMText(XElement topicText, int index, int length, string newValue)
		{
			int total = 0;
			int toSkip = 0;
			foreach (var t in topicText.Elements())
			{
				// Positions count as in GetTopicText: each <p> or <ol> is a line break.
				var tval = t.Name.LocalName.IsEqualToAny("p", "ol") ? Environment.NewLine : t.Value;
				if (index >= total && index < total + tval.Length)
				{// need to take chunk out of this and continue
					toSkip = Math.Max(0, length - (tval.Length - (index - total)));
					var first = tval.Substring(0, index - total);
					var last = tval.Substring(index - total + length - toSkip);
					// Text is replaced in the text nodes, so line ends and images inside a paragraph stay.
					if (t.Value == tval)
						ReplaceInTextNodes(t, index - total, length - toSkip, newValue);
					else
						t.Value = first + newValue + last;
				}
				else
				{ // might have to replace a whole block 
					if (toSkip != 0)
					{
						ReplaceInTextNodes(t, 0, toSkip, string.Empty);
						toSkip = Math.Max(0, toSkip - tval.Length);
					}
				}
				if (total > index + length)
					break;
				total += tval.Length;
			}
		}

		private static void ReplaceInTextNodes(XElement element, int start, int count, string newValue)
		{
			int position = 0;
			foreach (var node in element.DescendantNodes().OfType<XText>().ToList())
			{
				string value = node.Value;
				int from = start - position, to = from + count;
				position += value.Length;
				bool holdsStart = from >= 0 && from < value.Length;
				if (!holdsStart && (to <= 0 || from >= value.Length))
					continue;
				int cutFrom = Math.Max(from, 0), cutTo = Math.Min(Math.Max(to, cutFrom), value.Length);
				node.Value = value.Substring(0, cutFrom) + (holdsStart ? newValue : string.Empty) + value.Substring(cutTo);
			}
		}

		bool isTextChanging = false;
		public bool IsTextChanging
		{
			get { return isTextChanging; }
			private set { isTextChanging = value; }
		}
		public void Redo()
		{
			IsTextChanging = true;
			UndoManager.Redo();
			IsTextChanging = false;
		}

		public void Undo()
		{
			IsTextChanging = true;
			UndoManager.Undo();
			IsTextChanging = false;
		}

		private void OnCheckValueChanged()
		{
			OnPropertyChanged(PayloadLoader.LookupString(8071));
		}

		private void OnCheckValueRefused()
		{
			OnPropertyChanged(PayloadLoader.LookupString(8071));
		}

		private static void OnNMTextChanged(object sender, AttachedPropertyChangedEventArgs e)
		{
			Topic topic = sender as Topic;
			topic.OnFilterTextChanged();
		}

		private static void OnRealCheckedStateChanged(object sender, AttachedPropertyChangedEventArgs e)
		{
			((Topic)sender).OnPropertyChanged(PayloadLoader.LookupString(8071));
		}
	}
}
