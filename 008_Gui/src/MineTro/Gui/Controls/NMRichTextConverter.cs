/*
 * Converts between WPF FlowDocument content and an XML rich-text format rooted at a "Paragraphs"
 * element, in both directions. ToXml walks blocks and inlines and turns each run into a "Para"
 * element that carries paragraph and run attributes. It merges neighbouring runs whose attributes
 * match, and marks paragraph ends with "crlf", line breaks with "ul" and images with "Image".
 * FromXml and XmlToInlines go the other way through the recursive GetParagraphsFromXml, which
 * appends to one shared list of WPF Paragraphs and starts a new one only at the first element or
 * at each "crlf". ImportAttributes fills the Tag of paragraphs and inlines with attributes that
 * differ from the document defaults. In fixed-height mode, images are scaled against a 16-point
 * reference, and font size, font family and paragraph formatting are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;

namespace MineTro.Gui.Controls
{
	/// <summary>
	/// A class explicitly used for conversion between Flowdocuments and NMRichText
	/// </summary>
	public class NMRichTextConverter
	{
		/// <summary>
		/// Font size that images are scaled to when the richtext is fixed height
		/// </summary>
		static double FIXED_HEIGHT_FONTSIZE = 16;

		#region Properties

		/// <summary>
		/// Resolves named colors for backgrounds, font colors, underlines and strikes; it must be
		/// set before reading any XML that carries those attributes, because its ColorSet is
		/// dereferenced directly.
		/// </summary>
		public IColorSetProvider ColorSetProvider { get; set; }

		/// <summary>
		/// Determines whether Nmrichtext is fixed height. Affects Image representation, which should also be fixed size
		/// </summary>
		bool IsFixedHeight { get; set; }

		/// <summary>
		/// The default attributes of this richtext region
		/// </summary>
		NMTextAttributes NMTextAttributes { get; set; }

		/// <summary>
		/// Margins between individual paragraphs (since nmrichtext doesn't support this tag)
		/// </summary>
		public Thickness ParagraphMargin { get; set; }

		/// <summary>
		/// Node to which richtext belongs to
		/// </summary>
		TopicNode Node { get; set; }

		/// <summary>
		/// Supplies the brush used when a font color equals the automatic-color constant.
		/// </summary>
		public IAutomaticColorResolver AutomaticColorResolver { get; set; }

		#endregion // Properties

		#region Constructors

		public NMRichTextConverter()
		{
			// Without this default, automatic font colors would have no resolver; black is used
			// unless a caller replaces it.
			AutomaticColorResolver = new GenericAutomaticColorResolver(() => { return Brushes.Black; });
		}

		/// <summary>
		/// Takes the color provider from the node's map only when a node is given; with a null
		/// node, ColorSetProvider stays unset until assigned.
		/// </summary>
		public NMRichTextConverter(TopicNode node, bool isfixedlineheight)
			: this()
		{
			if (node != null)
			{
				ColorSetProvider = node.Map;
				Node = node;
			}

			IsFixedHeight = isfixedlineheight;
		}

		#endregion

		#region Flowdoc to Nmrichtext

		/// <summary>
		/// Returns the results of the provided block as xml snippet
		/// </summary>
		/// <param name="document"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public XElement ToXml(FlowDocument document, string name)
		{
			XElement xDoc = new XElement("Paragraphs");
			xDoc.SetAttributeValue(XNamespace.Xml.GetName("space"), "preserve");

			var paragraphs = new List<XElement>();

			foreach (Block b in document.Blocks)
			{
				if (b is Paragraph)
				{
					var paragraph = b as Paragraph;

					// Reset for every paragraph with only its alignment, so each Para that
					// CreateXRun builds while converting this paragraph gets these paragraph-level
					// attributes.
					NMTextAttributes = new NMTextAttributes() { Alignment = paragraph.TextAlignment.ToString() };

					// Appends a crlf to the last emitted element before the next paragraph starts,
					// which is what makes the reader begin a new Paragraph. Example: paragraphs
					// "A" and "B" give <Para>A<crlf/></Para><Para>B</Para>.
					if (paragraphs.Count > 0)
					{
						paragraphs.Last().ReplaceNodes(paragraphs.Last().Nodes(), new XElement("crlf"));
					}

					paragraphs.AddRange(FromInlineParagraph(paragraph.Inlines));
				}
				else if (b is BlockUIContainer)
				{
					var blkui = b as BlockUIContainer;

					// Only an Image child is serialized; any other child, or an unsupported image
					// source, makes SerializeImage return null and the block is dropped.
					var xml = SerializeImage(blkui.Child as Image);

					if (xml == null) { continue; }

					//Create new paragraph if we dont have any
					if (paragraphs.Count == 0 || paragraphs.Last().Name.LocalName != "Para")
					{
						paragraphs.Add(CreateXRun(null));
					}

					//Now add inline image on it
					paragraphs.Last().ReplaceNodes(paragraphs.Last().Nodes(), xml);
				}
				else if (b is List)
				{
					// List blocks are skipped without a warning, unlike the unknown block types
					// below.
					continue;
				}
				else
				{
					Logger.Shared.Log(LogSeverity.Warning, "FlowDocument tag not used/supported: {0}".FormatWith(b.GetType().ToString()));
				}

			}

			xDoc.ReplaceNodes(paragraphs);

			// Any other name wraps the Paragraphs element in an outer element; FromXml accepts
			// both the bare and the wrapped form.
			if (name != "Paragraphs")
			{
				XElement final = new XElement(name);
				final.Add(xDoc);

				return final;
			}

			return xDoc;
		}

		/// <summary>
		/// Serializes an NMrichtext image that might or might not be fixed height attribute. 
		/// null is returned if the image source is neither a local file nor a bitmpaimage
		/// </summary>
		XElement SerializeImage(Image e)
		{
			// Returns an Image element whose src is a resource path, or null when there is no
			// image or its source is not a BitmapImage.
			if (e == null) { return null; }

			if (e.Source is BitmapImage)
			{
				var bitmap = e.Source as BitmapImage;
				// Only an absolute URI yields a local path; relative or missing URIs fall through
				// to the temporary-file branch.
				var uri = bitmap.UriSource != null && bitmap.UriSource.IsAbsoluteUri ? bitmap.UriSource.LocalPath : null;
				var resourcePath = default(string);

				//The image is not a local file. Save it to a temporary file first
				if (uri == null || !System.IO.File.Exists(uri))
				{
					// The bitmap is saved to a temporary file, and the resource is created inside
					// the using block while that file still exists.
					using (var file = new TemporaryFile())
					{
						using (var stream = System.IO.File.Create(file.Path))
						{
							bitmap.Save(stream);
						}

						resourcePath = ResourceManager.CreateResourceFromImage(file.Path);
					}
				}
				else
				{
					resourcePath = ResourceManager.CreateResourceFromImage(uri);
				}

				var xImage = new XElement("Image");
				xImage.SetAttributeValue("src", resourcePath);

				double width = e.Width, height = e.Height;

				// Reverses the scaling FromXml applied in fixed-height mode, where Tag holds the
				// original height. Example: stored 40x20, shown at 32x16 with Tag 20, gives width
				// 20*32/16 = 40 and height 20.
				if (IsFixedHeight && e.Tag != null)
				{
					width = ((double)e.Tag) * width / FIXED_HEIGHT_FONTSIZE;
					height = (double)e.Tag;
				}

				xImage.SetAttributeValue("width", XmlHelper.GetStringValue(width));
				xImage.SetAttributeValue("height", XmlHelper.GetStringValue(height));

				return xImage;
			}

			return null;
		}

		/// <summary>
		/// IN: list of span like elements (inline element including line breaks
		/// OUT: list of runs containing text with appropriate formatting
		/// </summary>
		List<XElement> FromInlineParagraph(InlineCollection collection)
		{
			// Returns a flat list of top-level elements, Para or Hyperlink, and recurses for
			// hyperlinks and spans.
			var paragraphs = new List<XElement>();
			foreach (var inline in collection)
			{
				if (inline is LineBreak)
				{
					// A line break becomes a "ul" appended to the last Para; a new empty Para is
					// added when none exists or the last element is a Hyperlink.
					if (paragraphs.Count == 0 || paragraphs.Last().Name.LocalName != "Para")
					{
						paragraphs.Add(CreateXRun(null));
					}

					paragraphs.Last().ReplaceNodes(paragraphs.Last().Nodes(), new XElement("ul"));
				}
				else if (inline is Run)
				{
					string text = (inline as Run).Text;

					// Empty runs produce no element at all.
					if (string.IsNullOrEmpty(text)) { continue; }

					var xRun = CreateXRun(inline as Run);

					// Neighbouring runs with identical attributes are merged by appending text to
					// the earlier Para. Example: bold "Hello " followed by bold "world" gives one
					// Para whose text reads "Hello world".
					if (paragraphs.Count > 0 && RunsAreEqual(xRun, paragraphs.Last()))
					{
						paragraphs.Last().ReplaceNodes(paragraphs.Last().Nodes(), new XText(text));
					}
					else
					{
						paragraphs.Add(xRun);
					}
				}
				else if (inline is NMHyperlink)
				{
					var initem = inline as NMHyperlink;

					var xHyperlink = new XElement("Hyperlink");
					// GetNMAttributes creates an empty attribute set in the Tag if none exists, so
					// href can be null, and SetAttributeValue with a null value leaves the
					// attribute absent.
					var atts = GetNMAttributes(initem);
					xHyperlink.SetAttributeValue("href", atts.Hyperlink);
					xHyperlink.ReplaceNodes(FromInlineParagraph(initem.Inlines));

					paragraphs.Add(xHyperlink);
				}
				else if (inline is Span)
				{
					// A plain span adds no wrapper element; its children are converted in place at
					// this level.
					paragraphs.AddRange(FromInlineParagraph((inline as Span).Inlines));
				}
				else if (inline is InlineUIContainer)
				{
					var xml = SerializeImage(((inline as InlineUIContainer).Child as Image));

					if (xml == null) { continue; }

					//Create new paragraph if we dont have any
					if (paragraphs.Count == 0 || paragraphs.Last().Name.LocalName != "Para")
					{
						paragraphs.Add(CreateXRun(null));
					}

					//Now add inline image on it
					paragraphs.Last().ReplaceNodes(paragraphs.Last().Nodes(), xml);
				}
				else
				{
					// Any other inline type aborts the whole ToXml call with this exception.
					throw new NotImplementedException(string.Format("Conversion not supported for {0} vs Run", inline.GetType().Name));
				}
			}

			return paragraphs;
		}

		/// <summary>
		/// Given a Run, Creates a span element based on all the attributes and text
		/// </summary>
		XElement CreateXRun(Run inrun)
		{
			// With a null run, this builds a text-less Para that carries only the paragraph
			// defaults; it serves as a carrier for images and line breaks.
			var run = new XElement("Para");

			//Set default paragraph attributes
			if (NMTextAttributes != null)
			{
				var paragraphdictionary = NMTextAttributes.ParagraphAttributes();

				foreach (var item in paragraphdictionary)
				{
					run.SetAttributeValue(item.Key, item.Value);
				}
			}

			//Set any explicitly set attributes
			if (inrun != null)
			{
				NMTextAttributes atts = NMTextAttributes.GetNMAttributes(inrun);

				//Special attribs manifest as an element attribute.
				foreach (var item in atts.XmlAttributes)
				{
					// Paragraph-level keys from the run are skipped so they cannot overwrite the
					// paragraph defaults set above.
					if (!item.Key.IsEqualToAny(NMTextAttributes.ParagraphAttributeKeys))
					{
						run.SetAttributeValue(item.Key, item.Value);
					}
				}

				//The run itself as the value of this element
				run.SetValue(inrun.Text);
			}

			return run;
		}

		/// <summary>
		/// Returns true if two span elements are equal or not
		/// </summary>
		bool RunsAreEqual(XElement run1, XElement run2)
		{
			// Compares attributes by position, both name and value; the same set in a different
			// order counts as unequal, and text content is ignored.
			var atts = run1.Attributes().ToArray();

			var others = run2.Attributes().ToArray();

			if (atts.Length != others.Length)
			{
				return false;
			}

			for (int i = 0; i < atts.Length; i++)
			{
				if (atts[i].Name.LocalName != others[i].Name.LocalName) { return false; }
				if (atts[i].Value != others[i].Value) { return false; }
			}

			return true;
		}

		#endregion

		#region Nmrichtext to Flowdoc

		/// <summary>
		/// NMRichText -> FlowDocument
		/// </summary>
		public IEnumerable<Paragraph> FromXml(XElement xml)
		{
			// A null input or a wrapper without a Paragraphs child yields an empty list.
			var xParagraphs = (xml == null || xml.Name == "Paragraphs") ? xml : xml.Element("Paragraphs");

			var paragraphs = new List<Paragraph>();

			if (xParagraphs != null)
			{
				GetParagraphsFromXml(xParagraphs.Nodes(), null, paragraphs);
			}

			return paragraphs;
		}

		/// <summary>
		/// Creates a set of paragraphs from the given xElements, parent refers to the parent xElement
		/// to pass on attribute information, so each lower level tag doesn't need to duplicate info.
		/// </summary>
		void GetParagraphsFromXml(IEnumerable<XNode> nodes, XNode parent, List<Paragraph> paragraphs)
		{
			// Always appends to the last paragraph in the shared list; new Paragraph objects are
			// only created when the list is empty or at a crlf.
			foreach (XNode node in nodes)
			{
				switch (node.NodeType)
				{
					case XmlNodeType.Element:
						{
							var element = node as XElement;

							switch (element.Name.LocalName)
							{
								case "Para":
									{
										// Only the first Para creates a paragraph from its
										// attributes; later Para elements add to the current last
										// paragraph, so only crlf splits paragraphs.
										if (paragraphs.Count == 0)
										{
											paragraphs.Add(CreateParaFromXElement(element));
										}

										//Get the paragraph's sub nodes, process them
										IEnumerable<XNode> xNodes = element.Nodes();

										// This continue moves to the next node of the foreach, so
										// an empty Para adds nothing.
										if (xNodes.IsEmpty()) { continue; }

										// Passing the Para as parent lets its text nodes take the
										// Para's run and paragraph attributes.
										GetParagraphsFromXml(xNodes, element, paragraphs);
										break;
									}
								// Example: in <Para>A<crlf/></Para><Para>B</Para>, "A" fills
								// paragraph 1, the crlf opens paragraph 2 with copied direction,
								// alignment and indent, and "B" lands in paragraph 2.
								case "crlf":
									{
										//Add a new paragraph, with the previous inherited attributes
										var paragraph = CreateParaFromXElement(null);

										if (paragraphs.Count > 0)
										{
											FillInParaValues(paragraph, paragraphs.Last());
										}

										paragraphs.Add(paragraph);
										break;
									}
								case "Image":
									{
										// Requires src, width and height attributes; a missing one
										// throws, because Attribute returns null before Value is
										// read.
										BitmapImage src = ImageHelper.GetBitmapImage(element.Attribute("src").Value);
										Image image = new Image();
										image.Source = src;
										image.Stretch = Stretch.Fill;

										double w = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("width").Value);
										double h = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("height").Value);
										var size = new Size(w, h);

										// The original height is kept in Tag so SerializeImage can
										// restore it, and the size is rescaled to 16 high with the
										// same aspect. Example: 40x20 gives Tag 20 and size 32x16.
										if (IsFixedHeight)
										{
											image.Tag = size.Height;

											//Create an image relative to 16 font size, to get a similar size to text
											size = new Size((size.Width * FIXED_HEIGHT_FONTSIZE) / size.Height, FIXED_HEIGHT_FONTSIZE);
										}

										image.Width = size.Width;
										image.Height = size.Height;

										//If we didn't have any element, create a new one
										if (paragraphs.Count == 0)
										{
											paragraphs.Add(CreateParaFromXElement(element));
										}

										paragraphs.Last().Inlines.Add(new InlineUIContainer(image));

										break;
									}
								case "ul":
									{
										if (paragraphs.Count == 0)
										{
											paragraphs.Add(CreateParaFromXElement(null));
										}

										paragraphs.Last().Inlines.Add(new LineBreak());

										break;
									}
								case "Hyperlink":
									{
										// A hyperlink with only text and no child elements is
										// dropped.
										if (!element.HasElements)
										{
											continue;
										}

										var atts = new NMTextAttributes(element);

										//First convert into one span.
										var link = new NMHyperlink();
										link.Tag = atts;
										link.Uri = atts.Hyperlink;

										var subparas = new List<Paragraph>();
										// Children are converted into a temporary list, and only
										// the inlines of its first paragraph go into the link;
										// later sub-paragraphs are discarded.
										GetParagraphsFromXml(element.Nodes(), element, subparas);

										var runs = subparas.First().Inlines.ToArray();

										// The inlines are detached from their temporary paragraph
										// first, because a WPF text element can have only one
										// parent.
										foreach (var item in runs)
										{
											subparas.First().Inlines.Remove(item);
										}

										link.Inlines.AddRange(runs);

										if (paragraphs.Count == 0)
										{
											paragraphs.Add(CreateParaFromXElement(element));

										}

										paragraphs.Last().Inlines.Add(link);

										break;
									}
								default:
									{
										// The text of an unknown element still becomes an
										// unformatted Run with the parent's paragraph values, and
										// the warning is logged whether or not the text was used.
										if (!string.IsNullOrEmpty(element.Value))
										{
											if (paragraphs.Count == 0)
											{
												paragraphs.Add(CreateParaFromXElement(parent as XElement));
											}

											FillInParaValues(paragraphs.Last(), parent as XElement);
											paragraphs.Last().Inlines.Add(new Run(element.Value));
										}

										Logger.Shared.Log(LogSeverity.Warning, "Xml to FlowDoc Reader: XElement tag not used/supported ({0})", element.Name.LocalName);
										break;
									}

							}

							break;
						}

					case XmlNodeType.Text:
						{
							//If its just an xml format issue, we can ignore this run.
							var parentElement = parent as XElement;

							// Text is only used when it sits directly inside a Para; text at top
							// level or directly inside a Hyperlink is ignored.
							if (parentElement == null || parentElement.Name != "Para") { continue; }

							// Newline sequences are removed, because line breaks are carried by
							// "ul" and "crlf" elements instead.
							var text = (node as XText).Value.Replace(Environment.NewLine, "");
							var run = new Run(text);

							SetRunAttributesFromNode(run, parent as XElement);

							if (paragraphs.Count == 0)
							{
								paragraphs.Add(CreateParaFromXElement(parent as XElement));
							}

							// Every text node reapplies its Para's paragraph attributes to the
							// current paragraph, so the last Para that adds text to a paragraph
							// decides its alignment and indent.
							FillInParaValues(paragraphs.Last(), parent as XElement);
							paragraphs.Last().Inlines.Add(run);

							break;
						}
				}
			}
		}

		/// <summary>
		/// A node without attributes leaves the run with its inherited formatting and no Tag.
		/// </summary>
		void SetRunAttributesFromNode(Run run, XElement node)
		{
			if (node != null)
			{
				if (!node.HasAttributes) { return; }

				//We need the set of xml attributes to create a FontFace
				var atts = new NMTextAttributes(node);
				SetRunAttribute(run, atts, IsFixedHeight);
			}
		}

		/// <summary>
		/// Only sets properties; a "false" bold or italic value, or an absent attribute, leaves the
		/// run's inherited value alone. In fixed-height mode, font size and font family are
		/// skipped.
		/// </summary>
		public void SetRunAttribute(Run run, NMTextAttributes atts, bool isFixedHeight)
		{
			if (atts == null || atts.XmlAttributes.IsEmpty())
				return;

			if (!string.IsNullOrEmpty(atts.BackgroundColor))
			{
				run.Background = new SolidColorBrush(ColorSetProvider.ColorSet.GetColor(atts.BackgroundColor));
			}

			if (!isFixedHeight)
			{
				if (!string.IsNullOrEmpty(atts.FontSize))
				{
					var fsizeval = (double)XmlHelper.ReadSimpleValue(typeof(double), atts.FontSize);
					// Sizes of zero or less are ignored.
					if (fsizeval > 0)
					{
						run.FontSize = fsizeval;
					}
				}
			}

			if (!string.IsNullOrEmpty(atts.Italic))
			{
				if (string.Equals(atts.Italic, "true", StringComparison.OrdinalIgnoreCase))
				{
					run.FontStyle = FontStyles.Italic;
				}
			}

			if (!string.IsNullOrEmpty(atts.Bold))
			{
				if (string.Equals(atts.Bold, "true", StringComparison.OrdinalIgnoreCase))
				{
					run.FontWeight = FontWeights.Bold;
				}
			}

			if (!string.IsNullOrEmpty(atts.FontColor))
			{
				// The automatic-color constant is compared case-insensitively and resolved through
				// AutomaticColorResolver; every other value is looked up in the color set.
				if (string.Equals(Constants.AUTOMATIC_COLOR, atts.FontColor, StringComparison.OrdinalIgnoreCase))
				{
					run.Foreground = AutomaticColorResolver.GetAutomaticColor();
				}
				else
				{
					run.Foreground = new SolidColorBrush(ColorSetProvider.ColorSet.GetColor(atts.FontColor));
				}
			}

			if (!isFixedHeight)
			{
				if (!string.IsNullOrEmpty(atts.ThemeFont))
				{
					// A theme font requires that ColorSetProvider also implements
					// IFontSetProvider; a Windows font name assigned below overrides it.
					IFontSetProvider fsp = ColorSetProvider as IFontSetProvider;
					run.FontFamily = new NMFont(atts.ThemeFont).GetFontFamily(fsp.FontSet);
				}

				if (!string.IsNullOrEmpty(atts.WinFontName))
				{
					run.FontFamily = new FontFamily(atts.WinFontName);
				}
				else if (!string.IsNullOrEmpty(atts.MacFontName))
				{
					//The mac font name might not be available on windows at all,
					//so failures are ignored. This attribute is populated by native mac maps.
					try
					{
						run.FontFamily = new FontFamily(atts.MacFontName);
					}
					catch
					{

					}
				}
			}

			// Decorations are added to the run's existing collection rather than replacing it.
			AddUnderlineToDecos(run.TextDecorations, atts, ColorSetProvider);
			AddStrikeToDecos(run.TextDecorations, atts, ColorSetProvider);

			//SUPERSCRIPTS
			if (!string.IsNullOrEmpty(atts.SuperScript))
			{
				// Must be an integer, or int.Parse throws; 1 means superscript, -1 subscript, and
				// other numbers change nothing.
				int value = int.Parse(atts.SuperScript);
				if (value == 1)
					run.BaselineAlignment = BaselineAlignment.Superscript;
				else if (value == -1)
					run.BaselineAlignment = BaselineAlignment.Subscript;
			}

			if (!string.IsNullOrEmpty(atts.BaseWritingDirection))
			{
				// Must match a FlowDirection member name, such as LeftToRight, or Enum.Parse
				// throws.
				run.FlowDirection = (FlowDirection)Enum.Parse(typeof(FlowDirection), atts.BaseWritingDirection);
			}

			// Storing the attributes in Tag keeps them during ImportAttributes, which only
			// computes attributes for inlines whose Tag is null.
			run.Tag = atts;
		}

		public static int GetStrikethroughCount(TextDecorationCollection decos)
		{
			// A null collection counts as zero.
			return decos?.Where(a => a.Location == TextDecorationLocation.Strikethrough).Count() ?? 0;
		}

		public static int GetUnderlineCount(TextDecorationCollection decos)
		{
			return decos?.Where(a => a.Location == TextDecorationLocation.Underline).Count() ?? 0;
		}

		/// <summary>
		/// Single adds one decoration at offset 0 with a 1-wide pen in the named color, or with a
		/// null pen when no color is given. ThickSingle adds two half-width strokes at offsets -0.5
		/// and 0.5. Other styles add nothing.
		/// </summary>
		public static void AddUnderlineToDecos(TextDecorationCollection decos, NMTextAttributes att, IColorSetProvider colorSetProvider)
		{
			if (att.UnderlineStyle == UnderlineStyle.None)
			{
				return;
			}

			UnderlineStyle us = att.UnderlineStyle;

			if (us == UnderlineStyle.Single)
			{
				var pen = string.IsNullOrEmpty(att.UnderlineColor) ? null : new Pen()
				{
					Brush = new SolidColorBrush(colorSetProvider.ColorSet.GetColor(att.UnderlineColor)),
					Thickness = 1
				};

				decos.Add(new TextDecoration(TextDecorationLocation.Underline, pen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
			}
			else if (us == UnderlineStyle.ThickSingle)
			{
				var thinPen = string.IsNullOrEmpty(att.UnderlineColor) ? null : new Pen()
				{
					Brush = new SolidColorBrush(colorSetProvider.ColorSet.GetColor(att.UnderlineColor)),
					Thickness = 0.5
				};

				decos.Add(new TextDecoration(TextDecorationLocation.Underline, thinPen, -0.5, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
				decos.Add(new TextDecoration(TextDecorationLocation.Underline, thinPen, 0.5, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
			}
		}

		public static void AddStrikeToDecos(TextDecorationCollection decos, NMTextAttributes att, IColorSetProvider colorSetProvider)
		{
			if (att.StrikethroughStyle == StrikethroughStyle.None)
			{
				return;
			}

			// Without a strike color, the pen is null. Single adds one stroke at offset 0, Double
			// adds two at -0.2 and 0.2, and any other style adds nothing.
			Pen pen = string.IsNullOrEmpty(att.StrikeThroughColor) ? null : new Pen()
			{
				Brush = new SolidColorBrush(colorSetProvider.ColorSet.GetColor(att.StrikeThroughColor))
			};

			if (att.StrikethroughStyle == StrikethroughStyle.Single)
			{
				decos.Add(new TextDecoration(TextDecorationLocation.Strikethrough, pen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
			}
			else if (att.StrikethroughStyle == StrikethroughStyle.Double)
			{
				decos.Add(new TextDecoration(TextDecorationLocation.Strikethrough, pen, -0.2, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
				decos.Add(new TextDecoration(TextDecorationLocation.Strikethrough, pen, 0.2, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended));
			}
		}

		Paragraph CreateParaFromXElement(XElement element)
		{
			// Every paragraph gets the shared ParagraphMargin and zero padding; attributes from
			// the element are applied only when one is given.
			var p = new Paragraph()
			{
				Margin = ParagraphMargin
			};

			p.Padding = new Thickness(0);

			if (element != null)
			{
				var para = p;
				FillInParaValues(para, element);
			}

			return p;
		}

		void FillInParaValues(Paragraph para, XElement element)
		{
			// Fixed-height text keeps default paragraph formatting, so no direction, alignment or
			// indent is applied.
			if (IsFixedHeight) return;

			if (element == null || !element.HasAttributes)
				return;

			//Convert the list of known attributes into a new attribute object.
			var atts = new NMTextAttributes(element);
			string stringatt = null;

			// One failed parse ends the block, so later attributes are not applied. Example: if
			// the alignment is "Middle", Enum.Parse throws, the direction stays set, the indent is
			// skipped and "Middle" is logged.
			try
			{
				stringatt = atts.BaseWritingDirection;
				if (!string.IsNullOrEmpty(stringatt))
				{
					para.FlowDirection = (System.Windows.FlowDirection)Enum.Parse(typeof(System.Windows.FlowDirection), stringatt);
				}

				stringatt = atts.Alignment;
				if (!string.IsNullOrEmpty(atts.Alignment))
				{
					// "Justified" and "Left" are mapped explicitly; any other value must be a
					// TextAlignment name such as Center or Right.
					if (stringatt == "Justified")
					{
						para.TextAlignment = System.Windows.TextAlignment.Justify;
					}
					else if (stringatt == "Left")
					{
						para.TextAlignment = System.Windows.TextAlignment.Left;
					}
					else
					{
						para.TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), stringatt);
					}
				}

				//Margin converters.
				stringatt = atts.FirstLineHeadIndent;
				if (!string.IsNullOrEmpty(atts.FirstLineHeadIndent))
				{
					var val = (double)XmlHelper.ReadSimpleValue(typeof(double), stringatt);
					// Only positive, non-NaN indents are applied.
					if (!double.IsNaN(val) && val > 0)
					{
						para.TextIndent = val;
					}
				}
			}
			catch
			{
				Logger.Shared.Log(LogSeverity.Warning, "Could not set value on attribute {0}", stringatt);
			}
		}

		void FillInParaValues(Paragraph para, Paragraph element)
		{
			// Copies direction, alignment and indent from the previous paragraph, so a crlf keeps
			// the earlier layout.
			if (element == null) { return; }

			para.FlowDirection = element.FlowDirection;
			para.TextAlignment = element.TextAlignment;
			para.TextIndent = element.TextIndent;
		}

		public IEnumerable<Inline> XmlToInlines(XElement container)
		{
			var inlines = new List<Inline>();

			IEnumerable<XNode> nodes = container.Nodes();
			List<Paragraph> paragraphs = new List<Paragraph>();
			// The container itself is passed as parent, so its direct text is only read when the
			// container is a Para.
			GetParagraphsFromXml(nodes, container, paragraphs);

			foreach (var para in paragraphs)
			{
				// Paragraphs are flattened into one inline list, with a LineBreak between each
				// pair.
				if (inlines.Count > 0)
				{
					//Separate paragraphs with a line break
					inlines.Add(new LineBreak());
				}

				foreach (var item in para.Inlines)
				{
					inlines.Add(item);
				}
			}

			return inlines;
		}

		/// <summary>
		/// Document => Flowdoc
		/// </summary>
		public void ImportAttributes(FlowDocument document)
		{
			// Non-paragraph blocks are ignored, and existing Tags are kept rather than recomputed.
			var blocks = document.Blocks.ToArray();

			for (int x = 0; x < blocks.Length; x++)
			{
				var block = blocks[x];

				var para = block as Paragraph;

				if (para == null) { continue; }

				if (para.Tag == null)
				{
					para.Tag = ParagraphAttributes(para, document);
				}

				SetInlineAttributes(para.Inlines, document);
			}
		}

		/// <summary>
		/// Recursive attribute copier. Given Inlines of a paragraph. we're going to set inline tags
		/// as well as go through its sub tags if its a span element.
		/// </summary>
		void SetInlineAttributes(InlineCollection collection, FlowDocument document)
		{
			// The snapshot is needed because the Hyperlink branch inserts and removes siblings in
			// this collection during the loop.
			var inlines = collection.ToArray();

			for (int x = 0; x < inlines.Length; x++)
			{
				var inline = inlines[x];

				if (inline is LineBreak)
				{
					continue;
				}
				else if (inline is Run)
				{
					var run = inline as Run;

					if (run.Tag == null)
					{
						run.Tag = RunAttributes(run, document);
					}
				}
				else if (inline is NMHyperlink)
				{
					var initem = inline as NMHyperlink;
					if (initem.Tag == null)
					{
						initem.Tag = new NMTextAttributes() { Hyperlink = initem.Uri };
					}

					SetInlineAttributes(initem.Inlines, document);
				}
				else if (inline is Hyperlink)
				{
					// Hyperlink is tested before Span because WPF's Hyperlink derives from Span. A
					// plain Hyperlink is replaced in place by an NMHyperlink that has the same
					// children and URI, and an empty one is simply removed.
					var inhyperlink = inline as Hyperlink;

					if (!inhyperlink.Inlines.IsEmpty())
					{
						// Child tags are computed first, so the moved inlines keep attributes
						// taken from their original parents.
						SetInlineAttributes(inhyperlink.Inlines, document);

						//Convert to NMHyperlink
						var atts = inhyperlink.Inlines.ToArray();
						// Clearing the inlines detaches them before they are added to the new
						// link.
						inhyperlink.Inlines.Clear();

						var link = new NMHyperlink();
						link.Inlines.AddRange(atts);
						link.Uri = inhyperlink.NavigateUri?.ToString();
						link.Tag = new NMTextAttributes() { Hyperlink = link.Uri };

						// Inserting after the old element and then removing it keeps the link's
						// position among its siblings.
						inhyperlink.SiblingInlines.InsertAfter(inhyperlink, link);
					}

					//Remove the hyperlink element
					inhyperlink.SiblingInlines.Remove(inhyperlink);

				}
				else if (inline is Span)
				{
					if (inline.Tag == null)
					{
						inline.Tag = SpanAttributes(inline as Span, document);
					}

					SetInlineAttributes((inline as Span).Inlines, document);
				}
			}
		}

		/// <summary>
		/// Returns a finalized set of attributes to place onto the paragraph tag
		/// </summary>
		NMTextAttributes ParagraphAttributes(Paragraph parent, FlowDocument document)
		{
			// Only an alignment that differs from the document's is recorded; every other
			// paragraph property is left out.
			var atts = new NMTextAttributes();

			if (document.TextAlignment != parent.TextAlignment)
			{
				atts.Alignment = parent.TextAlignment.ToString();
			}

			return atts;
		}

		/// <summary>
		/// Returns a finalized set of attributes to place onto the span tag
		/// </summary>
		NMTextAttributes SpanAttributes(Span span, FlowDocument document)
		{
			var atts = new NMTextAttributes();

			var converter = new System.Windows.Media.BrushConverter();

			//Underlines and strikes
			if (!span.TextDecorations.IsEmpty())
			{
				foreach (var decoration in span.TextDecorations)
				{
					switch (decoration.Location)
					{
						case TextDecorationLocation.Underline:
							{
								atts.UnderlineStyle = UnderlineStyle.Single;

								if (decoration.Pen != null)
								{
									atts.UnderlineColor = converter.ConvertToInvariantString(decoration.Pen.Brush);
									atts.UnderlinePattern = decoration.Pen.DashStyle.ToString();
								}

								break;
							}
						case TextDecorationLocation.Strikethrough:
							{
								atts.StrikethroughStyle = StrikethroughStyle.Single;

								if (decoration.Pen != null)
								{
									atts.StrikeThroughColor = converter.ConvertToInvariantString(decoration.Pen.Brush);
									atts.StrikeThroughPattern = decoration.Pen.DashStyle.ToString();
								}

								break;
							}
						default:
							{
								throw new NotImplementedException(string.Format("Unknown text decoration ({0})", decoration.Location.ToString()));
							}
					}
				}
			}

			// Brushes are compared by reference, so a distinct brush of the same color is still
			// recorded as a font color.
			if (span.Foreground != TextElement.GetForeground(span.Parent))
			{
				atts.FontColor = converter.ConvertToInvariantString(span.Foreground);
			}

			var background = document.Background;

			// The background baseline is the parent paragraph's background when there is one,
			// otherwise the document's.
			if (span.Parent is Paragraph)
			{
				background = (span.Parent as Paragraph).Background;
			}

			if (span.Background != background)
			{
				atts.BackgroundColor = converter.ConvertToInvariantString(span.Background);
			}

			return atts;
		}

		/// <summary>
		/// Returns a finalized set of attributes to place onto the inline tag
		/// </summary>
		NMTextAttributes RunAttributes(Inline run, FlowDocument document)
		{
			var converter = new System.Windows.Media.BrushConverter();

			var atts = new NMTextAttributes();

			// Attributes already tagged on the parent span are copied first, and then overridden
			// by this run's differences from the document, not from the span.
			var span = run.Parent as Span;

			if (span != null)
			{
				//Copy over old xml attributes if any (NOTE: This might be nonvalid attributes)
				NMTextAttributes inherit = span.Tag as NMTextAttributes;
				if (inherit != null)
				{
					foreach (var item in inherit.XmlAttributes)
					{
						atts.XmlAttributes.Add(item.Key, item.Value);
					}
				}
			}

			if (document.Background != run.Background)
			{
				atts.BackgroundColor = converter.ConvertToInvariantString(run.Background);
			}

			if (document.FontSize != run.FontSize)
			{
				atts.FontSize = XmlHelper.GetStringValue(run.FontSize);
			}

			if (document.FontStyle != run.FontStyle)
			{
				// "false" is written when the style differs from the document's but is not Italic,
				// for example when the document itself is italic.
				atts.Italic = run.FontStyle == FontStyles.Italic ? "true" : "false";
			}

			if (document.FontWeight != run.FontWeight)
			{
				atts.Bold = run.FontWeight == FontWeights.Bold ? "true" : "false";
			}

			if (document.Foreground != run.Foreground)
			{
				atts.FontColor = converter.ConvertToInvariantString(run.Foreground);
			}

			//Only copy windows font names if its different from the document.
			if (document.FontFamily.Source != run.FontFamily.Source)
			{
				atts.WinFontName = run.FontFamily.Source;
			}

			var decos = run.TextDecorations;

			//Underlines and strikes
			if (!decos.IsEmpty())
			{
				foreach (var decoration in decos)
				{
					switch (decoration.Location)
					{
						case TextDecorationLocation.Underline:
							{
								atts.UnderlineStyle = UnderlineStyle.Single;

								if (decoration.Pen != null)
								{
									atts.UnderlineColor = converter.ConvertToInvariantString(decoration.Pen.Brush);
									atts.UnderlinePattern = decoration.Pen.DashStyle.ToString();
								}

								break;
							}
						case TextDecorationLocation.Strikethrough:
							{
								atts.StrikethroughStyle = StrikethroughStyle.Single;

								if (decoration.Pen != null)
								{
									atts.StrikeThroughColor = converter.ConvertToInvariantString(decoration.Pen.Brush);
									atts.StrikeThroughPattern = decoration.Pen.DashStyle.ToString();
								}

								break;
							}
						default:
							{
								throw new NotImplementedException(string.Format("Unknown text decoration ({0})", decoration.Location.ToString()));
							}
					}

				}
			}

			Run runItem = run as Run;

			if (runItem != null)
			{
				// Superscript is read from Typography.Variants: Superscript gives "1", Subscript
				// gives "-1", and any other variant clears the value.
				atts.SuperScript = runItem.Typography.Variants == FontVariants.Superscript ? "1" :
					(runItem.Typography.Variants == FontVariants.Subscript ? "-1" : null);
			}

			return atts;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Returns a bundle of NMTextAttributes for the hyperlink. Not all these attributes are serialized,
		/// As it varies between the server and client.
		/// </summary>
		public static NMTextAttributes GetNMAttributes(NMHyperlink link)
		{
			// The loop always returns on its first pass. A null link gives null; otherwise a
			// missing or non-attribute Tag is replaced with a new empty set, so repeated calls
			// return the same instance.
			while (link != null)
			{
				var atts = link.Tag as NMTextAttributes;

				if (atts == null)
				{
					atts = new NMTextAttributes();
					link.Tag = atts;
				}

				return atts;
			}

			return null;
		}

		#endregion
	}
}
