/*
 * A drop-down button that shows and edits one texture image reference: the fill texture of the
 * selected topics, or the selected map's background texture. Whenever WPF's command manager
 * suggests a requery or the control becomes visible, it reads the current reference from the
 * application context into ImageID, with write-back turned off for that read. Dropped image data
 * or a file picked on click sets ImageID instead. Its change handler updates the command
 * parameter, raises a notification for the tile brush and writes the value into the model inside
 * an undo group.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.Controls {
    public partial class TextureImageWell : NMButtonDropDownEx, INotifyPropertyChanged {
        #region DependencyProperties

        /// <summary>
        /// Image resource reference shown in the well; every change goes through OnPropertyChanged
        /// below.
        /// </summary>
        public static readonly DependencyProperty ImageIDProperty =
            DependencyProperty.Register("ImageID", typeof(string), typeof (TextureImageWell),
                                        new UIPropertyMetadata());

        /// <summary>
        /// When true, both reading and writing ignore selected topics and use only the map
        /// background; defaults to false.
        /// </summary>
        public static readonly DependencyProperty TargetMapOnlyProperty =
            DependencyProperty.Register("TargetMapOnly", typeof (bool), typeof (TextureImageWell),
                                        new UIPropertyMetadata(false));

        #endregion DependencyProperties

        #region Fields

        /// <summary>
        /// CommandManager.RequerySuggested keeps only weak references to its handlers, so the
        /// delegate is held here to keep the subscription alive as long as the control.
        /// </summary>
        private EventHandler requerySuggestedHandler;
        private IApplicationContext applicationContext;

        #endregion Fields

        #region Constructors

        public TextureImageWell() {
            InitializeComponent();
            DataContext = this;
            AllowDrop = true;
            requerySuggestedHandler = CommandManager_RequerySuggested;
            CommandManager.RequerySuggested += requerySuggestedHandler;
            IsVisibleChanged += delegate {
                                    if (IsVisible) UpdateSelection();
                                };
            // Set only when the main window implements IApplicationContext; otherwise it stays
            // null until assigned through the property.
            ApplicationContext = Application.Current.MainWindow as IApplicationContext;
        }

        private void CommandManager_RequerySuggested(object sender, EventArgs e) {
            if(IsVisible) UpdateSelection();
        }

        #endregion Constructors

        #region Properties

        public IApplicationContext ApplicationContext {
            get {
                return applicationContext;
            }
            set {
                applicationContext = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Shows the first selected topic that has a texture, e.g. with three topics selected and
        /// only the second textured, the second one's ImageRef is shown. The flag keeps these
        /// ImageID writes from being copied back into the model, and finally clears it even if the
        /// context throws.
        /// </summary>
        private void UpdateSelection() {
            inhibitPropertyChanged = true;
            try {
                // Disabled whenever no map is selected.
                IsEnabled = ApplicationContext.GetSelectedMap() != null;
                if (!TargetMapOnly && ApplicationContext.HasSelectedTopics()) {
                    TopicNode topic =
                        ApplicationContext.GetSelectedTopics().FirstOrDefault(e => e.View.TopicNodeStyle.FillStyle.HasTextureImage);
                    if (topic != null)
                        ImageID = topic.View.TopicNodeStyle.FillStyle.TextureImage.ImageRef;
                    else
                        ImageID = null;
                } else {
                    Map map = ApplicationContext.GetSelectedMap();
                    if (map != null && map.BackgroundStyle.HasTextureImage)
                        ImageID = map.BackgroundStyle.TextureImage.ImageRef;
                    else
                        ImageID = null;
                }
            } finally {
                inhibitPropertyChanged = false;
            }
        }
        
        /// <summary>
        /// Built anew on every read from the current ID and the grid's current size; bindings learn
        /// to re-read it from the notification raised when ImageID changes.
        /// </summary>
        public System.Windows.Media.Brush BackgroundTileBrush {
            get {
                return ImageHelper.GetImageTileBrush(ImageID, 1d, 0.5, grid.ActualWidth, grid.ActualHeight);
            }
        }

        protected override void OnDrop(DragEventArgs e) {
            base.OnDrop(e);
            // Only drops recognised as image data change the ID; other drops leave it as it is.
            if(ImageHelper.ContainsImage(e.Data))
                ImageID = ImageHelper.GetImageResourceId(e.Data);
        }

        private bool inhibitPropertyChanged;
        public string ImageID {
            get { return (string)GetValue(ImageIDProperty); }
            set {
                SetValue(ImageIDProperty, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if(e.Property == ImageIDProperty) {
                // Mirrors the new ID into the command parameter; a null ID gives a null parameter.
                CommandParameter = e.NewValue as string;
                OnPropertyChanged("BackgroundTileBrush");
                // Skipped while UpdateSelection runs, so showing model state does not write it
                // back as a new undoable change.
                if (!inhibitPropertyChanged)
                    UpdateMapOrTopics();
            }
        }
        
        /// <summary>
        /// All writes share one undo group on the selected map, so a change to many topics undoes
        /// as one step. Each existing texture is cloned, or a new one is created when there is
        /// none, and then reassigned, so the style gets a new object instead of having its old one
        /// changed.
        /// </summary>
        private void UpdateMapOrTopics() {
            string id = ImageID;
            Map map = ApplicationContext.GetSelectedMap();
            using (UndoManagerGroup group = UndoManager.BeginGroup(map)) {
                if(!TargetMapOnly && ApplicationContext.HasSelectedTopics())
                foreach(TopicNode topic in ApplicationContext.GetSelectedTopics()) {
                    TextureImage image = topic.View.TopicNodeStyle.FillStyle.TextureImage == null ? new TextureImage() : topic.View.TopicNodeStyle.FillStyle.TextureImage.Clone();
                    image.ImageRef = id;
                    topic.View.TopicNodeStyle.FillStyle.TextureImage = image;
                } else {
                    TextureImage image = map.BackgroundStyle.TextureImage == null ? new TextureImage() : map.BackgroundStyle.TextureImage.Clone();
                    image.ImageRef = id;
                    map.BackgroundStyle.TextureImage = image;
                }
            }
        }

        protected override void OnClick() {
            base.OnClick();
            string oldId = ImageID;
            // The dialog is owned by the window that contains this control.
            string file = ImageHelper.OpenImageFileDialog(Window.GetWindow(this));
            if (string.IsNullOrEmpty(file)) {
                // A cancelled dialog or an empty path puts back the ID held before the dialog
                // opened.
                ImageID = oldId;
                return;
            }
            // The chosen file becomes a resource ID, which OnPropertyChanged then writes into the
            // model.
            ImageID = ImageHelper.GetImageResourceId(file);
        }

        public bool TargetMapOnly {
            get { return (bool)GetValue(TargetMapOnlyProperty); }
            set { SetValue(TargetMapOnlyProperty, value); }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the INotifyPropertyChanged event that bindings rely on for BackgroundTileBrush,
		/// since the control is its own DataContext.
		/// </summary>
		protected virtual void OnPropertyChanged(string name) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion
    }
}
