/*
 * Works out the page size used for maps and keeps typed settings in GNUstep dictionaries.
 * PageManager reads the printable area from a document's print settings, or from user preferences
 * when there is no document. It converts that area to screen pixels and then to the runtime page
 * unit. NSDictionaryWriter reads and writes strings, numbers, booleans, decimals and margins under
 * string keys. Writes always go to the source dictionary, while a read that finds no entry in the
 * source tries the fallback dictionary and then the caller's default. Decimals and Margins are
 * split into several integer entries whose keys carry suffixes.
 */
using System;
using MineTro.GUI.Printing;
using MineTro.Datas;
using PowerGui.Utils;
using System.Drawing;

namespace MineTro.GUI {
	public class PageManager {

        /// <summary>
        /// Static event, so handlers added here hear about every document passed to
        /// FireDocumentChanged until they remove themselves.
        /// </summary>
        public static event System.Action<NMMapsDoc> DocumentChanged;

        public static void FireDocumentChanged(NMMapsDoc doc) {
            // A null document is silently ignored. The event is checked for null so that nothing
            // is invoked when there are no handlers.
            if (doc != null && DocumentChanged != null) {
                DocumentChanged(doc);
            }
        }


        /// <summary>
        /// Returns the appropriate page size for this map.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <returns>The size of the map.</returns>
		public static Size GetPageSize(NMMap map){
            // A null map reaches the document overload as null, which makes the size come from
            // user preferences.
            return GetPageSize(map != null ? map.Document() : null);
		}

	    /// <summary>
	    /// Returns the appropriate page size based upon the user preferences.
	    /// </summary>
	    /// <returns>The page size determined by the user preferences.</returns>
	    public static Size GetPageSize() {
	        // The cast selects the NMMapsDoc overload, because a bare null would be ambiguous
	        // between the NMMap and NMMapsDoc overloads.
	        return GetPageSize((NMMapsDoc)null);
	    }

        /// <summary>
        /// With a document, its own print settings decide the printable area; with null, the
        /// preferences do.
        /// </summary>
        public static Size GetPageSize(NMMapsDoc doc){
            PrintDictionary dict = doc!=null ? PrintDictionary.FromDocument(doc) : PrintDictionary.FromPreferences();

			Size area = dict.MapPrintableArea;
			// The printable area is first taken from GraphicsUnit.Display into pixels at screen
			// DPI.
			SizeF sysUnits = DpiConverter.ToPixel(GraphicsUnit.Display, DpiConverter.ScreenDPI, true, area);
			// The same screen DPI is used for both conversions, so only the unit change affects
			// the numbers.
			SizeF mapUnits = DpiConverter.ToUnit(NMRuntime.PageUnit, DpiConverter.ScreenDPI, sysUnits);
			// Each dimension is rounded to the nearest integer separately.
			return Size.Round(mapUnits);
        }

	}

    /// <summary>
    /// Lame class to wrap the NSDictionary-based setting writing
    /// Liberally derived from the .Net BCL.
    /// </summary>
    public class NSDictionaryWriter {

        /// <summary>
        /// The smallest contract the writer needs, so reads and writes can go through a wrapper
        /// whose dictionary may not accept changes.
        /// </summary>
        public interface INSMutableDictionary {
            GNUstep.Foundation.id ObjectForKey(GNUstep.Foundation.id key);
            void SetObjectForKey(GNUstep.Foundation.id value, GNUstep.Foundation.id key);
            void RemoveObjectForKey(GNUstep.Foundation.id key);
        }

        /// <summary>
        /// Reads always go to the wrapped dictionary. Writes and removals need it to be an
        /// NSMutableDictionary and otherwise throw InvalidOperationException.
        /// </summary>
        public class NSDictionaryWrapper : INSMutableDictionary{
            GNUstep.Foundation.NSDictionary _dictionary;
            GNUstep.Foundation.NSMutableDictionary _savedictionary;

            public NSDictionaryWrapper(GNUstep.Foundation.NSDictionary dict){
                // A null argument becomes an empty, initialised immutable dictionary, so lookups
                // find nothing and every write throws.
                if(dict==null){
                    dict=new GNUstep.Foundation.NSDictionary();
                    dict.Init();
                }
                _dictionary=dict;
                // For immutable dictionaries _savedictionary stays null, and both mutators check
                // for that.
                if(dict is GNUstep.Foundation.NSMutableDictionary){
                   _savedictionary = (GNUstep.Foundation.NSMutableDictionary)dict;
                }
            }

            #region INSMutableDictionary Members

            public GNUstep.Foundation.id ObjectForKey(GNUstep.Foundation.id key) {
                return _dictionary.ObjectForKey(key);
            }

            public void SetObjectForKey(GNUstep.Foundation.id value, GNUstep.Foundation.id key) {
                if(_savedictionary == null) {
                    throw new InvalidOperationException("No mutable dictionary");
                }
                // The key is cast to NSString, so a key of any other type raises
                // InvalidCastException here.
                _savedictionary.SetValueForKey(value, (GNUstep.Foundation.NSString)key);
            }

            public void RemoveObjectForKey(GNUstep.Foundation.id key) {
                if(_savedictionary == null) {
                    throw new InvalidOperationException("No mutable dictionary");
                }
                _savedictionary.RemoveObjectForKey(key);
            }

            #endregion
        }

        /// <summary>
        /// The source is used for every write and is the first place a read looks.
        /// </summary>
        INSMutableDictionary _sourceDictionary;
        /// <summary>
        /// Only read, and only for keys the source lacks; it is never written.
        /// </summary>
        INSMutableDictionary _fallBackDictionary;

        // Creates a new NSDictionaryWriter
        public NSDictionaryWriter(INSMutableDictionary dict) {
            // The source is required; every Set and Clear depends on it.
            if (dict == null) {
                throw new ArgumentNullException("dict");
            }
            _sourceDictionary = dict;
        }
        /// <summary>
        /// dict2 may be null, in which case reads look only at the source.
        /// </summary>
        public NSDictionaryWriter(INSMutableDictionary dict, INSMutableDictionary dict2) : this(dict) {
            _fallBackDictionary = dict2;
        }

        // Clears the given key, which makes the default value prevail the next time the key is read.
        public void Clear(String key) {
            // Empty keys are rejected too, each through an ArgumentNullException with no parameter
            // name.
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            // Only the source entry is removed, so a value for this key in the fallback is still
            // returned by the getters afterwards.
            _sourceDictionary.RemoveObjectForKey(new GNUstep.Foundation.NSString(key));
        }

        // Gets the given value as a String.
        public String GetString(String key, String _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            if(_sourceDictionary == null) {
                return _default;
            } else {
                // Lookup order is source, then fallback, then _default. An entry of any type is
                // turned into text through its ToString.
                GNUstep.Foundation.id obj = _sourceDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                if(obj == null && _fallBackDictionary != null) {
                    obj = _fallBackDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                }
                if(obj == null) {
                    return _default;
                }
                return obj.ToString();
            }
        }

        // Sets the given Key to Value.
        public void Set(String key, String val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            // A null value removes the key instead of storing anything. Later reads then fall
            // through to the fallback or the default.
            if(val == null) {
                _sourceDictionary.RemoveObjectForKey(new GNUstep.Foundation.NSString(key));
                return;
            }
            _sourceDictionary.SetObjectForKey(new GNUstep.Foundation.NSString(val), new GNUstep.Foundation.NSString(key));
        }

        // Gets the given value as an Integer.
        public int GetInt(String key, int _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            // Same lookup order as GetString: source, then fallback, then the default.
            GNUstep.Foundation.id obj = _sourceDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
            if(obj == null && _fallBackDictionary != null) {
                obj = _fallBackDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
            }
            if(obj == null) {
                return _default;
            }
			// NSNumber and NSString entries are converted. An entry of any other type gives the
			// default rather than an exception.
			if(obj is GNUstep.Foundation.NSNumber){
				return ((GNUstep.Foundation.NSNumber)obj).IntValue();
			}
			if(obj is GNUstep.Foundation.NSString){
				return ((GNUstep.Foundation.NSString)obj).IntValue();
			}
			return _default;
        }

        // Sets the given Key to Value.
        public void Set(String key, int val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            // Stored as an NSNumber, so GetInt reads it back through the NSNumber branch.
            _sourceDictionary.SetObjectForKey(GNUstep.Foundation.NSNumber.cls_NumberWithInt(val), new GNUstep.Foundation.NSString(key));
        }

        // Gets the given value as an Boolean.
        public bool GetBool(String key, bool _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            if(_sourceDictionary == null) {
                return _default;
            } else {
                GNUstep.Foundation.id obj = _sourceDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                if(obj == null && _fallBackDictionary != null) {
                    obj = _fallBackDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                }
                if(obj == null) {
                    return _default;
                }
                // As in GetInt, only NSNumber and NSString entries are converted, and anything
                // else yields the default.
                if(obj is GNUstep.Foundation.NSNumber) {
                    return ((GNUstep.Foundation.NSNumber)obj).BoolValue();
                }
                if(obj is GNUstep.Foundation.NSString) {
                    return ((GNUstep.Foundation.NSString)obj).BoolValue();
                }
                return _default;
            }  
        }

        // Sets the given Key to Value.
        public void Set(String key, bool val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            // Stored as an NSNumber holding a boolean.
            _sourceDictionary.SetObjectForKey(GNUstep.Foundation.NSNumber.cls_NumberWithBool(val), new GNUstep.Foundation.NSString(key));
        }

        // Gets the given value as a float.
        public float GetFloat(String key, float _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            if(_sourceDictionary == null) {
                return _default;
            } else {
                GNUstep.Foundation.id obj = _sourceDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                if(obj == null && _fallBackDictionary != null) {
                    obj = _fallBackDictionary.ObjectForKey(new GNUstep.Foundation.NSString(key));
                }
                if(obj == null) {
                    return _default;
                }
                // NSNumber and NSString entries are converted with FloatValue, and any other type
                // gives the default.
                if(obj is GNUstep.Foundation.NSNumber) {
                    return ((GNUstep.Foundation.NSNumber)obj).FloatValue();
                }
                if(obj is GNUstep.Foundation.NSString) {
                    return ((GNUstep.Foundation.NSString)obj).FloatValue();
                }
                return _default;
            }  
        }

        // Sets the given Key to Value.
        public void Set(String key, float val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }
            _sourceDictionary.SetObjectForKey(GNUstep.Foundation.NSNumber.cls_NumberWithFloat(val), new GNUstep.Foundation.NSString(key));
        }

        // Gets the given value as a decimal.
        public decimal GetDecimal(String key, decimal _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }

            // A decimal is kept as four int entries, key.0 to key.3, taken from decimal.GetBits.
            // For example 1.5m is {15, 0, 0, 65536}, the last word holding scale 1. Each missing
            // part takes the matching part of _default. new decimal(int[]) throws
            // ArgumentException when the stored flags word is not a valid sign/scale word.
            int[] b = decimal.GetBits(_default);
            for(int i = 0; i < 4; ++i) {
                b[i] = GetInt(key + "." + i, b[i]);
            }
            return new decimal(b);
        }

        // Sets the given Key to Value.
        public void Set(String key, decimal val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }

            // Writes the same four key.0 to key.3 entries that GetDecimal reads.
            int[] b = decimal.GetBits(val);
            for(int i = 0; i < 4; ++i) {
                Set(key + "." + i, b[i]);
            }
        }

        // Gets the given value as a Margins.
        public System.Drawing.Printing.Margins GetMargins(String key, System.Drawing.Printing.Margins _default) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }

            // The Margins constructor takes left, right, top, bottom in that order. Each side
            // falls back to _default on its own. Negative stored values make the constructor throw
            // ArgumentOutOfRangeException.
            return new System.Drawing.Printing.Margins(GetInt(key + ".Left", _default.Left), GetInt(key + ".Right", _default.Right),
                                                   GetInt(key + ".Top", _default.Top), GetInt(key + ".Bottom", _default.Bottom));
        }

        // Sets the given Key to Value.
        public void Set(String key, System.Drawing.Printing.Margins val) {
            if(String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException();
            }

            // Four separate int entries under the .Left, .Top, .Right and .Bottom suffixes; the
            // write order does not matter to GetMargins.
            Set(key + ".Left", val.Left);
            Set(key + ".Top", val.Top);
            Set(key + ".Right", val.Right);
            Set(key + ".Bottom", val.Bottom);
        }
    }
}
