/*
 * Shows and edits the notes of exactly one selected topic in a rich text box, and opens search
 * hits in topic notes there. Selection changes and loading both funnel into ChangeSelection, which
 * moves the Topic PropertyChanged and map ThemeChanged handlers from the old topic node to the new
 * one around the swap of the box's TopicNode. While the panel is hidden, only those handlers move.
 * Becoming visible restores the placeholder, enabled state, spell check and styling. Navigation
 * selects the topic first and defers the text selection to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui;
using MineTro.Gui.Controls;
using MineTro.Gui.View.NodeParts;
using MineTro.Search;
using MineTro.Utils;
using Node = MineTro.Extensibility.ObjectModel.ITopicNode;




namespace MineTro.TopicNotes
{
    /// <summary>
    /// Interaction logic for SidePanel.xaml
    /// </summary>
    public partial class SidePanel : ISearchResultNavigator
    {
        /// <summary>
        /// Map whose ThemeChanged is currently handled, kept so the handler can later be detached
        /// from that same map.
        /// </summary>
        private Map map;
        private RichTextEditCommandPopup richTextEditCommandPopup;

        /// <summary>
        /// Lets the panel take keyboard focus by default.
        /// </summary>
        static SidePanel()
        {
            FocusableProperty.OverrideMetadata(typeof (SidePanel), new FrameworkPropertyMetadata(true));
        }
        
        
        public SidePanel()
        {
            this.InitializeComponent();
        }

        private IApplicationContext context { get; set; }

        /// <summary>
        /// Binds the box to the Notes property and routes selection and load events to
        /// ChangeSelection. It follows the font set only when the context provides one; otherwise
        /// the panel font is left as it is.
        /// </summary>
        public SidePanel(Plugin plugin, IApplicationContext context)
        {
            this.InitializeComponent();
            this.textbox.DataProperty = Topic.NotesProperty;

            this.richTextEditCommandPopup = new RichTextEditCommandPopup()
                                                        {
                                                            RichTextBoxTarget = this.textbox
                                                        };
            this.plugin = plugin;
            this.context = context;
            this.context.Selection.SelectedTopicNodesChanged += (s, ev) => ChangeSelection();
            this.context.Selection.SelectedMapsChanged += (s, ev) => ChangeSelection();
            // Rich-text commands act on this single box only.
            RichTextCommandBindings.AddCommandBindings(textbox, new DirectValueProvider<IEnumerable<NMRichTextBox>>(new NMRichTextBox[] { textbox }));
            Loaded += (s, ev) => ChangeSelection();
            IsVisibleChanged += sidePanel_IsVisibleChanged;
            var dsp = context as IFontSetProvider;
            
            if (dsp != null)
            {
                FontFamily = ThemeFontFamily;
                dsp.FontSetChanged += dsp_FontSetChanged;
            }
            
        }

        /// <summary>
        /// One shared placeholder paragraph. The blocks are always cleared before it is added, so
        /// this instance is never in the document twice.
        /// </summary>
        private Paragraph emptyParagraph = new Paragraph(new Run(LocalizeStringExtension.Localize("SelectOneTopicToeEdit")));
        void sidePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is refreshed while hidden. ChangeSelection skips this display work in that
            // state, so it is done here once the panel shows.
            if (!IsVisible)
                return;


            var topicNode = textbox.TopicNode;
           

            if (topicNode == null)
            {
                textbox.Document.Blocks.Clear();
                textbox.Document.Blocks.Add(this.emptyParagraph);
                
            }
            textbox.IsEnabled = textbox.TopicNode != null;
            SpellCheck.SetIsEnabled(textbox, Settings.Shared.EnableSpellCheck);

            UpdatePanelColours();

        }
        private void ChangeSelection()
        {
            // Stays null when zero or several topics are selected, when the single node is not a
            // TopicNode, or when its CanAddNote is false. For example, selecting two topics leaves
            // the box disabled and showing the placeholder.
            TopicNode selected = null;

            if (this.context.Selection.SelectedTopicNodes.Count() == 1)
            { 
                
                selected = this.context.Selection.SelectedTopicNodes.First() as TopicNode;
               
                if(selected != null){
                 if(selected.CanAddNote == false) selected = null; 
                }



            }

            // Detach from the old topic and map before TopicNode is replaced. Otherwise note edits
            // or theme changes on a previously selected topic would keep reloading or restyling
            // this box.
            if (this.textbox.TopicNode != null)
            {
                this.textbox.TopicNode.Topic.PropertyChanged -= TopicPropertyChanged;

                if (this.map != null) { this.map.ThemeChanged -= OnMapThemeChanged; }
            }
            this.textbox.TopicNode = selected;

            if (textbox.TopicNode != null)
            {
                this.textbox.TopicNode.Topic.PropertyChanged += TopicPropertyChanged;
                this.textbox.TopicNode.Map.ThemeChanged += OnMapThemeChanged;
                map = this.textbox.TopicNode.Map;
            }
            else { map = null; }

            // The subscriptions are already current, so the display refresh waits until the panel
            // is visible.
            if (!IsVisible)
            {
                return;
            }


            if (textbox.TopicNode == null)
            {
                textbox.Document.Blocks.Clear();
                textbox.Document.Blocks.Add(this.emptyParagraph);
                
            }

            textbox.IsEnabled = textbox.TopicNode != null;
            // The shared setting is read on every visible selection change, so a changed setting
            // takes effect at the next such change.
            SpellCheck.SetIsEnabled(textbox, Settings.Shared.EnableSpellCheck);

            UpdatePanelColours();

        }
        private void OnMapThemeChanged(object s, EventArgs ev)
        {
            UpdatePanelColours();
        }
        /// <summary>
        /// Applies the Notes theme font and the theme's NotesStyle. With no topic it falls back to
        /// the default family, size 11, normal style and weight, and black.
        /// </summary>
        private void UpdatePanelColours() 
        {
            var tn = this.textbox.TopicNode;
            if (tn == null)
            {
                this.textbox.FontFamily = new System.Windows.Media.FontFamily();
                this.textbox.FontSize = 11;
                this.textbox.FontStyle = FontStyles.Normal;
                this.textbox.FontWeight = FontWeights.Normal;
                this.textbox.Foreground = Brushes.Black;
                return;
            }

          var nmfont =  textbox.TopicNode.Map.FontSet.GetFont(FontSet.ThemeFontNames.Notes);

            this.textbox.FontFamily = nmfont.GetFontFamily(textbox.TopicNode.Map.FontSet);
            var notesstyle = textbox.TopicNode.Map.Theme.NotesStyle;

            // Without a NotesStyle, only the family changes and the other values keep their
            // previous settings. A size of 0 counts as unset and becomes 11. An automatic colour
            // becomes black; any other colour is resolved against the map's colour set.
            if(notesstyle!=null)
            {
                this.textbox.FontSize = notesstyle.FontSize == 0d ? 11 : notesstyle.FontSize;
                this.textbox.FontStyle = notesstyle.FontStyle;
                this.textbox.FontWeight = notesstyle.FontWeight;
                this.textbox.Foreground = notesstyle.FontColor.IsAutomatic ? Brushes.Black : new SolidColorBrush(notesstyle.FontColor.GetColor(textbox.TopicNode.Map.ColorSet));
            }
        }
        /// <summary>
        /// Reloads the box when the topic's notes change. A change made while the box is saving its
        /// own document is ignored, so its own save does not reload what it just wrote.
        /// </summary>
        private void TopicPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Notes")
                return;
            if (this.textbox.Topic == null)
                return;
            if (this.textbox.IsInSavingDocument)
                return;
            this.textbox.ReloadDocument();

        }

        Plugin plugin { get; set; }
        void dsp_FontSetChanged(object sender, EventArgs e)
        {
            this.FontFamily = ThemeFontFamily;
        }

        /// <summary>
        /// The Notes font from the context's font set, or a fixed family when the set is null. It
        /// is re-applied to the panel whenever the font set changes.
        /// </summary>
        public System.Windows.Media.FontFamily ThemeFontFamily
        {
            get {
                FontSet font = (context as IFontSetProvider).FontSet;

                if (font != null)
                    return font.GetFont(FontSet.ThemeFontNames.Notes).GetFontFamily(font);

                return new FontFamily("Segoe UI Emoji");
            }
        }


        #region ISearchResultNavigator Members

        /// <summary>
        /// Accepts only description hits, and only when their source topic has a node in one of the
        /// document's maps.
        /// </summary>
        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            switch (obj.SearchCategory) { 
             case SearchCategory.Description:
            Topic topic = obj.SourceObject as Topic;
            TopicNode node = FindNode(topic);

            if (node != null) return true;return false;
            }
            return false;
        }

        /// <summary>
        /// Checks every map in order, including each root topic, and returns the first node whose
        /// Topic is t, or null.
        /// </summary>
        private TopicNode FindNode(Topic t)
        {
            Document document = this.context.Document as Document;

            foreach (Map map in document.Maps)
            {
                TopicNode n =
                    map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(m => m.Topic == t);

                if (n != null)
                    return n;
            }
            return null;
        }

        /// <summary>
        /// Selecting the node raises SelectedTopicNodesChanged, which loads its notes through
        /// ChangeSelection. Activating the panel makes it visible.
        /// </summary>
        public void NavigateTo(SearchResultDescriptor obj)
        {
            
            TopicNode node = FindNode(obj.SourceObject as Topic);


            this.context.Selection.Select(new Node[]{node});
            this.SidePanelReference.Activate();
            
            // Queued on the dispatcher, so the text is selected only after the current selection
            // and activation work has finished.
            this.Dispatcher.BeginInvoke(new Action(() => SelectInTextbox(obj)));
            
            
        }

        private void SelectInTextbox(SearchResultDescriptor obj)
        {


            this.textbox.Focus();
            // Start and Length are offsets counted from ContentStart. For example, Start 5 and
            // Length 3 select from offset 5 to offset 8.
            this.textbox.Selection.Select(RichTextViewEditBox.GetPoint(textbox.Document.ContentStart, obj.Start), RichTextViewEditBox.GetPoint(textbox.Document.ContentStart, obj.Start + obj.Length));
        }

        #endregion


        public ISidePanel SidePanelReference { get; set; }

    }
}
