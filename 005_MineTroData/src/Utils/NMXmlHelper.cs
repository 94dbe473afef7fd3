/*
 * Converts values to and from an XML layout modeled on NS-style property lists. It covers
 * attachments, fonts, colors, calendar dates, ranges, sizes, points, bounds, byte data, arrays,
 * dictionaries and "inherited" style values. Most readers loop on reader.Read() until their reader
 * is exhausted and pick up child elements by name wherever they occur, so callers should pass a
 * subtree reader scoped to one element. Arrays and dictionaries route their values through
 * ReadGenericFromNSXml and WriteGenericXml, which dispatch on element name or runtime type and
 * recurse back into the array and dictionary code. Numbers are mostly written through XmlConvert,
 * so the text does not depend on the current culture.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils;
using System.Drawing;
using MineTro.Data.Styles;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text.RegularExpressions;
using MineTro.Utils.Logging;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.XPath;
using TZ4Net;
using GNUstep.Foundation;
using GNUstep.AppKit;

namespace MineTro.Data.Utils
{
    /// <summary>
    /// Holds no fields. All state lives in the reader or writer passed to each call, and the only
    /// shared object used is Logger.Shared.
    /// </summary>
    public static class NMXmlHelper
    {
        /// <summary>
        /// Scans every node the reader yields, so a later filename or data element replaces an
        /// earlier one, and either value stays null when its element is absent. The data text is
        /// Base64-decoded, so malformed content throws FormatException from
        /// Convert.FromBase64String. Both name checks run in one pass, so a data element that
        /// directly follows filename is handled without a separate Read.
        /// </summary>
        [DebuggerStepThrough]
        public static NSTextAttachment ReadAttachedText(XmlReader reader)
        {
            string filename = null;
            byte[] data = null;
            while (reader.Read())
            {
                if (reader.Name == "filename")
                    filename = reader.ReadElementContentAsString();
                if (reader.Name == "data")
                {
                    string strData = reader.ReadElementContentAsString();
                    data = Convert.FromBase64String(strData);
                }
            }
            return new NSTextAttachment(filename, data);
        }

        /// <summary>
        /// Writes only the inner elements, so the caller must open and close the surrounding
        /// element. A null or empty file name is left out, as is null or zero-length data, and
        /// ReadAttachedText then returns null for them.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteAttachedText(XmlWriter writer, NSTextAttachment data)
        {
            // filename
            if (!string.IsNullOrEmpty(data.FileName))
                writer.WriteElementString("filename", data.FileName);
            // data
            if (data.Data != null && data.Data.Length > 0)
                writer.WriteElementString("data", Convert.ToBase64String(data.Data));
        }

        /// <summary>
        /// Starts from a default NMWinFont, so any of the four elements that is missing keeps the
        /// constructor's value. size is parsed by ReadElementContentAsFloat in the XML float format
        /// that WriteFloat produces. bold and italic are each handed as a subtree to ReadBoolean,
        /// which yields true only for the text "YES".
        /// </summary>
        [DebuggerStepThrough]
        public static NMWinFont ReadNMWinFont(XmlReader reader)
        {
            NMWinFont font = new NMWinFont();
            while (reader.Read())
            {
                if (reader.Name == "name")
                    font.Name = reader.ReadElementContentAsString();
                if (reader.Name == "size")
                    font.Size = reader.ReadElementContentAsFloat();
                if (reader.Name == "bold")
                    font.Bold = ReadBoolean(reader.ReadSubtree());
                if (reader.Name == "italic")
                    font.Italic = ReadBoolean(reader.ReadSubtree());
            }
            return font;
        }

        /// <summary>
        /// Wraps the fields in an NMWinFont element, the name ReadGenericFromNSXml dispatches to
        /// ReadNMWinFont. bold and italic are written as YES or NO to match ReadBoolean.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNMWinFont(XmlWriter writer, NMWinFont font)
        {
            writer.WriteStartElement("NMWinFont");
            writer.WriteElementString("name", font.Name);
            WriteFloat(writer, "size", font.Size);
            WriteBoolean(writer, "bold", font.Bold);
            WriteBoolean(writer, "italic", font.Italic);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A null value writes no element at all, so readers find nothing and keep their defaults.
        /// An empty string still writes an empty element.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteString(XmlWriter writer, string name, string value)
        {
            if (value != null)
                writer.WriteElementString(name, value);
        }

        /// <summary>
        /// Non-string values go through their own ToString(), which for numbers follows the current
        /// culture, unlike WriteFloat and the XmlConvert calls elsewhere.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteString(XmlWriter writer, string name, object value)
        {
            // if value is null -> nothing written
            if (value != null)
            {
                // if string -> write string directly
                if (value is string)
                    writer.WriteElementString(name, value as string);
                // any other value -> write using value.ToString()
                else
                    writer.WriteElementString(name, value.ToString());
            }
        }

        /// <summary>
        /// XmlConvert.ToString writes the XML Schema float form regardless of the current culture.
        /// For example, 1.5f becomes "1.5", and infinities and NaN become "INF", "-INF" and "NaN".
        /// </summary>
        [DebuggerStepThrough]
        /// give float.ToString() for CultureInfo.InvariantCulture
        public static void WriteFloat(XmlWriter writer, string name, float value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        /// <summary>
        /// The reader must be positioned on the element itself. ReadElementContentAsString then
        /// leaves it on the node after the end tag, and the caller's loop continues from there.
        /// </summary>
        [DebuggerStepThrough]
        /// reads float from float.ToString(CultureInfo.InvariantCulture)
        public static float ReadFloatFromCurrentReaderPosition(XmlReader reader)
        {
            return GetFloatFromString(reader.ReadElementContentAsString());
        }

        /// <summary>
        /// Null or empty text gives 1.0, not 0, so an element with no content reads as one.
        /// Otherwise every "#IND" substring is removed and the rest is parsed by
        /// XmlConvert.ToSingle, which throws FormatException for text outside the XML float format.
        /// For example, "2.5" gives 2.5 and "INF" gives positive infinity.
        /// </summary>
        public static float GetFloatFromString(string value)
        {
            float retVal = 1.0f;
            if (!string.IsNullOrEmpty(value))
            {
                if (value.IndexOf("#IND") != -1)
                    value = value.Replace("#IND", "");

                retVal = XmlConvert.ToSingle(value);
            }

            return retVal;
        }

        /// <summary>
        /// Both values are parsed as floats and then cast to uint, so a fractional "3.7" becomes 3.
        /// Missing elements leave 0, giving an empty range at location 0.
        /// </summary>
        [DebuggerStepThrough]
        public static NSRange ReadNSRange(XmlReader reader)
        {
            uint location = 0;
            uint length = 0;
            while (reader.Read())
            {
                if (reader.Name == "location")
                    location = (uint)reader.ReadElementContentAsFloat();
                if (reader.Name == "length")
                    length = (uint)reader.ReadElementContentAsFloat();
            }
            return new NSRange(location, length);
        }

        /// <summary>
        /// With a null name, location and length are written straight into the element the caller
        /// has open, with no wrapper.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSRange(XmlWriter writer, string name, NSRange range)
        {
            if (name != null)
                writer.WriteStartElement(name);

            WriteString(writer, "location", range.location.ToString());
            WriteString(writer, "length", range.length.ToString());

            if (name != null)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Returns exactly two entries: the standard name at index 0 and the daylight name at index
        /// 1. If a name contains text in parentheses, only the text inside the first pair is kept,
        /// so "Some Zone (ABC)" becomes "ABC". Names without parentheses are kept whole. A new
        /// Regex is built on every call.
        /// </summary>
        private static string[] GetAbbreviation(OlsonTimeZone zone)
        {
            string[] abbreviations = new string[2];
            abbreviations[0] = zone.StandardName;
            abbreviations[1] = zone.DaylightName;
            Regex abbRegex = new Regex(@"\(([^\)]+)\)");
            for (int i = 0; i < abbreviations.Length; i++)
            {
                Match m = abbRegex.Match(abbreviations[i]);
                if (m.Success)
                    abbreviations[i] = m.Groups[1].Value;
            }
            return abbreviations;
        }

        /// <summary>
        /// Uses strict mode, so a date that cannot be parsed is logged as an error. Both modes
        /// return null in that case.
        /// </summary>
        public static DateTime? ReadElementAsNSCalendarDate(XmlReader reader)
        {
            return ReadElementAsNSCalendarDate(reader, false);
        }

        /// <summary>
        /// Reads the builds NSCalendarDate, NSCalendarDate represents a date in the Gregorian calendar
        /// with the ability to set a time zone and even to refer to the date and time relative to the user’s locale.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="ignoreInvalidData"></param>
        /// <returns></returns>
        public static DateTime? ReadElementAsNSCalendarDate(XmlReader reader, bool ignoreInvalidData)
        {
            DateTime? retVal = null;

            // Every component starts at 0, and Int32.TryParse also writes 0 when parsing fails. A
            // missing or bad year, month or day therefore produces text such as "00/00/0000" that
            // DateTime.TryParse rejects, giving null.
            int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
            float utcOffset = 0;
            string timeZone = "";

            // Matches child names anywhere in the reader, so a subtree of the NSCalendarDate
            // element should be passed.
            while (reader.Read())
            {
                // Self-closing elements are skipped and keep their zero or empty defaults.
                if (!reader.IsEmptyElement)
                {
                    if (reader.Name == "year")
                        Int32.TryParse(reader.ReadElementContentAsString(), out year);

                    if (reader.Name == "month")
                        Int32.TryParse(reader.ReadElementContentAsString(), out month);

                    if (reader.Name == "day")
                        Int32.TryParse(reader.ReadElementContentAsString(), out day);

                    if (reader.Name == "hour")
                        Int32.TryParse(reader.ReadElementContentAsString(), out hour);

                    if (reader.Name == "minute")
                        Int32.TryParse(reader.ReadElementContentAsString(), out minute);

                    if (reader.Name == "second")
                        Int32.TryParse(reader.ReadElementContentAsString(), out second);

                    // timeZone is only consulted later, when utc is missing or exactly 0.
                    if (reader.Name == "timeZone")
                        timeZone = reader.ReadElementContentAsString();

                    if (reader.Name == "utc")
                        utcOffset = reader.ReadElementContentAsFloat();
                }
            }

            // Only the hour is clamped into 0 to 23, with a warning. Minute, second, day and month
            // go into the date text unchanged, and an out-of-range one makes the parse fail.
            if (hour < 0)
            {
                Logger.Shared.Log(LogSeverity.Warning, "corrected NSCalendarDate hour from", hour, "to 0");
                hour = 0;
            }
            else if (hour > 23)
            {
                Logger.Shared.Log(LogSeverity.Warning, "corrected NSCalendarDate hour from", hour, "to 23");
                hour = 23;
            }

            // An offset of exactly 0 is treated as absent, and the time-zone name is resolved
            // instead. When GetUTCOffset throws ArgumentException, the error is logged and the
            // offset stays 0.
            double utcOffsetCalc = utcOffset;
            if (utcOffsetCalc == 0)
            {
                try
                {
                    utcOffsetCalc = GetUTCOffset(timeZone);
                }
                catch (ArgumentException ex)
                {
                    Logger.Shared.Log(LogSeverity.Error, ex, "using UTC 0 instead");
                }
            }

            // Builds en-US style text with the numeric offset appended. Month 3 and day 7 become
            // "03/07", and the year is padded to four digits. Hour 9, minute 5 and second 0 give
            // "09:05:00". An offset of -5 is written as "-5" by its own sign, while 2 gets an
            // explicit "+" to become "+2".
            string dateString = String.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2} {6}{7}",
                month, day, year, hour,
                minute, second, utcOffsetCalc < 0 ? "" : "+",
                utcOffsetCalc.ToString());

            DateTime parsedDt;
            // The en-US culture fixes the month/day/year order. AdjustToUniversal turns the parsed
            // time into UTC using the appended offset. ToLocalTime then converts it to the zone of
            // the machine running the code, so the returned value is local time.
            IFormatProvider format = new CultureInfo("en-US", true);
            if (DateTime.TryParse(dateString, format, DateTimeStyles.AdjustToUniversal, out parsedDt))
                retVal = parsedDt.ToLocalTime();
            else if (ignoreInvalidData)
                Logger.Shared.Log(LogSeverity.Warning, "value couldn't be parsed as a DateTime", dateString, "returnin empty datetime");
            else
                Logger.Shared.Log(LogSeverity.Error, "value couldn't be parsed as a DateTime", dateString);
            // Null when the text could not be parsed. ignoreInvalidData only chooses between a
            // warning and an error log.
            return retVal;
        }

        /// <summary>
        /// Resolves a time-zone description to an offset in hours. It tries, in order: blank input,
        /// the two named zero-offset zones, a "GMT"/"UTC" prefix with a number, a fixed table of
        /// names, an Olson database id, and finally every Olson zone's abbreviations. Anything
        /// still unmatched throws ArgumentException, which ReadElementAsNSCalendarDate catches.
        /// </summary>
        private static double GetUTCOffset(string timeZone)
        {
            // Null or whitespace-only input returns 0 with a warning instead of throwing.
            if (timeZone == null || timeZone.Trim().Length == 0)
            {
                Logger.Shared.Log(LogSeverity.Warning, "trying to get UTCOffset from empty timzone", "returnin 0");
                return 0;
            }

            // Both sides are compared in upper case, so this check ignores letter case.
            if (timeZone.ToUpper() == ("GMT Standard Time").ToUpper() ||
                timeZone.ToUpper() == ("UTC Standard Time").ToUpper())
            {
                return 0;
            }
            else if (timeZone.StartsWith("GMT") || timeZone.StartsWith("UTC"))
            {
                // The prefix test above is case-sensitive. The text after the three prefix letters
                // must be a whole number from -12 to 12. "GMT+5" gives 5, "UTC-13" throws for
                // range, and "GMT+5:30" throws because TryParse fails. A bare "GMT" or "UTC" gives
                // 0.
                if (timeZone.Length > 3)
                {
                    int utcOffset;
                    if (!Int32.TryParse(timeZone.Substring(3), out utcOffset))
                        throw new ArgumentException(String.Format("unknown timzone {0}", timeZone));
                    else if (utcOffset > 12 || utcOffset < -12)
                        throw new ArgumentException(String.Format("incorrect value from timezone '{0}' --> '{1}' (should be between +12 and -12)", timeZone, utcOffset.ToString()));
                    else
                        return utcOffset;
                }
                else
                    return 0;
            }

            // Matched in lower case, so the table ignores letter case. Half-hour zones are built
            // from TimeSpan values: 3 hours 30 minutes is 3.5 hours, negated to -3.5 for
            // Newfoundland standard time, and 5 hours 30 minutes gives 5.5 for Indian standard
            // time.
            switch (timeZone.ToLower())
            {
                case "pacific standard time":
                    return -8;
                case "newfoundland standard time":
                    return (TimeSpan.FromHours(3).Add(TimeSpan.FromMinutes(30))).TotalHours * -1;
                case "newfoundland daylight time":
                    return (TimeSpan.FromHours(2).Add(TimeSpan.FromMinutes(30))).TotalHours * -1;
                case "atlantic standard time":
                    return -4;
                case "atlantic daylight time":
                    return -3;
                case "eastern standard time":
                    return -5;
                case "eastern daylight time":
                    return -4;
                case "central standard time":
                    return -6;
                case "central daylight time":
                    return -5;
                case "mountain standard time":
                    return -7;
                case "mountain daylight time":
                    return -6;
                case "alaska standard time":
                    return -9;
                case "alaska daylight time":
                    return -8;
                case "hawaii-aleutian standard time":
                    return -10;
                case "hawaii-aleutian daylight time":
                    return -9;
                case "paris, madrid":
                    return 1;
                case "jerusalem standard time":
                case "fle standard time":
                    return 2;
                case "indian standard time":
                    return (TimeSpan.FromHours(5).Add(TimeSpan.FromMinutes(30))).TotalHours;
                case "aus eastern standard time":
                    return 10;
                case "new zealand standard time":
                    return 12;
                case "west-europa (standaardtijd)":
                    return 1;
            }

            // An ArgumentException from the database lookup is swallowed so that the abbreviation
            // search below gets a turn. RawUtcOffset.Hours is the whole-hour component of a
            // TimeSpan, so a zone at +5:30 yields 5, unlike the fractional table entries above.
            try
            {
                // timezone is database name
                OlsonTimeZone tz = OlsonTimeZone.GetTimeZone(timeZone);
                return tz.RawUtcOffset.Hours;
            }
            catch (ArgumentException)
            {
            }

            // search for time zone name
            foreach (string canonicalName in OlsonTimeZone.AllNames)
            {

                // A linear scan over every known zone, each iteration looking the zone up and
                // running GetAbbreviation on it. Matching against the standard and daylight
                // abbreviations is exact and case-sensitive. The first zone in
                // OlsonTimeZone.AllNames order that matches wins and returns its raw standard
                // offset, even when it was the daylight abbreviation that matched.
                string[] zoneAbbs = (GetAbbreviation(OlsonTimeZone.GetTimeZone(canonicalName)));

                for (int i = 0; i < zoneAbbs.Length; i++)
                {
                    if (timeZone == zoneAbbs[i])
                    {
                        OlsonTimeZone tz = OlsonTimeZone.GetTimeZone(canonicalName);
                        return tz.RawUtcOffset.Hours;
                    }
                }
            }

            // Reached only when no rule above matched.
            throw new ArgumentException(string.Format("could not get UTC offset from timezone {0}", timeZone));
        }


        /// <summary>
        /// Writes without a wrapper element, directly into the element the caller has open.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSCalendarDate(XmlWriter writer, DateTime dtm)
        {
            WriteNSCalendarDate(writer, null, dtm);
        }

        /// <summary>
        /// DateTime.MinValue stands for no date: nothing is written, not even the named wrapper, so
        /// a reader sees the element as missing.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSCalendarDate(XmlWriter writer, string name, DateTime dtm)
        {
            if (dtm == DateTime.MinValue)
                return;
            if (name != null)
                writer.WriteStartElement(name);

            writer.WriteStartElement("NSCalendarDate");
            // The year is padded to four digits and the other parts are unpadded. The reader uses
            // Int32.TryParse, so either form reads back the same.
            WriteString(writer, "year", dtm.Year.ToString("d4"));
            WriteString(writer, "month", dtm.Month.ToString());
            WriteString(writer, "day", dtm.Day.ToString());
            WriteString(writer, "hour", dtm.Hour.ToString());
            WriteString(writer, "minute", dtm.Minute.ToString());
            WriteString(writer, "second", dtm.Second.ToString());
            // utc is the offset of the machine's current time zone at dtm, in hours, and no
            // timeZone element is written. On a machine at UTC+0 this writes 0, which
            // ReadElementAsNSCalendarDate treats as absent. It then resolves GetUTCOffset on an
            // empty name, which also gives 0 after a warning.
            WriteFloat(writer, "utc", (float)(TimeZone.CurrentTimeZone.GetUtcOffset(dtm).TotalHours));
            writer.WriteEndElement();

            if (name != null)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Expects each component as a fraction from 0 to 1, the form WriteNSColor writes. Missing
        /// components stay 0, except alpha, which defaults to 1 so the color is opaque. A
        /// non-self-closing element with no text reads as 1.0 through GetFloatFromString. Like the
        /// other readers, it matches names anywhere in the reader.
        /// </summary>
        [DebuggerStepThrough]
        public static Color ReadColorElement(XmlReader reader)
        {
            float red = 0;
            float green = 0;
            float blue = 0;
            float alpha = 1.0f;

            while (reader.Read())
            {
                if (!reader.IsEmptyElement)
                {
                    if (reader.Name == "redComponent")
                    {
                        red = ReadFloatFromCurrentReaderPosition(reader);
                        red = Math.Min(Math.Max(0, red), 255);
                    }

                    if (reader.Name == "greenComponent")
                    {
                        green = ReadFloatFromCurrentReaderPosition(reader);
                        green = Math.Min(Math.Max(0, green), 255);
                    }

                    if (reader.Name == "blueComponent")
                    {
                        blue = ReadFloatFromCurrentReaderPosition(reader);
                        blue = Math.Min(Math.Max(0, blue), 255);
                    }

                    if (reader.Name == "alphaComponent")
                    {
                        alpha = ReadFloatFromCurrentReaderPosition(reader);
                        alpha = Math.Min(Math.Max(0, alpha), 255);
                    }
                }
            }

            // Scales each fraction by 255 and truncates with the int cast, so 0.5 gives (int)127.5
            // = 127 and 1 gives 255.
            return Color.FromArgb((int)(alpha * 255), (int)(red * 255), (int)(green * 255), (int)(blue * 255));
        }

        /// <summary>
        /// With no name, the NSColor element goes straight into the caller's open element. This is
        /// the form WriteGenericXml uses inside a value or arrayItem.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSColor(XmlWriter writer, Color color)
        {
            WriteNSColor(writer, null, color);
        }

        /// <summary>
        /// Color.Empty writes nothing, not even the named wrapper. Each channel is divided by 255,
        /// so the file holds fractions: R 255 becomes 1 and A 0 becomes 0. ReadColorElement
        /// multiplies them back.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSColor(XmlWriter writer, string name, Color color)
        {
            if (color.IsEmpty)
                return;
            if (name != null)
                writer.WriteStartElement(name);

            writer.WriteStartElement("NSColor");
            WriteFloat(writer, "redComponent", color.R / 255.0f);
            WriteFloat(writer, "greenComponent", color.G / 255.0f);
            WriteFloat(writer, "blueComponent", color.B / 255.0f);
            WriteFloat(writer, "alphaComponent", color.A / 255.0f);
            writer.WriteEndElement();

            if (name != null)
                writer.WriteEndElement();
        }

        /// <param name="value">true writes "YES", false writes "NO"</param>
        [DebuggerStepThrough]
        public static void WriteBoolean(XmlWriter writer, string element, bool value)
        {
            WriteString(writer, element, value ? "YES" : "NO");
        }

        /// <returns>"YES" -> true, "NO" -> false</returns>
        [DebuggerStepThrough]
        public static bool ReadBoolean(XmlReader reader)
        {
            // Returns true once any node in the reader has the exact value "YES", and it stays
            // true for the rest of the read. Other text, including "yes", "1" or "NO", leaves it
            // false. Element and end-tag nodes have empty values and are ignored, and an empty
            // reader returns false. This is a different encoding from the "0"/"1"/"2" form that
            // InitDefaultInheritedBool reads.
            bool retVal = false;
            while (reader.Read())
            {
                if (!retVal && !reader.IsEmptyElement)
                {
                    string data = reader.Value;
                    if (!string.IsNullOrEmpty(data))
                        retVal = data == "YES";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null unless both fontName and size have text and size parses under en-US rules
        /// with only a decimal point allowed. So "12.5" works, while "-1" or "1E2" fail. Otherwise
        /// the name and size go to FontHelper.GetFont.
        /// </summary>
        public static Font ReadNSFontData(XmlReader reader)
        {
            string macName = "";
            string size = "";
            while (reader.Read())
            {
                if (!reader.IsEmptyElement)
                {
                    if (reader.Name == "fontName")
                        macName = reader.ReadElementContentAsString();
                    if (reader.Name == "size")
                        size = reader.ReadElementContentAsString();
                }
            }
            float fSize;
            if (!string.IsNullOrEmpty(macName) && !string.IsNullOrEmpty(size) &&
                float.TryParse(size, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out fSize))
                return FontHelper.GetFont(macName, fSize);
            else
                return null;
        }

        /// <summary>
        /// Writes the NSFont element that ReadGenericFromNSXml dispatches to ReadNSFontData.
        /// WriteGenericXml does not use this path and writes Font values as NMWinFont instead.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSFontData(XmlWriter writer, Font font)
        {
            writer.WriteStartElement("NSFont");
            WriteString(writer, "fontName", FontHelper.GetMacFontName(font));
            WriteFloat(writer, "size", font.Size);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the <see cref="SizeF"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [DebuggerStepThrough]
        public static SizeF ReadSizeF(XmlReader reader)
        {
            // A missing width or height stays 0. Any node named width or height anywhere in the
            // reader is taken, and the last one wins.
            float width = 0;
            float height = 0;
            while (reader.Read())
            {
                if (reader.Name == "width")
                    width = reader.ReadElementContentAsFloat();

                if (reader.Name == "height")
                    height = reader.ReadElementContentAsFloat();
            }
            return new SizeF(width, height);
        }

        /// <summary>
        /// Always opens an element with the given name, unlike WritePointF and WriteNSRange, which
        /// allow a null name.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteSizeF(XmlWriter writer, string name, SizeF size)
        {
            writer.WriteStartElement(name);
            WriteFloat(writer, "width", size.Width);
            WriteFloat(writer, "height", size.Height);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the PointF.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [DebuggerStepThrough]
        public static PointF ReadPointF(XmlReader reader)
        {
            // Same scheme as ReadSizeF: missing coordinates stay 0, and the last x or y node in
            // the reader wins.
            float x = 0;
            float y = 0;
            while (reader.Read())
            {
                if (reader.Name == "x")
                    x = reader.ReadElementContentAsFloat();

                if (reader.Name == "y")
                    y = reader.ReadElementContentAsFloat();
            }
            return new PointF(x, y);
        }

        /// <summary>
        /// With a null name, the x and y elements land directly in the element the caller has open.
        /// </summary>
        [DebuggerStepThrough]
        public static void WritePointF(XmlWriter writer, string name, PointF value)
        {
            if (name != null)
                writer.WriteStartElement(name);

            WriteFloat(writer, "x", value.X);
            WriteFloat(writer, "y", value.Y);

            if (name != null)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Pairs each key element with the next value element and stores the value's text under
        /// that key, replacing any earlier entry with the same key. The key is cleared after each
        /// value, so a value with no key before it is logged and dropped. The log call itself reads
        /// that value's text, which moves the reader past it. A self-closing value stores nothing.
        /// Values must be plain text, since ReadElementContentAsString throws XmlException on
        /// nested elements.
        /// </summary>
        public static void FillDictionaryFromNSDictionaryNode(IDictionary<string, string> target, XmlReader reader)
        {
            bool aDictionaryItemHasPassed = false;
            string key = null;
            while (reader.Read())
            {
                if (reader.Name == "key")
                    key = reader.ReadElementContentAsString();
                // only NSStrings are supported so far
                if (reader.Name == "value")
                {
                    if (key == null)
                    {
                        if (!aDictionaryItemHasPassed)
                            Logger.Shared.Log(LogSeverity.Warning, "unexpected data when parsing NSDictionary",
                                string.Format("no key was found before reading value: {0}", reader.ReadElementContentAsString()), "value was ignored");
                        else
                            aDictionaryItemHasPassed = false;
                    }
                    else
                    {
                        if (!reader.IsEmptyElement)
                            target[key] = reader.ReadElementContentAsString();
                        key = null;
                    }
                }
            }
        }

        /// <summary>
        /// Passes no undo source, so nested dictionaries are built as plain Dictionary instances.
        /// </summary>
        public static void FillDictionaryFromNSDictionaryNode(IDictionary<string, object> target, XmlReader reader)
        {
            FillDictionaryFromNSDictionaryNode(target, reader, null);
        }

        /// <param name="target"></param>
        /// <param name="reader"></param>
        /// <param name="source">a source for creating UndoableDictionary - setting to null uses Dictionary istead)</param>
        public static void FillDictionaryFromNSDictionaryNode(IDictionary<string, object> target, XmlReader reader, IUndoSource source)
        {
            // Reads dictionaryItem key/value pairs into target, replacing existing keys.
            // Old-format values hold text directly and are stored as strings. Values holding a
            // typed element are decoded by ReadGenericFromNSXml. The undo source is passed on, so
            // nested dictionaries become UndoableDictionary when it is set.
            bool aDictionaryItemHasPassed = false;
            string key = null;
            while (reader.Read())
            {
                if (reader.Name == "key")
                    key = reader.ReadElementContentAsString();

                // XmlNodeType.Elemeent -> data is in child nodes
                // XmlNodeType.Text -> data is actually between two tags (old format)
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "value")
                {
                    if (key == null)
                    {
                        if (!aDictionaryItemHasPassed)
                            Logger.Shared.Log(LogSeverity.Warning, "unexpected data when parsing NSDictionary", "no key was found before reading value", "value was ignored");
                        else
                            aDictionaryItemHasPassed = false;
                    }
                    else
                    {
                        try
                        {
                            // A self-closing value drops its key without storing anything, so the
                            // key is absent from target rather than mapped to an empty string.
                            if (reader.IsEmptyElement)
                            {
                                key = null;
                            }
                            else
                            {
                                // Remembers the value element's depth, then skips whitespace,
                                // comments and other nodes until the first element or text inside
                                // it.
                                int prevDpeth = reader.Depth;
                                while (reader.Read() && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.Text)
                                {
                                }

                                // A text node means the old format, and the raw text is stored as
                                // a string: <value>abc</value> stores "abc".
                                if (reader.HasValue)
                                {
                                    target[key] = reader.Value;
                                }
                                else
                                {
                                    // A nested element is decoded from a subtree reader starting
                                    // at it. A null result is logged and the key is not stored.
                                    object value = ReadGenericFromNSXml(reader.ReadSubtree(), source);
                                    if (value == null)
                                    {
                                        Logger.Shared.Log(LogSeverity.Error, string.Format("could not get value for key {0} - name {1}", key, reader.Name));
                                        key = null;
                                    }
                                    else
                                    {
                                        target[key] = value;
                                    }
                                }

                                // Reads on until the reader is back at the value element's depth.
                                // Whatever the subtree reader left unread is skipped, and the
                                // outer loop resumes at the level of the value.
                                while (reader.Depth > prevDpeth)
                                    reader.Read();
                            }
                        }
                        catch (XmlException e)
                        {
                            // An XmlException for one value is logged, and parsing continues with
                            // the next item.
                            Logger.Shared.Log(LogSeverity.Error, "could not get value fron item", reader.Name, e);
                        }
                        // The key is cleared on every path, so each key pairs with at most one
                        // value.
                        key = null;
                    }
                }
            }
        }

        /// <summary>
        /// The do-while tests the current node before the first Read. The method therefore works
        /// both on a fresh subtree reader and on a reader already sitting on the NSArray element,
        /// as ReadGenericFromNSXml passes it. Each non-empty arrayItem is decoded from its own
        /// subtree. Self-closing items and items that decode to null are dropped, so the result can
        /// be shorter than the array that was written.
        /// </summary>
        public static object[] ReadNSArray(XmlReader reader)
        {
            List<object> list = new List<object>();
            do
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "arrayItem")
                {
                    object obj = ReadGenericFromNSXml(reader.ReadSubtree());
                    if (obj != null)
                        list.Add(obj);
                }
            }
            while (reader.Read());
            return list.ToArray();
        }

        /// <summary>
        /// Strings go straight in as the text of arrayItem, which ReadGenericFromNSXml returns as a
        /// string, and anything else goes through WriteGenericXml inside an arrayItem. A null entry
        /// reaches WriteGenericXml's error log and leaves an arrayItem with no content, which
        /// ReadNSArray skips.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSArray(XmlWriter writer, string name, object[] value)
        {
            if (!string.IsNullOrEmpty(name))
                writer.WriteStartElement(name);

            writer.WriteStartElement("NSArray");
            foreach (object o in value)
            {
                if (o is string)
                    writer.WriteElementString("arrayItem", o as string);
                else
                    WriteGenericXml(writer, "arrayItem", o);
            }
            writer.WriteEndElement();

            if (!string.IsNullOrEmpty(name))
                writer.WriteEndElement();
        }

        /// <summary>
        /// Returns a zero-length array, not null, when no non-empty NSData element is found. If
        /// several appear, the last one wins. Content is Base64-decoded, and malformed text throws
        /// FormatException.
        /// </summary>
        [DebuggerStepThrough]
        public static byte[] ReadNSData(XmlReader reader)
        {
            byte[] retVal = new byte[0];
            do
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "NSData")
                {
                    string value = reader.ReadElementContentAsString();
                    retVal = Convert.FromBase64String(value);
                }
            }
            while (reader.Read());
            return retVal;
        }

        /// <summary>
        /// A null or empty name writes the NSData element straight into the caller's open element.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSData(XmlWriter writer, string name, byte[] data)
        {
            if (!string.IsNullOrEmpty(name))
                writer.WriteStartElement(name);
            writer.WriteElementString("NSData", Convert.ToBase64String(data));
            if (!string.IsNullOrEmpty(name))
                writer.WriteEndElement();
        }

        /// <summary>
        /// Reads generic NSDictionary, NSArray, NMStyle, NSData, NSColor, NSNumber or node value from XML
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>Dictionary{string, Object} for NSDictionary,<br />
        /// object[] for NSArray,<br />
        /// Style for NMStyle,<br />
        /// byte[] for NSData,<br />
        /// float for NSNumber,<br />
        /// Color for NSColor,<br />
        /// string for node value
        /// </returns>
        [DebuggerStepThrough]
        private static object ReadGenericFromNSXml(XmlReader reader)
        {
            // Passes no undo source, so any dictionary it returns is a plain Dictionary.
            return ReadGenericFromNSXml(reader, null);
        }

        /// <param name="reader"></param>
        /// <param name="source">source of undo let functionality (nullable)</param>
        /// <returns>a value of the node</returns>
        [DebuggerStepThrough]
        private static object ReadGenericFromNSXml(XmlReader reader, IUndoSource source)
        {
            // Walks the reader from its current node and returns on the first element or text node
            // it can turn into a value. The branch order sets precedence: known NS element names
            // first, then any other element's content through ReadElementContentAsObject.
            // Whitespace nodes are neither Element nor Text and are passed over. Returns null if
            // the reader ends without producing a value.
            do
            {
                // For an arrayItem, continue jumps to the loop condition, so reader.Read() moves
                // into the item's children.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // arrayItem elements carry no value themselves, the value is read from their content
                    if (reader.Name.Equals("arrayItem", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (reader.Name == "NSDictionary")
                    {
                        IDictionary<string, object> dictionary;
                        // Nested dictionaries become UndoableDictionary only when a source is
                        // given. Arrays are read through ReadNSArray, which calls the source-less
                        // overload, so dictionaries inside arrays are always plain Dictionary.
                        if (source != null)
                            dictionary = new UndoableDictionary<string, object>(source);
                        else
                            dictionary = new Dictionary<string, object>();
                        FillDictionaryFromNSDictionaryNode(dictionary, reader, source);
                        return dictionary;
                    }
                    if (reader.Name == "NSArray")
                    {
                        return ReadNSArray(reader);
                    }
                    if (reader.Name == "NSNumber")
                    {
                        // NSNumber is converted to float whatever was written. An int, double or
                        // bool stored by WriteGenericXml therefore reads back as a float; true,
                        // written as 1, is one example.
                        return NumericConverter.ConvertTo<float>(reader.ReadElementContentAsString());
                    }
                    if (reader.Name == "NSColor")
                    {
                        return ReadColorElement(reader);
                    }
                    if (reader.Name == "NSFont")
                    {
                        return ReadNSFontData(reader);
                    }
                    if (reader.Name == "NMWinFont")
                    {
                        return ReadNMWinFont(reader);
                    }
                    if (reader.Name == "NSData")
                    {
                        return ReadNSData(reader);
                    }
                    if (reader.Name == "NMStyle")
                    {
                        // The Style reads itself from the reader positioned on the NMStyle
                        // element.
                        Styles.Style s = new Styles.Style();
                        s.ReadXml(reader);
                        return s;
                    }
                    try
                    {
                        // Other element names return their content as untyped text through
                        // ReadElementContentAsObject. An XmlException is logged as a warning, and
                        // the walk goes on with the next node.
                        return reader.ReadElementContentAsObject();
                    }
                    catch (XmlException e)
                    {
                        Logger.Shared.Log(LogSeverity.Warning, "couldn't read generic NSXml element", e);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    // A bare text node, as inside an arrayItem written from a string, is returned
                    // as that string.
                    return reader.Value;
                }
            }
            while (reader.Read());
            return null;
        }

        /// <summary>
        /// Writes value under an optional wrapper element, choosing the typed element by runtime
        /// type in the order shown. A bool is first turned into 1 or 0, so it is written as an
        /// NSNumber. Strings are not handled here, because WriteNSArray and WriteNSDictionary write
        /// them as plain text first. A string or any other unlisted type is logged as an error and
        /// leaves the wrapper empty.
        /// </summary>
        [DebuggerStepThrough]
        private static void WriteGenericXml(XmlWriter writer, string name, object value)
        {
            if (!string.IsNullOrEmpty(name))
                writer.WriteStartElement(name);

            if (value is bool)
                value = (bool)value ? 1 : 0;

            if (value is byte[])
            {
                WriteNSData(writer, null, (byte[])value);
            }
            else if (value is Color)
            {
                WriteNSColor(writer, (Color)value);
            }
            else if (value is IDictionary<string, string>)
            {
                // IDictionary<string, string> is tested before IDictionary<string, object> and is
                // copied into an object dictionary before writing.
                WriteNSDictionary(writer, value as IDictionary<string, string>);
            }
            else if (value is IDictionary<string, object>)
            {
                WriteNSDictionary(writer, value as IDictionary<string, object>);
            }
            else if (value is NMWinFont || value is Font)
            {
                // A Font is converted to NMWinFont before writing, so it reads back as an
                // NMWinFont rather than a Font.
                if (value is Font)
                    WriteNMWinFont(writer, new NMWinFont(value as Font));
                else
                    WriteNMWinFont(writer, (NMWinFont)value);
            }
            else if (value is object[])
            {
                // Array covariance makes a string[] count as object[], so it is written as an
                // NSArray of text items.
                WriteNSArray(writer, null, (object[])value);
            }
            else if (value is double)
            {
                // XmlConvert gives culture-independent numbers, which the reader converts back to
                // float.
                writer.WriteElementString("NSNumber", XmlConvert.ToString((double)value));
            }
            else if (value is int)
            {
                writer.WriteElementString("NSNumber", XmlConvert.ToString((int)value));
            }
            else if (value is float)
            {
                writer.WriteElementString("NSNumber", XmlConvert.ToString((float)value));
            }
            else if (value is Styles.Style)
            {
                // The end tag is written in finally, so the NMStyle element is closed even when
                // Style.WriteXml throws, before the exception propagates.
                writer.WriteStartElement("NMStyle");
                try
                {
                    ((Styles.Style)value).WriteXml(writer);
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }
            else
            {
                Logger.Shared.Log(LogSeverity.Error, "could not write value to NSDictionary - no appropriate writing method found", value);
            }

            if (!string.IsNullOrEmpty(name))
                writer.WriteEndElement();
        }

        /// <summary>
        /// A null dictionary writes nothing. Without this check, the copying overload would throw
        /// when enumerating null.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSDictionary(XmlWriter writer, IDictionary<string, string> dictionary)
        {
            if (dictionary != null)
                WriteNSDictionary(writer, null, dictionary);
        }

        /// <summary>
        /// No null check is needed here, since the named overload already skips a null or empty
        /// dictionary.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSDictionary(XmlWriter writer, IDictionary<string, object> dictionary)
        {
            WriteNSDictionary(writer, null, dictionary);
        }

        /// <summary>
        /// Copies the entries into a Dictionary&lt;string, object&gt; so they share the object
        /// writer. Their string values are then written as plain text.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSDictionary(XmlWriter writer, string name, IDictionary<string, string> dictionary)
        {
            Dictionary<string, object> newDictionary = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> kv in dictionary)
                newDictionary[kv.Key] = kv.Value;
            WriteNSDictionary(writer, name, newDictionary);
        }

        /// <summary>
        /// A null or empty dictionary writes nothing, not even the named wrapper, and entries with
        /// a null key or value are skipped. Each remaining entry becomes a dictionaryItem with key
        /// and value. String values are written as text, the old format that
        /// FillDictionaryFromNSDictionaryNode stores directly. Other values go through
        /// WriteGenericXml as a typed element.
        /// </summary>
        [DebuggerStepThrough]
        public static void WriteNSDictionary(XmlWriter writer, string name, IDictionary<string, object> dictionary)
        {
            if (dictionary != null && dictionary.Count > 0)
            {
                if (name != null)
                    writer.WriteStartElement(name);

                writer.WriteStartElement("NSDictionary");
                foreach (KeyValuePair<string, object> kv in dictionary)
                {
                    if (kv.Key != null && kv.Value != null)
                    {
                        writer.WriteStartElement("dictionaryItem");
                        writer.WriteElementString("key", kv.Key);

                        if (kv.Value is string)
                            writer.WriteElementString("value", kv.Value as string);
                        else
                            WriteGenericXml(writer, "value", kv.Value);

                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                if (name != null)
                    writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Always writes a fixed bounds element holding x, y, width and height in XML float form.
        /// </summary>
        public static void WriteBounds(XmlWriter writer, RectangleF value)
        {
            writer.WriteStartElement("bounds");
            WriteFloat(writer, "x", value.X);
            WriteFloat(writer, "y", value.Y);
            WriteFloat(writer, "width", value.Width);
            WriteFloat(writer, "height", value.Height);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts from an empty rectangle, so a missing coordinate stays 0, but a present element
        /// with no text goes through GetFloatFromString and becomes 1.0. Like the other readers, it
        /// takes any node named x, y, width or height anywhere in the reader.
        /// </summary>
        public static RectangleF ReadBounds(XmlReader reader)
        {
            RectangleF value = new RectangleF();
            while (reader.Read())
            {
                if (reader.Name == "x")
                    value.X = GetFloatFromString(reader.ReadElementContentAsString());
                if (reader.Name == "y")
                    value.Y = GetFloatFromString(reader.ReadElementContentAsString());
                if (reader.Name == "width")
                    value.Width = GetFloatFromString(reader.ReadElementContentAsString());
                if (reader.Name == "height")
                    value.Height = GetFloatFromString(reader.ReadElementContentAsString());
            }
            return value;
        }

        /// <summary>
        /// Forwards to the delegate overload with setters bound to obj.
        /// </summary>
        public static void InitDefaultInheritedInt(XPathNavigator node, InheritedObject<int> obj)
        {
            InitDefaultInheritedInt(node, v => obj.Inherits = v, i => obj.Value = i);
        }

        /// <summary>
        /// A node value of -1 leaves the target untouched, and any other integer goes to setvalue.
        /// A null node also changes nothing. ValueAsInt throws if the text is not an integer.
        /// </summary>
        public static void InitDefaultInheritedInt(XPathNavigator node, Action<bool> setinherits, Action<int> setvalue)
        {
            if (node != null)
            {
                int i = node.ValueAsInt;
                if (i != -1)
                    setvalue(i);
            }
        }

        public static void InitDefaultInheritedFloat(XPathNavigator node, InheritedObject<float> obj)
        {
            InitDefaultInheritedFloat(node, v => obj.Inherits = v, f => obj.Value = f);
        }

        /// <summary>
        /// Same rule for floats: the node is read as a double, narrowed to float and compared
        /// exactly with -1, which the writer emits for inherited values.
        /// </summary>
        public static void InitDefaultInheritedFloat(XPathNavigator node, Action<bool> setinherits, Action<float> setvalue)
        {
            if (node != null)
            {
                float f = (float)node.ValueAsDouble;
                if (f != -1)
                    setvalue(f);
            }
        }

        public static void WriteDefaultInheritedFloat(XmlWriter writer, string name, InheritedObject<float> obj)
        {
            WriteDefaultInheritedFloat(writer, name, obj.Inherits, obj.Value);
        }

        /// <summary>
        /// An inherited value is written as -1 in place of the value. -1 is therefore the sentinel
        /// and cannot also be kept as an ordinary value; on reading, -1 leaves the target as it
        /// was.
        /// </summary>
        public static void WriteDefaultInheritedFloat(XmlWriter writer, string name, bool inherits, float fvalue)
        {
            float f = inherits ? -1 : fvalue;
            WriteFloat(writer, name, f);
        }

        public static void WriteDefaultInheritedInt(XmlWriter writer, string name, InheritedObject<int> obj)
        {
            WriteDefaultInheritedInt(writer, name, obj.Inherits, obj.InternalValue);
        }

        /// <summary>
        /// Inherited values are written as "-1", and other values as the integer's ToString().
        /// </summary>
        public static void WriteDefaultInheritedInt(XmlWriter writer, string name, bool inherits, int intValue)
        {
            string i = inherits ? "-1" : intValue.ToString();
            WriteString(writer, name, i);
        }

        public static void InitDefaultInheritedBool(XPathNavigator node, InheritedObject<bool> obj)
        {
            InitDefaultInheritedBool(node, b => obj.Inherits = b, b => obj.Value = b);
        }

        /// <summary>
        /// Case-insensitive: "0" or "NO" sets false, "1" or "YES" sets true, and "2" or "-1" marks
        /// the object as inherited without touching its value. Anything else, including an empty
        /// string, is logged as an error and changes nothing.
        /// </summary>
        public static void InitDefaultInheritedBool(XPathNavigator node, Action<bool> setinherit, Action<bool> setvalue)
        {
            if (node != null)
            {
                string s = node.Value;
                string upperS = s.ToUpper();
                switch (upperS)
                {
                    case "0":
                    case "NO":
                        setvalue(false);
                        break;
                    case "YES":
                    case "1":
                        setvalue(true);
                        break;
                    case "2":
                    case "-1":
                        setinherit(true);
                        break;
                    default:
                        Logger.Shared.Log(LogSeverity.Error, string.Format("unexpected value for inherited bool object: {0}", s));
                        break;
                }
            }
        }

        public static void WriteDefaultInheritedBool(XmlWriter writer, string name, InheritedObject<bool> obj)
        {
            WriteDefaultInheritedBool(writer, name, obj.Inherits, obj.InternalValue);
        }

        /// <summary>
        /// Writes "2" for inherited, otherwise "1" or "0", all of which InitDefaultInheritedBool
        /// accepts.
        /// </summary>
        public static void WriteDefaultInheritedBool(XmlWriter writer, string name, bool inherits, bool value)
        {
            string s = inherits ? "2" : (value ? "1" : "0");
            WriteString(writer, name, s);
        }

        /// <summary>
        /// The node text becomes the value whenever the node exists, even if it is empty. A missing
        /// node leaves obj as it was.
        /// </summary>
        public static void InitDefaultInheritedString(XPathNavigator node, InheritedObject<string> obj)
        {
            if (node != null)
                obj.Value = node.Value;
        }

        /// <summary>
        /// Neither an inherited string nor a null value is written. On reading, the node is then
        /// missing and obj keeps its state.
        /// </summary>
        public static void WriteDefaultInheritedString(XmlWriter writer, string name, InheritedObject<string> obj)
        {
            if (obj.Inherits)
                return;
            WriteString(writer, name, obj.Value);
        }

        public static void InitDefaultInheritedColor(XPathNavigator node, InheritedObject<Color> obj)
        {
            InitDefaultInheritedColor(node, b => obj.Inherits = b, c => obj.Value = c);
        }

        /// <summary>
        /// The node's subtree is parsed by ReadColorElement, so the usual fraction scaling and
        /// defaults apply.
        /// </summary>
        public static void InitDefaultInheritedColor(XPathNavigator node, Action<bool> setinherits, Action<Color> setvalue)
        {
            if (node != null)
                setvalue(ReadColorElement(node.ReadSubtree()));
        }

        public static void WriteDefaultInheritedColor(XmlWriter writer, string name, InheritedObject<Color> obj)
        {
            WriteDefaultInheritedColor(writer, name, obj.Inherits, obj.Value);
        }

        /// <summary>
        /// Inherited colors write nothing, and neither does Color.Empty, through WriteNSColor.
        /// </summary>
        public static void WriteDefaultInheritedColor(XmlWriter writer, string name, bool inherits, Color value)
        {
            if (inherits)
                return;
            WriteNSColor(writer, name, value);
        }

        /// <summary>
        /// Converts a raw value into the enum T, falling back to default(T).
        /// </summary>
        public static class EnumReader<T>
        {
            /// <summary>
            /// Throws ArgumentException when T is not an enum. The value is first converted to the
            /// enum's underlying type, so an int 3 for a byte-based enum becomes a byte 3 that can
            /// be unboxed as T. Convert.ChangeType throws if the value does not fit, such as 300
            /// for a byte. A value with no named member, including a combination of flags, is
            /// logged and replaced by default(T), and null also gives default(T).
            /// </summary>
            public static T Read(object value)
            {
                if (!typeof(T).IsEnum)
                    throw new ArgumentException(string.Format("T ({0}) is not an Enum", typeof(T).ToString()));
                if (value != null)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)));
                    if (Enum.IsDefined(typeof(T), value))
                        return (T)value;
                    else
                        Logger.Shared.Log(LogSeverity.Warning, string.Format("value '{0}' is not defined in enum of type '{1}'",
                            value, typeof(T).ToString()), string.Format("value was ignored (default value '{0}' was used instead)", default(T).ToString()));
                }
                return default(T);
            }
        }

        /// <summary>
        /// Reads and writes enum values of InheritedObject, with -1 standing for inherited.
        /// </summary>
        public class InheritedEnumHelper<T>
        {
            public static void InitFromNode(XPathNavigator node, InheritedObject<T> obj)
            {
                InitFromNode(node, b => obj.Inherits = b, t => obj.Value = t);
            }

            /// <summary>
            /// -1 marks inheritance without touching the value. Any other integer goes through
            /// EnumReader&lt;T&gt;, so undefined numbers become default(T).
            /// </summary>
            public static void InitFromNode(XPathNavigator node, Action<bool> setinherit, Action<T> setvalue)
            {
                if (node != null)
                {
                    int i = node.ValueAsInt;
                    if (i == -1)
                        setinherit(true);
                    else
                        setvalue(EnumReader<T>.Read(i));
                }
            }

            public static void Write(XmlWriter writer, string name, InheritedObject<T> obj)
            {
                Write(writer, name, obj.Inherits, obj.Value);
            }

            /// <summary>
            /// Inherited values and values with no named member both write "-1", so an undefined
            /// value reads back as inherited. Defined values are written as their Int32 number.
            /// </summary>
            public static void Write(XmlWriter writer, string name, bool inherits, T t)
            {
                string value = "-1";
                if (!inherits)
                {
                    Type type = typeof(T); // type can only be an enum
                    if (Enum.IsDefined(type, t))
                        value = Convert.ToInt32(t).ToString();
                }
                WriteString(writer, name, value);
            }
        }
    }
}
