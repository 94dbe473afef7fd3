/*
 * Builds the new-document gallery list: the installed templates for the UI language, then the
 * user's own templates, each read from XML metadata that MetadataGenerator refreshes first. Every
 * entry's url and image paths get a "prefix|" wrapper. ResolveLocalPath later splits that wrapper
 * to find the file under the localized template folder, the template cache or the user template
 * directory. Two synthetic entries, new-from-existing and blank, go at the front. Their images are
 * built directly from fixed URIs rather than queued. All of this runs on the base class's
 * background queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MineTro.DocumentMetadata;
using System.IO;
using System.Xml.Serialization;
using MineTro.Utils;
using System.Windows;
using MineTro.Gui;
using MineTro.Connect;
using MineTro.Utils.Logging;
using System.Windows.Threading;
using MineTro.Utils.IO;
using MineTro.MainApplication;
using System.Reflection;
using MineTro.ApplicationInfrastructure;
using Environment = System.Environment;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MineTro.MainApplication.MapGallery
{
    public class MapLoaderForTemplatesOfNewFile : LocalGalleryMapLoader, IGalleryExtraInfomationProvider
    {
        public const string SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING = "NEW_FROM_EXISTING";
        public const string SPECIAL_DOCUMENT_URL_NEW_BLANK = "NEW_BLANK";
        public const string URL_PREFIX_USER_DEFINED_TEMPLATE = "UserDefinedTemplate";
        public const string URL_PREFIX_TEMPLATE = "Template";

        #region Constructor
        public MapLoaderForTemplatesOfNewFile()
        {
        }
        #endregion

        #region World Loader
        /// <summary>
        /// The special items are inserted last but at indices 0 and 1, so the final order is
        /// new-from-existing, blank, installed templates, user templates.
        /// </summary>
        protected override metadata LoadData()
        {
            var documents = new List<documentinfo>();
            LoadInstalledTemplateMetadataFile(documents);
            LoadUserDefinedTemplateMetadataFile(documents);
            LoadSpecialItems(documents);
            return new metadata() {document=documents.ToArray()};
        }

        private void LoadInstalledTemplateMetadataFile(List<documentinfo> documents)
        {
            var path = GetLocalizedFolder();
            // The metadata file lives in the per-user cache folder, not next to the templates, and
            // is regenerated from the localized folder's .minetro files before being read.
            var metadataFile = Path.Combine(GetTemplateCacheFolder(), MetadataGenerator.METADATA_GALLERY_FILE);
            GenerateMetaDataIfRequired(path, metadataFile);
            using(var fileStream = new FileStream(metadataFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var reader = new XmlSerializer(typeof(metadata));
                metadata metadata = (metadata)reader.Deserialize(fileStream);
                // Installed entries all get the templates category and the "Templates/" wrapper,
                // which ResolveLocalPath relies on.
                FixPathAndCategoryInMetadata(metadata, MineTro.Common.Resources.Gallery.templatesCatagory, "Templates/");
                if(metadata.document != null)
                    documents.AddRange(metadata.document);
            }
        }

        private static string GetTemplateCacheFolder()
        {
            var folder = GetLocalizedFolder();
            // Swaps the executable's directory prefix in the localized folder for
            // LocalApplicationData\TemplateCache and appends \Metadata; for example, <exe
            // dir>\T\de becomes <LocalAppData>\TemplateCache\T\de\Metadata. If the folder does not
            // start with the executable's directory, nothing is replaced.
            return folder.Replace(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TemplateCache") + @"\Metadata";
        }

        private static string GetLocalizedFolder()
        {
            var path = ApplicationResources.TemplateLocation;
            // Uses the UI thread's culture, since this runs on a worker; for example, German gives
            // TemplateLocation\de if that folder exists, and otherwise the unlocalized
            // TemplateLocation.
            var localizedPath = path + string.Format(@"\{0}", Application.Current.Dispatcher.Thread.CurrentUICulture.TwoLetterISOLanguageName);
            if(Directory.Exists(localizedPath))
                return localizedPath;
            return path;
        }

        private void GenerateMetaDataIfRequired(string path, string metadataFile)
        {
            var generator = new MetadataGenerator(Path.GetDirectoryName(metadataFile), MetadataGenerator.METADATA_GALLERY_FILE, 220, 135);
            // Every .minetro file in the folder is passed with true; whether the metadata is
            // actually rebuilt is decided by MetadataGenerator.
            generator.GenerateMetadata(Directory.GetFiles(path, "*.minetro"), path, true);
        }

        private void LoadUserDefinedTemplateMetadataFile(List<documentinfo> documents)
        {
            // Gives the user template directory's "x" subfolder, which holds the user metadata
            // file and the images it refers to.
            var metadataPath = GetPathForTheUserDefinedTemplate("x\\" + DocumentWindow.MineTroe5UserTemplateCacheMetadataFileName);
            var parent = Path.GetDirectoryName(metadataPath);
            bool hasParent = Directory.Exists(parent);
            // A plain file with the folder's name would block CreateDirectory, so it is deleted
            // first.
            if(!hasParent && File.Exists(parent))
                File.Delete(parent);
            if(!hasParent)
            {
                var dirInfo = Directory.CreateDirectory(parent);
                dirInfo.Attributes |= FileAttributes.Hidden;
            }
            GenerateMetaDataIfRequired(DocumentWindow.MineTro5UserTemplateDirectory, metadataPath);
            if(File.Exists(metadataPath))
            {
                using(var fileStream = new FileStream(metadataPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var reader = new XmlSerializer(typeof(metadata));
                    metadata metadata = (metadata)reader.Deserialize(fileStream);
                    FixPathAndCategoryInMetadata(metadata, MineTro.Common.Resources.Gallery.customCatagory, "UserDefinedTemplate/");
                    // Only a non-empty list counts as having user templates; that clears the
                    // placeholder that would otherwise be set below.
                    if(metadata.document != null)
                    {
                        if(!metadata.document.IsEmpty())
                        {
                            documents.AddRange(metadata.document);
                            CustomizedItem = null;
                            return;
                        }
                    }
                }
            }
            // Reached when the metadata is missing, has no documents or lists none, so the custom
            // category still gets a placeholder entry.
            CustomizedItem = new CustomizedItem() { category = MineTro.Common.Resources.Gallery.customCatagory };
        }

        /// <summary>
        /// Both entries share the new-from-existing category, and their image fields carry the
        /// special url, which LoadThumbnail and LoadPreviewImage test for.
        /// </summary>
        private void LoadSpecialItems(List<documentinfo> documents)
        {
            var newFromExisting = new documentinfo();
            newFromExisting.category = MineTro.Common.Resources.Gallery.newFromExistingMapCatagory;
            newFromExisting.url = SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING;
            newFromExisting.title = MineTro.Common.Resources.Gallery.newFromExistingMapTitle;
            newFromExisting.description = MineTro.Common.Resources.Gallery.newFromExistingMapDescription;
            newFromExisting.map = new mapinfo[] { new mapinfo() {  title = null, thumbnailurl = SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING, previewimage = SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING } };
            documents.Insert(0, newFromExisting);

            var newBlank = new documentinfo();
            newBlank.category = MineTro.Common.Resources.Gallery.newFromExistingMapCatagory;
            newBlank.url = SPECIAL_DOCUMENT_URL_NEW_BLANK;
            newBlank.title = MineTro.Common.Resources.Gallery.newBlankMapTitle;
            newBlank.description = MineTro.Common.Resources.Gallery.newBlankMapDescription;
            newBlank.map = new mapinfo[] { new mapinfo() {  title = null, previewimage = SPECIAL_DOCUMENT_URL_NEW_BLANK, thumbnailurl = SPECIAL_DOCUMENT_URL_NEW_BLANK } };
            documents.Insert(1, newBlank);
        }

        private void FixPathAndCategoryInMetadata(metadata metadata, string category, string typePrefix = "Templates/")
        {
            if(metadata.document == null)
                return;
            foreach(var document in metadata.document)
            {
                // For example, url "a.minetro" with prefix "Templates/" becomes
                // "Templates/|a.minetro"; everything after the first '|' is what
                // GetFileNameFromWrappedFileName returns.
                document.url = string.Format(@"{0}|{1}", typePrefix, document.url);
                document.category = category;
                if(document.map != null)
                    foreach(var map in document.map)
                    {
                        // Image names also gain "x\", so "t.png" becomes "Templates/|x\t.png" and
                        // resolves to <folder>\x\t.png.
                        map.thumbnailurl = string.Format(@"{0}|{1}", typePrefix, "x\\" + map.thumbnailurl);
                        map.previewimage = string.Format(@"{0}|{1}", typePrefix, "x\\" + map.previewimage);
                    }
            }
        }

        public static string GetPathForTheUserDefinedTemplate(string file)
        {
            return Path.Combine(DocumentWindow.MineTro5UserTemplateDirectory, file);
        }
        #endregion

        #region Thumbnail
        /// <summary>
        /// Special entries bypass the queue and the file lookup; every other map goes through the
        /// base class's background load.
        /// </summary>
        public override void LoadThumbnail(mapinfo map, LoadImageFinished callback)
        {
            if(map.thumbnailurl == SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING)
                LoadSpecialThumbnail(map, callback, true);
            else if(map.thumbnailurl == SPECIAL_DOCUMENT_URL_NEW_BLANK)
                LoadSpecialThumbnail(map, callback, false);
            else base.LoadThumbnail(map, callback);
        }
        public override void LoadPreviewImage(mapinfo map, LoadImageFinished callback)
        {
            if(map.previewimage == SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING)
                LoadSpecialThumbnail(map, callback, true);
            else if(map.previewimage == SPECIAL_DOCUMENT_URL_NEW_BLANK)
                LoadSpecialThumbnail(map, callback, false);
            else base.LoadPreviewImage(map, callback);
        }
        /// <summary>
        /// Runs synchronously on the caller's thread and calls the callback before returning; isNew
        /// true selects the new-from-existing image, false the blank one.
        /// </summary>
        private void LoadSpecialThumbnail(mapinfo map, LoadImageFinished callback, bool isNew)
        {
            if(isNew)
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(DocumentWindow.SpecialImageNewNewDocument);
                bitmapImage.EndInit();
                callback(map, bitmapImage);
            }
            else
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(DocumentWindow.SpecialImageBlankDocument);
                bitmapImage.EndInit();
                callback(map, bitmapImage);
            }
        }

        public static readonly Size SpecialImageThumbnailSize = new Size(150, 120);
        public static readonly Size SpecialImagePreviewSize = new Size(450, 360);
        /// <summary>
        /// Always true, so LoadData and its file generation never block the thread that calls
        /// Reload.
        /// </summary>
        protected override bool IsLoadingDataInBackground()
        {
            return true;
        }

        protected override string GetLocalFullPath(string file)
        {
            return ResolveLocalPath(file);
        }

        /// <summary>
        /// Tests the start of the wrapped string only; for example, "UserDefinedTemplate/|x\t.png"
        /// resolves to &lt;user template dir&gt;\x\t.png, and any other start throws.
        /// </summary>
        internal static string ResolveLocalPath(string file)
        {
            if(file.StartsWith("UserDefinedTemplate"))
                return GetPathForTheUserDefinedTemplate(GetFileNameFromWrappedFileName(file));
            else if(file.StartsWith("Templates"))
            {
                var newPrefix = GetFileNameFromWrappedFileName(file);
                // Drops "ExternalGalleryResource" plus the one separator character after it and
                // resolves the rest under the template cache folder.
                if(newPrefix.StartsWith("ExternalGalleryResource"))
                    return Path.Combine(GetTemplateCacheFolder(), newPrefix.Remove(0, "ExternalGalleryResource".Length + 1));
                else return Path.Combine(GetLocalizedFolder(), GetFileNameFromWrappedFileName(file));
            }
            else throw new InvalidDataException("Not expected url");
        }

        private static string GetFileNameFromWrappedFileName(string fileName)
        {
            var index = fileName.IndexOf('|');
            if(index < 0)
                throw new InvalidDataException("Not expected url");
            // Returns everything after the first '|', which may be empty if the string ends with
            // it.
            return fileName.Substring(index + 1, fileName.Length - index - 1);
        }

        /// <summary>
        /// Only the new-from-existing entry gets the editor button title; blank, templates and null
        /// all get the template title.
        /// </summary>
        public string GetOpenButtonTitle(documentinfo doc)
        {
            if(doc != null)
                if(doc.url == SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING)
                    return MineTro.Common.Resources.Gallery.openEditorButtonTitle;
            return MineTro.Common.Resources.Gallery.openTemplateButtonTitle;
        }

        public bool PreviewImageIsIcon(documentinfo doc)
        {
            // True only for the two special entries, whose images are icons rather than rendered
            // template previews.
            return (doc != null) ? doc.url.IsEqualToAny(SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING, SPECIAL_DOCUMENT_URL_NEW_BLANK) : false;
        }
        #endregion

        #region IGalleryExtraInfomationProvider method

        /// <summary>
        /// Null while user templates exist; otherwise the placeholder built at the end of
        /// LoadUserDefinedTemplateMetadataFile.
        /// </summary>
        public CustomizedItem CustomizedItem { get; set; }

        #endregion  
    }
}
