/*
 * Writes one or more NMMap objects into a PDF file with one page per map. Each map is rendered to
 * a bitmap by Map2Image. The page is sized in inches from the bitmap's pixel size and resolution,
 * and the image fills the whole page. Optional PdfDocumentMetadata is copied into the document
 * info first. The Creator and CreationDate fields are then overwritten with the application name
 * and version and the current time. The overloads only fill in defaults and hand over to the array
 * version.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using MineTro.Data;

using MineTro.Utils.Logging;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

using Color = System.Drawing.Color;


namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Provides client ability to save NMMap as PDF file
    /// </summary>
    public static class PdfExport
    {
        #region PdfDocumentMetadata

        /// <summary>
        /// Stores pdf document property.
        /// </summary>
        public class PdfDocumentMetadata
        {
            public PdfDocumentMetadata()
            {
            }

            /// <summary>
            /// Backing fields for the properties below; the setters only assign them and have no
            /// other effect.
            /// </summary>
            string _author;
            DateTime _creationDate;
            string _creator;
            string _keywords;
            DateTime _modificationDate;
            string _subject;
            string _title;

            /// <summary>
            /// Gets or sets the Author of the document.
            /// </summary>
            public string Author
            {
                get { return _author; }
                set
                {
                    if (_author != value)
                    {
                        _author = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the creation date of the document.
            /// </summary>
            public DateTime CreationDate
            {
                get { return _creationDate; }
                set
                {
                    if (_creationDate != value)
                    {
                        _creationDate = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the Creator of the document.
            /// </summary>
            public string Creator
            {
                get { return _creator; }
                set
                {
                    if (_creator != value)
                    {
                        _creator = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the keywords of the document.
            /// </summary>
            public string Keywords
            {
                get { return _keywords; }
                set
                {
                    if (_keywords != value)
                    {
                        _keywords = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the last modified date of the document.
            /// </summary>
            public DateTime ModificationDate
            {
                get { return _modificationDate; }
                set
                {
                    if (_modificationDate != value)
                    {
                        _modificationDate = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the Subject of the document.
            /// </summary>
            public string Subject
            {
                get { return _subject; }
                set
                {
                    if (_subject != value)
                    {
                        _subject = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the title of the document.
            /// </summary>
            public string Title
            {
                get { return _title; }
                set
                {
                    if (_title != value)
                    {
                        _title = value;
                    }
                }
            }

            /// <summary>
            /// Loads the author and keywords from the map document.
            /// </summary>
            /// <param name="document">
            /// The document.
            /// </param>
            public static PdfDocumentMetadata FromMineTroDocumentMetadata(NMMapsDoc document)
            {
                // Only Author and Keywords are filled here; the other properties keep their
                // defaults (null strings, DateTime.MinValue) unless the caller sets them.
                var metadata = new PdfDocumentMetadata();

                string name = document.Creator;
                string org = document.Organization;
                // The organization is appended in parentheses only when it is non-empty. For
                // example, creator "N" with organization "O" gives "N (O)", and with no
                // organization gives just "N".
                string author = name + (!string.IsNullOrEmpty(org) ? string.Format(" ({0})", org) : "");
                var creation = document.CreationDate;
                var saveDate = document.LastSaveDate;
                var keyWords = new StringBuilder();
                foreach (string s in document.Keywords)
                {
                    // The separator is added only from the second keyword on. For example,
                    // keywords a, b, c become "a;b;c", and an empty list gives "".
                    string fmt = keyWords.Length > 0 ? ";{0}" : "{0}";
                    keyWords.AppendFormat(fmt, s);
                }

                metadata.Author = author;
                metadata.Keywords = keyWords.ToString();

                return metadata;
            }

            /// <summary>
            /// Writes the metadata into a pdf document information
            /// </summary>
            /// <param name="info"></param>
            public void SaveToPdfDocumentInformation(PdfDocumentInformation info)
            {
                // Copies the metadata onto PdfSharp's document info. ExportToFile calls this
                // before it sets Creator and CreationDate, so those two values are replaced there.
                info.Author = Author;
                info.CreationDate = CreationDate;
                info.Creator = Creator;
                info.Keywords = Keywords;
                info.Subject = Subject;
                info.Title = Title;
            }
        }

        #endregion

        #region public API

        public static void ExportToFile(NMMap mapUI, string filePath, bool drawBackground)
        {
            // Wraps a single map and passes no metadata.
            ExportToFile(mapUI, filePath, drawBackground, null);
        }

        public static void ExportToFile(NMMap map, string filePath, bool drawBackground, PdfDocumentMetadata metadata)
        {            
            ExportToFile(new[] { map }, filePath, drawBackground, metadata);
        }

        public static void ExportToFile(NMMap[] maps, string filePath)
        {
            // Defaults to drawing the background and to no metadata.
            ExportToFile(maps, filePath, true, null);
        }

        public static void ExportToFile(NMMap[] maps, string filePath, bool drawBackground, PdfDocumentMetadata metadata)
        {
            // A null or empty array returns early, so no file is created or overwritten.
            if (maps == null || maps.Length == 0)
            {
                return;
            }

            
            //lab: create document
            var document = new PdfDocument();
            // Metadata is optional; with null, only Creator and CreationDate are written below.
            if (metadata != null)
            {
                metadata.SaveToPdfDocumentInformation(document.Info);       
            }
            // Runs after the metadata copy, so the product name and version always replace any
            // Creator the caller supplied.
            document.Info.Creator = string.Format("{0} ({1})", Application.ProductName, Application.ProductVersion);

            
            //lab: writing
            foreach (NMMap map in maps)
            {
                // Create an empty page
                PdfPage page = document.AddPage();
                // Renders at Map2Image's default 96 dpi over the drawing bounds of all graphics.
                // The bitmap's resolution is set to that dpi, which the size calculation below
                // relies on.
                Bitmap bitmap = Map2Image.ToBitmap(map, drawBackground);
                // The finally block disposes the bitmap even when drawing on the page throws.
                try
                {
                    // Get an XGraphics object for drawing
                    XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsUnit.Inch);
                    // Pixel count divided by dots per inch gives inches, despite the variable
                    // names. For example, 960 pixels at 96 dpi gives 10 inches. Resolution is a
                    // float, so the division is not truncated.
                    float heightPixel = bitmap.Height / bitmap.VerticalResolution;
                    float widthPixel = bitmap.Width / bitmap.HorizontalResolution;
                    // Width and height are measured in inches
                    page.Width = new XUnit(widthPixel, XGraphicsUnit.Inch);
                    // The page is set to exactly the image size, so every page can have a
                    // different size.
                    page.Height = new XUnit(heightPixel, XGraphicsUnit.Inch);
                    // The bitmap is turned into bytes and loaded as an XImage. It is drawn at the
                    // origin in inch units to fill the page.
                    gfx.DrawImage(XImage.FromStream(new System.IO.MemoryStream(MineTro.Data.Utils.ImageUtil.GetData(bitmap))), 0, 0, widthPixel, heightPixel);
                }
                finally
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
            }

            // Set just before saving, so any CreationDate from the metadata is replaced by the
            // time of export.
            document.Info.CreationDate = DateTime.Now;
            document.Save(filePath);
        }

        #endregion
    }
}
