using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using GNUstep.Foundation;
using MineTro.Data;
using MineTro.Data.Graphics;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Reads an OPML outline into a map, giving it a root if it has none: the outline's text becomes
    /// the root's text (a single top outline, else the document's title), and every nested outline
    /// element a child branch with its "text" attribute.
    /// </summary>
    public class NMOPMLImportExport : NSObject
    {
        /// <summary>
        /// False, and the map unchanged, when the file is not readable OPML.
        /// </summary>
        public bool ImportFileIntoMap(NSString filename, NMMap map)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(filename);
            }
            catch (XmlException)
            {
                return false;
            }
            XmlElement body = xml.SelectSingleNode("/opml/body") as XmlElement;
            if (body == null)
                return false;
            if (map.Root == null)
            {
                map.Root = new NMMapBranch(new NMRectangle());
                map.ResetToThemeStyle(map.Root);
            }
            XmlNodeList top = body.SelectNodes("outline");
            XmlNode title = xml.SelectSingleNode("/opml/head/title");
            List<NMMapBranch> outlineOrder;
            if (top.Count == 1)
            {
                map.Root.EnclosedTextArea.Text.String = ((XmlElement)top[0]).GetAttribute("text");
                outlineOrder = ImportChildren(top[0], map.Root);
            }
            else
            {
                if (title != null)
                    map.Root.EnclosedTextArea.Text.String = title.InnerText;
                outlineOrder = ImportChildren(body, map.Root);
            }
            // a new root child takes the widest gap around the root, and the children follow their places:
            // put them back in the outline's order and lay them out around the root in that order
            map.Root.Children.CocktailSort((a, b) => outlineOrder.IndexOf(a) - outlineOrder.IndexOf(b));
            map.LayoutEngine.TightLayout(map.Root);
            return true;
        }

        static List<NMMapBranch> ImportChildren(XmlNode outline, NMMapBranch branch)
        {
            var children = new List<NMMapBranch>();
            foreach (XmlElement child in outline.SelectNodes("outline"))
            {
                children.Add(branch.CreateChild(branch.GetDefaultChildrenType(), child.GetAttribute("text"), PointF.Empty));
                ImportChildren(child, children[children.Count - 1]);
            }
            return children;
        }
    }
}
