// Stand-in for PowerGui.Text (not served by any registry): puts a document on a data object (the
// clipboard or a drag) and takes one off again. The document goes as itself, for this program, and
// as plain text, for others; plain text alone is taken as a document of unstyled text.
using System.Windows.Forms;
using MineTro.Utils;

namespace PowerGui.Text
{
	public static class DocExchange
	{
		static readonly string DocumentFormat = typeof(Document).FullName;

		public static void GetData(IDataObject data, Document document)
		{
			data.SetData(DocumentFormat, document);
			data.SetData(DataFormats.UnicodeText, document.ToString().Replace("\n", "\r\n"));
		}

		public static bool IsDocument(IDataObject data)
		{
			return data != null && (data.GetDataPresent(DocumentFormat) || IsPlainText(data));
		}

		public static bool IsPlainText(IDataObject data)
		{
			return data != null && data.GetDataPresent(DataFormats.UnicodeText);
		}

		public static string GetPlainText(IDataObject data)
		{
			return (data.GetData(DataFormats.UnicodeText) as string ?? "").Replace("\r\n", "\n");
		}

		/// <summary>A copy of the document on the data object, or null; undoSource receives its edits, and
		/// typingStyle, when given, styles all its text.</summary>
		public static Document GetDocument(IUndoSource undoSource, ReadonlyHashtable typingStyle, IDataObject data)
		{
			Document document = new Document { UndoSource = undoSource };
			Document source = data.GetData(DocumentFormat) as Document;
			if (source != null)
				document.Append(source);
			else if (IsPlainText(data))
				document.Append(GetPlainText(data));
			else
				return null;
			if (typingStyle != null)
				document.ApplyTextStyles(0, document.Length, typingStyle.ToHashtable());
			return document;
		}
	}
}
