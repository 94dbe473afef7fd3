using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Logging;
using System.Xml.Linq;

namespace MineTro.Gui.Controls
{
	/// <summary>
	/// Rich text box showing and editing a text property of a topic.
	/// </summary>
	public class NMRichTextBox : RichTextBox
	{
		TopicNode m_topicNode;
		bool m_isDirty;
		bool m_pendingTextOnDocumentChanged;
		bool m_disableRichtextCommands;
		bool m_needsReload;
		bool m_disableSaving;

		AttachedProperty m_property;
		FrameworkElement m_container;
		bool m_isFixedLineHeight;
		IAutomaticColorResolver m_automaticColorResolver;

		bool m_isLoadingDocument;

		bool m_isPastingContent;

		public NMRichTextBox()
		{
			if( s_defaultTextColorGetter == null )
			{
				s_defaultTextColorGetter = ( ) => System.Windows.Media.Brushes.Black;
			}

			this.AutomaticColorResolver = new GenericAutomaticColorResolver( s_defaultTextColorGetter );
		}

		/// <summary>
		/// Toggled whenever the foreground has to be re-evaluated.
		/// </summary>
		public static readonly DependencyProperty ForegroundChangedToggleProperty
				= DependencyProperty.Register( ResourceStrings.GetDecodedString( 18916 ), typeof( bool ), typeof( NMRichTextBox ),
				new UIPropertyMetadata( false ) );

		/// <summary>
		/// Indicates RichText commands are disabled (paste ops etc)
		/// </summary>
		public bool DisableRichtextCommands
		{
			get { return this.m_disableRichtextCommands; }
			set { this.m_disableRichtextCommands = value; }
		}

		/// <summary>
		/// Indicates the document has to be reloaded from the topic after saving
		/// </summary>
		internal bool NeedsReload
		{
			get { return this.m_needsReload; }
			set { this.m_needsReload = value; }
		}

		/// <summary>
		/// Indicates the document must not be saved into the topic
		/// </summary>
		public bool DisableSaving
		{
			get { return this.m_disableSaving; }
			set { this.m_disableSaving = value; }
		}

		/// <summary>
		/// Topic property that this instance shows content of
		/// </summary>
		public AttachedProperty DataProperty
		{
			get { return this.m_property; }
			set
			{
				this.m_property = value;
			}
		}

		/// <summary>
		/// Element hosting this instance.
		/// </summary>
		internal FrameworkElement ContainerElement
		{
			get { return this.m_container; }
			private set { this.m_container = value; }
		}

		/// <summary>
		/// Indicates the text is shown with a fixed line height (outline layout).
		/// </summary>
		public bool IsFixedLineHeight
		{
			get { return this.m_isFixedLineHeight; }
			set { this.m_isFixedLineHeight = value; }
		}

		/// <summary>
		/// Gets the Topic of the TopicNode
		/// </summary>
		public Topic Topic
		{
			get
			{
				if( this.TopicNode != null )
				{
					return this.TopicNode.Topic;
				}

				return null;
			}
		}

		/// <summary>
		/// Treenode containing topic that this is displaying
		/// </summary>
		public TopicNode TopicNode
		{
			get
			{
				return this.m_topicNode;
			}
			set
			{
				var old = this.m_topicNode;
				if( object.ReferenceEquals( value, old ) )
				{
					return;
				}

				if( old != null )
				{
					// clean old
					this.UnregisterFromDataplane();
				}

				this.m_topicNode = value;
				if( this.m_topicNode != null )
				{
					this.RegisterToDataplane();
				}
			}
		}

		/// <summary>
		/// Color resolver used to determine if a text resides inside or outside the shape
		/// </summary>
		public IAutomaticColorResolver AutomaticColorResolver
		{
			get
			{
				return m_automaticColorResolver;
			}
			set
			{
				m_automaticColorResolver = value;
			}
		}

		void RegisterToDataplane()
		{
			this.DisableSaving = false;
			this.m_pendingTextOnDocumentChanged = false;
			if( this.DataProperty != Topic.NotesProperty )
			{
				this.TopicNode.Topic.PropertyChanged += TopicProperyChanged;
			}

			DataObject.AddPastingHandler( this, this.OnPaste );

			if( this.DataProperty == Topic.NMTextProperty || this.IsVisible )
			{
				this.TopicNode.Map.ThemeChanged += TopicThemeChanged;
				this.ReloadDocument();
				return;
			}
			m_isDirty = true;
		}

		/// <summary>
		/// Reload the document from the associated property on the topic.
		/// </summary>
		public void ReloadDocument()
		{
			this.LoadContent( this.TopicNode.Topic.GetPropertyData<XElement>( this.DataProperty ) );
		}

		void UnregisterFromDataplane()
		{
			this.TopicNode.PreviewIsSelectedChanged -= this.OnNodePreviewIsSelectedChanged;

			if( this.DataProperty != Topic.NotesProperty )
			{
				this.TopicNode.Topic.PropertyChanged -= TopicProperyChanged;
			}

			DataObject.RemovePastingHandler( this, this.OnPaste );

			if( this.TopicNode.Map != null )
			{
				this.TopicNode.Map.ThemeChanged -= TopicThemeChanged;
			}
		}

		/// <summary>
		/// Virtual method that is invoked once the template has been applied to this instance.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			this.IsDocumentEnabled = true;
			this.Document.IsEnabled = true;

			if( !this.IsFixedLineHeight && this.DataContext is TopicNode )
			{
				this.ContainerElement = this.GetVisualParent() as FrameworkElement;
				this.DataProperty = Topic.NMTextProperty;
				this.TopicNode = this.DataContext as TopicNode;
				this.Loaded += OnLoaded;
				return;
			}

			this.IsVisibleChanged += OnVisibility;

			var treeNode = OutlineView.TargetNodeFromUI( this.GetVisualParent() as UIElement );
			if( treeNode == null )
			{
				this.ContainerElement = null;
				this.TopicNode = null;
				return;
			}

			// It means this instance is placed in outline layout panel
			this.ContainerElement = this.GetVisualParent() as FrameworkElement;
			this.IsFixedLineHeight = true;

			this.IsEnabledChanged += OnEnabledChanged;
			this.DataProperty = Topic.NMTextProperty;
			this.TopicNode = treeNode;
		}

		/// <summary>
		/// Prepares a reusable control for entering recycling.
		/// </summary>
		public void CleanUpForRecycling()
		{
			this.IsEnabledChanged -= this.OnEnabledChanged;
			this.LostFocus -= this.OnLostFocus;
			this.TopicNode = null;
			this.CommandBindings.Clear();
			this.m_pendingTextOnDocumentChanged = false;
		}

		/// <summary>
		/// Recycles this instance to represent the <paramref name="node"/>
		/// </summary>
		/// <param name="node">The node that this instance should represent</param>
		public void Recycle( TopicNode node )
		{
			if( this.ContainerElement == null )
			{
				this.ApplyTemplate();
			}

			// Update the target node, this will register and 
			// load the content.
			this.TopicNode = node;

			this.Width = this.Height = Double.NaN;

			this.ContainerElement.Width = this.TopicNode.View.TopicShapeLayout.TextWidth;

			this.ContainerElement.Height = this.TopicNode.View.TopicShapeLayout.PreferTextHeight;

			// Update the styling on the text style
			// to follow the one of the node.
			this.TopicNode.View.TopicNodeStyle.TextStyle.InvalidateFont();

			this.Loaded += this.OnLoaded;
		}

		/// <summary>
		/// Called when the <see cref="RichTextBox"/> loaded event fires.
		/// </summary>
		void OnLoaded( object src, RoutedEventArgs args )
		{
			this.Loaded -= this.OnLoaded;

			var currentNode = this.TopicNode;
			if( ( currentNode == null ) || ( this.TopicNode.IsBoundary ) )
			{
				return;
			}

			bool enabled = this.IsEnabled;
			if( enabled )
			{
				this.SelectAll();
				this.Focus();
			}

			this.TopicNode.PreviewIsSelectedChanged += this.OnNodePreviewIsSelectedChanged;
			this.LostFocus += this.OnLostFocus;
			this.IsEnabledChanged += this.OnEnabledChanged;

			// register command bindings
			RichTextCommandBindings.AddCommandBindings(
					this, new DirectValueProvider<IEnumerable<NMRichTextBox>>( new[] { this } ) );

			var documentEndRect = this.Document.ContentEnd.GetCharacterRect( LogicalDirection.Forward );
			this.ContainerElement.Height = documentEndRect.Bottom;

			this.Height = documentEndRect.Bottom;

			// Size the container
			double containerWidth = 0;
			foreach( FrameworkElement child in ( this.ContainerElement as Panel ).Children )
			{
				containerWidth += child.ActualWidth;
			}

			this.ContainerElement.Width = containerWidth;
		}

		public void InvalidateForeground()
		{
			var topicNode = this.TopicNode;
			if( topicNode == null || topicNode.Topic == null )
				return;

			var xml = topicNode.Topic.GetPropertyData<XElement>( this.DataProperty );
			if( xml == null )
				return;

			foreach( XNode node in xml.Nodes() )
			{
				var element = node as XElement;
				if( element == null )
					continue;

				var mapattribute = element.Attribute( ResourceStrings.GetDecodedString( 30901 ) );
				if( mapattribute == null )
					continue;

				if( mapattribute.Value.Equals( ResourceStrings.GetDecodedString( 25789 ), StringComparison.OrdinalIgnoreCase ) )
				{
					LoadContent( xml );
					break;
				}
			}

			this.ForegroundChangedToggle = !this.ForegroundChangedToggle;
		}

		public bool ForegroundChangedToggle
		{
			get { return (bool)GetValue( ForegroundChangedToggleProperty ); }
			set { SetValue( ForegroundChangedToggleProperty, value ); }
		}

		void OnNodePreviewIsSelectedChanged( object sender, EventArgs e )
		{
			if( TopicNode != null && sender == TopicNode )
			{
				if( TopicNode.IsSelected )
				{
					this.SelectAll();
				}
			}
		}

		void OnLostFocus( object sender, RoutedEventArgs e )
		{
			this.IsEnabled = this.IsFocused;
		}

		private bool IsLoadingDocument
		{
			get { return m_isLoadingDocument; }
			set { m_isLoadingDocument = value; }
		}

		void LoadContent( XElement element )
		{
			this.IsLoadingDocument = true;
			try
			{
				NMRichTextConverter converter = new NMRichTextConverter( this.TopicNode, this.IsFixedLineHeight );

				if( this.DataProperty == Topic.NotesProperty )
				{
					converter.ParagraphMargin = new Thickness( Double.NaN );
				}

				this.UndoLimit = 0;
				this.Document.Blocks.Clear();
				this.Document.Blocks.AddRange( converter.FromXml( element ) );
				foreach( var block in this.Document.Blocks )
				{
					block.Margin = new Thickness( 0 );
				}
				this.UndoLimit = -1;

				var contentEnd = this.Document.ContentEnd;
				if( this.DataProperty == Topic.NMTextProperty )
				{
					// take a position from content start, much safer
					contentEnd = this.TopicNode.View.CaretOffset != -1
							? this.Document.ContentStart.GetPositionAtOffset( this.TopicNode.View.CaretOffset )
							: this.Document.ContentEnd;
				}

				this.CaretPosition = contentEnd == null ? this.Document.ContentEnd : contentEnd;

				this.ScrollToCaretPosition();
				this.NeedsReload = m_isDirty = false;

				if( !this.IsEnabled && this.TopicNode != null && TopicNode.IsSelected &&
					this.DataProperty == Topic.NMTextProperty )
				{
					this.SelectAll();
				}
			}
			finally
			{
				this.IsLoadingDocument = false;
			}
		}

		void OnVisibility( object sender, DependencyPropertyChangedEventArgs e )
		{
			if( this.IsVisible && m_isDirty && this.TopicNode != null )
			{
				LoadContent( this.TopicNode.Topic.GetPropertyData<XElement>( this.DataProperty ) );
			}
		}

		void TopicThemeChanged( object sender, EventArgs e )
		{
			this.ReloadDocument();
		}

		void TopicProperyChanged( object sender, PropertyChangedEventArgs e )
		{
			if( !this.IsVisible )
			{
				this.m_isDirty = true;
				return;
			}

			bool nameChanged = e.PropertyName == this.DataProperty.Name;
			if( nameChanged )
			{
				// while editing, only reload when a reload was requested
				if( !this.IsEnabled || this.NeedsReload )
				{
					this.LoadContent( this.TopicNode.Topic.GetPropertyData<XElement>( this.DataProperty ) );
				}
				return;
			}
		}

		void OnEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			bool isEnabled = this.IsEnabled;
			if( isEnabled )
			{
				this.IsDocumentEnabled = true;
				this.Document.IsEnabled = true;
				this.SelectAll();
				this.Focus();
			}
		}

		/// <summary>
		/// Called when a key is pressed, before any other processing.
		/// </summary>
		/// <param name="e">The e.</param>
		protected override void OnPreviewKeyDown( KeyEventArgs e )
		{
			bool isEnabled = this.IsEnabled;
			if( isEnabled )
			{
				var topic = this.TopicNode.Topic;
				if( topic != null && this.DataProperty == Topic.NMTextProperty && e.Key == Key.Return )
				{
					switch( Keyboard.Modifiers )
					{
						case ModifierKeys.None:
							e.Handled = true;
							this.IsEnabled = false;
							m_pendingTextOnDocumentChanged = true;
							Dispatcher.BeginInvoke( ( Action )SaveContentWithoutUndo,
												DispatcherPriority.Background );
							return;
						case ModifierKeys.Control:
							EditingCommands.EnterParagraphBreak.Execute( null, this );
							e.Handled = true;
							return;
					}
				}
			}
			base.OnPreviewKeyDown( e );

			switch( e.Key )
			{
				case Key.Down:
				case Key.Up:
				case Key.Left:
				case Key.Right:
				case Key.End:
				case Key.Home:
					{
						this.ScrollToCaretPosition();
					}
					return;
			}
		}

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
		/// </summary>
		/// <returns>
		/// The size that this element determines it needs during layout, based on its calculations of child element sizes.
		/// </returns>
		/// <param name="constraint">An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.</param>
		protected override Size MeasureOverride( Size constraint )
		{
			if( this.IgnoreMeasures )
			{
				return base.MeasureOverride( constraint );
			}

			if( this.IsAutoSize && ( !this.IsInternalSizingCall || !this.IsLoaded ) )
			{
				var desired = base.ArrangeOverride( base.MeasureOverride( constraint ) );
				// arrange our text
				double lineWidth = this.GetMaxLineWidth();
				if( !double.IsNaN( lineWidth ) )
				{
					lineWidth = Math.Min( this.ContainerElement.MaxWidth, lineWidth );
					lineWidth -= this.LeftToContainer + this.RightToContainter;
					desired.Width = lineWidth;
				}

				return base.MeasureOverride( desired );
			}
			return base.MeasureOverride( constraint );
		}

		/// <summary>
		/// Arranges the content of the element.
		/// </summary>
		/// <param name="arrangeBounds">The final size that the element should use to arrange itself and its children.</param>
		protected override Size ArrangeOverride( Size arrangeBounds )
		{
			if( !this.IgnoreMeasures )
			{
				this.IsInternalSizingCall = false;
			}

			return base.ArrangeOverride( arrangeBounds );
		}


		/// <summary>
		/// Raises the <see cref="E:System.Windows.Controls.TextBoxBase.TextChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Controls.TextChangedEventArgs"/> that contains the event data.</param>
		protected override void OnTextChanged( TextChangedEventArgs e )
		{
			base.OnTextChanged( e );

			if( this.IsLoaded == false || this.TopicNode == null )
			{
				return; // first load
			}

			if( !this.IsLoadingDocument )
			{
				NMRichTextConverter converter;
				if( IsEnabled && !NeedsReload && !DisableSaving )
				{
					if( IsPastingContent )
					{
						NeedsReload = true;
						converter = new NMRichTextConverter( this.TopicNode, this.IsFixedLineHeight );
						converter.ImportAttributes( this.Document );
					}
					ReplaceWithPastedText();
					if( NeedsReload )
					{
						IsPastingContent = false;
						return;
					}
				}
			}

			this.Height = double.NaN;

			if( !this.IsAutoSize )
			{
				// make sure container follow our height
				if( this.ContainerElement != null )
				{
					var rect = this.Document.ContentEnd.GetCharacterRect(
							System.Windows.Documents.LogicalDirection.Forward );

					this.ContainerElement.Height = rect.Bottom;
				}
				return;
			}

			this.IgnoreMeasures = true;
			this.IsInternalSizingCall = true;

			// see where we changed and what we should do about it
			bool reArrange = this.CaretPosition.Paragraph == null || this.IsPastingContent
					|| !this.Selection.IsEmpty || e.Changes.Count == 0;

			if( !reArrange )
			{
				foreach( TextChange tc in e.Changes )
				{
					if( tc.RemovedLength > 0 )
					{
						reArrange = true;
						break;
					}

					// check added segments if there is a newline
					if( tc.AddedLength > 0 )
					{
						for( int i = 0; i < tc.AddedLength; ++i )
						{
							var position = this.Document.ContentStart.GetPositionAtOffset( tc.Offset + i );
							var text = position.GetAdjacentElement( LogicalDirection.Backward );
							if( ( text is LineBreak ) || ( text is Paragraph ) )
							{
								reArrange = true;
								break;
							}
						}
					}
				}
			}
			reArrange = true;
			this.IsPastingContent = false;

			if( reArrange )
			{
				this.ContainerElement.Width = this.ContainerElement.ActualWidth;
				this.ContainerElement.Height = this.ContainerElement.ActualHeight;

				// do the stretching
				this.ContainerElement.Width = this.GetMaxLineWidth();

				this.UpdateLayout();
			}
			else
			{
				if( double.IsNaN( this.ContainerElement.Width ) )
				{
					this.ContainerElement.Width = this.ContainerElement.ActualWidth;
				}

				double containerWidth = this.GetLineWidth(
						this.GetPreviousLineBreak( this.CaretPosition ), this.GetNextLineBreak( this.CaretPosition ) );

				// check if it's wider than the one we set earlier
				if( containerWidth > this.ContainerElement.ActualWidth )
				{
					this.ContainerElement.Width = containerWidth;
					this.UpdateLayout();
				}
			}

			// arrange our height so our container grows too
			double desiredHeight = this.Document.ContentEnd.GetCharacterRect(
					System.Windows.Documents.LogicalDirection.Forward ).Bottom;
			if( !double.IsInfinity( desiredHeight ) )
			{
				this.ContainerElement.Height = this.Height = desiredHeight;
			}

			// back to normal
			this.IgnoreMeasures = false;

			if( this.IsEnabled )
			{
				this.ScrollToCaretPosition();
			}
		}

		/// <summary>
		/// Indicates that the text in the document is being saved into the topic
		/// </summary>
		public bool IsInSavingDocument
		{
			[SuppressMessage( "Microsoft.Performance", "CA1811" )]
			get { return m_isInSavingDocument; }
			private set { m_isInSavingDocument = value; }
		}

		internal void SaveToTopic( )
		{
			this.m_pendingTextOnDocumentChanged = false;
			if( this.DisableSaving || this.TopicNode == null )
			{
				return;
			}

			this.IsInSavingDocument = true;
			try
			{
				this.TopicNode.Topic.PropertyChanged -= TopicProperyChanged;
				using( UndoManagerGroup group = UndoManager.BeginGroup( this.TopicNode.UndoManager, this.DataProperty.Name ) )
				{
					if( this.DataProperty == Topic.NMTextProperty )
						this.TopicNode.View.CaretOffset = this.Document.ContentStart.GetOffsetToPosition( this.CaretPosition );

					var converter = new NMRichTextConverter( this.TopicNode, this.IsFixedLineHeight );
					XElement element = converter.ToXml( this.Document, this.DataProperty.XmlElementName );

					if( this.DataProperty == Topic.NMTextProperty )
						this.TopicNode.Topic.NMText = element;
					else if( this.DataProperty == Topic.NotesProperty )
						this.TopicNode.Topic.Notes = element;
					else
						Logger.Shared.Log( LogSeverity.Debug,
								new object[] { ResourceStrings.GetDecodedString( 18888 ), this.DataProperty } );

					this.TopicNode.Topic.PropertyChanged += TopicProperyChanged;
				}

				this.UndoLimit = 0;
				this.UndoLimit = -1;
			}
			finally
			{
				this.IsInSavingDocument = false;
			}

			if( this.NeedsReload )
				LoadContent( this.TopicNode.Topic.GetPropertyData<XElement>( this.DataProperty ) );
		}

		#region Easier paste

		/// <summary>
		/// Schedules saving the document into the topic
		/// </summary>
		void ReplaceWithPastedText()
		{
			if( m_pendingTextOnDocumentChanged )
				return;

			m_pendingTextOnDocumentChanged = true;

			Dispatcher.BeginInvoke( ( Action )SaveToTopic, DispatcherPriority.ContextIdle );
		}

		/// <summary>
		/// Saves the document into the topic without registering undo
		/// </summary>
		void SaveContentWithoutUndo()
		{
			using( UndoManager.DisableRegistrations( this.TopicNode ) )
			{
				this.SaveToTopic();
			}
		}

		void OnPaste( object sender, DataObjectPastingEventArgs e )
		{
			IsPastingContent = true;
		}

		/// <summary>
		/// Scrolls the caret into view.
		/// </summary>
		void ScrollToCaretPosition()
		{
			if( IsEnabled == false )
			{
				return;
			}

			if( !this.IsLoaded )
			{
				return;
			}

			// bring caret line into view, if needed
			var rect = CaretPosition.GetCharacterRect( LogicalDirection.Forward );
			if( rect.IsEmpty )
			{
				return;
			}

			rect.X -= 25;
			rect.Width += 50;
			rect.Y -= rect.Height;
			rect.Height *= 3;
			this.BringIntoView( rect );
		}

		#endregion

		#region Automatic stretching

		/// <summary>
		/// Gets or sets whether we should automatically take width of the text into account or not
		/// </summary>
		public bool IsAutoSize
		{
			get { return (bool)GetValue( IsAutoSizeProperty ); }
			set { SetValue( IsAutoSizeProperty, value ); }
		}

		/// <summary>
		/// Identifies the <see cref="IsAutoSize"/> dependency property
		/// </summary>
		public static readonly DependencyProperty IsAutoSizeProperty = DependencyProperty.Register( ResourceStrings.GetDecodedString( 16865 ), typeof( bool ), typeof( NMRichTextBox ),
			new UIPropertyMetadata( new PropertyChangedCallback( IsAutoSizeChanged ) ) );

		/// <summary>
		/// Activated on property changed
		/// </summary>
		/// <param name="dobj">The dobj</param>
		/// <param name="e">The e</param>
		private static void IsAutoSizeChanged( DependencyObject dobj, DependencyPropertyChangedEventArgs e )
		{
			NMRichTextBox textbox = dobj as NMRichTextBox;
			if( textbox != null )
			{
				// trigger height measure by reseting height to NaN
				textbox.Height = double.NaN;
			}
		}

		/// <summary>
		/// Indicates pasted content is being inserted
		/// </summary>
		private bool IsPastingContent
		{
			get { return m_isPastingContent; }
			set { m_isPastingContent = value; }
		}

		/// <summary>
		/// Indicates we're performing an internal sizing operation
		/// </summary>
		private bool IsInternalSizingCall
		{
			get { return m_isInternalSizingCall; }
			set { m_isInternalSizingCall = value; }
		}

		/// <summary>
		/// Indicates measures are passed on without automatic sizing
		/// </summary>
		private bool IgnoreMeasures
		{
			get { return m_ignoreMeasures; }
			set { m_ignoreMeasures = value; }
		}

		/// <summary>
		/// Backing field of <see cref="IgnoreMeasures"/>
		/// </summary>
		bool m_ignoreMeasures;

		/// <summary>
		/// Backing field of <see cref="IsInternalSizingCall"/>
		/// </summary>
		bool m_isInternalSizingCall;

		/// <summary>
		/// Backing field of <see cref="IsInSavingDocument"/>
		/// </summary>
		private bool m_isInSavingDocument;

		/// <summary>
		/// Returns the distance from view left to our container left
		/// </summary>
		public double LeftToContainer
		{
			get
			{
				if( !this.ContainerElement.IsLoaded )
				{
					return 0;
				}

				var p = this.TranslatePoint( new Point( 0.0, 0.0 ), this.ContainerElement );
				return p.X;
			}
		}

		/// <summary>
		/// Returns distance from view right to our container right.
		/// Always returns zero.
		/// </summary>
		public double RightToContainter
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns width from firstTextPosition to the last position including all internal lineBreaks
		/// doesn't take into account the height
		/// </summary>
		/// <param name="firstTextPosition">first textposition</param>
		/// <param name="lastTextPosition">the last position calculated</param>
		double GetCharacterRectWidthStartToEnd( TextPointer firstTextPosition, TextPointer lastTextPosition )
		{
			TextPointer navigator = firstTextPosition;
			double? minX = null;
			double? maxX = null;
			while( true )
			{
				Rect characterRect = navigator.GetCharacterRect( LogicalDirection.Forward );

				// Update our X
				if( !minX.HasValue )
				{
					minX = characterRect.X;
				}
				else
				{
					minX = Math.Min( minX.Value, characterRect.X );
				}

				// Update our Right since we use it to measure the line width
				if( !maxX.HasValue )
				{
					maxX = characterRect.Right;
				}
				else
				{
					maxX = Math.Max( maxX.Value, characterRect.Right );
				}

				// break after calculations to include the final navigator position in the calculations
				if( navigator.CompareTo( lastTextPosition ) == 0 )
				{
					break;
				}

				navigator = navigator.GetPositionAtOffset( 1 );
			}

			if( maxX == null )
			{
				return 0;
			}

			// Total width.
			return maxX.Value - minX.Value;
		}

		/// <summary>
		/// Returns the total length of a line when stretching from firstTextPosition to lastTextPosition
		/// </summary>
		/// <param name="firstTextPosition">the first text position starting the calculation</param>
		/// <param name="lastTextPosition">the last text position for the calculation</param>
		double GetLineWidth( TextPointer firstTextPosition, TextPointer lastTextPosition )
		{
			var offsets = new List<double>();
			var measuredElements = new List<int>();

			TextPointer navigationPosition = firstTextPosition.GetLineStartPosition( 0 );
			double lineStart = this.GetFirstLineStart( navigationPosition );

			while( navigationPosition != null && navigationPosition.CompareTo( lastTextPosition ) < 0 )
			{
				TextPointer previousPosition = navigationPosition;
				int linesMoved;
				navigationPosition = navigationPosition.GetLineStartPosition( 1, out linesMoved );
				if( linesMoved == 0 || previousPosition.CompareTo( navigationPosition ) == 0 )
				{
					navigationPosition.GetCharacterRect( LogicalDirection.Backward );
					break;
				}

				if( navigationPosition != null )
				{
					switch( navigationPosition.GetPointerContext( LogicalDirection.Backward ) )
					{
						case TextPointerContext.Text:
							var rect = navigationPosition.GetCharacterRect( LogicalDirection.Backward );
							offsets.Add( Math.Abs( rect.X - lineStart ) );
							break;

						case TextPointerContext.EmbeddedElement:
							var uiElement = navigationPosition.GetAdjacentElement( LogicalDirection.Backward ) as FrameworkElement;
							if( uiElement != null )
							{
								Point uiElementLocation = uiElement.TranslatePoint( new Point( uiElement.ActualWidth, 0 ), this );
								offsets.Add( uiElementLocation.X );
								measuredElements.Add( uiElement.GetHashCode() );
							}
							break;
					}
				}
			}

			Rect endRect = lastTextPosition.GetCharacterRect( LogicalDirection.Backward );
			if( offsets.IsEmpty() )
			{
				var uiElements = this.EnumerateUIElementsForRange( firstTextPosition, lastTextPosition );
				if( !uiElements.IsEmpty() )
				{
					var lastElement = uiElements.Last() as FrameworkElement;
					Point lastElementLocation = lastElement.TranslatePoint( new Point( lastElement.ActualWidth, 0 ), this );
					if( lastElementLocation.X > endRect.X )
					{
						endRect = new Rect( lastElementLocation, new Size( lastElement.ActualWidth, lastElement.ActualHeight ) );
						measuredElements.Add( lastElement.GetHashCode() );
					}
				}
			}

			double width = 1 + this.LeftToContainer + this.RightToContainter;
			if( !double.IsNaN( this.Document.PagePadding.Left ) )
			{
				width += this.Document.PagePadding.Left + this.Document.PagePadding.Right;
			}

			foreach( double offset in offsets )
			{
				width += offset;
			}

			if( !endRect.IsEmpty && !lastTextPosition.IsAtLineStartPosition )
			{
				if( offsets.Count > 0 )
				{
					width += Math.Abs( this.GetFirstLineStart( lastTextPosition ) - endRect.X );
				}
				else
				{
					this.GetFirstLineStart( lastTextPosition );
					width += this.GetCharacterRectWidthStartToEnd( firstTextPosition, lastTextPosition );
				}
			}

			foreach( UIElement element in this.EnumerateUIElementsForRange( firstTextPosition, lastTextPosition ) )
			{
				var frameworkElement = element as FrameworkElement;
				if( frameworkElement != null && !frameworkElement.IsLoaded
						&& !measuredElements.Contains( frameworkElement.GetHashCode() ) )
				{
					width += frameworkElement.ActualWidth - element.DesiredSize.Width;
				}
			}

			return width;
		}

		/// <summary>
		/// Returns the line width.
		/// </summary>
		public double GetMaxLineWidth( )
		{
			double width = 1 + this.LeftToContainer + this.RightToContainter;

			if( !double.IsNaN( this.Document.PagePadding.Left ) )
			{
				width += this.Document.PagePadding.Left * 2;
			}

			var p = this.Document.ContentStart;
			while( p != null && p.CompareTo( this.Document.ContentEnd ) < 0 )
			{
				if( p.GetPointerContext( LogicalDirection.Forward ) == TextPointerContext.ElementStart )
				{
					var forwardDependencyObject = p.GetAdjacentElement( LogicalDirection.Forward );
					var backwardDependencyObject = p.GetAdjacentElement( LogicalDirection.Backward );

					// calculate linebreaks
					if( ( backwardDependencyObject is LineBreak ) )
					{
						var firstTextPosition = p;
						p = this.GetNextLineBreak( p );
						if( firstTextPosition.CompareTo( p ) == 0 )
						{
							p = p.GetNextContextPosition( LogicalDirection.Forward );
							continue;
						}

						width = Math.Max( this.GetLineWidth( firstTextPosition, p ), width );
						continue;
					}
					else if( forwardDependencyObject is Paragraph )
					{
						p = p.GetNextContextPosition( LogicalDirection.Forward );
						var firstTextPosition = p;
						p = this.GetNextLineBreak( p );
						width = Math.Max( this.GetLineWidth( firstTextPosition, p ), width );
						continue;
					}
					else if( forwardDependencyObject is BlockUIContainer )
					{
						// this one is special, it is not measured by
						// TextBox MeasureOverride, so we need to do
						// it manually
						var uiElement = ( forwardDependencyObject as BlockUIContainer ).Child;
						if( uiElement != null )
						{
							// perform operations needed correct measuring
							if( !uiElement.IsArrangeValid )
							{
								uiElement.UpdateLayout();
							}

							width = Math.Max(
								width,
								uiElement.RenderSize.Width + ( this.GetFirstLineStart( p ) * 2 ) );
						}
					}
				}

				p = p.GetNextContextPosition( LogicalDirection.Forward );
			}
			return width;
		}

		double GetFirstLineStart( TextPointer startPosition )
		{
			double start = 0;
			while( true )
			{
				if( startPosition == null )
				{
					break;
				}

				var firstLineStart = startPosition.GetLineStartPosition( 0 );
				while( true )
				{
					if( firstLineStart == null )
					{
						break;
					}

					var rect = firstLineStart.GetCharacterRect( LogicalDirection.Forward );
					if( rect.X > startPosition.GetCharacterRect( LogicalDirection.Forward ).X )
					{
						var rectEarlier = firstLineStart.GetCharacterRect( LogicalDirection.Forward );
						start = rectEarlier.Right;
					}
					else
					{
						var rectEarlier = firstLineStart.GetCharacterRect( LogicalDirection.Forward );
						start = rectEarlier.Left;
					}
					break;
				}
				break;
			}
			return start;
		}

		TextPointer GetNextLineBreak( TextPointer position )
		{
			var navigationPosition = position;
			while( navigationPosition != null && navigationPosition.CompareTo( position.Paragraph.ElementEnd ) < 0 )
			{
				var el = navigationPosition.GetAdjacentElement( LogicalDirection.Forward ) as LineBreak;
				if( el != null )
				{
					break;
				}

				navigationPosition = navigationPosition.GetNextContextPosition( LogicalDirection.Forward );
			}
			return navigationPosition;
		}

		TextPointer GetPreviousLineBreak( TextPointer position )
		{
			var navigationPosition = position;
			while( navigationPosition != null && navigationPosition.CompareTo( position.Paragraph.ElementStart ) > 0 )
			{
				var el = navigationPosition.GetAdjacentElement( LogicalDirection.Backward ) as LineBreak;
				if( el != null )
				{
					break;
				}

				navigationPosition = navigationPosition.GetNextContextPosition( LogicalDirection.Backward );
			}
			return navigationPosition;
		}

		IEnumerable<UIElement> EnumerateUIElementsForRange( TextPointer firstTextPosition, TextPointer lastTextPosition )
		{
			UIElement uiElement = null;
			var navigationPosition = firstTextPosition;
			while( navigationPosition.CompareTo( lastTextPosition ) < 0 )
			{
				if( navigationPosition.GetPointerContext( LogicalDirection.Forward ) == TextPointerContext.ElementStart )
				{
					// Check if we've hit a InlineUIContainer or a BlockUIContainer.
					var inlineOrBlockParent = navigationPosition.GetAdjacentElement( LogicalDirection.Forward );
					if( ( ( inlineOrBlockParent is InlineUIContainer ) || ( inlineOrBlockParent is BlockUIContainer ) )
							&& ( inlineOrBlockParent != null )
							&& ( ( inlineOrBlockParent is BlockUIContainer ) || ( inlineOrBlockParent is InlineUIContainer ) ) )
					{
						// Once we encounter either, then we're down to the UIElement
						uiElement =
								inlineOrBlockParent is BlockUIContainer
									? ( inlineOrBlockParent as BlockUIContainer ).Child
									: ( inlineOrBlockParent as InlineUIContainer ).Child;

						if( uiElement != null )
						{
							yield return uiElement;
						}
					}
				}

				// Advance
				navigationPosition = navigationPosition.GetNextContextPosition( LogicalDirection.Forward );
			}
		}

		#endregion

		public IEnumerable<Run> GetTextSelectionRuns( )
		{
			if( this.Selection.IsEmpty )
			{
				yield break;
			}

			TextPointer navigator = Selection.Start;
			if( navigator.Parent is Run )
			{
				yield return navigator.Parent as Run;
			}

			while( navigator.CompareTo( this.Selection.End ) < 0 )
			{
				if( navigator.GetPointerContext( LogicalDirection.Forward ) == TextPointerContext.ElementStart )
				{
					Run run = navigator.GetAdjacentElement( LogicalDirection.Forward ) as Run;
					if( run != null )
					{
						yield return run;
					}
				}

				navigator = navigator.GetNextContextPosition( LogicalDirection.Forward );
			}
		}

		protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( e );

			if( e.Property == Control.FontSizeProperty || e.Property == Control.FontFamilyProperty || e.Property == Control.FontWeightProperty )
			{
				if( this.TopicNode != null )
					LoadContent( this.TopicNode.Topic.GetPropertyData<XElement>( this.DataProperty ) );
			}
		}

		protected override void OnContextMenuOpening( System.Windows.Controls.ContextMenuEventArgs e )
		{
			if( this.DataProperty == Topic.NMTextProperty )
			{
				var p = this.GetPositionFromPoint( Mouse.GetPosition( this ), true );
				if( p != null )
					this.CaretPosition = p;
			}
			else
				base.OnContextMenuOpening( e );
		}

		/// <summary>
		/// Gets the brush as black.
		/// </summary>
		static Func<System.Windows.Media.Brush> s_defaultTextColorGetter;
	}
}
