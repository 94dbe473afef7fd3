using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.Data
{
	/// <summary>
	/// Style that sets how a parent topic is connected to its children topics.
	/// </summary>
	public class ConnectionStyle : Style
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionStyle"/> class.
		/// </summary>
		internal ConnectionStyle()
			: this("ConnectionStyle")
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionStyle"/> class.
		/// </summary>
		internal ConnectionStyle(string resourceName)
			: base(resourceName)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionStyle"/> class.
		/// </summary>
		internal ConnectionStyle(XElement element)
			: base(element)
		{ }

		/// <summary>
		/// Gets or sets the children connection style.
		/// </summary>
		/// <value>The children connection style.</value>
		public ChildrenConnectionStyle ChildrenConnectionStyle
		{
			get
			{
				return GetThemeDefaultOrLocalValue<ChildrenConnectionStyle>(ChildrenConnectionStyleProperty);
			}
			set
			{
				if (value == ChildrenConnectionStyle.None)
				{
					RemoveValue(ChildrenConnectionStyleProperty);
				}
				else
				{
					SetDefaultOrLocalValue<ChildrenConnectionStyle>(ChildrenConnectionStyleProperty, value);
				}
			}
		}

		/// <summary>
		/// Creates the theme style.
		/// </summary>
		/// <returns></returns>
		public override Style CreateThemeStyle()
		{
			ConnectionStyle connectionStyle = Clone() as ConnectionStyle;
			connectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle;
			return connectionStyle;
		}

		/// <summary>
		/// Identifies the ChildrenConnectionStyle attached property.
		/// </summary>
		private static AttachedProperty ChildrenConnectionStyleProperty = AttachedProperty.RegisterProperty(
			"ChildrenConnectionStyle",
			typeof(ConnectionStyle),
			typeof(ChildrenConnectionStyle),
			new AttachedPropertyMetadata(ChildrenConnectionStyle.Straight));
	}
}
