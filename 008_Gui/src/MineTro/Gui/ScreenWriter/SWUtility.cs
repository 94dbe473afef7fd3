/*
 * Converts screenwriting scripts between an editor document and a flat XML form with one SWElement
 * per line. In the editor document, each line carries its style as a string under
 * ScreenWritingKey. The class also maps styles to names, display labels and shortcut text, and
 * decides which style follows another on Enter or Tab. It provides helpers that tidy and
 * prefix-match lists such as the preference-backed scene and transition arrays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using PowerGui.Text;
using MineTro.Data;
using System.Xml;
using Document = PowerGui.Text.Document;

namespace MineTro.GUI.ScreenWriter {
	/// <summary>
	/// Screen writer レイアウト
	/// </summary>
	public static class SWUtility {
		public const string ScreenWritingKey = "ScreenWritingTypeKey";
		/// <summary>
		/// Returns null for a null document. Otherwise it writes an SWDocument root with version 1;
		/// each line becomes a type element (the style name) and a string element (the text without
		/// its trailing newline). The UTF-8 stream is then rewound and read back as the result.
		/// </summary>
		public static string ToXmlString(Document doc) {
			if (doc == null)
				return null;
			MemoryStream ms = new MemoryStream();
			StreamWriter sw = new StreamWriter(ms , Encoding.UTF8);
			XmlWriter writer = new XmlTextWriter(sw);

			writer.WriteStartDocument();
			writer.WriteStartElement("SWDocument");
			writer.WriteAttributeString("version" , "1");

			for (int i = 0 ; i < doc.LineCount ; i++) {
				writer.WriteStartElement("SWElement");
				writer.WriteElementString("type" , GetStyleString(doc , i));
				Fragment frag = doc.Text.GetLine(i);
				if (frag.Length > 0 && frag[frag.Length - 1] == '\n') {
					frag.Length--;
				}
				writer.WriteElementString("string" , frag.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.Flush();
			ms.Position = 0;
			StreamReader sr = new StreamReader(ms);

			return sr.ReadToEnd();
		}

		public static Document FromXmlString(string xml) {
			// Null or empty input yields a fresh script with one Action line. Otherwise each
			// SWElement must hold type and then string, in that order. Lines are joined with a
			// newline, and the style is applied at the document end, which lies on the line just
			// appended.
			if (xml == null || xml=="")
				return CreateNewSWScript();

			Document doc = new Document();

			XmlReader reader = new XmlTextReader(new StringReader(xml));
			reader.ReadStartElement();
			while (reader.NodeType != XmlNodeType.EndElement) {
				reader.ReadStartElement();
				string type = reader.ReadElementString();
				string text = reader.ReadElementString();
				if (doc.Length > 0)
					doc.Append("\n");
				doc.Append(text);
				
				//スタイル設定
				doc.ApplyLineStyles(doc.Length , 0 , CreateSWStyleDict(GetStyle(type)));

				reader.ReadEndElement();
				// Skipping whitespace nodes leaves the reader on either the next SWElement or the
				// root's end tag, which ends the loop.
				while (reader.NodeType == XmlNodeType.Whitespace) {
					reader.Skip();
				}
			}

			return doc;
		}

		/// <summary>
		/// 新しいスクリーンライティングスクリプトを作成
		/// </summary>
		public static Document CreateNewSWScript() {
			Document doc = new Document();
			//スタイル設定
			doc.ApplyLineStyles(0 , 0 , CreateSWStyleDict(SWStyle.Action));
			return doc;
		}

		public static void SetStyle(Document doc , int charOffset , SWStyle style) {
			doc.ApplyLineStyles(charOffset , 0 , CreateSWStyleDict(style));
		}

		/// <summary>
		/// Stores the style by name, which GetStyle turns back into the enum when a line is read.
		/// </summary>
		public static Hashtable CreateSWStyleDict(SWStyle style) {
			Hashtable table = new Hashtable();
			table[ScreenWritingKey] = GetStyleString(style);
			return table;
		}

		public static string GetStyleString(Document doc , int line) {
			return GetStyleString(GetStyle(doc , line));
		}

		/// <summary>
		/// Title is written in lower case and unknown values become General. GetStyle accepts both
		/// spellings, so the round trip still holds.
		/// </summary>
		public static string GetStyleString(SWStyle style) {
			switch (style) {
				case SWStyle.Scene:
					return "Scene";
				case SWStyle.Action:
					return "Action";
				case SWStyle.CharacterName:
					return "Character Name";
				case SWStyle.Parenthetical:
					return "Parenthetical";
				case SWStyle.Dialogue:
					return "Dialogue";
				case SWStyle.Transition:
					return "Transition";
				case SWStyle.Shot:
					return "Shot";
				case SWStyle.Title:
					return "title";
				default:
					return "General";
			}

		}

		public static SWStyle GetStyle(Document doc , int line) {
			return GetStyle(doc.LineStyle.GetAttribute(line , ScreenWritingKey));
		}

		/// <summary>
		/// An attribute may hold an int, a name string or a boxed enum; a missing one counts as
		/// General. Any other type fails at the final cast.
		/// </summary>
		public static SWStyle GetStyle(object oStyle) {
			if (oStyle == null)
				return SWStyle.General;
			else if (oStyle is int)	//もろにEnumだったとき
				return (SWStyle)(int)oStyle;
			else if (oStyle is string)
				return GetStyle((string)oStyle);
			else
				return (SWStyle)oStyle;
		}

		public static SWStyle GetStyle(string s) {
			// Accepts the names GetStyleString writes plus lower-case forms, including "character"
			// for CharacterName. Anything else becomes General.
			switch (s) {
				case "Scene":
				case "scene":
					return SWStyle.Scene;
				case "Action":
				case "action":
					return SWStyle.Action;
				case "Character Name":
				case "character":
					return SWStyle.CharacterName;
				case "Parenthetical":
				case "parenthetical":
					return SWStyle.Parenthetical;
				case "Dialogue":
				case "dialogue":
					return SWStyle.Dialogue;
				case "Transition":
				case "transition":
					return SWStyle.Transition;
				case "Shot":
				case "shot":
					return SWStyle.Shot;
				case "Title":
				case "title":
					return SWStyle.Title;
				default:
					return SWStyle.General;
			}
		}

		/// <summary>
		/// 改行・Tab時等に次の行スタイルを返す
		/// </summary>
		public static SWStyle NextStyle(SWStyle current , bool isEnter , bool emptyLine) {
			// Enter, Tab on an empty line and Tab on a filled line each use their own table.
			// Example from Action: Enter gives Action, empty-line Tab gives Action, filled-line
			// Tab gives CharacterName. Parenthetical and Dialogue alternate under either Tab case.
			if (isEnter) {
				switch (current) {
					case SWStyle.Scene:
					case SWStyle.Action:
					case SWStyle.Dialogue:
					case SWStyle.Shot:
					case SWStyle.Title:
						return SWStyle.Action;
					case SWStyle.CharacterName:
					case SWStyle.Parenthetical:
						return SWStyle.Dialogue;
					case SWStyle.Transition:
						return SWStyle.Scene;
					default:
						return SWStyle.General;
				}
			} else if (emptyLine) {
				//空行のとき
				switch (current) {
					case SWStyle.Scene:
					case SWStyle.Action:
					case SWStyle.Shot:
					case SWStyle.Title:
						return SWStyle.Action;
					case SWStyle.CharacterName:
						return SWStyle.Parenthetical;
					case SWStyle.Parenthetical:
						return SWStyle.Dialogue;
					case SWStyle.Dialogue:
						return SWStyle.Parenthetical;
					case SWStyle.Transition:
						return SWStyle.Scene;
					default:
						return SWStyle.General;
				}
			} else {
				switch (current) {
					case SWStyle.Scene:
						return SWStyle.Action;
					case SWStyle.Action:
						return SWStyle.CharacterName;
					case SWStyle.CharacterName:
						return SWStyle.Transition;
					case SWStyle.Parenthetical:
						return SWStyle.Dialogue;
					case SWStyle.Dialogue:
						return SWStyle.Parenthetical;
					case SWStyle.Transition:
						return SWStyle.Scene;
					case SWStyle.Shot:
						return SWStyle.Shot;
					case SWStyle.Title:
						return SWStyle.Action;
					default:
						return SWStyle.General;
				}
			}
		}

		public static string GetHumanName(SWStyle style) {
			switch (style) {
				case SWStyle.Scene:
					return MsgStr.Scene;
				case SWStyle.Action:
					return MsgStr.Action;
				case SWStyle.CharacterName:
					return MsgStr.CharacterName;
				case SWStyle.Parenthetical:
					return MsgStr.Parenthetical;
				case SWStyle.Dialogue:
					return MsgStr.Dialogue;
				case SWStyle.Transition:
					return MsgStr.Transition;
				case SWStyle.Shot:
					return MsgStr.Shot;
				case SWStyle.Title:
					return MsgStr.Title;
				default:
					return MsgStr.General;
			}
		}

		/// <summary>
		/// Builds the display text for each style's key combination through KeysConverter.
		/// </summary>
		public static string GetShortCutString(SWStyle style) {
			KeysConverter keysConv = new KeysConverter();
			switch (style) {
				case SWStyle.Scene:
					return keysConv.ConvertToString(Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Action:
					return keysConv.ConvertToString(Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.CharacterName:
					return keysConv.ConvertToString(Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Parenthetical:
					return keysConv.ConvertToString(Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Dialogue:
					return keysConv.ConvertToString(Keys.LButton | Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Transition:
					return keysConv.ConvertToString(Keys.RButton | Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Shot:
					return keysConv.ConvertToString(Keys.LButton | Keys.RButton | Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control);
				case SWStyle.Title:
					return keysConv.ConvertToString(Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control);
				default:
					return keysConv.ConvertToString(Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control);
			}
		}

		/// <summary>
		/// These prefix and extension lists are read from the preferences on every access, so they
		/// always reflect the current settings.
		/// </summary>
		public static string[] TransitionPrefixes {
			get {
				return NMPreferences.Instance.TransitionPrefixArray;
			}
		}

		public static string[] CharacterExtensions {
			get {
				return NMPreferences.Instance.CharacterExtensionArray;
			}
		}

		public static string[] ScenePrefixes {
			get {
				return NMPreferences.Instance.ScenePrefixArray;
			}
		}

		public static string[] SceneTimes {
			get {
				return NMPreferences.Instance.SceneTimeArray;
			}
		}

		public static List<string> Simplify(IList<string> list) {
			// Trims items, drops null and blank ones, and merges entries that differ only in case,
			// keeping the last spelling seen. The result is sorted ignoring case. Example: " int
			// ", "INT", "Ext", "" gives "Ext", "INT".
			Dictionary<string , string> dict = new Dictionary<string , string>();
			foreach (string item in list) {
				if (item != null) {
					string newItem = item.Trim();
					if (newItem != "")
						dict[newItem.ToUpper()] = newItem;
				}
			}
			List<string> res = new List<string>(dict.Values);
			res.Sort(StringComparer.CurrentCultureIgnoreCase);

			return res;
		}

		/// <summary>
		/// リストから最適のレコードを探す
		/// </summary>
		public static int AutoMatch(IList<string> list , string value) {
			// Returns -1 for a null or empty list or when nothing matches. Returns 0 for a null or
			// blank value.
			if (list == null ||  list.Count == 0)
				return -1;
			if (value == null)
				return 0;
			value = value.Trim().ToUpper();
			if (value == "")
				return 0;

			int findIndex = -1;
			int latestMatchLength = -1;

			// Matching ignores case, and the value is cut to each item's length so a full heading
			// still matches its prefix. The longest match wins, and ties keep the earlier item.
			// Example: for "INT.", "EXT.", "INT./EXT." and the value "int./e", items 0 and 2 match
			// with lengths 4 and 6, so 2 is returned.
			for (int i = 0 ; i < list.Count ; i++) {
				string listItem = list[i];

				string valueToMatch = value;
				//部分マッチ
				if (valueToMatch.Length > listItem.Length)
					valueToMatch = valueToMatch.Substring(0 , listItem.Length);
				//マッチ
				if (listItem.ToUpper().StartsWith(valueToMatch)) {
					int length = valueToMatch.Length;
					if (length > latestMatchLength) {
						latestMatchLength = length;
						findIndex = i;
					}
				}
			}

			return findIndex;
		}


	}
}
