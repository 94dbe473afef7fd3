// Stand-in for DSOFile, the OLE document properties reader: the summary properties of a file are kept in a
// "<file>.properties" text file beside it instead of the file's OLE property set.
using System.Collections.Generic;
using System.IO;

namespace DSOFile
{
    public enum dsoFileOpenOptions
    {
        dsoOptionDefault = 0
    }

    public class SummaryProperties
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        private string Get(string name)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }

        public string Title { get { return Get("Title"); } set { Values["Title"] = value; } }
        public string Subject { get { return Get("Subject"); } set { Values["Subject"] = value; } }
        public string Category { get { return Get("Category"); } set { Values["Category"] = value; } }
        public string Keywords { get { return Get("Keywords"); } set { Values["Keywords"] = value; } }
        public string Author { get { return Get("Author"); } set { Values["Author"] = value; } }
        public string RevisionNumber { get { return Get("RevisionNumber"); } set { Values["RevisionNumber"] = value; } }
    }

    public class OleDocumentPropertiesClass
    {
        private string _path;

        public SummaryProperties SummaryProperties { get; private set; }

        public void Open(string sFileName, bool ReadOnly, dsoFileOpenOptions Options)
        {
            if (!File.Exists(sFileName))
                throw new FileNotFoundException(sFileName);
            _path = sFileName + ".properties";
            SummaryProperties = new SummaryProperties();
            if (File.Exists(_path))
            {
                foreach (var line in File.ReadAllLines(_path))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                        SummaryProperties.Values[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var pair in SummaryProperties.Values)
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(_path, lines.ToArray());
        }

        public void Close(bool SaveBeforeClose)
        {
            if (SaveBeforeClose)
                Save();
        }
    }
}
