/*
 * Keeps a mind-map document as loose files in a temporary folder that is picked on first use and
 * then kept for the object's lifetime. OpenPackage unpacks a tar.gz archive into that folder and
 * rejects any version but the current one. SavePackage writes the version file if it is missing
 * and then packs the whole folder. Resources are files addressed by relative name, and names that
 * resolve outside the folder are refused. Loaded bytes and images are held only through weak
 * references. Dispose, also called from the finalizer, deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Drawing;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Utils.IO.Compression;
using MineTro.Utils.Logging;
using System.ComponentModel;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MineTro.Data
{
    internal class NMDocumentPackage : IResourceProvider, IDisposable
    {
        #region Private Variables

        private const float _version = 4.2f;

        private Guid _id = Guid.NewGuid();

        Dictionary<string, WeakReference> _dataCache = new Dictionary<string, WeakReference>();
        Dictionary<string, WeakReference> _imageCache = new Dictionary<string, WeakReference>();

        private string _folderPath;
        private string _inputFile;

        #endregion //Private Variables

        #region Static
        /// <summary>
        /// Only the current FileVersion is listed. CheckVersion compares against FileVersion
        /// directly.
        /// </summary>
        static NMDocumentPackage()
        {
            CompatibleFileVersions = new float[] { FileVersion };
        }

        public static float FileVersion
        {
            get
            {
                return _version;
            }
        }

        internal static float[] CompatibleFileVersions { get; private set; }

        #endregion //Static

        #region Properties
        private string FolderPath
        {
            get
            {
                // The path is chosen lazily and then kept, so every path helper and Dispose point
                // at the same folder. The loop repeats only when a folder with the random name
                // already exists.
                if (string.IsNullOrEmpty(_folderPath))
                {
                    //prevent collisions w/ randomly generated tmp folders
                    do
                    {
                        _folderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("MineTro_{0}", System.IO.Path.GetRandomFileName()));
                    } while (Directory.Exists(_folderPath));
                }
                return _folderPath;
            }
        }

        #endregion //Properties

        #region Constructor

        public NMDocumentPackage()
        {
        }

        public NMDocumentPackage(string input) : this()
        {
            _inputFile = input;
        }

        ~NMDocumentPackage()
        {
            Dispose();
        }

        #endregion //Constructor

        #region IIdentifiable Members

        public Guid ID
        {
            get { return _id; }
        }
        #endregion

        #region Methods

        public void OpenPackage()
        {
            if (string.IsNullOrEmpty(_inputFile))
            {
                throw new ApplicationException("inputFile not specified");
            }

            // Read progress from the archive stream is forwarded to ProgressChanged. CheckVersion
            // runs only after the whole archive has been extracted. On a mismatch the extracted
            // files stay in the folder until Dispose removes them.
            using (var dataStream = new ReadProgressStream(File.OpenRead(_inputFile)))
            {
                dataStream.ProgressChanged +=new ProgressChangedEventHandler(progressStream_ProgressChanged);
                TarGz.Decompress(dataStream, FolderPath);
                CheckVersion();
            }
        }

        private void CheckVersion()
        {
            // The version comes from the MineTro/fileVersion.txt file inside the archive. A missing
            // file makes ReadAllText throw, so an archive without it cannot be opened.
            float packageVersion = NumericConverter.ConvertTo<float>(File.ReadAllText(GetFileVersionFilePath()));

            if(packageVersion != FileVersion)
            {
                throw new ApplicationException(string.Format("Cannot read file version {0}", packageVersion));
            }
        }

        public void SavePackage(string output)
        {
            using(Stream stream = File.Create(output))
            {
                SavePackage(stream);
            }
        }

        public void SavePackage(Stream writer)
        {
            // An existing version file is kept as it is. CleanUp deletes it because it is not on
            // its keep list, and it is then written again here before packing.
            if (!File.Exists(GetFileVersionFilePath()))
            {
                File.WriteAllText(GetFileVersionFilePath(), Converter.ToString<float>(FileVersion));
            }

            TarGz.Compress(FolderPath, writer);
        }

        public bool HasData(string name)
        {
            string filePath = GetDataFilePath(name);
            if (filePath != null && File.Exists(filePath))
            {
                return true;
            }

            return false;
        }

        //Note: load full buffer
        public byte[] LoadData(string name)
        {
            return LoadData(name, true);
        }

        private byte[] LoadData(string name, bool cache)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The entry may exist while its target has been collected. A null target falls through
            // to reading the file again.
            byte[] retVal = _dataCache.ContainsKey(name) ? _dataCache[name].Target as byte[] : null;
            if (retVal == null)
            {
                var filePath = GetDataFilePath(name);
                if (filePath == null || !File.Exists(filePath))
                {
                    Logger.Shared.Log(LogSeverity.Error, "requested resource is not stored in resourceProvider", name, "returning null");
                    return null;
                }
                // The buffer is sized to the file length up front, so copying the file into it
                // does not have to regrow it.
                using (MemoryStream dataBuffer = new MemoryStream((int)MineTro.Utils.IO.File.GetLength(filePath)))
                using (var dataStream = new ReadProgressStream(File.OpenRead(filePath)))
                {
                    dataStream.ProgressChanged += new ProgressChangedEventHandler(progressStream_ProgressChanged);
                    StreamHelper.Copy(dataStream, dataBuffer);
                    retVal = dataBuffer.ToArray();
                }
                if (cache)
                {
                    // A weak reference lets the GC reclaim the array. A later call then rereads
                    // the file and replaces the entry.
                    _dataCache[name] = new WeakReference(retVal);
                }
                return retVal;
            }
            return retVal;
        }

        public Image LoadImage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Image retVal = _imageCache.ContainsKey(name) ? _imageCache[name].Target as Image : null;
            if (retVal == null)
            {
                // The raw bytes are read without adding them to the data cache, so only the
                // decoded Image is held, and only weakly. A null decode is not cached, so the next
                // call tries again.
                var data = LoadData(name, false);
                retVal = MineTro.Data.Utils.ImageUtil.GetImage(data);
                if (retVal != null)
                {
                    _imageCache[name] = new WeakReference(retVal);
                }
            }
            return retVal;
        }

        public void SaveData(string name, byte[] data)
        {
            using (MemoryStream dataBuffer = new MemoryStream(data))
            {
                SaveData(name, dataBuffer);
            }
        }

        public void SaveData(string name, Stream reader)
        {
            string filePath = GetDataFilePath(name);
            // GetDataFilePath returns null for names such as "..\x" that escape the folder. Those
            // are rejected before any directory is created.
            if (filePath == null)
            {
                throw new ArgumentException("Resource name must refer to a location inside the package folder", "name");
            }
            string containerFolder = Path.GetDirectoryName(filePath);
            // Names may contain subfolders, for example "images\a.png", so the parent directory is
            // created on demand.
            if (!Directory.Exists(containerFolder))
            {
                Directory.CreateDirectory(containerFolder);
            }

            using (Stream writer = File.Create(filePath))
            {
                StreamHelper.Copy(reader, writer);
            }
            _dataCache.Remove(name);
            _imageCache.Remove(name);
        }

        public void RemoveObject(string name)
        {
            string filePath = GetDataFilePath(name);
            if (filePath != null && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            _dataCache.Remove(name);
            _imageCache.Remove(name);
        }

        public NMMapsDoc GetDocument()
        {
            using (StreamReader sr = File.OpenText(GetContentsFilePath()))
            {
                using (XmlReader xr = XmlReader.Create(sr))
                {
                    NMMapsDoc retVal = new NMMapsDoc();
                    // Package is set before ReadXml runs, so it is already in place while the XML
                    // is read.
                    retVal.Package = this;
                    retVal.ReadXml(xr);
                    return retVal;
                }
            }
        }

        public void SaveDocument(NMMapsDoc doc)
        {
            var contentsFilePath = GetContentsFilePath();
            // A new package has no MineTro subfolder yet, so it is created before the file.
            var containerPath = Path.GetDirectoryName(contentsFilePath);
            if (!Directory.Exists(containerPath))
            {
                Directory.CreateDirectory(containerPath);
            }

            using (Stream contents = File.Create(GetContentsFilePath()))
            {
                // The root element NMMapsDoc is written here, and doc.WriteXml supplies only its
                // content. This mirrors the reader that GetDocument hands to ReadXml.
                using (XmlWriter xw = XmlWriter.Create(contents))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("NMMapsDoc");
                    doc.WriteXml(xw);
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                }
            }
        }

        public void CleanUp(IEnumerable<string> namesToKeep)
        {
            if(Directory.Exists(FolderPath))
            {
                var localPaths = new List<string>();
                foreach(var name in namesToKeep)
                {
                    // Each kept name is turned into a full path so it can match the full paths
                    // that Directory.GetFiles returns. The match is an exact, case-sensitive
                    // string comparison.
                    localPaths.Add(Path.GetFullPath(Path.Combine(FolderPath, name)));
                }
                // Contents.xml is always kept. Every other file that is not listed, the version
                // file included, is deleted. Empty directories are left in place.
                localPaths.Add(GetContentsFilePath());
                var allFiles = Directory.GetFiles(FolderPath, "*", SearchOption.AllDirectories);
                foreach(var filePath in allFiles)
                {
                    if (!localPaths.Contains(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
        }

        #endregion //Methods

        #region Private Methods


        private string GetContentsFilePath()
        {
            return Path.Combine(FolderPath, "MineTro/Contents.xml");
        }

        //returns the full path of a resource, or null if it lies outside the package folder
        private string GetDataFilePath(string name)
        {
            // A trailing separator is added so that a sibling folder sharing the prefix fails the
            // check. With the folder "C:\Tmp\MineTro_ab", the base is "C:\Tmp\MineTro_ab\", and
            // "C:\Tmp\MineTro_abc\x" does not start with it.
            string basePath = Path.GetFullPath(FolderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(FolderPath, name));
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return filePath;
        }

        private string GetFileVersionFilePath()
        {
            return Path.Combine(FolderPath, "MineTro/fileVersion.txt");
        }

        private void progressStream_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if(ProgressChanged != null){
                ProgressChanged(this, e);
            }
        }

        #endregion

        #region IResourceProvider Members

        public string AddData(string name, byte[] data)
        {

            // Data that already exists under the same name is compared byte by byte. If every byte
            // matches, the existing name is returned and nothing is written.
            string tmp = GetDataFilePath(name);
            if(tmp != null && File.Exists(tmp))
            {
                byte[] actualBytes = LoadData(name);
                // Arrays of different lengths skip the comparison and go straight to picking a new
                // name.
                if (actualBytes.Length == data.Length)
                {
                    int i = 0;
                    for (; i < actualBytes.Length; i++)
                    {
                        if (actualBytes[i] != data[i])
                        {
                            break;
                        }
                    }
                    //found an exact match, return it and dont copy
                    if (i == actualBytes.Length)
                    {
                        return name;
                    }
                }
            }

            int j = 0;
            // The first pass (j = 0) keeps the name, and later passes append j to the name built
            // so far. If "a.png" exists, the next try is "a.png1", then "a.png12", until a free
            // name is found. The caller must store the returned name, because it may differ from
            // the one requested.
            while (tmp != null && File.Exists(tmp))
            {
                if (j > 0)
                {
                    name += j.ToString();
                }
                tmp = GetDataFilePath(name);
                j++;
            }
            SaveData(name, data);
            return name;
        }
        #endregion

        public event ProgressChangedEventHandler ProgressChanged;

        #region IDisposable Members

        public void Dispose()
        {
            // The folder and everything in it are deleted recursively. If no folder was ever
            // created, FolderPath only picks an unused path, so nothing is deleted.
            if (Directory.Exists(FolderPath))
            {
                Directory.Delete(FolderPath, true);
            }
        }

        #endregion
    }
}
