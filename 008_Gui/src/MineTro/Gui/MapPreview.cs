using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.GUI
{
    /// <summary>
    /// The preview image of a map, one for each map: drawn when it is first asked for, on any thread,
    /// and drawn again after the map has been changed.
    /// </summary>
    public class MapPreview
    {
        private static readonly ConditionalWeakTable<NMMap, MapPreview> previews = new ConditionalWeakTable<NMMap, MapPreview>();

        private readonly NMMap map;
        private ImageSource imageSource;

        private MapPreview(NMMap map)
        {
            this.map = map;
            map.IsDirtyChanged += map_IsDirtyChanged;
        }

        public static MapPreview GetPreview(NMMap map)
        {
            return map == null ? null : previews.GetValue(map, m => new MapPreview(m));
        }

        public event EventHandler ImageChanged;

        /// <summary>
        /// Frozen, so that any thread may draw it.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                lock (this)
                {
                    if (imageSource == null)
                    {
                        using (Bitmap bitmap = Map2Image.ToBitmap(map))
                        using (var stream = new MemoryStream())
                        {
                            bitmap.Save(stream, ImageFormat.Png);
                            stream.Position = 0;
                            imageSource = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        }
                        imageSource.Freeze();
                    }
                    return imageSource;
                }
            }
        }

        private void map_IsDirtyChanged(object sender, GenericEventArgs<bool> e)
        {
            lock (this)
                imageSource = null;
            if (ImageChanged != null)
                ImageChanged(this, EventArgs.Empty);
        }
    }
}
