/*
 * Dialog for editing a hyperlink as either an external address (typed or picked from a file
 * dialog) or an internal link to a topic. When the window loads, an internal Url is resolved
 * against LinkOwner, the target topic is preselected in the internal tab, and the Url is moved
 * aside into intUrl. Otherwise focus goes to the address box. OK writes Url, SelectedTopicNode and
 * DisplayName back according to the active tab. Changes to Url also raise a HasLink notification
 * through INotifyPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MineTro.Extensibility;
using MineTro.Data;
using System.ComponentModel;

namespace MineTro.Gui.Controls
{
    public partial class HyperlinkWindow : INotifyPropertyChanged
    {
        #region Private fields
        /// <summary>
        /// Holds the internal link Url that Loaded clears, so OK can restore it when no topic is
        /// selected.
        /// </summary>
        private String intUrl;
        #endregion // Private fields

        #region Dependency properties

        /// <summary>
        /// Every property registered here defaults to null and is exposed through the CLR wrappers
        /// below.
        /// </summary>
        public static readonly DependencyProperty ApplicationContextProperty = DependencyProperty.Register("ApplicationContext", typeof(IApplicationContext), typeof(HyperlinkWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(String), typeof(HyperlinkWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(String), typeof(HyperlinkWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SelectedTopicNodeProperty = DependencyProperty.Register("SelectedTopicNode", typeof(TopicNode), typeof(HyperlinkWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TopicDisplayNameProperty = DependencyProperty.Register("TopicDisplayName", typeof(String), typeof(HyperlinkWindow), new UIPropertyMetadata(null));

        #endregion // Dependency properties

        #region Constructors

        public HyperlinkWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(HyperlinkWindow_Loaded);
        }

        void HyperlinkWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run only once, even if the window is loaded again.
            this.Loaded -= new RoutedEventHandler(HyperlinkWindow_Loaded);

            // Url and LinkOwner must be set before the window loads, because the link is
            // classified here.
            NMLink link = new NMLink { Url = Url };
            if (link.IsInternalHyperlink)
            {
                if (LinkOwner == null)
                {
                    // An internal link cannot be resolved without the topic that owns it, so the
                    // dialog fails instead of opening.
                    throw new ApplicationException("Unable to find internal link target without a link owner topic."); 
                }

                intUrl = Url;
                // Clearing Url makes HasLink false while the internal tab is active.
                Url = null;
                
                topicNodeSelectionControl.SelectedTopicNode = link.GetInternalLinkTarget(LinkOwner);
                tabItemInternalLink.IsSelected = true;

                return;
            }

            // Wait until the window layout is completed then set focus to textbox
            Dispatcher.BeginInvoke(new Action(() =>
            {
                textBoxAddress.Focus();
            }));
        }

        #endregion // Constructors

        #region Public properties

        private TopicNode _linkOwner;
        public TopicNode LinkOwner
        {
            get { return _linkOwner; }
            set { _linkOwner = value; }
        }

        public IApplicationContext ApplicationContext
        {
            get { return (IApplicationContext)GetValue(ApplicationContextProperty); }
            set { SetValue(ApplicationContextProperty, value); }
        }

        public String Url
        {
            get { return(String)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
        /// <summary>
        /// A computed property, so it gets its change notification from the Url override below.
        /// </summary>
        public Boolean HasLink
        {
            get { return !String.IsNullOrEmpty(Url); }
        }

        public String DisplayName
        {
            get { return (String)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public TopicNode SelectedTopicNode
        {
            get { return (TopicNode)GetValue(SelectedTopicNodeProperty); }
            set { SetValue(SelectedTopicNodeProperty, value); }
        }

        public string TopicDisplayName
        {
            get { return (string)GetValue(TopicDisplayNameProperty); }
            set { SetValue(TopicDisplayNameProperty, value); }
        }

        #endregion // Public properties

        #region Protected methods

        /// <summary>
        /// Bridges dependency-property changes to INotifyPropertyChanged, so bindings to HasLink
        /// refresh whenever Url changes.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == UrlProperty)
            {
                OnPropertyChanged("HasLink");
            }
        }
        #endregion // Protected methods

        #region Event handlers

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // On the internal tab, the Url is built from the internal prefix plus the selected
            // topic's id. If no topic is selected, the Url saved at load is restored; that saved
            // value is null if the link was not internal. DisplayName is taken from
            // TopicDisplayName.
            if (tabItemInternalLink.IsSelected)
            {
                TopicNode selectedTopicNode = topicNodeSelectionControl.SelectedTopicNode;
                if (selectedTopicNode != null)
                {
                    Url = NMLink.INTERNAL_HREF + selectedTopicNode.Topic.Id;
                }
                else
                {
                    Url = intUrl;
                }
                SelectedTopicNode = selectedTopicNode;
                DisplayName = TopicDisplayName;
            }
            else if (!String.IsNullOrEmpty(Url))
            {  // If an external Url is set, reset selected node
                // Only a non-empty external Url clears the topic; an empty address leaves
                // SelectedTopicNode unchanged.
                SelectedTopicNode = null;
            }
                    
            DialogResult = true; 
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void fileButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a single, existing file can be picked; its full path replaces the address text,
            // and cancelling leaves the text unchanged.
            var fileDialog = new OpenFileDialog();

            fileDialog.CheckFileExists = true;
            fileDialog.Multiselect = false;
            fileDialog.ValidateNames = true;
            if(fileDialog.ShowDialog() ?? false)
            {
                textBoxAddress.Text = fileDialog.FileName;
            }
        }


        #endregion // Event handlers

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // The handler is copied to a local before the null check, so the check and the call
            // use the same delegate.
            PropertyChangedEventHandler ev = PropertyChanged;
            if (ev != null)
                ev(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
