/*
 * A cloud map graphic: a plain NMGraphic that reports GRAPHIC_CLASS.CLOUD, turns fill on when
 * constructed and writes no extra XML.
 */
using System;
using System.Drawing;
using System.Xml;

namespace MineTro.Data.Graphics
{
	[Serializable]
	public class NMCloud : NMGraphic
	{
		public NMCloud():this(RectangleF.Empty)
		{
		}
		public NMCloud(RectangleF rect):base(rect)
		{
			this.DrawsFill = true;
		}

		public override GRAPHIC_CLASS GraphicClass {
			get { return GRAPHIC_CLASS.CLOUD;}
		}
		public override void WriteAdditionalXmlData(XmlWriter writer)
		{
		}
	}
}
