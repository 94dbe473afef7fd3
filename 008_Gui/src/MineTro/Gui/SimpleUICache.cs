/*
 * Caches decoded bitmaps per image and text cells per text area so repeated drawing reuses them,
 * with one font cache shared by all text cells. Reset and Dispose release the cached objects and
 * drop both maps, which are rebuilt on the next request. Graphics and the optional Wysiwig
 * translator are read whenever a new text cell is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GNUstep.Foundation;
using MineTro.Datas;
using PowerGui.Text;
using MineTro.GUI.Text;

namespace MineTro.GUI
{
	public class SimpleUICache : IDisposable
	{
		/// <summary>
		/// Shared placeholder stored for images whose data could not be decoded, so a failed decode
		/// is not retried and the lookup still returns null.
		/// </summary>
		static Bitmap dummyImage = new Bitmap(1,1);
		
		private Dictionary<NMImage, Bitmap> images;
		private Dictionary<NMTextArea, TextDocumentCell> textCells;
		public Graphics Graphics;
		
		private FontCache fontCache = new FontCache ();
		
		public Translator<NMTextArea, TextDocumentCell> Wysiwig;
		
		public void Dispose ()
		{
			if (images != null)
			{
				foreach (Image im in images.Values)
					im.Dispose ();
			}
			images = null;
			if (textCells != null)
			{
				foreach (TextDocumentCell cell in textCells.Values)
					cell.Dispose ();
			}
			textCells = null;
			
			if (fontCache!=null)
				fontCache.Dispose();
		}
		public Bitmap GetImage ( NMImage img )
		{
			if (img == null)
				return null;
			
			if (images == null)
				images = new Dictionary<NMImage, Bitmap> ();
			
			Bitmap p;
			if (images.ContainsKey(img))
			{
				p = images[img];
				if (p == dummyImage)
					return null;
				
				return p;
			}
			p = ImageUtil.GetImage(img.GetImageData ());
			if (p == null)
			{
				images[img] = dummyImage;
				return null;
			}
			images[img] = p;
			return p;
		}
		
		public TextDocumentCell GetTextCell ( NMTextArea text )
		{
			if (text == null)
				return null;
			if (textCells == null)
				textCells = new Dictionary<NMTextArea, TextDocumentCell> ();
			if (textCells.ContainsKey (text))
				return textCells[text];
			
			var str = text.Text ();
			// Text areas without text are not cached, so they are checked again on every call.
			if (str == null)
				return null;
			// When set, the translator supplies a companion cell that is handed to the new cell.
			TextDocumentCell wysiwig = Wysiwig != null ? Wysiwig (text) : null;
			TextDocumentCell cell = new TextDocumentCell (Graphics, text, fontCache, false, wysiwig);
			textCells[text] = cell;
			return cell;
		}
		
		public void Reset ()
		{
			if (images != null)
			{
				foreach (Bitmap im in images.Values)
					if (im != dummyImage)
						im.Dispose ();
			}
			images = null;
			if (textCells != null)
			{
				foreach (TextDocumentCell cell in textCells.Values)
					cell.Dispose ();
			}
			textCells = null;
			fontCache.Dispose ();
		}
	}
}
