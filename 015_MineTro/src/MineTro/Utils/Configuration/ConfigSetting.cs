using System.Xml;

namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// A settings element of an XML configuration document.
    /// </summary>
    public class ConfigSetting
    {
        private readonly XmlNode _node;

        public ConfigSetting(XmlNode node)
        {
            _node = node;
        }

        /// <summary>
        /// A settings node is valid when it is an element.
        /// </summary>
        public bool Validate()
        {
            return _node != null && _node.NodeType == XmlNodeType.Element;
        }

        /// <summary>
        /// Removes the child elements that hold no value, no attribute and no child.
        /// </summary>
        public void Clean()
        {
            for (int i = _node.ChildNodes.Count - 1; i >= 0; i--)
            {
                var child = _node.ChildNodes[i];
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                new ConfigSetting(child).Clean();
                if (!child.HasChildNodes && child.Attributes.Count == 0)
                    _node.RemoveChild(child);
            }
        }
    }
}
