/*
 * Holds print settings in a string-keyed dictionary of boxed values. Typed getters accept either
 * the native type or a string that they parse, and typed properties group the keys for the
 * printer, map, text and screen-writer output. A new instance can copy every key of a fallback
 * dictionary. When an undo source is present, each write records an undo action that restores the
 * previous value. Decimals and margins are split into several suffixed keys, and GetPageSettings
 * and ApplyPageSettings translate between the keys and a System.Drawing PageSettings. Property
 * setters for output options raise Updated, which a BeginUpdate/EndUpdate bracket holds back and
 * then raises once while also grouping the undo actions.
 */
using System;
using System.Collections.Generic;
using MineTro.Utils;

namespace MineTro.Data
{
    public class PrintDictionary : IDictionary<string, string>
    {
        /// <summary>
        /// Values are stored as objects, not strings. Typed setters box ints, bools and floats,
        /// while SetValues, Add and the string indexer store raw strings, so every getter must
        /// handle both forms.
        /// </summary>
        private Dictionary<string, object> _keyvalues;
        /// <summary>
        /// This is optional. While it or its UndoManager is null, writes and update brackets record
        /// no undo actions.
        /// </summary>
        private IUndoSource _undo;

        /// <summary>
        /// BeginUpdate pushes one group here when undo is active, and EndUpdate pops it to close
        /// that group, so the two calls must be paired.
        /// </summary>
        private Stack<MineTro.Utils.UndoManagerGroup> _undoGroups = new Stack<MineTro.Utils.UndoManagerGroup>();

        /// <summary>
        /// The constructor writes 820 x 1160 into the paper keys and 1 into the orientation key.
        /// The getter's own 827 x 1169 default applies only when those keys are later removed or
        /// hold values that are not positive.
        /// </summary>
        public PrintDictionary()
        {
            _keyvalues = new Dictionary<string, object>();
            // Set some sensible defaults for these values as they're
            // required to get a decent PDF printout without necessarily
            // having to open the print dialog
            PrinterPaperSize = new System.Drawing.Size(820, 1160);
            MapLandscape = true;
        }

        public PrintDictionary(PrintDictionary fallback)
            :
            this()
        {
            // The fallback must not be null, because its key store is read directly.
            SetFallback(fallback);
        }

        public PrintDictionary(PrintDictionary fallback, IUndoSource undo)
            :
            this()
        {
            // _undo is assigned only after this() and the fallback copy, so the defaults and
            // copied values never become undo actions.
            SetFallback(fallback);
            _undo = undo;
        }

        private void SetFallback(PrintDictionary fallback)
        {
            // any setting that has not been explicitly set should fallback to the 
            // preference value
            foreach (string key in fallback._keyvalues.Keys)
            {
                // Values are copied once and by reference. Fallback keys overwrite the defaults
                // written by this(), and later changes to the fallback are not seen here.
                _keyvalues[key] = fallback._keyvalues[key];
            }
        }

        public static PrintDictionary FromDocument(NMMap doc)
        {
            // With no document, the shared preferences instance itself is returned, not a copy, so
            // writes through it change the preferences.
            if (doc == null)
            {
                return NMPreferences.Instance.PrintSetupDictionary;
            }
            return doc.PrintSetupDictionary;
        }

        public System.Drawing.SizeF GetPageSize()
        {
            // The printable area is scaled by 72/100, converting hundredths of an inch to points.
            // For example, 969 x 627 becomes 697.68 x 451.44.
            System.Drawing.Size size = MapPrintableArea;
            return new System.Drawing.SizeF(size.Width * 72f / 100, size.Height * 72f / 100);
        }

        #region Private

        private object ObjectForKey(string key, object _default)
        {
            // A missing key and a stored null both give _default.
            object ret = ObjectForKey(key);
            if (ret == null)
            {
                ret = _default;
            }
            return ret;
        }

        private object ObjectForKey(string key)
        {
            // A null key and an empty key both throw ArgumentNullException. A missing key yields
            // null rather than an exception.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            object ret;
            _keyvalues.TryGetValue(key, out ret);
           
            return ret;
        }

        private void SetObjectForKey(object val, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            // add an action to restore the old value
            if (_undo != null && _undo.UndoManager != null)
            {
                object oldVal;
                // oldVal is null if the key was absent, so undoing a first write removes the key.
                // The undo delegate calls this method again, so replaying it also records an
                // action for the value it replaces.
                _keyvalues.TryGetValue(key, out oldVal);
                _undo.UndoManager.Add(string.Format(MsgStr.ChangeX, "PrintDictionary"), delegate() { SetObjectForKey(oldVal, key); });
            }

            // Storing null removes the key, so getters fall back to their own defaults and a value
            // copied from the fallback is discarded.
            if (val == null)
            {
                _keyvalues.Remove(key);
            }
            else
            {
                _keyvalues[key] = val;
            }
        }

        /// <summary>
        /// Removes a single key through the undo-recording path. This is separate from the
        /// parameterless ICollection Clear, which throws.
        /// </summary>
        public void Clear(string key)
        {
            SetObjectForKey(null, key);
        }

        #endregion

        #region KeyValue Accessors

		public string GetString(string key, string _default)
		{
			// Non-string values are rendered with ToString, so a stored int 5 reads as "5" and a
			// stored bool reads as "True".
			object val = ObjectForKey(key, _default);
            if(val == null)
            {
                return _default;
            }
			return val.ToString();
		}
		
		public void Set(string key, string val)
		{
			SetObjectForKey(val, key);
		}
		
		/// <summary>
		/// Accepts a boxed int or a string that int.TryParse can read. Any other stored type, such
		/// as a float or bool, gives _default, as does an unparsable string. For example, "42"
		/// gives 42 and "4.2" gives _default.
		/// </summary>
		public int GetInt(string key, int _default)
		{
			int val = _default;
			object ret = ObjectForKey(key);
			if (ret == null)
			{
				return val;
			}
			if (ret is int)
			{
				return (int)ret;
			}
			if (ret is string)
			{
				if (!int.TryParse(ret as string, out val))
				{
					val = _default;
				}
			}
			return val;
		}
		
		public void Set(string key, int val)
		{
			SetObjectForKey(val, key);
		}
		
		/// <summary>
		/// Accepts a boxed bool or a string that bool.TryParse can read, such as "true" or "False".
		/// Any other string is true only if it is exactly "YES", so "NO" and "abc" give false, not
		/// _default. Stored values that are neither bool nor string give _default.
		/// </summary>
		public bool GetBool(string key, bool _default)
		{
			bool val = _default;
			object ret = ObjectForKey(key);
			if (ret == null)
			{
				return val;
			}
			if (ret is bool)
			{
				return (bool)ret;
			}
			
			if (ret is string)
			{
				string strRet = ret as string;
				if (!bool.TryParse(strRet, out val))
				{
					val = (strRet == "YES" ? true : false);
				}
			}

			return val;
		}
		
		public void Set(string key, bool val)
		{
			SetObjectForKey(val, key);
		}
		
		/// <summary>
		/// Only a boxed float or a string is accepted, so a stored int or double gives _default.
		/// float.TryParse uses the current culture, so a string written with a different decimal
		/// separator may not parse.
		/// </summary>
		public float GetFloat(string key, float _default)
		{
			float val = _default;
			object ret = ObjectForKey(key);
			if (ret == null)
			{
				return val;
			}
			if (ret is float)
			{
				return (float)ret;
			}
			if (ret is string)
			{
				if (!float.TryParse(ret as string, out val))
				{
					val = _default;
				}
			}
			return val;
		}
		
		public void Set(string key, float val)
		{
			SetObjectForKey(val, key);
		}
		
		/// <summary>
		/// A decimal is stored as its four GetBits integers under key.0 to key.3, and each missing
		/// part falls back to the matching part of _default. For example, 1.5m is stored as 15, 0,
		/// 0 and 65536, the last holding scale 1.
		/// </summary>
		public decimal GetDecimal(string key, decimal _default)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException();
			}

			int[] val = decimal.GetBits(_default);
			for (int k = 0; k < 4; k++)
			{
				val[k] = GetInt(key + "." + k, val[k]);
			}
			return new Decimal(val);
		}
		
		public void Set(string key, decimal val)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException();
			}

			// Each part is written with a separate Set call, so with undo active one decimal
			// records four undo actions.
			int[] vals = decimal.GetBits(val);
			for (int k = 0; k < 4; k++)
			{
				Set(key + "." + k, vals[k]);
			}
		}
		
		/// <summary>
		/// Reads key.Left, key.Right, key.Top and key.Bottom, each falling back to _default on its
		/// own. _default must not be null.
		/// </summary>
		public System.Drawing.Printing.Margins GetMargins(string key, System.Drawing.Printing.Margins _default)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException();
			}			
			return new System.Drawing.Printing.Margins(
				GetInt(key + ".Left", _default.Left), 
				GetInt(key + ".Right", _default.Right),
				GetInt(key + ".Top", _default.Top), 
				GetInt(key + ".Bottom", _default.Bottom));
		}
		
		/// <summary>
		/// val must not be null. Four keys are written, so with undo active four undo actions are
		/// recorded.
		/// </summary>
		public void Set(string key, System.Drawing.Printing.Margins val)
		{
			if (string.IsNullOrEmpty(key)) // Sanity Check
			{
				throw new ArgumentNullException();
			}			
			Set(key + ".Left", val.Left);
			Set(key + ".Top", val.Top);
			Set(key + ".Right", val.Right);
			Set(key + ".Bottom", val.Bottom);
		}

		public MarginUnit GetMarginUnit(string key, MarginUnit _default)
		{
			// The enum is stored as its int value. Any stored int is cast back without checking
			// that it names a member.
			return (MarginUnit)GetInt(key, (int)_default);
		}

		public void Set(string key, MarginUnit val)
		{
			Set(key, (int)val);
		}

        
        /// <summary>
        /// Copies raw strings straight into the store, with no undo action and no Updated event.
        /// Existing keys are overwritten, and keys not in keyvalues are kept.
        /// </summary>
        public void SetValues(IDictionary<string, string> keyvalues)
        {
            foreach (string key in keyvalues.Keys)
            {
                _keyvalues[key] = keyvalues[key];
            }
        }

        #endregion

        #region properties

        public System.Drawing.Size PrinterPaperSize
        {
            get
            {
                // Missing or unparsable keys default separately to 827 and 1169. If either result
                // is not positive, both are replaced, so a stored 850 x 0 gives 827 x 1169.
                int w = GetInt("PrinterPaperWidth", 827);
                int h = GetInt("PrinterPaperHeight", 1169);
                if(w <= 0 || h <= 0)
                {
                    return new System.Drawing.Size(827, 1169);
                }
                return new System.Drawing.Size(w, h);
            }
            set
            {
                Set("PrinterPaperWidth", value.Width);
                Set("PrinterPaperHeight", value.Height);
            }
        }

        public string PrinterName
        {
            get
            {
                // Null means no printer has been chosen, and GetPageSettings then uses the default
                // printer. Setting null removes the key.
                return GetString("PrinterName", null);
            }
            set
            {
                Set("PrinterName", value);
            }
        }

        public System.Drawing.Printing.PrinterResolution PrinterResolution
        {
            get
            {
                // The getter always builds a new object and never returns null. Missing keys give
                // kind 0 at 300 x 300.
                int resKind = GetInt("PrinterResolutionKind", 0);
                int x = GetInt("PrinterResolutionX", 300);
                int y = GetInt("PrinterResolutionY", 300);

                return new System.Drawing.Printing.PrinterResolution()
                {
                    X = x,
                    Y = y,
                    Kind = (System.Drawing.Printing.PrinterResolutionKind)resKind
                };
            }
            set
            {
                // Null clears all three keys, so the getter reports the 300 x 300 default again.
                if (value == null)
                {
                    Clear("PrinterResolutionKind");
                    Clear("PrinterResolutionX");
                    Clear("PrinterResolutionY");
                    return;
                }
                Set("PrinterResolutionKind", (int)value.Kind);
                Set("PrinterResolutionX", value.X);
                Set("PrinterResolutionY", value.Y);
            }
        }

        public int PrinterRawPaperSource
        {
            get
            {
                // This raw number is applied to the page's PaperSource in GetPageSettings. It is 0
                // when unset.
                return GetInt("PrinterRawPaperSource", 0);
            }
            set
            {
                Set("PrinterRawPaperSource", value);
            }
        }

        #region Map

        public System.Drawing.Size MapPrintableArea
        {
            get
            {
                // Swaps width and height for landscape, then subtracts the margins and keeps each
                // side at least 1. For example, 827 x 1169 in landscape with 100 on every side
                // becomes 1169 x 827, then 969 x 627.
                System.Drawing.Size s = PrinterPaperSize;
                if (MapLandscape)
                {
                    int tmp = s.Width;
                    s.Width = s.Height;
                    s.Height = tmp;
                }

                System.Drawing.Printing.Margins m = MapMargins;
                s.Width -= m.Left + m.Right;
                s.Height -= m.Top + m.Bottom;

                if (s.Width < 1)
                {
                    s.Width = 1;
                }
                if (s.Height < 1)
                {
                    s.Height = 1;
                }

                return s;
            }
        }

        #endregion

        #region real attributes

        /// <summary>
        /// Selects the stored printer if it is installed, otherwise the default printer, and then
        /// applies the stored resolution, paper source and paper size to that printer's default
        /// page. A Win32Exception from these printer calls yields a plain new PageSettings instead.
        /// </summary>
        public System.Drawing.Printing.PageSettings GetPageSettings()
        {
            try
            {
                System.Drawing.Printing.PrinterSettings printer = new System.Drawing.Printing.PrinterSettings();
                string selectedPrinterName = PrinterName;
                foreach (string installedPrinterName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    // With no stored name, each installed printer is tried until one reports being
                    // the default. If none does, the last printer tried stays selected.
                    if (string.IsNullOrEmpty(selectedPrinterName))
                    {
                        printer.PrinterName = installedPrinterName;
						if(!printer.IsDefaultPrinter)
						{
							continue;
						}
                        break;
                    }
                    // If the stored name matches no installed printer, the loop ends with no
                    // change, leaving the default printer that a new PrinterSettings starts with.
                    if (installedPrinterName == selectedPrinterName)
                    {
                        printer.PrinterName = selectedPrinterName;
                        break;
                    }
                }
                // Now the PrinterSettings are in a good state we can get 
                // the defaultPageSettings for that printer, it looks for the
                // papersize that is the same as the one selected as well
                System.Drawing.Printing.PageSettings page = printer.DefaultPageSettings;
                // Resolution is always overwritten. With no resolution keys stored, kind 0 at 300
                // x 300 is applied.
                page.PrinterResolution = PrinterResolution;
                // The paper source is changed on a local reference and then assigned back, so the
                // page keeps the new raw kind.
                System.Drawing.Printing.PaperSource paperSource = page.PaperSource;
                paperSource.RawKind = PrinterRawPaperSource;
                page.PaperSource = paperSource;

                bool hasCustomPageSize = false;
                bool foundPageSize = false;
                System.Drawing.Size pageSize = PrinterPaperSize;
                // Sizes must match width and height exactly, and orientation is not considered, so
                // a size stored with its sides swapped does not match.
                foreach (System.Drawing.Printing.PaperSize printerPageSize in printer.PaperSizes)
                {
                    // there is no point trying to match a custom page size so ignore it here
                    // and then set the custom page size later if no page size could be matched
                    if (printerPageSize.Kind == System.Drawing.Printing.PaperKind.Custom)
                    {
                        hasCustomPageSize = true;
                        continue;
                    }
                    // does this page size match that of the printer
                    if (printerPageSize.Width == pageSize.Width && printerPageSize.Height == pageSize.Height)
                    {
                        foundPageSize = true;
                        page.PaperSize = printerPageSize;
                        break;
                    }
                }
				// you can set a custom page size even if the printer does not
				// support custom page sizes for the purpose of saving to PDF
                if (!foundPageSize)
                {
                    if (hasCustomPageSize)
                    {
                        page.PaperSize = new System.Drawing.Printing.PaperSize(MsgStr.Custom, pageSize.Width, pageSize.Height);
                    }
                }
                return page;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // OMG - there's no printers on this box
                return new System.Drawing.Printing.PageSettings();
            }
        }

        public void ApplyPageSettings(System.Drawing.Printing.PageSettings page)
        {
            // A null page throws ArgumentException.
            if (page == null)
            {
                throw new ArgumentException("page");
            }
            // These four setters record undo actions when undo is active, but none of them raise
            // Updated.
            PrinterName = page.PrinterSettings.PrinterName;
            PrinterResolution = page.PrinterResolution;
            PrinterRawPaperSource = page.PaperSource.RawKind;
            PrinterPaperSize = new System.Drawing.Size(page.PaperSize.Width, page.PaperSize.Height);
        }

        #endregion

        #region map attributes

        /// <summary>
        /// Setters from here on store the value and then raise Updated, unless an update bracket is
        /// open.
        /// </summary>
        public bool PrintMap
        {
            get
            {
                return GetBool("PrintMap", true);
            }
            set
            {
                Set("PrintMap", value);
                OnUpdated();
            }
        }
        public bool PrintText
        {
            get
            {
                return GetBool("PrintText", false);
            }
            set
            {
                Set("PrintText", value);
                OnUpdated();
            }
        }
        public bool PrintScreenWriter
        {
            get
            {
                return GetBool("PrintScreenWriter", false);
            }
            set
            {
                Set("PrintScreenWriter", value);
                OnUpdated();
            }
        }
        public bool MapPrintBackground
        {
            get
            {
                return GetBool("MapPrintBackground", false);
            }
            set
            {
                Set("MapPrintBackground", value);
                OnUpdated();
            }
        }
        public bool MapPrintNoText
        {
            get
            {
                return GetBool("MapPrintNoText", false);
            }
            set
            {
                Set("MapPrintNoText", value);
                OnUpdated();
            }
        }
        public MarginUnit MapUnit
        {
            get
            {
                return GetMarginUnit("MapUnit", MarginUnit.Inch);
            }
            set
            {
                Set("MapUnit", value);
                OnUpdated();
            }
        }
        public bool MapLandscape
        {
            get
            {
                // Stored as an int under NMmmOrientation, unlike TextLandscape's bool. 0 means
                // portrait, any other value means landscape, and a missing key means landscape.
                return (GetInt("NMmmOrientation", 1) == 0) ? false : true;
            }
            set
            {
                this.Set("NMmmOrientation", value ? 1 : 0);
                OnUpdated();
            }
        }
        public System.Drawing.Printing.Margins MapMargins
        {
            get
            {
                // Missing margin keys take their values from a default Margins. The setter writes
                // four keys but raises Updated only once.
                return GetMargins("MapMargins", new System.Drawing.Printing.Margins());
            }
            set
            {
                Set("MapMargins", value);
                OnUpdated();
            }
        }
        #endregion

        #region text attributes

        /// <summary>
        /// Attached text and notes are included in text output by default. Hidden branches and
        /// screen writer content are excluded.
        /// </summary>
        public bool TextIncludeAttachedText
        {
            get
            {
                return GetBool("TextIncludeAttachedText", true);
            }
            set
            {
                Set("TextIncludeAttachedText", value);
                OnUpdated();
            }
        }
        public bool TextIncludeNotesText
        {
            get
            {
                return GetBool("TextIncludeNotesText", true);
            }
            set
            {
                Set("TextIncludeNotesText", value);
                OnUpdated();
            }
        }
        public bool TextIncludeHiddenBranch
        {
            get
            {
                return GetBool("TextIncludeHiddenBranch", false);
            }
            set
            {
                Set("TextIncludeHiddenBranch", value);
                OnUpdated();
            }
        }
        public bool TextIncludeScreenWriter
        {
            get
            {
                return GetBool("TextIncludeScreenWriter", false);
            }
            set
            {
                Set("TextIncludeScreenWriter", value);
                OnUpdated();
            }
        }
        public MarginUnit TextUnit
        {
            get
            {
                return GetMarginUnit("TextUnit", MarginUnit.Inch);
            }
            set
            {
                Set("TextUnit", value);
                OnUpdated();
            }
        }
        public bool TextLandscape
        {
            get
            {
                return GetBool("TextLanscape", false);
            }
            set
            {
                Set("TextLanscape", value);
                OnUpdated();
            }
        }
        public System.Drawing.Printing.Margins TextMargins
        {
            get
            {
                return GetMargins("TextMargins", new System.Drawing.Printing.Margins());
            }
            set
            {
                Set("TextMargins", value);
                OnUpdated();
            }
        }

        #endregion

        #region screen writer attributes

        /// <summary>
        /// Every screen-writer option is false when unset.
        /// </summary>
        public bool SWIncludeMapText
        {
            get
            {
                return GetBool("SWIncludeMapText", false);
            }
            set
            {
                Set("SWIncludeMapText", value);
                OnUpdated();
            }
        }
        public bool SWIncludeNotesText
        {
            get
            {
                return GetBool("SWIncludeNotesText", false);
            }
            set
            {
                Set("SWIncludeNotesText", value);
                OnUpdated();
            }
        }
        public bool SWIncludesAttachedText
        {
            get
            {
                return GetBool("SWIncludesAttachedText", false);
            }
            set
            {
                Set("SWIncludesAttachedText", value);
                OnUpdated();
            }
        }
        public bool SWIncludeHiddenBranches
        {
            get
            {
                return GetBool("SWIncludeHiddenBranches", false);
            }
            set
            {
                Set("SWIncludeHiddenBranches", value);
                OnUpdated();
            }
        }
        public bool SWIncludeBranchWithoutScript
        {
            get
            {
                return GetBool("SWIncludeBranchWithoutScript", false);
            }
            set
            {
                Set("SWIncludeBranchWithoutScript", value);
                OnUpdated();
            }
        }
        public bool SWAllScript
        {
            get
            {
                return GetBool("SWAllScript", false);
            }
            set
            {
                Set("SWAllScript", value);
                OnUpdated();
            }
        }
        #endregion

        #endregion
        #region IDictionary<string,string> Members

        /// <summary>
        /// Add throws if the key already exists, whereas Add(KeyValuePair) overwrites it. Neither
        /// records undo or raises Updated.
        /// </summary>
        public void Add(string key, string value)
        {
            _keyvalues.Add(key, value);
        }

        bool IDictionary<string, string>.ContainsKey(string key)
        {
            return _keyvalues.ContainsKey(key);
        }

        ICollection<string> IDictionary<string, string>.Keys
        {
            get { return _keyvalues.Keys; }
        }

        bool IDictionary<string, string>.Remove(string key)
        {
            return _keyvalues.Remove(key);
        }

        bool IDictionary<string, string>.TryGetValue(string key, out string value)
        {
            object objVal;
            // Non-string values are rendered with ToString, so a bool reads as "True" here but as
            // "YES" through the indexer.
            bool ok = _keyvalues.TryGetValue(key, out objVal);
            value = objVal != null ? objVal.ToString() : null;
            return ok;
        }

        ICollection<string> IDictionary<string, string>.Values
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        string IDictionary<string, string>.this[string key]
        {
            //only strings - bool is different
            get
            {
                // A missing key throws KeyNotFoundException. Bools become "YES" or "NO", which
                // GetBool accepts, and floats use the G9 format so they parse back to the same
                // float.
                object ret = _keyvalues[key];
                if (ret == null)
                {
                    return null;
                }
                if (ret is bool)
                {
                    return (bool)ret ? "YES" : "NO";
                }
                if (ret is float)
                {
                    return ((float)ret).ToString("G9");
                }
                return ret.ToString();
            }
            set
            {
                // The raw string is stored with no undo action and no Updated event. A null value
                // is stored as null rather than removing the key.
                _keyvalues[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,string>> Members

        public void Add(KeyValuePair<string, string> item)
        {
            _keyvalues[item.Key] = item.Value;
        }

        void ICollection<KeyValuePair<string, string>>.Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            string value;
            // Compares against the string form produced by TryGetValue, so a stored bool true
            // matches "True", not "YES".
            return ((IDictionary<string, string>)this).TryGetValue(item.Key, out value) && value == item.Value;
        }

        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int ICollection<KeyValuePair<string, string>>.Count
        {
            get { return _keyvalues.Count; }
        }

        bool ICollection<KeyValuePair<string, string>>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            // Removes the key only when its stored string form equals item.Value.
            return ((ICollection<KeyValuePair<string, string>>)this).Contains(item) && _keyvalues.Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,string>> Members

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            // Yields ToString forms, so bools appear as "True" or "False" rather than the
            // indexer's "YES" and "NO". The store must not change while enumerating.
            foreach (string key in _keyvalues.Keys)
            {
                yield return new KeyValuePair<string, string>(key, _keyvalues[key] != null ? _keyvalues[key].ToString() : null);
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, string>>)this).GetEnumerator();
        }

        #endregion

        #region update events

        private EventHandler _updated;

        public event EventHandler Updated
        {
            add { _updated += value; }
            remove { _updated -= value; }
        }

        protected void OnUpdated()
        {
            // While any BeginUpdate is open, the event is held back, and EndUpdate raises it once
            // the nesting depth returns to zero.
            if (IsUpdating)
            {
                // don't send the update yet, we're still updating it
                return;
            }
            if (_updated != null)
            {
                _updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This is the nesting depth of open BeginUpdate calls.
        /// </summary>
        private int _isUpdating = 0;
        public bool IsUpdating
        {
            get { return _isUpdating > 0; }
        }

        /// <summary>
        /// Opens an undo group, increases the depth, and records an action that calls EndUpdate.
        /// EndUpdate records the opposite action, so replaying recorded actions keeps the bracket
        /// balanced.
        /// </summary>
        public void BeginUpdate()
        {
            if (_undo != null && _undo.UndoManager != null)
            {
                _undoGroups.Push(_undo.UndoManager.BeginGroup(string.Format(MsgStr.ChangeX, "PrintDictionary")));
            }
            _isUpdating++;
            if (_undo != null && _undo.UndoManager != null)
            {
                _undo.UndoManager.Add(new MineTro.Utils.SimpleAction(delegate { EndUpdate(); }));
            }
        }

        public void EndUpdate()
        {
            // add an action to restore the old value -- do this *first* so that the 
            // action stack is in the right order otherwise it will generate notifications
            // before the group undo category is closed
            if (_undo != null && _undo.UndoManager != null)
            {
                // This action is recorded before the check below, so it is added even when
                // EndUpdate then throws.
                _undo.UndoManager.Add(new MineTro.Utils.SimpleAction(delegate { BeginUpdate(); }));
            }
            if (!IsUpdating)
            {
                throw new InvalidOperationException();
            }
            _isUpdating--;
            // This raises Updated only when the outermost EndUpdate brings the depth back to zero.
            OnUpdated(); // wait until we stop updating before we send an event
            if (_undo != null && _undo.UndoManager != null)
            {
                // close off the group undo
                _undo.UndoManager.EndGroup(_undoGroups.Pop());
            }
        }

        #endregion
    }
}
