using System;
using System.Linq;

using System.Xml.Linq;
using MineTro.Utils;

namespace MineTro.Data
{
    public class NMLink
    {
        // the address that Topic gives a link to another topic
        public const string INTERNAL_HREF = "nm://go?topic=";

        private string _name;
        private string _url;

        public NMLink()
        {
        }

        public NMLink(XElement xelement)
        {
            XAttribute xUrl = xelement.Attribute("url");
            if (xUrl != null)
            {
                if (!string.IsNullOrEmpty(xUrl.Value))
                    Url = xUrl.Value;
            }

            XAttribute xName = xelement.Attribute("name");
            if (xName != null)
            {
                if (!string.IsNullOrEmpty(xName.Value))
                    Name = xName.Value;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public bool IsInternalHyperlink
        {
            get
            {
                return Url != null && Url.StartsWith(INTERNAL_HREF);
            }
        }

        public bool IsRelativeLink
        {
            get
            {
                return Url != null && Url.StartsWith("file:///");
            }
        }

        public string GetTopicReferenceForInternalTopicLink()
        {
            if (!IsInternalHyperlink)
                return null;

            return Url.Substring(INTERNAL_HREF.Length);
        }

        public TopicNode GetInternalLinkTarget(TopicNode origin)
        {
            string topicRef = GetTopicReferenceForInternalTopicLink();

            TopicNode targetNode = origin.Map.AllTopicNodes.FirstOrDefault(tn => tn.Topic != null && tn.Topic.Id == topicRef);
            if (targetNode != null)
                return targetNode;

            targetNode = origin.Document.Maps
                                .Except(new[] { origin.Map })
                                .SelectMany(map => map.AllTopicNodes)
                                .FirstOrDefault(tn => tn.Topic != null && tn.Topic.Id == topicRef);

            return targetNode;
        }

        internal XElement WriteXmlAttributes(XElement xelement)
        {
            xelement.SetAttributeValue("url", Url);
            xelement.SetAttributeValue("name", Name);
            return xelement;
        }




        /// <summary>
        /// This method checks if the specified url is a URL (weblink)
        /// or a link to a general file.
        /// </summary>
        /// <param name="Url"></param>
        public static bool IsUrl(string Url)
        {
            if (string.IsNullOrEmpty(Url))
                return false;

            var isValidHttpUrl = IsValidURL(Url);

            if (isValidHttpUrl || Url.StartsWith("file:///") || Url.Contains("://") || Url.StartsWith("http://"))
            {
                return true;
            }

            return Url.StartsWith("www");
        }

        private static bool IsValidURL(string Url)
        {
            var isExistFile = System.IO.File.Exists(Url);
            if (isExistFile)
                return true;
            var isExistDirectory = System.IO.Directory.Exists(Url);
            if (isExistDirectory)
                return true;
            if (Url.StartsWith("http://"))
                return true;

            return new string[] { "http://", "https://" }.Any(x => Url.IndexOf(x) == 1);
        }

        public static bool IsMostLikelyIncompleteWebUrl(string url)
        {
            bool isValidUrl = IsValidURL(url);

            return !isValidUrl && !url.StartsWith("file:///") && !url.Contains("://");
        }
    }
}
