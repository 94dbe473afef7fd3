/*
 * Keeps Style objects attached to a container through attached properties, and caches each style
 * once it is read or set. GetEnclosedStyle fills the cache from the stored values and can build a
 * missing style. SetEnclosedStyle detaches any previous style before it stores the new one. Each
 * cached style gets a handler in obUris that raises its changes again under the owning property's
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MineTro.Utils;
using MineTro.Extensibility;
using System.Xml.Linq;
using System.Reflection;

namespace MineTro.Data
{
	public class StyleContainer: BaseObject
	{
		/// <summary>
		/// Only styles in this cache are listed, passed renames or watched for changes.
		/// </summary>
		Dictionary<AttachedProperty, Style> enclosedStyles = new Dictionary<AttachedProperty, Style>();
		Dictionary<BaseObject, PropertyChangedEventHandler> obUris = new Dictionary<BaseObject, PropertyChangedEventHandler>();

		/// <summary>
		/// Initializes a new instance of the <see cref="MineTro.Data.StyleContainer"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		protected StyleContainer(string name)
			: base(name)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="MineTro.Data.StyleContainer"/> class.
		/// </summary>
		/// <param name="node">Node.</param>
		protected StyleContainer(XElement node)
			: base(node)
		{
		}
		
		/// <summary>
		/// Gets the enclosed styles, including the styles nested in them.
		/// </summary>
		/// <value>The enclosed styles.</value>
		public virtual IEnumerable<Style> EnclosedStyles
		{
			// Walks depth first, so a container holding A, which holds B, yields A and then B.
			get
			{
				foreach (Style style in enclosedStyles.Values)
				{
					yield return style;
					foreach (Style enclosedStyle in style.EnclosedStyles)
						yield return enclosedStyle;
				}
				yield break;
			}
		}

		/// <summary>
		/// Gets the enclosed style.
		/// </summary>
		/// <returns>The enclosed style.</returns>
		/// <param name="property">Property.</param>
		/// <param name="createIfNull">If set to <c>true</c> create if null.</param>
		protected T GetEnclosedStyle<T>(AttachedProperty property, bool createIfNull) where T: Style
		{
			// A cached style of another type comes back as null.
			if (enclosedStyles.ContainsKey(property))
				return enclosedStyles[property] as T;

			// Reading or building a missing style is kept out of undo history.
			using (UndoManager.DisableRegistrations(this))
			{
				T style = GetValue<T>(property);
				if (style == null)
				{
					if (createIfNull)
					{
						// Needs a non-public constructor that takes one string, which is given the
						// property's XML element name.
						ConstructorInfo constructor = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, new Type[] { typeof(string) }, null);
						style = constructor.Invoke(new object[]{ property.XmlElementName }) as T;
						SetEnclosedStyle(property, style);
					}
				}
				else if (style != null)
				{
					enclosedStyles[property] = style;
					SubscribeForBaseObject(style, property);
				}

				return style;
			}
		}

		void SubscribeForBaseObject(BaseObject owner, AttachedProperty property)
		{
			// Any change inside the style is reported as a change of the property that holds it.
			PropertyChangedEventHandler handler = (object sender, PropertyChangedEventArgs e) => OnPropertyChanged(property.Name);
			owner.PropertyChanged += handler;
			obUris[owner] = handler;
		}

		void UnsubscribeForBaseObject(BaseObject obUri)
		{
			if (obUris.ContainsKey(obUri))
				obUri.PropertyChanged -= obUris[obUri];
			obUris.Remove(obUri);
		}

		/// <summary>
		/// Sets the enclosed style.
		/// </summary>
		/// <param name="property">Property.</param>
		/// <param name="value">Value.</param>
		protected void SetEnclosedStyle<T>(AttachedProperty property, T value) where T : Style
		{
			if (value != null)
			{
				// A style that already has any parent is refused, so one style cannot sit in two
				// containers.
				BaseObject parent = value.Parent;
				if (parent != null)
					throw new ArgumentException("Could not set style. Style has a reference to this container in it's hierarchy");
			}
			T oldStyle = GetEnclosedStyle<T>(property, false);
			if (oldStyle != null)
			{
				UnsubscribeForBaseObject(oldStyle);
				RemoveValue(property);
				oldStyle.Parent = null;
				enclosedStyles.Remove(property);
			}
			// A null value only clears the old style.
			if (value == null)
				return;

			// The stored element is renamed to match the property.
			value.Node.Name = property.XmlElementName;
			value.Parent = this;
			using (SuspendPropertyChangedEvents())
			{
				SetValue(property, value);
			}
			if (!enclosedStyles.ContainsKey(property))
			{
				value.Parent = this;
				SubscribeForBaseObject(value, property);
				enclosedStyles[property] = value;
			}
		}

		public override void RenameResource (string oldKey, string newKey)
		{
			// Only cached styles receive the rename, and the base implementation is not called.
			foreach (Style style in enclosedStyles.Values)
				style.RenameResource (oldKey, newKey);
		}
	}
}
