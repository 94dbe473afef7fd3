/*
 * Measures and paints a text document inside a diagram cell. Each thread gets its own DocumentUI,
 * created lazily over the same document, graphic source and font cache, and every instance made is
 * kept in a list so Dispose can release them all. Sizing sets the layout's line width before
 * reading the document size. Draw either lays text along the branch graphic's path or wraps it to
 * the cell bounds, and restores the caller's transform afterward.
 */
using System;
using System.Collections.Generic;

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;

using MineTro.Utils;
using NScribe;
using MineTro.Data.Graphics;
using PowerGui.Text;

namespace MineTro.Data.Utils
{
	/// <summary>
	/// Responsible for drawing and caching the size of the text document in the cell.
	/// </summary>
	public class TextDocumentCell : IDisposable
	{
		public const GraphicsUnit TextUnit = GraphicsUnit.Point;

		private NMTextArea textArea;
		PowerGui.Text.ThreadedGraphicSource _graphicSource;
		PowerGui.Text.IFontCacheSource _fontCache;
		PowerGui.Text.Document _doc;

		/// <summary>
		/// ThreadLocal gives each thread a separate DocumentUI, so FlexiPath, FlexiTextPosition,
		/// DrawCache and line width set on one thread are not seen by layout on another.
		/// </summary>
		private ThreadLocal<DocumentUI> docUI = new ThreadLocal<DocumentUI>();
		List<DocumentUI> _documentUIList = new List<DocumentUI>();
		private DocumentUI DocUI
		{
			get
			{
				if (docUI.Value == null)
				{
					// First access on a new thread builds a DocumentUI over the shared document
					// and adds it to _documentUIList so Dispose reaches it.
					docUI.Value = new DocumentUI(_graphicSource, null, _fontCache);
					docUI.Value.Document = _doc;
					lock (_documentUIList)
						_documentUIList.Add(docUI.Value);
				}
				return docUI.Value;
			}
			set { docUI.Value = value; }
		}
		public float TextPadding = 3f;

		public FontQuality FontQuality = FontQuality.AntiAliased;

		public TextDocumentCell(ThreadedGraphicSource gr, PowerGui.Text.Document doc, IFontCacheSource fc)
		{
			_graphicSource = gr; _doc = doc; _fontCache = fc;
			// The page unit is switched to points here, so sizes and TextPadding are measured in
			// points.
			gr.PageUnit = GraphicsUnit.Point;
			// The constructing thread's instance is made and listed here, so the getter does not
			// create a second one for that thread.
			DocUI = new DocumentUI(gr, null, fc);
			DocUI.Document = doc;
			_documentUIList.Add(DocUI);
		}

		public void Dispose()
		{
			foreach(DocumentUI du in _documentUIList)
				if (du != null) du.Dispose();
		}
		public NMTextArea TextArea
		{
			get { return textArea; }
			internal set { textArea = value; }
		}
		#region Layout properties

		public PowerGui.Text.Document Document
		{
			get { return DocUI.Document; }
		}

		public DocumentUI DocumentUI
		{
			get { return DocUI; }
		}
		#endregion

		#region Flexi text layout

		public GraphicsPath FlexiPath
		{
			get { return DocUI.CurvePath; }
			set { DocUI.CurvePath = value; }
		}

		public TextPosition FlexiTextPosition
		{
			get { return DocUI.TextPosition; }
			set { DocUI.TextPosition = value; }
		}
		#endregion

		#region Caching

		public DrawCache DrawCache
		{
			get { return DocUI.DrawCache; }
			set { DocUI.DrawCache = value; }
		}
		#endregion

		#region Drawning

		public virtual SizeF RequiredSizeForWidth(float maxWidth, SizeF minSize, SizeF maxSize)
		{
			// Adjust the maxWidth based on the maximumSize override
			if (maxSize.Width < maxWidth) maxWidth = maxSize.Width;

			SizeF minSizeFromText = GetMinimumSize(maxWidth);
			// Adjust minSizeFromText based on minSize override
			if (minSizeFromText.Width < minSize.Width)
				minSizeFromText.Width = minSize.Width;

			if (minSizeFromText.Height < minSize.Height)
				minSizeFromText.Height = minSize.Height;

			return minSizeFromText;
		}

		public virtual SizeF GetMinimumSize(float maxWidth)
		{
			/// Return the minimum word wrap width
			/// Work out the minimum size of the text incl one whole word
			SizeF textSize = DocUI.DocumentPreferredSize;
			// Padding is added on both sides. Example: a preferred width of 180 becomes 186, which
			// is returned when maxWidth is 200 or when maxWidth is zero or less (no limit).
			textSize.Width += 2 * TextPadding;
			if (textSize.Width <= maxWidth || maxWidth <= 0)
				return textSize;
			// Example continued: with maxWidth 150, the line width becomes 144 and the wrapped
			// size is read back plus 6. This line width stays set on the thread's DocumentUI after
			// the call.
			DocUI.LineWidth = maxWidth - 2 * TextPadding;

			textSize = DocUI.DocumentSize;			// ready to size upto MaxWidth.
			textSize.Width += 2 * TextPadding;
			return textSize;
		}


		public void Draw(PaintEventArgs e, RectangleF bounds)
		{
			// The transform is cloned before any translation and put back in finally, so the
			// caller's Graphics is unchanged even if painting throws.
			Matrix origTransform = e.Graphics.Transform;
			SizeF contextSize = bounds.Size;
			// The origin is zero because the translations below already move the drawing to the
			// cell or path start.
			RectangleF contextBounds = new RectangleF(new PointF(0, 0), contextSize);
			try
			{

				if (TextArea.ShouldDrawFlexiText)
				{
					// "set point start for textblock layout."
					using (GraphicsPath gp = TextArea.Branch.MainGraphic.GetGraphicsPath())
						e.Graphics.TranslateTransform(gp.PathPoints[0].X, gp.PathPoints[0].Y - 3);
					// The text position is stored in the DocumentUI, but with WYSIWYG mode we need to position it off the page
					if (DocUI.WysiwygUI == null) DocUI.TextPosition = TextPosition.CenteredLeft;
					PaintUIEventArg paintArg = new PaintUIEventArg(e.Graphics, contextBounds);
					paintArg.FontQuality = FontQuality;
					DocUI.Paint(paintArg);
				}
				else
				{
					// Padding is applied on the left by the translation, and the wrap width is the
					// bounds width less padding on both sides; this is skipped when a WysiwygUI is present.
					e.Graphics.TranslateTransform(bounds.X + TextPadding, bounds.Y);
					if (DocUI.WysiwygUI == null) DocUI.LineWidth = bounds.Width - 2 * TextPadding;

					PaintUIEventArg paintArg = new PaintUIEventArg(e.Graphics, contextBounds);
					paintArg.FontQuality = FontQuality;
					DocUI.Paint(paintArg);
				}
			}
			finally
			{
				e.Graphics.Transform = origTransform;
				origTransform.Dispose();
			}
		}
		#endregion
	}
}
