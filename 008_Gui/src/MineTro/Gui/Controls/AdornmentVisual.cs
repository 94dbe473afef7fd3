/*
 * Shows an adornment's icon as a fixed 24 by 24 image inside a border, and makes that visual a
 * drag source while the mouse is over it. Setting Adornment loads the bitmap for its resource id
 * into a lazily created Image. Once the visual has loaded, mouse enter and leave handlers attach
 * and detach one drag advisor that every instance shares.
 */
namespace MineTro.Gui.Controls
{
    using System.Windows;
    using MineTro.Data;
    using System.Windows.Controls;
    using MineTro.Utils;
    using MineTro.Gui.View;
    using MineTro.Wpf.DragAndDrop;
    using System.Windows.Input;

    /// <summary>
    /// Visual that displays the icon of an adornment.
    /// </summary>
    public class AdornmentVisual : Border
    {
        /// <summary>
        /// One advisor instance serves all adornment visuals and is attached to a visual only while
        /// the pointer is over it.
        /// </summary>
        static AdornmentVisualDragAdvisor AdornmenVisualDragAdvisor = new AdornmentVisualDragAdvisor();

        public AdornmentVisual()
        {
            // Noticable performance boost from doing the following instead of a binding.
            Style = Application.Current.FindResource(@"AdornmentVisual") as System.Windows.Style;
            // With the data context set to the visual itself, any bindings in the applied style
            // resolve against this control.
            DataContext = this;

            // Reading Icon creates the image here, so the child exists before any adornment is
            // assigned.
            Child = Icon;  

            Loaded += AdornmentVisual_Loaded;
        }

        private TopicNodeVisual topicNodeUI;
        public TopicNodeVisual TopicNodeUI
        {
            get { return topicNodeUI; }
            set { topicNodeUI = value; }
        }

        /// <summary>
        /// The mouse handlers are hooked only after the visual is in the tree, so drag registration
        /// starts after loading.
        /// </summary>
        private void AdornmentVisual_Loaded(object sender, RoutedEventArgs e)
        {
            // register for drag + drop.
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        #region Properties

        private Adornment adornment;
        public Adornment Adornment
        {
            get { return adornment; }
            set
            {
                if (adornment != value)
                    adornment = value;

                // The icon is reloaded on every set with a non-empty resource id, even when the
                // same adornment is assigned again. An empty id leaves the previous image in
                // place.
                if (!string.IsNullOrEmpty(Adornment.ResourceId))
                {
                    Icon.Source = ImageHelper.GetBitmapImage(Adornment.ResourceId);
                }
            }
        }

        #endregion // Properties

        public static double AdornerWidth { get { return 24d; } }
        public static double AdornerHeight { get { return 24d; } }

        // We decided not to use binding here because it has a pretty big performance hit.
        private Image adornerImage;
        public Image Icon
        {
            get
            {
                // The image is created on first access and reused afterwards, sized from
                // AdornerWidth and AdornerHeight.
                if (adornerImage == null)
                    adornerImage = new Image
                                       {
                                           Width = AdornerWidth,
                                           Height = AdornerHeight,
                                       };

                return adornerImage;
            }
        }

        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            DragDropManager.SetDragSourceAdvisor(this, AdornmenVisualDragAdvisor);
        }

        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the advisor on leave means a drag can only start from the visual under the
            // pointer.
            DragDropManager.SetDragSourceAdvisor(this, null);
        }
    }
}
