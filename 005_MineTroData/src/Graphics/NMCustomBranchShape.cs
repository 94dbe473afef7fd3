using System.Drawing;
using MineTro.Utils;
using System.Xml;

namespace MineTro.Data.Graphics
{
	/// <summary>
	/// Summary description for NMCustomBranchShape.
	/// </summary>
	public class NMCustomBranchShape : NMGraphic
	{
        #region Init

        public NMCustomBranchShape()
            : base()
        {
        }

        public NMCustomBranchShape(RectangleF rect)
            : base(rect)
        {
        }

        #endregion

        #region GraphicClass

        public override GRAPHIC_CLASS GraphicClass
        {
            get
            {
                return GRAPHIC_CLASS.CUSTOM;
            }
        }

        #endregion

        #region Xml

		public override void WriteAdditionalXmlData(XmlWriter writer)
		{
			// Don't need to save anything at the moment, but maybe later
		}

        #endregion
	}
}
