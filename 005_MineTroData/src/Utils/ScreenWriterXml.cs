/*
 * Converts a screenplay text document to and from XML, one element per line holding the line's
 * style name and text, and maps between style names, stored line attributes and the SWStyle enum.
 * Each line's style is a string stored under one attribute key. Writing reads that attribute back,
 * and reading applies it line by line. NextStyle picks a follow-on style, with separate tables for
 * Enter, for an empty line and for other cases.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using PowerGui.Text;

namespace MineTro.Data.Utils
{
	internal static class ScreenWriterXml
	{
		const string ScreenWritingKey = "ScreenWritingTypeKey";

		/// <summary>
		/// Null gives null; otherwise each line becomes an SWElement with type and string children
		/// inside an SWDocument root, written as UTF-8.
		/// </summary>
		public static string ToXmlString(PowerGui.Text.Document doc)
		{
			if (doc == null) return null;
			MemoryStream mem = new MemoryStream();
			StreamWriter writer = new StreamWriter(mem, Encoding.UTF8);
			XmlWriter xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("SWDocument");
			xmlWriter.WriteAttributeString("version", "1"); // for the future
			for (int i = 0; i < doc.LineCount; i++)
			{
				xmlWriter.WriteStartElement("SWElement");
				xmlWriter.WriteElementString("type", GetStyleString(doc, i));
				Fragment frag = doc.Text.GetLine(i);
				// Drops the line's trailing newline; FromXmlString puts separators back between
				// lines.
				if (frag.Length > 0 && frag[frag.Length - 1] == '\n') frag.Length--;
				xmlWriter.WriteElementString("string", frag.ToString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			mem.Position = 0;
			StreamReader sr = new StreamReader(mem);
			return sr.ReadToEnd();
		}

		public static PowerGui.Text.Document FromXmlString(string xml)
		{
			// Null or empty input gives a fresh document with its first line styled Action.
			if (xml == null || xml == "") return CreateNewSWScript();

			PowerGui.Text.Document result = new PowerGui.Text.Document();
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xml));
			// No resolver is set, so external entities are not fetched.
			xmlReader.XmlResolver = null;
			// Steps past the root; the loop reads SWElement children until it meets the root's end
			// tag.
			xmlReader.ReadStartElement(); // root
			while (xmlReader.NodeType != XmlNodeType.EndElement)
			{
				xmlReader.ReadStartElement(); // "SWElement";
				// Children are read by position, type then string, as ToXmlString writes them;
				// their element names are not checked.
				string type = xmlReader.ReadElementString();
				string str = xmlReader.ReadElementString();
				if (result.Length > 0) result.Append("\n");
				result.Append(str);
				ScreenWriterXml.SWStyle style = GetStyle(type);
				// A newline goes only between lines, so n elements give n lines; applying at the
				// text's end with length zero targets the line just appended.
				result.ApplyLineStyles(result.Length, 0, CreateSWStyleDict(style));
				xmlReader.ReadEndElement();
				while (xmlReader.NodeType == XmlNodeType.Whitespace) xmlReader.Skip();

			}

			return result;
		}

		private static PowerGui.Text.Document CreateNewSWScript()
		{
			PowerGui.Text.Document doc = new PowerGui.Text.Document();
			doc.ApplyLineStyles(0, 0, CreateSWStyleDict(ScreenWriterXml.SWStyle.Action));
			return doc;
		}

		public static void SetStyle(PowerGui.Text.Document doc, int charOffset, ScreenWriterXml.SWStyle style)
		{
			SetStyle(doc, charOffset, 0, style);
		}

		public static void SetStyle(PowerGui.Text.Document doc, int charOffset, int charLen, ScreenWriterXml.SWStyle style)
		{
			doc.ApplyLineStyles(charOffset, charLen, CreateSWStyleDict(style));
		}

		private static Hashtable CreateSWStyleDict(ScreenWriterXml.SWStyle style)
		{
			Hashtable ht = new Hashtable();
			ht[ScreenWriterXml.ScreenWritingKey] = GetStyleString(style);
			return ht;
		}

		private static string GetStyleString(PowerGui.Text.Document doc, int line)
		{
			return GetStyleString(GetStyle(doc, line));
		}

		/// <summary>
		/// Title writes as lowercase title and the rest are capitalized; GetStyle(string) accepts
		/// both forms. Undefined and unlisted values write as General.
		/// </summary>
		private static string GetStyleString(ScreenWriterXml.SWStyle style)
		{
			switch (style)
			{
				case ScreenWriterXml.SWStyle.Scene:
					return "Scene";
				case ScreenWriterXml.SWStyle.Action:
					return "Action";
				case ScreenWriterXml.SWStyle.CharacterName:
					return "Character Name";
				case ScreenWriterXml.SWStyle.Parenthetical:
					return "Parenthetical";
				case ScreenWriterXml.SWStyle.Dialogue:
					return "Dialogue";
				case ScreenWriterXml.SWStyle.Transition:
					return "Transition";
				case ScreenWriterXml.SWStyle.Shot:
					return "Shot";
				case ScreenWriterXml.SWStyle.Title:
					return "title";
				case ScreenWriterXml.SWStyle.General:
				default:
					return "General";
			}
		}

		public static ScreenWriterXml.SWStyle GetStyle(PowerGui.Text.Document doc, int line)
		{
			object o = doc.LineStyle.GetAttribute(line, ScreenWriterXml.ScreenWritingKey);
			return GetStyle(o);
		}

		public static ScreenWriterXml.SWStyle GetStyle(PowerGui.Text.AttributedRange.AttributedItem item)
		{
			// A non-string value under the key reads as null here, and so as General.
			object o = item.Attributes.Contains(ScreenWriterXml.ScreenWritingKey) ? item.Attributes[ScreenWritingKey] as String : null;
			return ScreenWriterXml.GetStyle(o);
		}

		/// <summary>
		/// Null means General, an int is cast to the enum, and a string is parsed by name; any
		/// other value is unboxed as SWStyle and throws if it is another type.
		/// </summary>
		private static ScreenWriterXml.SWStyle GetStyle(object oStyle)
		{
			if (oStyle == null) return ScreenWriterXml.SWStyle.General;
			if (oStyle is int) return (ScreenWriterXml.SWStyle)(int)oStyle;
			if (oStyle is string) return GetStyle((string)oStyle);
			return (ScreenWriterXml.SWStyle)oStyle;
		}

		/// <summary>
		/// Takes the capitalized names GetStyleString writes or a lowercase form, with character
		/// standing for CharacterName; any other text becomes General.
		/// </summary>
		private static ScreenWriterXml.SWStyle GetStyle(string s)
		{
			switch (s)
			{
				case "Scene":
				case "scene":
					return ScreenWriterXml.SWStyle.Scene;
				case "Action":
				case "action":
					return ScreenWriterXml.SWStyle.Action;
				case "Character Name":
				case "character":
					return ScreenWriterXml.SWStyle.CharacterName;
				case "Parenthetical":
				case "parenthetical":
					return ScreenWriterXml.SWStyle.Parenthetical;
				case "Dialogue":
				case "dialogue":
					return ScreenWriterXml.SWStyle.Dialogue;
				case "Transition":
				case "transition":
					return ScreenWriterXml.SWStyle.Transition;
				case "Shot":
				case "shot":
					return ScreenWriterXml.SWStyle.Shot;
				case "Title":
				case "title":
					return ScreenWriterXml.SWStyle.Title;
				case "General":
				case "general":
				default:
					return ScreenWriterXml.SWStyle.General;

			}
		}

		/// <summary>
		/// On Enter, the next line after Scene, Action, Dialogue, Shot or Title is Action, after
		/// CharacterName or Parenthetical is Dialogue, and after Transition is Scene.
		/// </summary>
		private static ScreenWriterXml.SWStyle NextStyle(ScreenWriterXml.SWStyle current, bool isEnter, bool emptyLine)
		{
			if (isEnter)
			{
				switch (current)
				{
					case ScreenWriterXml.SWStyle.Scene:
					case ScreenWriterXml.SWStyle.Action:
					case ScreenWriterXml.SWStyle.Dialogue:
					case ScreenWriterXml.SWStyle.Shot:
					case ScreenWriterXml.SWStyle.Title:
						return ScreenWriterXml.SWStyle.Action;
					case ScreenWriterXml.SWStyle.CharacterName:
					case ScreenWriterXml.SWStyle.Parenthetical:
						return ScreenWriterXml.SWStyle.Dialogue;
					case ScreenWriterXml.SWStyle.Transition:
						return ScreenWriterXml.SWStyle.Scene;
					case ScreenWriterXml.SWStyle.General:
					default:
						return ScreenWriterXml.SWStyle.General;
				}
			}
			else if (emptyLine)
			{
				// On an empty line, CharacterName goes to Parenthetical, which then alternates
				// with Dialogue: Parenthetical, Dialogue, Parenthetical.
				switch (current)
				{
					case ScreenWriterXml.SWStyle.Scene:
					case ScreenWriterXml.SWStyle.Action:
					case ScreenWriterXml.SWStyle.Shot:
					case ScreenWriterXml.SWStyle.Title:
						return ScreenWriterXml.SWStyle.Action;
					case ScreenWriterXml.SWStyle.CharacterName:
						return ScreenWriterXml.SWStyle.Parenthetical;
					case ScreenWriterXml.SWStyle.Parenthetical:
						return ScreenWriterXml.SWStyle.Dialogue;
					case ScreenWriterXml.SWStyle.Dialogue:
						return ScreenWriterXml.SWStyle.Parenthetical;
					case ScreenWriterXml.SWStyle.Transition:
						return ScreenWriterXml.SWStyle.Scene;
					case ScreenWriterXml.SWStyle.General:
					default:
						return ScreenWriterXml.SWStyle.General;
				}
			}
			else
			{
				// Otherwise Action, CharacterName, Transition and Scene form a cycle, so Action
				// returns after four steps; Shot stays Shot.
				switch (current)
				{
					case ScreenWriterXml.SWStyle.Scene:
						return ScreenWriterXml.SWStyle.Action;
					case ScreenWriterXml.SWStyle.Action:
						return ScreenWriterXml.SWStyle.CharacterName;
					case ScreenWriterXml.SWStyle.CharacterName:
						return ScreenWriterXml.SWStyle.Transition;
					case ScreenWriterXml.SWStyle.Parenthetical:
						return ScreenWriterXml.SWStyle.Dialogue;
					case ScreenWriterXml.SWStyle.Dialogue:
						return ScreenWriterXml.SWStyle.Parenthetical;
					case ScreenWriterXml.SWStyle.Transition:
						return ScreenWriterXml.SWStyle.Scene;
					case ScreenWriterXml.SWStyle.Shot:
						return ScreenWriterXml.SWStyle.Shot;
					case ScreenWriterXml.SWStyle.Title:
						return ScreenWriterXml.SWStyle.Action;
					case ScreenWriterXml.SWStyle.General:
					default:
						return ScreenWriterXml.SWStyle.General;
				}
			}
		}

		public enum SWStyle
		{
			/// <summary>
			/// Undefined has no name of its own: it writes as General and reads back as General,
			/// and a stored int 0 yields it.
			/// </summary>
			Undefined = 0,
			Scene = 1,
			Action = 2,
			CharacterName = 3,
			Parenthetical = 4,
			Dialogue = 5,
			Transition = 6,
			Shot = 7,
			Title = 8,
			General = 9
		}
	}


}
