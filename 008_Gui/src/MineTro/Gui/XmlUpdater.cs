/*
 * Checks a remote XML list of available versions against a given version and can download the
 * newest one. PerformCheck must run first. It fetches the XML, handling proxy authentication
 * through NetworkHelper. It parses each AvailableVersion into a VersionInfo and keeps the highest
 * version at index 0 of updates. LastVersion, DownloadUrl, FileName, DownloadRequest and the
 * download methods all read that first entry. Network and parse errors are caught, their message
 * is stored in NetworkError, and the check returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Net.Cache;
using System.Net;
using System.Windows;
using MineTro.Common;
using System.Security.Policy;

namespace MineTro.GUI
{
    public class XmlUpdater
    {
        /// <summary>
        /// This is the version to check against. 
        /// </summary>
        Version current;

        /// <summary>
        /// Loaded from remote XML; each AvailableVersion carries
        /// the Value and ReleaseDate attributes and the
        /// DownloadUrl and Change elements.
        /// </summary>
        private List<VersionInfo> updates;

        /// <summary>
        /// Null after a successful check; otherwise it holds the message of the exception that
        /// ended the last check.
        /// </summary>
        public string NetworkError;

        public XmlUpdater(Version current)
        {
            this.current = current;
        }
        
        /// <summary>
        /// Reading from app.config, the key is "UpdateUrl"
        /// </summary>
        public bool PerformCheck()
        {
            string url = ConfigurationManager.AppSettings["UpdateUrl"];
            // A missing config key returns false without any network access.
            if (url == null)
            {
                return false;
            }
            return PerformCheck(url);
        }

        /// <summary>
        /// Loads the version list from the given URL and tells
        /// whether a newer version is available.
        /// </summary>
        public bool PerformCheck(string url)
        {
            NetworkError = null;

            try
            {
                // A new list on every check; if parsing throws part way, the entries added so far
                // remain.
                updates = new List<VersionInfo>();
                XmlDocument xml = new XmlDocument();
                // With no resolver, loading the XML does not fetch external resources such as
                // DTDs.
                xml.XmlResolver = null;

                // NetworkHelper decides when to call this and with which credential. A non-null
                // credential is set on the request's proxy.
                Func<NetworkCredential, object> doAccessWebRequest = credential =>
                {
                    var request = WebRequest.Create(url);
                    // A cached copy may be used only after the server confirms it is still
                    // current.
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

                    if (credential != null)
                    {
                        request.Proxy.Credentials = credential;
                    }

                    return request.GetResponse();
                };
                using (WebResponse response = NetworkHelper.PerformNetworkAccessWithProxyAuthentication(doAccessWebRequest, new Uri(url)) as WebResponse)
                {
                    using (Stream input = response.GetResponseStream())
                    {
                        xml.Load(input);
                    }
                }

                #region XML DOM
                // Takes the document's last top-level node, which comes after any XML declaration.
                // If it is not VersionConfig, the check returns false.
                var node = xml.ChildNodes[xml.ChildNodes.Count - 1];
                if (node.Name != "VersionConfig")
                {
                    return false;
                }

                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "AvailableVersion")
                    {
                        var verInf = new VersionInfo();
                        // A missing attribute or a malformed version string throws an exception
                        // that the catch below turns into a false result with NetworkError set.
                        verInf.Version = new Version(child.Attributes["Value"].Value);
                        verInf.ReleaseDate
                            = DateTime.ParseExact(child.Attributes["ReleaseDate"].Value, "yyyy\\/M\\/d", null);
                        foreach (XmlNode xdNode in child.ChildNodes)
                        {
                            switch (xdNode.Name)
                            {
                                case "DownloadUrl": verInf.DownloadUrl = xdNode.InnerText; break;
                                case "Change": verInf.Changes.Add(xdNode.InnerText); break;
                            }
                        }
                        // Only the current first entry is compared, so index 0 always holds the
                        // highest version, but the rest stay unsorted. For example, 1.0, 2.0, 1.5
                        // in that order give [1.0], then [2.0, 1.0], then [2.0, 1.0, 1.5]. An
                        // equal version goes to the end.
                        bool add = true;
                        if (updates.Count > 0)
                        {
                            add = verInf.Version > updates[0].Version;
                        }

                        if (add)
                        {
                            updates.Insert(0, verInf);
                        }
                        else
                        {
                            updates.Add(verInf);
                        }
                    }
                }
                #endregion 

                if (updates.Count == 0)
                {
                    return false;
                }

                // True only when the current version is lower than the newest listed one. For
                // example, current 1.0 against 2.0 gives true, and 2.0 against 2.0 gives false.
                return current.CompareTo(updates[0].Version) < 0;
            }            
            catch (SystemException syse)
            {
                this.NetworkError = syse.Message;
                return false;
            }
        }

        /// <summary>
        /// Downloads the latest version into the current directory,
        /// named after the file name of its download URL.
        /// </summary>
        public void TryDownload()
        {
            // The current working directory of the process.
            string fileLocalPath = ".";
            if (DownloadUrl == null)
            {
                return;
            }

            // The local name is the last path segment of the download URL. For example, a URL
            // ending in "/setup.zip" is saved as ".\setup.zip".
            string fileName = Path.Combine(fileLocalPath, updates[0].FileName);
            TryDownloadTo(fileName);
        }
        /// <summary>
        /// Try to download the last version
        /// </summary>
        /// <param name="dstFile">
        /// The destination file
        /// </param>
        public void TryDownloadTo(string dstFile)
        {
            // Null when there are no updates or the newest has no URL; then nothing is written.
            // This reads updates directly, so PerformCheck must have run first.
            WebRequest webRequest = DownloadRequest();
            if (webRequest == null)
            {
                return;
            }
            using (var rep = webRequest.GetResponse())
            {
                CopyStream(rep.GetResponseStream(), dstFile);
            }
        }

        public void CopyStream(Stream input, string dstFile)
        {
            // Copies in 4 KB chunks until Read returns 0. FileMode.Create replaces an existing
            // file of the same name.
            byte[] buffer = new byte[4096];
            int bytes;
            using (var outFile = new FileStream(dstFile, FileMode.Create, FileAccess.Write))
            {
                while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    outFile.Write(buffer, 0, bytes);
                }
            }
        }

        /// <summary>
        /// Try make the download request
        /// </summary>
        public WebRequest DownloadRequest()
        {
            if (updates.Count == 0 || ((updates[0].DownloadUrl) == null))
            {
                return null;
            }
            // The static Create inherited from WebRequest picks the request type from the URL's
            // scheme.
            return HttpWebRequest.Create(updates[0].DownloadUrl);
        }

        #region Nested Types
        /// <summary>
        /// Version information structure
        /// </summary>
        public class VersionInfo
        {
            public Version Version;
            public DateTime ReleaseDate;
            public string DownloadUrl;
            public string FileName
            {
                get { return Path.GetFileName(DownloadUrl); }
            }
            /// <summary>
            /// Filled with one entry per Change element, in document order.
            /// </summary>
            public List<string> Changes = new List<string>();
        }
        #endregion


        public Version LastVersion
        {
            get
            {
                // Null before the first check or when the list had no AvailableVersion entries.
                if (updates == null || updates.Count == 0)
                {
                    return null;
                }
                return updates[0].Version;
            }
        }

        public string DownloadUrl
        {
            get
            {
                if (updates == null || updates.Count == 0)
                {
                    return null;
                }
                return updates[0].DownloadUrl;
            }
        }

        public string FileName
        {
            // Path.GetFileName returns null for a null URL, so this is null whenever DownloadUrl
            // is.
            get { return Path.GetFileName(DownloadUrl); }
        }

        public IList<VersionInfo> Updates
        {
            // Returns the list itself, not a copy. It is null until PerformCheck runs and is
            // replaced by a new list on each check.
            get { return updates; }
        }
    }
}
