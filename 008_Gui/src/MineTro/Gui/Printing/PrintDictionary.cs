/*
 * Reads and writes print settings under string keys through the NSDictionaryWriter base, backed
 * either by a mutable copy of the preference print setup or by a document's print setup together
 * with the preference dictionary. Typed properties cover printer, map, text and screen-writer
 * options, each with its own default when the key is absent. GetPageSettings turns the stored
 * printer name, resolution, paper source and paper size into PageSettings for an installed
 * printer, and ApplyPageSettings stores a PageSettings' choices back. MapPrintableArea derives the
 * usable map area from paper size, orientation and margins.
 */
using System;
using System.Drawing.Printing;
using GNUstep.Foundation;
using MineTro.Datas;
using MapsDoc = MineTro.Datas.NMMapsDoc;

namespace MineTro.GUI.Printing
{
	public class PrintDictionary : NSDictionaryWriter
	{
		private PrintDictionary(INSMutableDictionary dict)
			: base(dict)
		{
		}
		private PrintDictionary(INSMutableDictionary dict, INSMutableDictionary dict2)
			: base(dict, dict2)
		{
		}
		
		public static PrintDictionary FromPreferences()
		{
			NSMutableDictionary n;
			return FromPreferences(out n);
		}
		/// <summary>
		/// The preference setup is copied into a new mutable dictionary, so writes change the copy
		/// returned through prefdict rather than the stored preferences; with no stored setup the
		/// copy starts empty.
		/// </summary>
		public static PrintDictionary FromPreferences(out NSMutableDictionary prefdict)
		{
			NSDictionary dict = NMPreferences.cls_PrintSetupDictionary();
			prefdict=new NSMutableDictionary();
			if(dict!=null)
			{
				prefdict.InitWithDictionary(dict);
			}
			else
			{
				prefdict.Init();
			}
			
			return new PrintDictionary (new NSDictionaryWrapper (prefdict));
		}
		public static PrintDictionary FromDocument ( MapsDoc doc )
		{
			// Without a document the settings come from preferences alone.
			if (doc == null)
				return FromPreferences();
			
			NSDictionaryWrapper prefdict = new NSDictionaryWrapper (NMPreferences.cls_PrintSetupDictionary());
			// The document wrapper goes to the base first and the preference dictionary second;
			// operations on the wrapper reach the document's print setup dictionary.
			return new PrintDictionary (new NSDocumentPrintDictionaryWrapper (doc), prefdict);
		}
		
		#region Convinient accessors
		public MarginUnit GetMarginUnit ( string key, MarginUnit _default )
		{
			// Enums are stored as their integer value.
			return (MarginUnit) GetInt (key, (int)_default);
		}
		public void Set ( string key, MarginUnit val )
		{
			base.Set (key, (int)val);
		}
		#endregion
		
		#region Printer settings
		public System.Drawing.Size PrinterPaperSize
		{
			get {
				int w = GetInt ("PrinterPaperWidth", 827);
				int h = GetInt ("PrinterPaperHeight", 1169);
				// A zero or negative stored dimension in either direction replaces the whole pair
				// with the defaults.
				if (w <= 0 || h <= 0)
					return new System.Drawing.Size (827, 1169);
				return new System.Drawing.Size (w, h);
			}
			set {
				Set ("PrinterPaperWidth", value.Width);
				Set ("PrinterPaperHeight", value.Height);
			}
		}
		
		public string PrinterName
		{
			get {
				return GetString ("PrinterName", null);
			}
			set {
				this.Set ("PrinterName", value);
			}
		}
		
		public PrinterResolution PrinterResolution
		{
			get {
				int kind = GetInt ("PrinterResolutionKind", 0);
				int X = GetInt ("PrinterResolutionX", 300);
				int Y = GetInt ("PrinterResolutionY", 300);
				// Kind, X and Y come from three separate keys; absent keys give Kind 0 with 300 by
				// 300.
				return new PrinterResolution { X = X, Y = Y, Kind = (PrinterResolutionKind)kind };
			}
			set {
				// Null clears all three keys so the getter returns its defaults again.
				if (value == null)
				{
					Clear ("PrinterResolutionKind");
					Clear ("PrinterResolutionX");
					Clear ("PrinterResolutionY");
				}
				else
				{
					Set ("PrinterResolutionKind", (int)value.Kind);
					Set ("PrinterResolutionX", value.X);
					Set ("PrinterResolutionY", value.Y);
				}
			}
		}
		
		public int PrinterRawPaperSource
		{
			get {
				return GetInt ("PrinterRawPaperSource", 0);
			}
			set {
				Set ("PrinterRawPaperSource", value);
			}
		}
		#endregion
		
		// Compute printable area (without margins)
		public System.Drawing.Size MapPrintableArea
		{
			// For example, 827 by 1169 in landscape becomes 1169 by 827; with default Margins of
			// 100 on each side the result is 969 by 627. Each dimension is held at 1 or more when
			// margins exceed the paper.
			get {
				System.Drawing.Size size = PrinterPaperSize;
				if (MapLandscape)
				{
					int tmp = size.Width;
					size.Width = size.Height;
					size.Height = tmp;
				}
				
				System.Drawing.Printing.Margins m = MapMargins;
				size.Width -= m.Left + m.Right;
				size.Height -= m.Top + m.Bottom;
				if (size.Width < 1) size.Width = 1;
				if (size.Height < 1) size.Height = 1;
				return size;
			}
		}
		
		public System.Drawing.Printing.PageSettings GetPageSettings ()
		{
			PrinterSettings settings = new PrinterSettings ();
			string printerName = PrinterName;
			
			// With no stored name, each installed printer is tried in turn until one is the
			// default; if none is, the last one stays selected. A stored name that is not
			// installed leaves the settings on the printer they started with.
			foreach (string printer in PrinterSettings.InstalledPrinters)
			{
				if (string.IsNullOrEmpty (printerName))
				{
					settings.PrinterName = printer;
					if (settings.IsDefaultPrinter)
						break;
				}
				else if (printer==printerName)
				{
					settings.PrinterName = printerName;
					break;
				}
			}
			
			// The chosen printer's defaults are the base, and the stored values below override
			// them.
			PageSettings pageSettings = settings.DefaultPageSettings;
			
			pageSettings.PrinterResolution = PrinterResolution;
			int rawPaperSource = PrinterRawPaperSource;
			// A stored raw source kind the printer lacks keeps the default paper source.
			foreach (PaperSource source in settings.PaperSources)
			{
				if (source.RawKind == rawPaperSource)
				{
					pageSettings.PaperSource = source;
					break;
				}
			}
			
			bool hasCustomSize=false;
			bool hasMatched=false;
			System.Drawing.Size paperSize = PrinterPaperSize;
			// Only non-custom sizes with exactly the stored width and height match; custom entries
			// just record that the printer accepts arbitrary sizes.
			foreach (PaperSize size in settings.PaperSizes)
			{
				if (size.Kind == PaperKind.Custom)
					hasCustomSize = true;
				else if (size.Width == paperSize.Width && size.Height == paperSize.Height)
				{
					hasMatched = true;
					pageSettings.PaperSize = size;
					break;
				}
			}
			// With no exact match and no custom entry, the printer's default paper size is kept.
			if (!hasMatched) { 
				if( hasCustomSize ) {
					pageSettings.PaperSize = new PaperSize (MsgStr.Custom, paperSize.Width, paperSize.Height);
				}
			}
			
			return pageSettings;
		}
		
		public void ApplyPageSettings ( PageSettings page )
		{
			if (page == null)
				throw new ArgumentException ("page");
			
			// Writes go through the setters above, so a null resolution clears its three keys.
			PrinterName = page.PrinterSettings.PrinterName;
			PrinterResolution = page.PrinterResolution;
			PrinterRawPaperSource = page.PaperSource.RawKind;
			PrinterPaperSize = new System.Drawing.Size (page.PaperSize.Width, page.PaperSize.Height);
		}
		
		// Print
		public bool PrintMap
		{
			get { return GetBool ("PrintMap", true); }
			set { Set ("PrintMap", value); }
		}
		public bool PrintText
		{
			get { return GetBool ("PrintText", false); }
			set { Set ("PrintText", value); }
		}
		public bool PrintScreenWriter
		{
			get { return GetBool ("PrintScreenWriter", false); }
			set { Set ("PrintScreenWriter", value); }
		}
		
		// Print>Map
		public bool MapPrintBackground
		{
			get { return GetBool ("MapPrintBackground", false); }
			set { Set ("MapPrintBackground", value); }
		}
		public bool MapPrintNoText
		{
			get { return GetBool ("MapPrintNoText", false); }
			set { Set ("MapPrintNoText", value); }
		}
		public MarginUnit MapUnit
		{
			get { return GetMarginUnit ("MapUnit", MarginUnit.Inch); }
			set { Set ("MapUnit", value); }
		}
		public bool MapLandscape
		{
			get
			{
				// Any nonzero stored value means landscape, and an absent key also means
				// landscape.
				return GetInt ("NMmmOrientation", 1) != 0;
			}
			set
			{
				Set ("NMmmOrientation", value ? 1 : 0);
			}
		}
		public System.Drawing.Printing.Margins MapMargins
		{
			// Absent margins give a default Margins instance.
			get { return GetMargins ("MapMargins", new System.Drawing.Printing.Margins ()); }
			set { Set ("MapMargins", value); }
		}
		
		// Print>Text
		public bool TextIncludeAttachedText
		{
			get { return GetBool ("TextIncludeAttachedText", true); }
			set { Set ("TextIncludeAttachedText", value); }
		}
		public bool TextIncludeNotesText
		{
			get { return GetBool ("TextIncludeNotesText", true); }
			set { Set ("TextIncludeNotesText", value); }
		}
		public bool TextIncludeHiddenBranch
		{
			get {  return GetBool ("TextIncludeHiddenBranch", false); }
			set {  Set ("TextIncludeHiddenBranch", value); }
		}
		public bool TextIncludeScreenWriter
		{
			get { return GetBool ("TextIncludeScreenWriter", false); }
			set { Set ("TextIncludeScreenWriter", value); }
		}
		
		public MarginUnit TextUnit
		{
			get { return GetMarginUnit ("TextUnit", MarginUnit.Inch); }
			set { Set ("TextUnit", value); }
		}
		public bool TextLandscape
		{
			// The key string "TextLanscape" must stay as written to keep reading settings already
			// stored under it.
			get { return GetBool ("TextLanscape", false); }
			set { Set ("TextLanscape", value); }
		}
		public System.Drawing.Printing.Margins TextMargins
		{
			get { return GetMargins ("TextMargins", new System.Drawing.Printing.Margins ()); }
			set { Set ("TextMargins", value); }
		}
		
		// Print>ScreenWriter
		public bool SWIncludeMapText
		{
			get { return GetBool ("SWIncludeMapText", false); }
			set { Set ("SWIncludeMapText", value); }
		}
		public bool SWIncludeNotesText
		{
			get { return GetBool ("SWIncludeNotesText", false); }
			set { Set ("SWIncludeNotesText", value); }
		}
		public bool SWIncludesAttachedText
		{
			get { return GetBool ("SWIncludesAttachedText", false); }
			set { Set ("SWIncludesAttachedText", value); }
		}
		public bool SWIncludeHiddenBranches
		{
			get  { return GetBool ("SWIncludeHiddenBranches", false); }
			set { Set ("SWIncludeHiddenBranches", value); }
		}
		public bool SWIncludeBranchWithoutScript
		{
			get { return GetBool ("SWIncludeBranchWithoutScript", false); }
			set { Set ("SWIncludeBranchWithoutScript",value); }
		}
		public bool SWAllScript
		{
			get { return GetBool ("SWAllScript", false); }
			set { Set ("SWAllScript", value); }
		}
		
		#region Wrappers
		/// <summary>
		/// Forwards each dictionary operation to the document's print setup dictionary;
		/// construction throws for a null document.
		/// </summary>
		internal class NSDocumentPrintDictionaryWrapper : INSMutableDictionary
		{
			private MapsDoc _document;
			public NSDocumentPrintDictionaryWrapper ( MapsDoc document )
			{
				_document = document;
				if (document == null)
					throw new ArgumentNullException ("document");
			}
			
			public GNUstep.Foundation.id ObjectForKey (GNUstep.Foundation.id key)
			{
				return _document.ObjectForKeyInPrintSetupDictionary(key);
			}				
			public void SetObjectForKey (GNUstep.Foundation.id value, GNUstep.Foundation.id key)
			{
				_document.SetObjectInPrintSetupDictionaryForKey(value, key);
			}
			public void RemoveObjectForKey (GNUstep.Foundation.id key)
			{
				_document.RemoveObjectForKeyInPrintSetupDictionary(key);
			}
			
			public GNUstep.Foundation.NSDictionary SourceDictionary { get { return _document.PrintSetupDictionary(); } }
		}
		/// <summary>
		/// Forwards each dictionary operation to the map's print setup dictionary.
		/// </summary>
		internal class NSMapPrintDictionaryWrapper : INSMutableDictionary
		{
			private NMMap _map;
			public NSMapPrintDictionaryWrapper ( NMMap map )
			{
				_map = map;
			}
			
			public GNUstep.Foundation.id ObjectForKey (GNUstep.Foundation.id key)
			{
				return _map.ObjectForKeyInPrintSetupDictionary(key);
			}				
			public void SetObjectForKey (GNUstep.Foundation.id value, GNUstep.Foundation.id key)
			{
				_map.SetObjectInPrintSetupDictionaryForKey(value, key);
			}
			public void RemoveObjectForKey (GNUstep.Foundation.id key)
			{
				_map.RemoveObjectForKeyInPrintSetupDictionary(key);
			}
			
			public GNUstep.Foundation.NSDictionary SourceDictionary { get { return _map.PrintSetupDictionary(); } }
		}
		#endregion
	}
}
