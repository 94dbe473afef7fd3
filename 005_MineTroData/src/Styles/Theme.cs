/*
 * Theme keeps all of its data as entries in the inherited NestedDictionary under fixed string
 * keys, and reads and writes those entries as XML through NMXmlHelper. The static constructor
 * builds a built-in default theme: a white-background map style plus four graphic styles, three of
 * them tied to branch levels and each pointing at one shared attached-graphic style. Themes load
 * from streams, files or whole directories, and ReadXml replaces the entries and stamps every
 * contained style with the theme's ID. Applying a theme walks each map's branches, looks up the
 * styles for each branch's level through StylesPerLevel and ThemeStyles, passes along the map's
 * previous theme style, and then records this theme on the map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using MineTro.Data.Utils;
using System.Collections;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Data.Styles
{
	public class Theme : NestedDictionary, IApplyable, IXmlSerializable
	{
		/// <summary>
		/// Default that the ThemeStyles getter passes to GetValue for the style table; the static
		/// constructor creates it empty.
		/// </summary>
		private static Dictionary<string, object> defaultThemeStyles;
		/// <summary>
		/// Default that the StylesPerLevel getter passes to GetValue for the level table; the
		/// static constructor creates it with zero elements.
		/// </summary>
		private static object[] defaultStylesPerLevel;

		public static Theme DefaultTheme { get; private set; }
		
		/// <summary>
		/// A new theme starts at version 1 with a fresh random GUID string as its ID.
		/// </summary>
		public Theme()
		{
			this.NMThemeVersion = 1;
			this.NMThemeID = Guid.NewGuid().ToString();
		}
		
		/// <summary>
		/// The default theme's ID is a fixed GUID, so it is the same on every run, and each style
		/// built here is stamped with it in the loop below.
		/// </summary>
		static Theme()
		{
			// this is painful. keys are camelCaps keys :(

			defaultThemeStyles = new Dictionary<string, object>();
			defaultStylesPerLevel = new object[0];

			DefaultTheme = new Theme();
			DefaultTheme.NMThemeID = new Guid("79CB57A3-7812-4864-A824-20E484B1A553").ToString();
			DefaultTheme.Name = "MineTro Default Theme";

			Style mapStyle = Style.CreateStyle(StyleType.Map);
			MapStylePart mapStylePart = MapStylePart.GetPart(mapStyle);
			
			mapStyle.ThemeID = DefaultTheme.NMThemeID;
			mapStyle.Name = "MineTro Default Background";
			mapStylePart.ApplyBackground = true;
			mapStylePart.BackgroundColor = Color.White;
			
			DefaultTheme.MapStyle = mapStyle;

			List<Style> shapeStyles = new List<Style>();
			// The root-level style draws rectangle branches with square corners, a shadow, black
			// Tahoma 20 text and a 1-wide stroke, and it inherits fill and stroke.
			Style style1 = Style.CreateStyle(StyleType.Graphic);
			style1.ID = new Guid("9498FA6F-CA81-4d72-A73D-DD944D77762B");
			style1.Name = "Default (Root)";

			BranchStylePart branchStylep1 = BranchStylePart.GetPart(style1);
			branchStylep1.ApplyBoundary = true;
			branchStylep1.ApplyBranchType = true;
			branchStylep1.BranchType = GRAPHIC_CLASS.RECTANGLE;
			branchStylep1.ApplyEnclosedImage = true;
			branchStylep1.ApplyOutlineNumbering = true;
			branchStylep1.ApplyTextMaxWidth = true;
			branchStylep1.ApplyTextRelativePosition = true;

			GraphicStylePart graphicStyleP1 = GraphicStylePart.GetPart(style1);
			graphicStyleP1.ApplyCornerMode = true;
			graphicStyleP1.ApplyShadow = true;
			graphicStyleP1.CornerMode = MineTro.Data.CornerStyle.Square;
			graphicStyleP1.ApplyFill = true;
			graphicStyleP1.InheritsFill = true;
			graphicStyleP1.ApplyFontColor = true;
			graphicStyleP1.FontColor = Color.Black;
			graphicStyleP1.ApplyFontFace = true;
			graphicStyleP1.WinFont = new Font("Tahoma", 20);
			graphicStyleP1.ApplyStroke = true;
			graphicStyleP1.StrokeWidth = 1;
			graphicStyleP1.InheritsStroke = true;
			
			shapeStyles.Add(style1);
			
			// The shape style is a separate Style rebuilt from style1's XML, so changing its name,
			// ID and font size leaves the root style as it is.
			Style shapeStyle = Style.FromXmlCopy(style1.XmlCopy());
			branchStylep1 = BranchStylePart.GetPart(shapeStyle);
			graphicStyleP1 = GraphicStylePart.GetPart(shapeStyle);

			shapeStyle.Name = "Default Shape Style";
			shapeStyle.ID = new Guid("42ECE752-4272-4aa8-AF91-74530D450CE8");
			graphicStyleP1.FontSize = 10;

			shapeStyles.Add(shapeStyle);
			
			
			// Level 1 copies the root and changes only the branch type, to a line, and the font
			// size, to 16.
			style1 = Style.FromXmlCopy(style1.XmlCopy());
			branchStylep1 = BranchStylePart.GetPart(style1);
			graphicStyleP1 = GraphicStylePart.GetPart(style1);
			
			style1.Name = "Default (Level 1)";
			style1.ID = new Guid("9D601F19-72B4-4ab7-AA01-7863DDB338D6");
			branchStylep1.BranchType = GRAPHIC_CLASS.LINE;
			graphicStyleP1.FontSize = 16;

			shapeStyles.Add(style1);


			// Level 2 is copied from level 1, so it keeps the line branch type, and changes only
			// the font size, to 12.
			style1 = Style.FromXmlCopy(style1.XmlCopy());
			branchStylep1 = BranchStylePart.GetPart(style1);
			graphicStyleP1 = GraphicStylePart.GetPart(style1);
			style1.Name = "Default (Level 2)";
			style1.ID = new Guid("2DB4F858-CDED-4990-9295-089E506166F9");
			graphicStyleP1.FontSize = 12;
			shapeStyles.Add(style1);
						
			List<Dictionary<string,object>> styles = new List<Dictionary<string,object>>();
			
			Dictionary<string,object> themeGraphicStyles = new Dictionary<string, object>();
			
			// All four styles go into the table under their ID strings. Only the three level
			// styles add a level entry, in list order: root becomes index 0, level 1 index 1 and
			// level 2 index 2, each naming the shape style as its attached graphic style.
			foreach (Style s in shapeStyles)
			{
				s.ThemeID = DefaultTheme.NMThemeID;
				if (s == shapeStyle)
				{
					themeGraphicStyles[s.ID.ToString()] = s;
				}
				else
				{
					Dictionary<string, object> lvl = new Dictionary<string,object>();
					lvl["mainGraphicStyleID"] = s.ID.ToString();
					lvl["attachedGraphicStyleID"] = shapeStyle.ID.ToString();
					themeGraphicStyles[s.ID.ToString()] = s;
					styles.Add(lvl);
				}
				
			}
			
			DefaultTheme.ThemeStyles = themeGraphicStyles;
			DefaultTheme.StylesPerLevel = styles.ToArray();	
		
		}

		public float NMThemeVersion
		{
			get{ return GetValue<float>("NMThemeVersion"); }
			set { SetValue("NMThemeVersion", value);}
		}
		
		public string NMThemeID
		{
			get { return GetValue<string>("NMThemeID"); }
			set { SetValue("NMThemeID", value); }
		}
		
		public string Name
		{
			// The name is stored under the key "NMThemeName", not "Name".
			get { return GetValue<string>("NMThemeName"); }
			set { SetValue("NMThemeName", value); }
		}
		
		public byte[] ImagePreviewData
		{
			get { return GetValue<byte[]>("NMThemePreviewPDFData"); }
			set { SetValue("NMThemePreviewPDFData", value); }
		}

		/// <summary>
		/// Entries are keyed by style ID string, and a value need not be a Style, which is why
		/// every reader below checks the type.
		/// </summary>
		public Dictionary<string,object> ThemeStyles
		{
			get { return GetValue<Dictionary<string, object>>("NMThemeGraphicStyles", defaultThemeStyles); }
			set { SetValue("NMThemeGraphicStyles", value); }
		}
		
		/// <summary>
		/// Evaluated lazily: the map style comes first when present, then every Style value in
		/// ThemeStyles.
		/// </summary>
		public IEnumerable<Style> ContainedStyles 
		{
			get 
			{
				if (MapStyle != null)
				{
					yield return MapStyle;
				}
				
				foreach (Style s in ContainedShapeStyles)
				{
					yield return s;
				}
			}
		}
		
		public IEnumerable<Style> ContainedShapeStyles
		{
			get
			{
				foreach (KeyValuePair<string, object> kvp in ThemeStyles)
				{
					if (kvp.Value is Style)
					{
						yield return (kvp.Value as Style);
					}
				}
			}
		}
		
		/// <summary>
		/// Each element is read as a Dictionary&lt;string,object&gt; holding "mainGraphicStyleID"
		/// and/or "attachedGraphicStyleID"; its index in the array is the branch level it serves.
		/// </summary>
		public object[] StylesPerLevel
		{
			get { return GetValue<object[]>("NMThemeBranchLevelStyleIDs", defaultStylesPerLevel); }
			set { SetValue("NMThemeBranchLevelStyleIDs", value); }
		}
		
		public Style MapStyle
		{
			get { return GetValue<Style>("NMThemeMapStyle"); }
			set { SetValue("NMThemeMapStyle", value); }
		}
		
		//public methods
		
		public Image GetPreviewImage()
		{
			return ImageUtil.GetImage(ImagePreviewData);
		}
		
		public void SetPreviewImage(Image img)
		{
			ImagePreviewData = ImageUtil.GetData(img);
		}


		#region File Persistence
		/// <summary>
		/// Searches subdirectories as well; a missing directory gives an empty list, and files that
		/// load as null are skipped.
		/// </summary>
		public static List<Theme> LoadFromDirectory(string directory)
		{
			List<Theme> themes = new List<Theme>();
			
			if (Directory.Exists(directory))
			{
				foreach (string file in Directory.GetFiles(directory, "*.NMTheme", SearchOption.AllDirectories))
				{
					Theme t = LoadFromFile(file);
					if (t != null)
					{
						themes.Add(t);
					}
				}
			}
			
			return themes;
		}

		/// <summary>
		/// Returns null for a missing file; the stream is closed once Load returns.
		/// </summary>
		public static Theme LoadFromFile(string file)
		{
			Theme retTheme;
			
			if(File.Exists(file))
			{
				using(FileStream stream = File.OpenRead(file))
				{
					retTheme = Theme.Load(stream);
				}
			}
			else
			{
				return null;
			}
			
			return retTheme;
		}

		/// <summary>
		/// Only XmlException is caught, logged and turned into a null result; any other exception
		/// from reading reaches the caller.
		/// </summary>
		public static Theme Load(Stream input)
		{
			try
			{
				Theme docTheme = new Theme();
				using(XmlReader reader = XmlReader.Create(input))
				{
					docTheme.ReadXml(reader);
				}
				
				return docTheme;
			}
			catch(XmlException e)
			{
				Logger.Shared.Log(MineTro.Utils.Logging.LogSeverity.Error, e);
			}
			
			return null;
		}

		#endregion
		
		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Parses the whole reader into an XPathDocument and replaces Data entirely, so no earlier
		/// entries, including the ID set by the constructor, survive unless the XML holds them.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			XPathDocument mapDoc = new XPathDocument(reader);
			XPathNavigator nav = mapDoc.CreateNavigator();
			
			Dictionary<string, object> fields = new Dictionary<string,object>();
			NMXmlHelper.FillDictionaryFromNSDictionaryNode(fields, nav.ReadSubtree());
			Data = fields;
			
			// Whatever the XML says, the map style is forced to the Map type, and it and every
			// shape style get this theme's ID.
			if (MapStyle != null)
			{
				MapStyle.Type = StyleType.Map;
				MapStyle.ThemeID = this.NMThemeID;
			}
			
			foreach (KeyValuePair<string, object> kvp in ThemeStyles)
			{
				if (kvp.Value is Style)
				{
					(kvp.Value as Style).ThemeID = this.NMThemeID;
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			NMXmlHelper.WriteNSDictionary(writer, Data);
		}
		
		#endregion

		#region IApplyable Members

		/// <summary>
		/// True as soon as any object is a map or a maps document; an empty sequence gives false.
		/// </summary>
		public bool CanApply(System.Collections.IEnumerable objects)
		{
			foreach (object o in objects )
			{
				if (o is NMMap || o is NMMapsDoc)
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// The sets collapse duplicates. A map is styled on its own only when its document was not
		/// also passed, because styling the document covers every map in it, so no map gets styled
		/// twice in one call.
		/// </summary>
		public void ApplyStyle(System.Collections.IEnumerable objects)
		{
			Set<NMMapsDoc> documents = new Set<NMMapsDoc>();
			Set<NMMap> maps = new Set<NMMap>();
			foreach (object o in objects )
			{
				// if only an individual map is passed in, lets just update that
				// otherwise we should do a whole doc since this ensures that we don't
				// argument stuff over and over (for performance reasons)
				if (o is NMMapsDoc)
				{
					documents.Add(o as NMMapsDoc);
				}
				
				if (o is NMMap)
				{
					maps.Add(o as NMMap);
				}
			}
			
			foreach (NMMap map in maps)
			{
				if (!documents.Contains(map.Document))
				{
					ApplyStyle(map);
				}
			}
			
			foreach (NMMapsDoc doc in documents)
			{
				ApplyStyle(doc);
			}
		}

		/// <summary>
		/// Returns null both when the ID is absent and when the stored value is not a Style.
		/// </summary>
		private Style GetStyle(string id)
		{
			if(ThemeStyles.ContainsKey(id) && ThemeStyles[id] is Style)
			{
				return (ThemeStyles[id] as Style);		
			}
			return null;
		}

		/// <summary>
		/// Returns null when the level lies beyond the array, when the level's entry is null, or
		/// when it lacks the requested key.
		/// </summary>
		private Style GetStyleForLevel(int level, string type)
		{
			if(StylesPerLevel != null && StylesPerLevel.Length > level)
			{
				Dictionary<string,object> lvl = (Dictionary<string,object>)StylesPerLevel[level];
				if(lvl != null && lvl.ContainsKey(type))
				{
					Style s = GetStyle(lvl[type].ToString());
					return s;	
				}
			}
			return null;
		}


		private Style[] GetBranchStylesPerLevel()
		{
			return GetStylesPerLevel("mainGraphicStyleID");	
		}

		private Style[] GetGraphicStylePerLevel()
		{
			return GetStylesPerLevel("attachedGraphicStyleID");
		}
		
		/// <summary>
		/// Levels whose style cannot be resolved are left out rather than kept as gaps. For
		/// example, if level 1's ID is missing from ThemeStyles, level 2's style ends up at index 1
		/// of the result.
		/// </summary>
		private Style[] GetStylesPerLevel(string type)
		{
			List<Style> styles = new List<Style>();
			for(int i = 0; i < StylesPerLevel.Length; i++)
			{
				Style s = GetStyleForLevel(i,type);
				if(s != null)
				{
					styles.Add(s);
				}
			}	
			
			return styles.ToArray();
		}
		
		/// <summary>
		/// Nothing at all is applied when ThemeStyles is null. Each apply call receives the
		/// matching style of the map's current theme, read before map.Theme is replaced at the end;
		/// for branch styles that lookup passes false, so it returns the stored style and not a
		/// copy.
		/// </summary>
		public void ApplyStyle(NMMap map)
		{
			if (ThemeStyles != null)
			{
				if (MapStyle != null)
				{
					MapStyle.ApplyStyle(new NMMap[] {map}, 
										map.Theme != null ? map.Theme.MapStyle : null);
				}
				
				foreach (NMMapBranch b in map.AllBranches())
				{
					Style branchStyle = GetBranchStyle(b.Level);
					if (branchStyle != null)
					{
						branchStyle.ApplyStyle(new object[] { b }, 
						                       map.Theme != null ? map.Theme.GetBranchStyle(b.Level, false) : null);

						// The same branch style is applied a second time to the branch's main
						// graphic.
						branchStyle.ApplyStyle(new object[] { b.MainGraphic }, 
						                       map.Theme != null ? map.Theme.GetBranchStyle(b.Level, false) : null);
					}

					Style graphicStyle = GetGraphicStyle(b.Level);
					if (graphicStyle != null)
						graphicStyle.ApplyStyle(b.AllGraphics(GraphicEnumFlags.IncludeHidden | GraphicEnumFlags.AttachedGraphics),
						                        map.Theme != null ? map.Theme.GetGraphicStyle(b.Level) : null);
				}
				
				//
				// If we have applied, we also need to remember our theme, so we can roundtrip
				// this for printing, saving or whatever else might get queered by this
				// decision.  We allow null themes for some maps after applying.
				//

				map.Theme = this;
			}
		}
		
		public void ApplyStyle(NMMapsDoc document)
		{
			// Applies to each map in turn; each map then records this theme.
			foreach (NMMap map in document.Maps)
			{
				ApplyStyle(map);
			}
		}
		
		public Style GetBranchStyle(int level)
		{
			return GetBranchStyle(level, true);	
		}
		
		/// <summary>
		/// The level-indexed branch styles come from the "mainGraphicStyleID" entries.
		/// </summary>
		public Style GetBranchStyle(int level, bool returnVirtualStyle)
		{
			Style[] s = GetBranchStylesPerLevel();
			return GetStyle(s, level, returnVirtualStyle);
		}

		public Style GetGraphicStyle(int level)
		{
			return GetGraphicStyle(level, true);	
		}
		
		/// <summary>
		/// The level-indexed graphic styles come from the "attachedGraphicStyleID" entries.
		/// </summary>
		public Style GetGraphicStyle(int level, bool returnVirtualStyle)
		{
			Style[] s = GetGraphicStylePerLevel();
			return GetStyle(s, level, returnVirtualStyle);
		}
		
		/// <summary>
		/// A negative level throws, and an empty or null array gives null. A level past the end
		/// falls back to the deepest style: with the default theme's three levels, level 5 gets the
		/// level 2 style.
		/// </summary>
		private static Style GetStyle(Style[] styles, int level, bool returnVirtualStyle)
		{
			if(level < 0) throw new ArgumentOutOfRangeException("level", "level = "+level+" < 0");
			
			if(styles == null || styles.Length == 0)
			{
				return null;
			}

			if(level >= styles.Length)
			{
				Style virtualStyle = styles[styles.Length - 1];
				
				// When a copy is requested, the caller gets a rebuilt style with fill and stroke
				// inheritance switched on, so changing it does not touch the theme's stored style;
				// otherwise the stored instance itself is returned.
				if(returnVirtualStyle)
				{
					virtualStyle = Style.FromXmlCopy(virtualStyle.XmlCopy());
					foreach (StylePart part in virtualStyle.StyleParts)
					{
						GraphicStylePart graphicPart = part as GraphicStylePart;
						if (graphicPart != null)
						{
							graphicPart.InheritsFill = true;
							graphicPart.InheritsStroke = true;
						}
					}
				}
				
				return virtualStyle;
			
			}
			else
			{
				return styles[level];
			}
		}
		#endregion
		
	}
}
