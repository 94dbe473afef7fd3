/*
 * Builds an XML manifest for a list of document files, reusing work from the manifest found at
 * construction. Each file is hashed, and an old entry with the same relative url and the same hash
 * is kept as it is. Otherwise the document is loaded and its title, tags and description are read.
 * Each map's embedded thumbnail bytes are written as a preview file and scaled into a PNG
 * thumbnail, both under a folder named after the hash. Images of changed or vanished entries are
 * deleted, the version is raised by one and the manifest is overwritten. An optional callback
 * rewrites every stored url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using MineTro.Data;
using MineTro.DocumentMetadata;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils.Security.Cryptography;

namespace MineTro.Connect {
    /// <summary>
    /// Metadata generator for a MineTro document
    /// </summary>
    public class MetadataGenerator {

        /// <summary>
        /// The manifest file name of a gallery folder
        /// </summary>
        public const string METADATA_GALLERY_FILE = "manifest.xml";

        /// <summary>
        /// A delegate for generating the final file url
        /// </summary>
        /// <param name="file">The file URL</param>
        /// <param name="isImage">True if the file is an image, otherwise false</param>
        /// <returns>The final called URL</returns>
        public delegate string GenerateFinalUrlCallbackDelegate(string file, bool isImage);

        /// <summary>
        /// Root for every relative path that GetAbsolutePath resolves: the manifest name and the
        /// hash-based image paths.
        /// </summary>
        string targetFolder; //The folder to save all the files
        string manifestFile; //The manifest file name
        int thumbnailWidth, thumbnailHeight; //The thumbnail size

        /// <summary>
        /// Null when there was no manifest or it could not be read. It is assigned only in the
        /// constructor, so repeated GenerateMetadata calls on one instance all compare against the
        /// manifest as it was when the instance was created.
        /// </summary>
        metadata oldMetadata; //The loaded metadata for upgrading

        /// <summary>
        /// Applied to the document url (isImage false) and to both image paths of every map
        /// (isImage true) before they are stored.
        /// </summary>
        GenerateFinalUrlCallbackDelegate generateFinalUrlCallback; //The url generation callback, used to rewrite paths

        /// <summary>
        /// The callback for generating the final url
        /// </summary>
        public GenerateFinalUrlCallbackDelegate GenerateFinalUrlCallback {
            get { return generateFinalUrlCallback; }
            set { generateFinalUrlCallback = value; }
        }

        /// <summary>
        /// Creates a new instance of the MetadataGenerator
        /// </summary>
        /// <param name="targetFolder">The folder where the thumbnails and metadata will be saved</param>
        /// <param name="manifestFile">The manifest file name, default is <c>manifest.xml</c></param>
        /// <param name="thumbnailWidth">The thumbnail width in pixels, default is 220</param>
        /// <param name="thumbnailHeight">The thumbnail height in pixels, default is 135</param>
        public MetadataGenerator(string targetFolder, string manifestFile = "manifest.xml", int thumbnailWidth = 220, int thumbnailHeight = 135) {
            this.targetFolder = targetFolder;
            // Creating the folder up front gives the manifest a parent directory; an existing
            // folder is left as it is.
            Directory.CreateDirectory(this.targetFolder); //Create the target directory
            
            this.manifestFile = manifestFile;
            this.thumbnailHeight = thumbnailHeight;
            this.thumbnailWidth = thumbnailWidth;

            // Must run before any indexing, because GenerateMetadata and GetOldDocumentInfo both
            // read oldMetadata.
            LoadOldMetadata(); //Try to load the old metadata
        }

        /// <summary>
        /// Loads the old metadata file
        /// </summary>
        private void LoadOldMetadata() {

            // A rooted manifest name is used unchanged; a relative one is placed under
            // targetFolder.
            string path = GetAbsolutePath(manifestFile); //Get the absolute path of the manifest file

            if (!File.Exists(path)) { //If the manifest file does not exist, return
                return;
            }

            // Any read or deserialization error leaves oldMetadata null, so the next run is
            // treated as a first indexing: version 1, every document rendered again and no old
            // images deleted.
            try {
                //Open the file
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(MineTro.DocumentMetadata.metadata));

                    //Deserialize the file
                    oldMetadata = (metadata)serializer.Deserialize(stream);
                }
            }
            catch {
                //Ignore errors, we don't need the manifest to exist.
            }            

        }

        /// <summary>
        /// Indexes the IEnumerable&lt;string&gt; collection, and generates a thumbnail for any maps inside of it
        /// </summary>
        /// <param name="files">The list of files to index, and generate thumbnails for</param>
        /// <param name="rootDirectory">The root directory of all the files. All the urls of the files will be relative to this directory</param>
        /// <param name="removeUselessImages">True to remove the images of documents that no longer exist</param>
        /// <returns>The metadata version. The first indexing has a version of 1; if no document was added, changed or removed, the old version is returned</returns>
        public int GenerateMetadata(IEnumerable<string> files, string rootDirectory, bool removeUselessImages = true) {
            metadata metadata = new metadata();

            // A manifest without a version counts as none. Example: old version 4 gives 5 here.
            if (oldMetadata != null && oldMetadata.versionSpecified) { //If there is an old metadata, upgrade it
                metadata.version = oldMetadata.version + 1;                
            } else {
                metadata.version = 1; //Otherwise this is the first time the file is indexed
            }

            metadata.versionSpecified = true;

            // Each file goes through buildDocumentInfo in the given order, and the manifest keeps
            // that order.
            List<documentinfo> docs = new List<documentinfo>();
            foreach (string file in files) {                
                docs.Add(buildDocumentInfo(file, rootDirectory));                
            }

            //If the remove useless images setting is enabled and if there is an old metadata
            if (removeUselessImages && oldMetadata != null && oldMetadata.document != null) {
                //Delete documents that no longer exist                
                foreach (documentinfo deletedDocItem in oldMetadata.document.Where(e => !docs.Any(d => d.url == e.url || d.filehash == e.filehash))) {
                    // An old entry whose url matches no current entry belongs to a file that is no
                    // longer in the list, so both images of each of its maps are removed, unless a
                    // current entry has the same hash (a renamed file) and so uses those images.
                    deleteImages(deletedDocItem);
                }

                //If no document was added, changed or removed, keep the old version
                if (docs.Count == oldMetadata.document.Length && !docs.Any(e => !oldMetadata.document.Contains(e)) && oldMetadata.versionSpecified) {
                    // This is reached only when removeUselessImages is true and an old manifest
                    // with documents exists. buildDocumentInfo hands back the old entry itself for
                    // an unchanged file: if every current entry is one and as many as before, the
                    // old version number is returned and the manifest file is not rewritten.
                    return oldMetadata.version;
                }
            }

            // FileMode.Create below truncates any existing manifest, so the file holds only this
            // run's entries.
            metadata.document = docs.ToArray();

            //Save the file
            using (FileStream fs = new FileStream(GetAbsolutePath(manifestFile), FileMode.Create)) {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(metadata));
                serializer.Serialize(fs, metadata);
            }

            // The raised version, for example 5 after an old 4, or 1 on a first run.
            return metadata.version;
        }

        /// <summary>
        /// Generates metadata for a MineTro Document
        /// </summary>
        /// <param name="file">The file path</param>
        /// <param name="rootDirectory">The directory path. All URLs will be relative to this directory</param>
        /// <returns>The <see cref="documentinfo"/> instance, reused from the old metadata if the file is unchanged</returns>
        private documentinfo buildDocumentInfo(string file, string rootDirectory) {

            // The old entry is matched on the url as it is stored below: the path relative to
            // rootDirectory, run through the callback.
            var oldDocInfo = GetOldDocumentInfo(file, rootDirectory); //Get the metadata for the document in the previous version of the metadata
            // Every file is read in full and hashed even when it turns out to be unchanged,
            // because the hash is the only change test.
            string hash = GetFileHash(file); //Get the hash of the current file

            if (oldDocInfo != null) { //If there is an old version of the metadata for this file
                // Equal hash strings mean unchanged content, so the old entry is returned whole,
                // including its image paths and thumbnail size.
                if (hash == oldDocInfo.filehash) { //If the hash is the same, return old data
                    return oldDocInfo;
                } else { //Otherwise, delete it's corresponding images
                    // The old images live under the old hash folder, while the new ones will go
                    // under the new hash, so the old files are removed first.
                    deleteImages(oldDocInfo); //Delete files that no longer exist
                }
            }

            Document doc = Document.LoadDocument(file); //Open the document, if it is a valid MineTro document

            documentinfo docInfo = new documentinfo();
            docInfo.title = getTitle(doc);
            docInfo.tags = getTagsAsString(doc.Tags);
            docInfo.description = doc.Description;
            // The stored url is the relative path run through the callback with isImage false.
            docInfo.url = generateRightUrlPath(getUrlPath(file, rootDirectory), false);
            docInfo.filehash = hash;

            //Enumerate the maps
            List<mapinfo> mapInfoCollection = new List<mapinfo>();
            foreach (Map map in doc.Maps) {

                // Image paths are built from the file hash and the map's position. Example: for
                // hash H, the second map gets H\1.preview.bmp and H\1.thumbnail.png.
                mapinfo mapInfo = new mapinfo{
                    title = map.Name,
                    previewimage = string.Format("{0}\\{1}.preview.bmp", hash, doc.Maps.IndexOf(map)),
                    thumbnailurl = string.Format("{0}\\{1}.thumbnail.png", hash, doc.Maps.IndexOf(map))
                };



                // ProcessMap must run while the paths are still relative, because it resolves them
                // against targetFolder; the lines below replace them with the callback's form.
                ProcessMap(map, mapInfo); //Generate the thumbnail and preview image

                mapInfo.previewimage = generateRightUrlPath(mapInfo.previewimage, true);
                mapInfo.thumbnailurl = generateRightUrlPath(mapInfo.thumbnailurl, true);

                mapInfoCollection.Add(mapInfo);                
            }

            docInfo.map = mapInfoCollection.ToArray();

            return docInfo;
        }

        /// <summary>
        /// Generates the relative or absolute right url path using the generation callback
        /// </summary>
        /// <param name="file">The file url path (e.g. WinThumb\222\111.png) before generating the full path </param>
        /// <param name="isImage">False if this is the document file, otherwise true</param>
        /// <returns>The right url path. If <see cref="GenerateFinalUrlCallback"/> is null, this returns <c>file</c>, otherwise the return value of the function.</returns>
        private string generateRightUrlPath(string file, bool isImage) {
            // With no callback set, the relative path is stored as it is.
            if (GenerateFinalUrlCallback == null) {
                return file;
            } else {
                return GenerateFinalUrlCallback(file, isImage);
            }
        }

        /// <summary>
        /// Gets the tags as a string
        /// </summary>
        /// <param name="tags">The tag list</param>
        /// <returns>Null if there are no tags, otherwise a string with tags separated using semicolons</returns>
        private string getTagsAsString(string[] tags) {
            // Null tags leave the manifest field null. An empty array gives an empty string, and
            // ["a","b"] gives "a;b".
            if (tags == null) {
                return null;
            } else {
                return string.Join(";", tags);
            }
        }

        /// <summary>
        /// Deletes the previous version of thumbnails for the specified <see cref="documentinfo"/> instance
        /// </summary>
        /// <param name="info">The old <see cref="documentinfo"/> instance</param>
        private void deleteImages(documentinfo info) {
            // Both files of every map in the entry are removed. The stored paths may be the
            // callback's urls, so each file path is built again from the old hash and the map's
            // position, as buildDocumentInfo built it for ProcessMap.
            for (int index = 0; index < info.map.Length; index++) {
                File.Delete(GetAbsolutePath(string.Format("{0}\\{1}.preview.bmp", info.filehash, index)));
                File.Delete(GetAbsolutePath(string.Format("{0}\\{1}.thumbnail.png", info.filehash, index)));
            }
        }

        /// <summary>
        /// Computes the file SHA1 hash
        /// </summary>
        /// <param name="file">The file</param>
        /// <returns>A string with the SHA1 hash, as returned by <see cref="SHA1.CreateHash"/></returns>
        private string GetFileHash(string file) {
            // The file is opened read-only and still allows other readers while it is hashed.
            using (FileStream fin = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                return SHA1.CreateHash(fin);
            }
        }

        /// <summary>
        /// Find an indexed document in the old metadata file info
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="rootDirectory">The root directory of all the relative URLs. All the matching will be performed with paths relative to this directory</param>
        /// <returns>The <see cref="documentinfo"/> instance, or null if the file was never indexed</returns>
        private documentinfo GetOldDocumentInfo(string filePath, string rootDirectory) {
            // With no old manifest, or one without documents, every file is treated as new.
            if (oldMetadata == null || oldMetadata.document == null) {
                return null;
            }
            // This is a plain string comparison of stored urls, so a path that differs only in
            // letter case does not match and is indexed as new.
            return oldMetadata.document.FirstOrDefault(e => e.url == generateRightUrlPath(getUrlPath(filePath, rootDirectory), false));
        }

        /// <summary>
        /// Gets a URL path relative to the root directory
        /// </summary>
        /// <param name="fullPath">The full path</param>
        /// <param name="rootDirectory">The root directory</param>
        /// <returns>The URL path</returns>
        private string getUrlPath(string fullPath, string rootDirectory) {
            // This is a plain prefix test. Example: root C:\Maps and file C:\Maps\a\b.map give
            // a\b.map once the leading backslash is trimmed. A file outside the root keeps its
            // full path.
            if (!string.IsNullOrEmpty(rootDirectory) && fullPath.StartsWith(rootDirectory)) {
                return fullPath.Substring(rootDirectory.Length, fullPath.Length - rootDirectory.Length).TrimStart('\\');
            } else {
                return fullPath;
            }
        }

        /// <summary>
        /// Processes a MineTro map, generating a preview image, thumnail and updating the specified <see cref="mapInfo"/> instance
        /// </summary>
        /// <param name="map">The map to process</param>
        /// <param name="mapInfo">The map info instance to update</param>
        void ProcessMap(Map map, mapinfo mapInfo) {

            // The hash folder that holds both images is made for every map, since deleteImages
            // later deletes both paths in it; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(GetAbsolutePath(mapInfo.previewimage)));

            // A map without thumbnail data gets no image files and no thumbnail size, yet keeps
            // the image paths assigned in buildDocumentInfo.
            if (map.ThumbnailImageData == null) { //If the map has no thumbnail, return
                return;
            }

            // The preview is the raw thumbnail bytes written unchanged, with no re-encoding.
            string absolutePath = GetAbsolutePath(mapInfo.previewimage);

            //Save the thumbnail as a preview image
            using (FileStream fs = new FileStream(absolutePath, FileMode.Create)) {
                fs.Write(map.ThumbnailImageData, 0, map.ThumbnailImageData.Length);
            }

            ImageSource img;

            //Decode the thumbnail
            using (MemoryStream ms = new MemoryStream(map.ThumbnailImageData, false)) {
                // OnLoad decodes the whole frame before the MemoryStream is disposed, and Freeze
                // makes the image immutable. Width and Height are in 96-DPI units, so they follow
                // the image's DPI as well as its pixel count.
                img = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames.First();
                img.Freeze();
            }

            // The size fits the image inside the thumbnail box while keeping its aspect ratio.
            Size size = new Size();

            //Scale properly
            if ((img.Width / img.Height) > ((double)thumbnailWidth / thumbnailHeight)) {
                // The image is wider than the box relative to its height, so width sets the scale.
                // Example: box 220x135 (ratio about 1.63) and image 400x200 (ratio 2) give
                // 220x110.
                size.Width = thumbnailWidth;
                size.Height = size.Width * img.Height / img.Width;
            } else {
                // The image is taller than the box, or has the same shape, so height sets the
                // scale. Example: a 300x300 image in a 220x135 box gives 135x135.
                size.Height = thumbnailHeight;
                size.Width = size.Height * img.Width / img.Height;
            }

            //Make the size integers for preventing decimal overflow           
            size.Width = (int)size.Width;
            // Casting truncates, for example 110.7 becomes 110, so the stored size matches the
            // integer pixel size that createBitmap renders.
            size.Height = (int)size.Height;

            //Render the thumbnail
            RenderTargetBitmap bitmap = createBitmap(img, size);

            //Set the size of the thumbnail
            mapInfo.thumbnailsize = string.Format("{0}x{1}".FormatWith(XmlConvert.ToString(size.Width), XmlConvert.ToString(size.Height)));

            // The size recorded above uses XmlConvert, for example "220x110", so it does not
            // depend on the current culture. The rendered frame is then encoded as PNG.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            //Save the thumbnail
            using (FileStream fs = new FileStream(GetAbsolutePath(mapInfo.thumbnailurl), FileMode.Create)) {
                // FileMode.Create overwrites any thumbnail already at this path.
                encoder.Save(fs);
            }            
        }

        /// <summary>
        /// Gets the absolute path of the specified relative path
        /// </summary>
        /// <param name="p">The path</param>
        /// <returns>The name unchanged if it was rooted, or an absolute path using <see cref="targetFolder"/> as the root</returns>
        private string GetAbsolutePath(string p) {
            // Example: H\0.thumbnail.png becomes targetFolder\H\0.thumbnail.png, while a rooted
            // path is returned untouched.
            if (!Path.IsPathRooted(p)) {
                return Path.Combine(targetFolder, p);
            }
            return p;
        }

        /// <summary>
        /// Create a image with a given width/height
        /// </summary>
        /// <param name="image">The source image</param>
        /// <param name="s">The destination image size..</param>
        /// <returns>A <see cref="RenderTargetBitmap"/> of the image with the size specified by <paramref name="s"/></returns>
        private RenderTargetBitmap createBitmap(ImageSource image, Size s) {

            // The rectangle starts at 0,0, so the image fills the whole target bitmap.
            Rect rect = new Rect(s);

            DrawingGroup drawingGroup = new DrawingGroup();
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                // The scaling mode is set on the group holding the image, so the downscale is
                // sampled in high quality when the visual is rendered.
                RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
                drawingGroup.Children.Add(new ImageDrawing(image, rect));
                drawingContext.DrawDrawing(drawingGroup);
            }

            // At 96 DPI one unit equals one pixel, so the bitmap is exactly the size computed in
            // ProcessMap.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)rect.Width,
                (int)rect.Height,
                96,
                96,
                PixelFormats.Default);

            bitmap.Render(drawingVisual);
            // Freezing makes the bitmap read-only before BitmapFrame.Create encodes it.
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// Appends ".thumbnail.png" to the path
        /// </summary>
        /// <param name="path">The path, without directory</param>
        /// <returns>The path with ".thumbnail.png" appended to the end (included extension))</returns>
        private string getThumbnailImagePath(string path) {
            // The directory and the last extension are dropped. Example: a\b.map gives
            // b.thumbnail.png.
            string withoutExt = Path.GetFileNameWithoutExtension(path);
            return withoutExt + ".thumbnail.png";
        }

        /// <summary>
        /// Gets the title of a specified <see cref="Document"/> instance
        /// </summary>
        /// <param name="doc">The document</param>
        /// <returns>If the document has a title, the title. Otherwise, the name of the first map (if there are any). Otherwise null.</returns>
        static string getTitle(Document doc) {
            // An empty title counts as missing, so the name of the first map is used when there is
            // one.
            if (!string.IsNullOrEmpty(doc.Title)) {
                return doc.Title;
            } else if (doc.Maps.IsEmpty()) {
                return null;
            } else {
                return doc.Maps.First().Name;
            }
        }
    }
}
