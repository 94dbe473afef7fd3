/*
 * Turns image content from drag-and-drop or clipboard data, from files and from the file dialog
 * into resource ids, and turns those ids back into frozen WPF bitmaps and tiled brushes.
 * ContainsImage decides whether a data object holds usable image content. GetImageResourceId then
 * either takes an existing id from one of the custom formats or creates a new resource through
 * ResourceManager from DIB data or from a single dropped image file. GetBitmapImage resolves an id
 * to a file path and loads it, falling back to one cached error image shared by all calls.
 * GetImageTileBrush builds on GetBitmapImage to paint a scaled, centered tile pattern.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static MineTro.Controller.DataCommands;
using MineTro.Data;
using MineTro.Extensibility.NMDataFormats;
using MineTro.Utils.Drawing;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using DataFormats = System.Windows.DataFormats;
using Image = System.Drawing.Image;
using IDataObject = System.Windows.IDataObject;

namespace MineTro.Gui
{
    public static class ImageHelper
    {
        #region Private Members

        /// <summary>
        /// Formats checked by ContainsImage; the two standard bitmap formats hold raw pixels, while
        /// the three custom formats carry a resource id, either directly or inside NM5 XML.
        /// </summary>
        private static readonly string[] DataObjectImageFormats = new[]
                                                                      {
                                                                          DataFormats.Dib,
                                                                          DataFormats.Bitmap,
                                                                          MineTroImageFormat.Name,
                                                                          MineTroBackgroundImageFormat.Name,
                                                                          NM5ImageFormat.Name
                                                                      };
                                                                      

        /// <summary>
        /// The filter pairs each localized label with its patterns, separated by '|', giving two
        /// choices in the dialog: bmp/png files and stf files.
        /// </summary>
        private static readonly string ImageFileFilter = LocalizeStringExtension.Localize("{{Image Files Localizable}}") + "|*.bmp;*.png|" 
            + LocalizeStringExtension.Localize("{{ Image Files Localizable}}")
            + "|*.stf";

        /// <summary>
        /// Filled lazily by the first failed load in GetBitmapImage and reused by every later
        /// failure.
        /// </summary>
        private static BitmapImage _defaultImage;

        #endregion //Private Members

        #region Utilities

        public static bool ContainsImage(IDataObject data)
        {
            // Passing true also accepts data that can be auto-converted to one of the formats, not
            // only data stored in that exact format.
            var containsImageData = DataObjectImageFormats.Any(e => data.GetDataPresent(e, true));
            if (containsImageData) return true;

            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var filenames = data.GetData(DataFormats.FileDrop) as string[];
                // Only a drop of exactly one file counts, and only if that file actually decodes
                // as an image.
                if (filenames.Length == 1)
                    return IsImageFile(filenames[0]);
            }

            return false;
        }

        /// <summary>
        /// Decides by trying to decode the whole file rather than by its extension; any failure
        /// (missing file, unknown format, locked file) yields false.
        /// </summary>
        public static bool IsImageFile(string file)
        {
            try
            {
                // The decoded image is disposed at once so the file is not kept open after the
                // check.
                using(Image.FromFile(file))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries sources in a fixed order: an id carried by a custom format, then DIB pixels, then
        /// a single dropped file. The first one that yields a result wins, and null means none did.
        /// </summary>
        public static string GetImageResourceId( IDataObject data )
        {
            var containsImageData = ContainsImage( data );
            if(!containsImageData)
                return null;

            // check for image data
            string[] formats = { 
                MineTroImageFormat.Name, 
                MineTroBackgroundImageFormat.Name, 
                NM5ImageFormat.Name };


            // A custom format that is present but holds an empty or non-string value is not
            // returned; control falls through to the DIB and file-drop checks.
            if(formats.Any(data.GetDataPresent))
            {
                string imgDataString = null;

                if (data.GetDataPresent(MineTroImageFormat.Name))
                    imgDataString = data.GetData(MineTroImageFormat.Name) as string;
                else if (data.GetDataPresent(MineTroBackgroundImageFormat.Name))
                    imgDataString = data.GetData( MineTroBackgroundImageFormat.Name ) as string;                
                else if (data.GetDataPresent( NM5ImageFormat.Name ))
                {
                    // NM5 data is XML; its ResourceID is read from the NMImage parsed out of it.
                    var nm5Data = data.GetData( NM5ImageFormat.Name ) as string;
                    if (!string.IsNullOrEmpty( nm5Data ))
                        imgDataString = NMImage.FromXmlCopy( nm5Data ).ResourceID;
                }

                if (!string.IsNullOrEmpty(imgDataString))
                     return imgDataString;
            }

            if (data.GetDataPresent(DataFormats.Dib))
            {
                using (var dibStream = data.GetData(DataFormats.Dib) as Stream)
                {
                    if (dibStream != null)
                    {
                        // DIB pixels are decoded, saved as a PNG to a temporary path, and imported
                        // from that path as a new resource.
                        using (Bitmap bmp = MineTro.Utils.Drawing.Image.CreateBitmapFromDib(dibStream))
                        {
                            using(var tmpFile = new TemporaryFile())
                            {
                                bmp.Save(tmpFile.Path, ImageFormat.Png);
                                // The TemporaryFile is disposed as soon as CreateResourceFromImage
                                // returns, so the import has to be finished by then.
                                return ResourceManager.CreateResourceFromImage( tmpFile.Path );                                    
                            }
                        }
                    }
                }
            }

            
            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var filenames = data.GetData(DataFormats.FileDrop) as string[];
                // Same single-file rule as ContainsImage, but with a null check before reading the
                // array.
                if (filenames != null)
                    if (filenames.Length == 1)
                        if (IsImageFile(filenames[0]))
                            return ResourceManager.CreateResourceFromImage( filenames[0] );
            }

            return null;
        }

        public static string OpenImageFileDialog(Window owner)
        {
            var openFileDialog = new OpenFileDialog
                                     {
                                         Filter = ImageFileFilter,
                                         CheckFileExists = true,
                                         Multiselect = false,
                                         RestoreDirectory = true                                         
                                     };

            // ToWin32Window lets the WinForms dialog use the WPF window as its owner. Cancel or
            // close returns null.
            if (openFileDialog.ShowDialog(owner.ToWin32Window()) == DialogResult.OK)
            {
                return openFileDialog.FileName;
            }

            return null;
        }

        public static string GetImageResourceId(string file)
        {
            // Returns null for a missing path instead of calling ResourceManager.
            if (!System.IO.File.Exists(file))
                return null;

            return ResourceManager.CreateResourceFromImage(file);
        }

        public static BitmapImage GetBitmapImage(string imageRef)
        {
            if (string.IsNullOrEmpty(imageRef))
                return null;

            // An empty id returns null above. For any other id, a path that cannot be loaded goes
            // to the catch, which logs the error and returns the fallback image.
            string path = ResourceManager.GetResourcePath(imageRef);

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterward. Freeze makes the bitmap immutable so it can be shared across threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Error, "Unable to load image", imageRef, path, e);

                // If even the fallback cannot be loaded, the catch below swallows that error,
                // _defaultImage stays null, and the next failure tries the fallback again.
                try
                {
                    // load a default image
                    if ((_defaultImage) == null)
                    {
                        var fallbackImage = new BitmapImage();
                        fallbackImage.BeginInit();
                        fallbackImage.CacheOption = BitmapCacheOption.OnLoad;
                        fallbackImage.UriSource =
                            new Uri("pack://application:,,,/MineTro.Gui;component/Assets/StockImages/imageerror.png");
                        fallbackImage.EndInit();
                        fallbackImage.Freeze();

                        // store the image so we don't try to load it again
                        _defaultImage = fallbackImage;
                    }

                    return _defaultImage;
                }
                catch { /* could not load the default image */ }


                return null;
            }
        }

		public static ImageBrush GetImageTileBrush(TextureImage image, double actualWidth, double actualHeight)
		{
			// return null if image doesn't exist
			if (image == null)
				return null;

			// Forwards the texture's id, opacity and scale; a null texture gives no brush.
			return GetImageTileBrush(image.ImageRef, image.Opacity, image.Scale, actualWidth, actualHeight);
		}

		public static ImageBrush GetImageTileBrush(string imageRef, double opacity, double scale, double actualWidth, double actualHeight)
		{
			// return null if image does not exist
			if (string.IsNullOrEmpty(imageRef))
				return null;

			// return null if background not filled or scale is 0
			if (opacity == 0 || scale == 0)
				return null;
			// return null if the current width and height of the node
			// is 0, as brush with 0 viewport will force an exception.
			if (actualWidth == 0 || actualHeight == 0)
				return null;

			// Width and Height are in device-independent units, so the tile size follows the
			// image's DPI as well as its pixel size.
			BitmapImage bi = GetBitmapImage(imageRef);

			double viewportWidthInPixels = bi.Width * scale;
			double viewportHeightInPixles = bi.Height * scale;

			var image = new ImageBrush(bi);
			image.TileMode = TileMode.Tile;
			image.ViewportUnits = BrushMappingMode.Absolute;
			// Absolute units make the tile size fixed in element coordinates, independent of the
			// painted area's size.
			image.Viewport = new Rect(0, 0, viewportWidthInPixels, (viewportHeightInPixles));
			// Shifts the tile grid so one tile sits centered in the area. Example: image 100x50,
			// scale 2 gives a 200x100 tile; in a 300x300 area the offset is (150-100, 150-50) =
			// (50, 100).
			image.Transform = new TranslateTransform(actualWidth / 2 - viewportWidthInPixels / 2, actualHeight / 2 - viewportHeightInPixles / 2);
			image.Opacity = opacity;
			image.Freeze();

			return image;
		}

        #endregion  
    }
}
