using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MineTro.Extensibility;

namespace MineTro.Data
{
	/// <summary>
	/// A point of reference attached to topics in a map. Primarily, visual indicators of the
	/// attachment, link or note shown on topics in a rendered map.
	/// </summary>
	public class Adornment : BaseObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Adornment"/> class.
		/// </summary>
		public Adornment() : base ("Adornment")
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Adornment"/> class.
		/// </summary>
		/// <param name="element">The element.</param>
		internal Adornment(XElement element) : base (element)
		{

		}

		/// <summary>
		/// Removes the adornment from the host topic.
		/// </summary>
		public void Remove()
		{
			Topic topic = Parent as Topic;
			if (topic != null)
			{
				topic.Adornments.Remove(this);
			}
		}

		/// <summary>
		/// the resource id
		/// </summary>
		private static AttachedProperty mResourceIdProperty = AttachedProperty.RegisterProperty("ResourceId", typeof(Adornment), typeof(string));

		/// <summary>
		/// Gets the resource id.
		/// </summary>
		/// <value>The resource id.</value>
		public string ResourceId
		{
			get
			{
				return GetValue<string>(mResourceIdProperty);
			}

			set
			{
				SetValue(mResourceIdProperty, value);
			}
		}

		private bool _isPreviewing;

		public bool IsPreviewing
		{
			get { return _isPreviewing; }

			set
			{
				if (_isPreviewing != value)
				{
					_isPreviewing = value;
					OnPropertyChanged("IsPreviewing");
				}
			}
		}

		private bool _isCollapsed;
		public bool IsCollapsed
		{
			get { return _isCollapsed; }

			set
			{
				if (_isCollapsed != value)
				{
					_isCollapsed = value;
					if (Parent as Topic != null)
					{
						(Parent as Topic).RaiseAdornmentsChanged();
					}
				}
			}
		}
	}
}
