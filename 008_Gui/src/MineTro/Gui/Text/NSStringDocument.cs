/*
 * Converts text between GNUstep strings and the PowerGui Text Document model, in both directions.
 * The plain-string conversions carry only the characters. Reading an NSAttributedString walks its
 * attribute runs: font, underline, strikeout, colours, link, baseline offset and kerning become
 * document text styles, image attachments become graphics, and paragraph styles become line
 * styles. Run positions are shifted by amounts derived from the CRLF pairs in the text. Writing
 * goes the other way in three passes over text styles, graphics and line styles, all using the
 * attribute-name keys declared here.
 */
using System;
using System.Text;
using System.Drawing;

using NScribe;
using PowerGui.Text;
using PowerGui.Utils;
using GNUstep.Foundation;
using GNUstep.AppKit;

namespace MineTro.GUI.Text {
    public class NSStringDocument
    {
        /// <summary>
        /// Used as the fallback family when a run's font is inferred from its attributes.
        /// </summary>
        private static FontFamily defaultFontFamily=FontFamily.GenericSansSerif;
        public static FontFamily DefaultFont{ 
            get{ return defaultFontFamily;} 
            // Assigning null restores GenericSansSerif, so the getter never returns null.
            set{ if(value==null) value =FontFamily.GenericSansSerif;  defaultFontFamily = value; }
        }

        #region NSAttributedString keys
        /// <summary>
        /// These key objects are used both to read run dictionaries and to build them, so both
        /// conversions look under the same keys.
        /// </summary>
        public static readonly NSString NSFontAttributeName = new NSString("NSFontAttributeName");
        public static readonly NSString NSUnderlineStyleAttributeName = new NSString("NSUnderlineStyleAttributeName");
        public static readonly NSString NSParagraphStyleAttributeName = new NSString("NSParagraphStyleAttributeName");
        public static readonly NSString NSForegroundColorAttributeName = new NSString("NSForegroundColorAttributeName");
        public static readonly NSString NSBackgroundColorDocumentAttribute = new NSString("NSBackgroundColorDocumentAttribute");
        public static readonly NSString NSAttachmentAttributeName = new NSString("NSAttachmentAttributeName");
        public static readonly NSString NSLigatureAttributeName = new NSString("NSLigatureAttributeName");
        public static readonly NSString NSSuperscriptAttributeName = new NSString("NSSuperScriptAttributeName");
        public static readonly NSString NSBaselineOffsetAttributeName = new NSString("NSBaselineOffsetAttributeName");
        public static readonly NSString NSKernAttributeName = new NSString("NSKernAttributeName");
        public static readonly NSString NSStrokeWidthAttributeName = new NSString("NSStrokeWidthAttributeName");
        public static readonly NSString NSStrokeColorAttributeName = new NSString("NSStrokeColorAttributeName");
        public static readonly NSString NSUnderlineColorAttributeName = new NSString("NSUnderlineColorAttributeName");
        public static readonly NSString NSStrikethroughStyleAttributeName = new NSString("NSStrikethroughStyleAttributeName");
        public static readonly NSString NSStrikethroughColorAttributeName = new NSString("NSStrikethroughColorAttributeName");
        public static readonly NSString NSShadowAttributeName = new NSString("NSShadowAttributeName");
        public static readonly NSString NSObliquenessAttributeName = new NSString("NSObliquenessAttributeName");
        public static readonly NSString NSExpansionAttributeName = new NSString("NSExpansionAttributeName");
        public static readonly NSString NSCursorAttributeName = new NSString("NSCursorAttributeName");
        public static readonly NSString NSToolTipAttributeName = new NSString("NSToolTipAttributeName");
        public static readonly NSString NSGlyphInfoAttributeName = new NSString("NSGlyphInfoAttributeName");
        public static readonly NSString NSLinkAttributeName = new NSString("NSLinkAttributeName");
        #endregion

        /// <summary>
        /// Only the characters are carried over; a null string gives null.
        /// </summary>
        public static Document GetDocument(NSString str){
            if (str == null) return null;

            return new Document(str.ToString());
    	}

    	/// <summary>
    	/// Plain text only; any styles, graphics or line styles in the document are lost.
    	/// </summary>
    	public static NSString GetString(Document doc){
            if (doc == null) return null;
    		return new NSString(doc.ToString());
    	}

        /// <summary>
        /// Unlike the plain overload, a null attributed string gives an empty Document rather than
        /// null.
        /// </summary>
        public static Document GetDocument(NSAttributedString attr) {
            if (attr == null) {
                return new Document();
            }

            // Records the position of each '\r' that is directly followed by '\n'. These positions
            // are what the run locations and lengths are later shifted by.
            OrderedSet<int> lines = new OrderedSet<int>();
            String str = attr.String().ToString();
    		for (int i=0, n=str.Length; i<n; i++) {
    			if(str[i]=='\r' && i < n-1 && str[i+1]=='\n'){
    				lines.Add(i);
    			}
    		}

            Document doc=new Document(str);
    		
    		uint index = 0;
    		// Each pass handles one attribute run and moves index past it by the run's effective
    		// length.
    		while (index < str.Length) {
                NSRange effectiveRange=new NSRange();
                NSDictionary dict = attr.AttributesAtIndexEffectiveRange(index, ref effectiveRange);
    
    			// offset is taken from the CRLF positions up to the run's end minus those up to
    			// its start, and is taken off the run length. index1, once incremented, is taken
    			// off the run location.
    			int index1 = lines.FloorIndex((int)(index)), index2 = lines.FloorIndex((int)((index + effectiveRange.length)));
    			int offset = index2-index1;
    			index1++;
    
                if (dict != null) {
    				TextStyle ts = new TextStyle();
    				// If no font can be inferred, the text style's family, bold, italic and size
    				// are left unset.
    				Font font = FontManager.InferFont(dict, DefaultFont);
    
    				if (font!=null) {
    					ts.FontFamily =  font.FontFamily.Name;
    					ts.Bold = (font.Style & FontStyle.Bold)!=0;
    					ts.Italic = (font.Style & FontStyle.Italic)!=0;
    					ts.EmSize = font.SizeInPoints;
    				}
                    NSNumber under =   (NSNumber)dict.ObjectForKey(NSUnderlineStyleAttributeName);
                    NSNumber strikeo =   (NSNumber)dict.ObjectForKey(NSStrikethroughStyleAttributeName);
                    if (under != null) {
    					ts.Underline = (byte)under.IntValue();
    				}
                    ts.UnderlineColor = (NSColor)dict.ObjectForKey(NSUnderlineColorAttributeName);
                    if (strikeo != null) {
    					ts.Strikeout=(byte)strikeo.IntValue();
    				}
                    ts.StrikeoutColor =  (NSColor)dict.ObjectForKey(NSStrikethroughColorAttributeName);
    
    				ts.ForeColor =  (NSColor)dict.ObjectForKey(NSForegroundColorAttributeName);
                    NSURL link = (NSURL)dict.ObjectForKey(NSLinkAttributeName);
                    if (link != null) {
    					ts.Link = link.AbsoluteString().ToString();
    				}
    
                    NSNumber num = (NSNumber)dict.ObjectForKey(NSBaselineOffsetAttributeName);
                    if (num != null) {
    					ts.BaseLineOffset = num.FloatValue();
    				}
    
                    num =  (NSNumber)dict.ObjectForKey(NSKernAttributeName);
                    if (num != null) {
    					ts.Kerning = num.FloatValue();
    				}
    
    				// Text styles for the run are applied before its attachment and line style,
    				// using the same shifted range.
    				doc.ApplyTextStyles((int)effectiveRange.location-index1, (int)effectiveRange.length-offset, ts.ToHashtable());
    
                    NSTextAttachment att = (NSTextAttachment)dict.ObjectForKey(NSAttachmentAttributeName);
                    if (att != null) {
                        NSFileWrapper wrapper = att.FileWrapper();
                        // The attachment's file bytes are read and decoded through
                        // ImageUtil.GetImage.
                        byte[] img = wrapper.RegularFileContents().GetBytes();
                        string filename=null;
                        if (wrapper.Filename() != null){
                            filename = wrapper.Filename().ToString();
                        }
                        Image image =ImageUtil.GetImage(img);
    
                        // When the bytes cannot be decoded into an Image, the attachment is
                        // dropped.
                        if (image != null) {
    						ImageGraphic ri = new ImageGraphic(image, img);
                            ri.Filename=filename;
    						// The graphic is placed at the run's shifted start location.
    						doc.SetGraphic((int)effectiveRange.location-index1, ri);
    					}
    				}
    
                    LineStyle ls = new LineStyle();
                    NSParagraphStyle para = (NSParagraphStyle)dict.ObjectForKey(NSParagraphStyleAttributeName);
                    if (para != null) {
                        // Natural alignment and unknown values both become TextAlignment.Null,
                        // which GetAttributedString writes back as natural.
                        switch (para.Alignment()) {
                        case NSTextAlignment.LeftTextAlignment: ls.ParagraphStyle = PowerGui.Text.TextAlignment.Left; break;
                        case NSTextAlignment.CenterTextAlignment: ls.ParagraphStyle = PowerGui.Text.TextAlignment.Center; break;
                        case NSTextAlignment.RightTextAlignment: ls.ParagraphStyle = PowerGui.Text.TextAlignment.Right; break;
                        case NSTextAlignment.JustifiedTextAlignment: ls.ParagraphStyle = PowerGui.Text.TextAlignment.Justify; break;
                        case NSTextAlignment.NaturalTextAlignment:
                        default: ls.ParagraphStyle = PowerGui.Text.TextAlignment.Null; break;
                        }
                        // Indents are truncated to whole numbers.
                        ls.FirstLineIndent = (int) para.FirstLineHeadIndent();
                        ls.LineIndent = (int) para.HeadIndent();
    
                        //para.TabStops/para.TabInterval ignored
                        switch ((int)para.BaseWritingDirection()) {
                        // A writing direction that matches none of these cases leaves ls.BidiLevel
                        // at its LineStyle default.
                        case (int)NSWritingDirection.Natural: ls.BidiLevel = BidiLevel.Auto; break;
                        case (int)NSWritingDirection.LeftToRight: ls.BidiLevel = BidiLevel.Ltr; break;
                        case (int)NSWritingDirection.RightToLeft: ls.BidiLevel = BidiLevel.Rtl; break;
                        }
                    }
    
                    // A run whose text is a single newline gets no line style.
                    if (doc.Text.GetText((int)effectiveRange.location-index1, (int)effectiveRange.length-offset) != "\n") {
    					doc.ApplyLineStyles((int)effectiveRange.location-index1, (int)effectiveRange.length-offset, ls.ToHastable());
    				}
    			}
    
                index += effectiveRange.length;
    		}
    		// Clears the undo history, so the styling applied while building the document cannot
    		// be undone.
    		doc.ClearUndos();
    		return doc;
    	}

    	/// <summary>
    	/// A null document gives null. Otherwise the plain text is copied, and the attributes are
    	/// added between BeginEditing and EndEditing.
    	/// </summary>
    	public static NSAttributedString GetAttributedString(Document doc) {
            if (doc == null) return null;
    		NSMutableAttributedString attr=new NSMutableAttributedString();
            attr.InitWithString(new NSString(doc.ToString()));
    		attr.BeginEditing();
    
    		// One NSRange is reused, and each pass sets its fields before using it.
    		NSRange range = new NSRange();
    		
    		//set all text styles
    		for (int i = 0; i < doc.TextStyle.Count; i++) {
    			AttributedRange.AttributedItem item = doc.TextStyle[i];
    			TextStyle ts = new TextStyle(item.Attributes);
    
    			range.location=(uint)item.Location;
                range.length = (uint)item.Length;
                NSMutableDictionary dict = new NSMutableDictionary();
                dict.Init();
    
                // Every text style run gets an NSFont, built from the mapped font name and
                // ActualEmSize.
                NSString fontName = FontManager.GetMacOSXName(ts.GetFont());
                NSFont font = NSFont.cls_FontWithNameSize(fontName, ts.ActualEmSize);
                dict.SetObjectForKey(font, NSFontAttributeName);
     
    			// Underline, strikeout, baseline offset, kerning, colour and link are written only
    			// when they differ from their empty or zero values. An underline or strikeout
    			// colour is written only with its line style.
    			if (ts.Underline>0) {
    				NSNumber.cls_NumberWithInt((int)ts.Underline);
                    dict.SetObjectForKey(NSNumber.cls_NumberWithInt((int)ts.Underline), NSUnderlineStyleAttributeName);
                    if (ts.UnderlineColor!=Color.Empty) {
                        dict.SetObjectForKey(((NSColor)ts.UnderlineColor), NSUnderlineColorAttributeName);
                    }
    			}
    
    			if (ts.Strikeout>0) {
                    NSNumber.cls_NumberWithInt((int)ts.Strikeout);
                    dict.SetObjectForKey(NSNumber.cls_NumberWithInt((int)ts.Strikeout), NSStrikethroughStyleAttributeName);
                    if (ts.StrikeoutColor != Color.Empty) {
                        dict.SetObjectForKey(((NSColor)ts.StrikeoutColor), NSStrikethroughColorAttributeName);
                    }
    			}
    
                if (ts.BaseLineOffset != 0) {
                    dict.SetObjectForKey(NSNumber.cls_NumberWithFloat(ts.BaseLineOffset), NSBaselineOffsetAttributeName);
    			}
    
                if (ts.Kerning != 0) {
                    dict.SetObjectForKey(NSNumber.cls_NumberWithFloat(ts.Kerning), NSKernAttributeName);
    			}
    
                if (ts.ForeColor != Color.Empty) {
                    dict.SetObjectForKey(((NSColor)ts.ForeColor), NSForegroundColorAttributeName);
    			}
    
                if (!String.IsNullOrEmpty(ts.Link)) {
                    dict.SetObjectForKey(NSURL.cls_URLWithString(new NSString(ts.Link)), NSLinkAttributeName);
                }
    
    			// SetAttributesRange replaces all attributes in the range. That is why it runs
    			// before the passes that add attachments and paragraph styles, which would
    			// otherwise be wiped.
    			attr.SetAttributesRange(dict, range);
    		}
    
    		// set all DocumentGraphic objects
    		for (int i = 0; i < doc.Graphics.Count; i++) {
    			RangedObject.InnerObject item=doc.Graphics[i];
                if (item.Value is ImageGraphic) {
                    ImageGraphic graphic = (ImageGraphic)item.Value;
                    NSFileWrapper wrapper =new NSFileWrapper();
                    wrapper.InitRegularFileWithContents(new NSData(graphic.ImageData));
                    if(graphic.Filename!=null){
                        NSString name = new NSString(graphic.Filename);
                        wrapper.SetPreferredFilename(name);
                        wrapper.SetFilename(name);
                    }
                    NSTextAttachment att =new NSTextAttachment();
                    att.InitWithFileWrapper(wrapper);
                    range.location=(uint)item.Location;
                    // Each attachment covers one character at the graphic's location.
                    range.length = 1;
    				attr.AddAttributeValueRange(NSAttachmentAttributeName, att, range);
    			}
    		}
    
    		// set all line styles
    		for (int i = 0; i < doc.LineStyle.Count; i++) {
    			AttributedRange.AttributedItem item=(AttributedRange.AttributedItem)doc.LineStyle[i];
    			LineStyle ls = new LineStyle(item.Attributes);
    
    			// GetLineOffset turns the item's Location and NextLocation into character offsets.
    			// The paragraph style then covers the text from one to the other.
    			int offset = doc.Text.GetLineOffset(item.Location);
                int next = doc.Text.GetLineOffset(item.NextLocation);
    
    			range.location=(uint)offset;
                range.length =(uint)(next-offset);
    
                NSMutableParagraphStyle para=new NSMutableParagraphStyle();
                para.Init();
    
                switch (ls.ParagraphStyle) {
                case PowerGui.Text.TextAlignment.Left: para.SetAlignment(NSTextAlignment.LeftTextAlignment); break;
                case PowerGui.Text.TextAlignment.Center: para.SetAlignment(NSTextAlignment.CenterTextAlignment); break;
                case PowerGui.Text.TextAlignment.Right: para.SetAlignment(NSTextAlignment.RightTextAlignment); break;
                case PowerGui.Text.TextAlignment.Justify: para.SetAlignment(NSTextAlignment.JustifiedTextAlignment); break;
                default: para.SetAlignment(NSTextAlignment.NaturalTextAlignment); break;
                }
                para.SetFirstLineHeadIndent(ls.FirstLineIndent);
                para.SetHeadIndent(ls.LineIndent);
    
                switch (ls.BidiLevel) {
                case BidiLevel.Ltr: para.SetBaseWritingDirection(NSWritingDirection.LeftToRight); break;
                case BidiLevel.Rtl: para.SetBaseWritingDirection(NSWritingDirection.RightToLeft); break;
                default: para.SetBaseWritingDirection(NSWritingDirection.Natural); break;
                }
    
    			// Added rather than set, so the fonts and attachments written in the earlier
    			// passes are kept.
    			attr.AddAttributeValueRange(NSParagraphStyleAttributeName, para, range);
    		}
    
    		attr.EndEditing();
            return attr;
    	}

    }

}
