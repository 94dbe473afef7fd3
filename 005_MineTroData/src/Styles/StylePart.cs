/*
 * Abstract view onto one section of a Style. Each subclass names its section through
 * ClassIdentifier. Every get, set and sub-dictionary call prefixes the key with that identifier
 * and a dot, then delegates to the owning Style, so all parts share one store without key clashes.
 * CreatePart turns a section name into the matching subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;


namespace MineTro.Data.Styles
{
	public abstract class StylePart : INestedDictionary, INotifyPropertyChanged
	{
		private Style _style; 


		public abstract string ClassIdentifier { get; }
		public abstract void Apply(IEnumerable objects, StylePart matchingStyle);
		public abstract bool CanApply(IEnumerable objects);

		internal StylePart(Style provider)
		{
			_style = provider;
		}

		public bool IsThemeStyle
		{
			get
			{
				return _style.IsThemeStyle;
			}
		}


		public string ThemeID
		{
			get
			{
				return _style.ThemeID;
			}
		}


		public static StylePart CreatePart(string name, Style style)
		{
			if (name == "branch")
				return new BranchStylePart(style);
			if (name == "graphic")
				return new GraphicStylePart(style);
			if (name == "map")
				return new MapStylePart(style);
			if (name == "cornerStyle")
				return new CornerStylePart(style);
			if (name == "linkLines")
				return new LinkLinesStylePart(style);
			// Unknown names return null rather than throwing, so callers must check the result.
			return null;
		}



		public void Apply(IEnumerable objects)
		{
			Apply(objects, null);
		}

		public Guid StyleID
		{
			get
			{
				return _style.ID;
			}
		}


		public T GetValue<T>(string key, object defaultValue)
		{
			// For example, MapStylePart asking for "applyBackground" reads the style key
			// "map.applyBackground".
			return _style.GetValue<T>(ClassIdentifier + "." + key, defaultValue);
		}

		public T GetValue<T>(string key)
		{
			return _style.GetValue<T>(ClassIdentifier + "." + key);
		}

		public void SetValue<T>(string key, T value)
		{
			_style.SetValue<T>(ClassIdentifier + "." + key, value);
			if (PropertyChanged != null)
			{
				// A null property name signals that any property may have changed. The event is
				// raised only by SetValue, not by AddSubDictionary.
				PropertyChanged(this, new PropertyChangedEventArgs(null));
			}
		}

		public INestedDictionary GetSubDictionary(string key)
		{
			return _style.GetSubDictionary(ClassIdentifier + "." + key);
		}

		public void AddSubDictionary(string key, IDictionary<string, object> value)
		{
			_style.AddSubDictionary(ClassIdentifier + "." + key, value);
		}


		public event PropertyChangedEventHandler PropertyChanged;
	}
}
