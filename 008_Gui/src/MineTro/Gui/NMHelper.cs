/*
 * Collects one sample string per font family used in branch text across a document's maps, turns
 * those samples into preview data, and wraps a named byte or text payload as a tar entry. The
 * collection recurses from each map root through the child branches into each branch's text
 * document. FontSamplesToData then consumes the resulting name-to-sample dictionary. NSnapLine is
 * a separate drawable that pairs a pen with a path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using MineTro.Data;
using ICSharpCode.SharpZipLib.Tar;
using System.IO;
using MineTro.GUI.ScreenWriter;
using PowerGui.Text;
using MineTro.Data.Utils;
using TextStyle = PowerGui.Text.TextStyle;

namespace MineTro.GUI {
	/// <summary>
	/// Owns a pen and a path. Draw does nothing once Dispose has cleared them.
	/// </summary>
	internal class NSnapLine : IDisposable {
		public Pen Pen;
		public GraphicsPath Path;

		public NSnapLine() {
			this.Pen = new Pen(Color.Red , 0.0f);
			this.Path = new GraphicsPath();
		}
		/// <summary>
		/// Dashed blue line from p1 to p2. The default constructor instead yields a red pen with an
		/// empty path. Width 0 makes GDI+ draw a one-pixel line.
		/// </summary>
		public NSnapLine(PointF p1 , PointF p2 , float[] pattern) {
			this.Pen = new Pen(Color.Blue , 0.0f);
			this.Pen.DashPattern = pattern;
			this.Path = new GraphicsPath();
			this.Path.AddLine(p1 , p2);
		}

		public void Draw(PaintEventArgs e) {
			if (this.Pen != null && this.Path != null) {
				e.Graphics.DrawPath(Pen , Path);
			}
		}

		public void Dispose() {
			if (this.Pen != null) Pen.Dispose();
			if (this.Path != null) Path.Dispose();
			Pen = null;
			Path = null;
		}
	}

	public static class NMHelper {
		/// <summary>
		/// マップから使われているフォントとそのサンプルテキストを取り出す
		/// </summary>
		private static Dictionary<string , string> GetFontSamples(NMMapsDoc doc) {
			Dictionary<string , string> dict = new Dictionary<string , string>();
			if (doc == null)
				return dict;

			foreach (NMMap map in doc.Maps) {
				GetFontSamples(dict , map.Root);
			}
			return dict;
		}
		private static void GetFontSamples(Dictionary<string , string> dict , NMMapBranch branch) {
			if (branch == null)
				return;
			GetFontSamples(dict , branch.EnclosedTextArea.Text.Text);
			foreach (NMMapBranch child in branch.Children) {
				GetFontSamples(dict , child);
			}
		}

		/// <summary>
		/// サンプルテキストを一番長いものに上書き
		/// </summary>
		private static void GetFontSamples(Dictionary<string , string> dict , PowerGui.Text.Document doc) {
			if (doc == null || doc.Length == 0)
				return;
			// Merges each group of adjacent style runs whose resolved family names match. The
			// inner loop advances i, so the outer loop resumes at the next family. Example: runs
			// Arial 0–5, Arial 5–12 and Meiryo 12–20 give one Arial span (start 0, length 12) and
			// then a Meiryo span.
			for (int i = 0 ; i < doc.TextStyle.Count ; i++) {
				AttributedRange.AttributedItem attr = doc.TextStyle[i];
				TextStyle hoge = new TextStyle(attr.Attributes);
				AttributedRange.AttributedItem attr2 = attr;
				while (i < doc.TextStyle.Count-1) {
					AttributedRange.AttributedItem attr3 = doc.TextStyle[i + 1];
					TextStyle hoge2 = new TextStyle(attr3.Attributes);
					using (FontFamily f2 = hoge2.ActualFamily)
					using (FontFamily f1 = hoge.ActualFamily) {
						if (f1.Name != f2.Name)
							break;
					}
					i++;
					attr2 = attr3;
				}
				int start = attr.Location;
				int length = attr2.NextLocation - start;

				using (FontFamily family = hoge.ActualFamily) {
					string name = family.Name;
					string oldSample;
					dict.TryGetValue(name , out oldSample);
					// A sample of 10 or more characters is never replaced. A span no longer than
					// the current sample is skipped before fragments are fetched.
					if (oldSample != null && oldSample.Length >= 10)
						continue;
					if (oldSample != null && length <= oldSample.Length)
						continue;

					List<Fragment> frags = doc.Text.GetFragments(start , length);
					// Keeps the longest fragment, not counting one trailing newline, and ties keep
					// the earlier one. Example: "Hello\n" and "World wide" measure 5 and 10, so
					// the sample becomes "World wide".
					int maxIndex = 0;
					int maxLength = frags[0].Length;
					if (maxLength > 0 && frags[0][maxLength - 1] == '\n')
						maxLength--;
					for (int j = 1 ; j < frags.Count ; j++) {
						int len = frags[j].Length;
						if (len > 0 && frags[j][len - 1] == '\n')
							len--;
						if (len > maxLength) {
							maxIndex = j;
							maxLength = len;
						}
					}
					if (oldSample != null && maxLength <= oldSample.Length)
						continue;

					dict[name] = frags[maxIndex].ToString(0 , maxLength);
				}
			}
		}

		private static Dictionary<string , byte[]> FontSamplesToData(Dictionary<string , string> fonts) {
			Dictionary<string , byte[]> dict = new Dictionary<string , byte[]>();
			if (fonts == null)
				return dict;

			foreach (string name in fonts.Keys) {
				string sample = fonts[name];
				byte[] data = ImageUtil.GetFontPreviewData(name , sample);
				if (data != null)
					dict[name] = data;
			}
			return dict;
		}


		/// <summary>
		/// The value is either a byte array, used as is, or a string encoded as UTF-8. buf returns
		/// that payload, and its length becomes the header Size.
		/// </summary>
		private static TarEntry ToTarEntry(string name , object value , out byte[] buf) {
			if (value is byte[]) {
				byte[] body = (byte[])value;
				buf = body;
			} else {
				string obj = (string)value;
				string objText = obj.ToString();
				buf = Encoding.UTF8.GetBytes(objText);
			}
			return new TarEntry(
				new TarHeader() {
					Name = name.ToString(),
					Mode = 33216,
					TypeFlag = TarHeader.LF_NORMAL,
					Size = buf.Length,
				}
			);
		
		}
	}
}
