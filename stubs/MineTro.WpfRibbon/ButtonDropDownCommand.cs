// Stand-in for DevComponents.WpfRibbon (not served by any registry): a routed command that also
// carries the header text and images its ribbon buttons show.
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DevComponents.WpfRibbon
{
    public class ButtonDropDownCommand : RoutedUICommand, IButtonDropDownCommandExtender
    {
        private readonly string imageUri;
        private ImageSource image;

        public ButtonDropDownCommand()
        {
        }

        public ButtonDropDownCommand(string text, string name, Type ownerType)
            : this(text, name, null, ownerType)
        {
        }

        public ButtonDropDownCommand(string text, string name, string imageUri, Type ownerType)
            : base(text, name, ownerType)
        {
            this.imageUri = imageUri;
        }

        /// <summary>
        /// Whether the buttons of the command take their header from its text; true by default.
        /// </summary>
        public bool SyncHeader { get; set; } = true;

        public object Header
        {
            get { return SyncHeader ? Text : null; }
        }

        /// <summary>
        /// The image named by the command, loaded on first use from the application's resources.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                Uri uri;
                if (image == null && !string.IsNullOrEmpty(imageUri))
                    image = new BitmapImage(Uri.TryCreate(imageUri, UriKind.Absolute, out uri) ? uri : new Uri("pack://application:,,," + imageUri));
                return image;
            }
        }

        public ImageSource ImageSmallSource
        {
            get { return ImageSource; }
        }
    }
}
