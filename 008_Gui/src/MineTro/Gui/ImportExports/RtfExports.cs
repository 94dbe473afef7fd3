using System.Collections.Generic;
using System.Drawing;
using System.Text;
using MineTro.Data;
using PowerGui.Text;

namespace MineTro.GUI.ImportExports
{
    using Document = PowerGui.Text.Document;
    using TextStyle = PowerGui.Text.TextStyle;
    using TX_INCL = MineTro.Data.TX_INCL;

    /// <summary>
    /// Writes the text of maps as RTF: each line a paragraph with its indent, each run of text with
    /// its font, size, bold, italic, underline and colour.
    /// </summary>
    public static class RtfExports
    {
        public static string ToRtf(NMMap map, TX_INCL include)
        {
            return ToRtf(map.ToTextDocument(new TextExportOption(include)));
        }

        public static string ToRtf(NMMapsDoc doc, TX_INCL include)
        {
            return ToRtf(doc.ToTextDocument(new TextExportOption(include)));
        }

        static string ToRtf(Document text)
        {
            var fonts = new List<string>();
            var colors = new List<Color>();
            var body = new StringBuilder();
            string all = text.ToString();
            int line = 0;
            body.Append(@"\pard" + Indent(text, 0));
            foreach (AttributedRange.AttributedItem run in text.TextStyle)
            {
                TextStyle style = new TextStyle(run.Attributes);
                int font = IndexOf(fonts, style.ActualFamily.Name);
                object color = run.Attributes[StyleFlag.ForegroundColor];
                int colorIndex = color is Color && !((Color)color).IsEmpty ? IndexOf(colors, (Color)color) + 1 : 0;
                object underline = run.Attributes[StyleFlag.Underline];
                body.AppendFormat(@"{{\f{0}\fs{1}\cf{2}{3}{4}{5} ", font, (int)(style.EmSize * 2), colorIndex, style.Bold ? @"\b" : "",
                    style.Italic ? @"\i" : "", underline is byte && (byte)underline > 0 ? @"\ul" : "");
                for (int i = run.Location; i < run.NextLocation && i < all.Length; i++)
                {
                    char c = all[i];
                    if (c == '\n')
                        body.Append(@"\par}" + @"\pard" + Indent(text, ++line) + "{ ");
                    else if (c == '\\' || c == '{' || c == '}')
                        body.Append('\\').Append(c);
                    else if (c > 127)
                        body.Append(@"\u" + (short)c + "?");
                    else
                        body.Append(c);
                }
                body.Append('}');
            }
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl");
            for (int i = 0; i < fonts.Count; i++)
                rtf.AppendFormat(@"{{\f{0} {1};}}", i, fonts[i]);
            rtf.Append(@"}{\colortbl;");
            foreach (Color c in colors)
                rtf.AppendFormat(@"\red{0}\green{1}\blue{2};", c.R, c.G, c.B);
            return rtf.Append("}").Append(body).Append(@"\par}").ToString();
        }

        static string Indent(Document text, int line)
        {
            object indent = line < text.LineCount ? text.LineStyle.GetAttribute(line, LineStyleFlag.FirstLineIndent) : null;
            return indent is int ? @"\li" + (int)indent * 20 : "";
        }

        static int IndexOf<T>(List<T> list, T item)
        {
            int index = list.IndexOf(item);
            if (index < 0)
            {
                list.Add(item);
                index = list.Count - 1;
            }
            return index;
        }
    }
}
