using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
	/// <summary>
	/// Control how a shape is to be displayed.
	/// </summary>
	public class ShapeStyle : Style
	{
		#region Constants

		/// <summary>
		/// The minimum corner amount for rounded and chamfered rectangles.
		/// </summary>
		public const double MinimumCornerAmount = 5;

		/// <summary>
		/// The minimum margin for a boundary ellipse or rectangle (in pixels).
		/// </summary>
		public const double MinimumBoundaryMargin = 5;

		#endregion

		#region Constructors

		#pragma warning disable 1591		// Missing XML comment
		internal ShapeStyle() : this("Shape") {}
		internal ShapeStyle(string guid) : base(guid) {}
		internal ShapeStyle(XElement xe) : base(xe) {}
		#pragma warning restore 1591		// Missing XML comment

		#endregion
		
		#region Enclosed Styles

		private static AttachedProperty topicShapeStyle = AttachedProperty.RegisterProperty("TopicShapeStyle", "MineTro.Data.ShapeStyle", typeof(TopicShapeStyle));

		/// <summary>
		/// The <see cref="TopicShapeStyle"/> governing the primary shape of a topic. 
		/// </summary>
		public TopicShapeStyle TopicShapeStyle
		{
			get { return GetEnclosedStyle<TopicShapeStyle>(topicShapeStyle, true); }
			private set { SetEnclosedStyle<TopicShapeStyle>(topicShapeStyle, value); }
		}

		#endregion

		#region Topic Shapes

		/// <summary>
		/// The <see cref="ShapeType"/> to draw the shape using.
		/// </summary>
		public ShapeType ShapeType
		{
			get
			{
				switch (TopicShapeStyle.ShapeType)
				{
					case ShapeType.Rectangle:
						return ShapeType.Rectangle;
					case ShapeType.Line:
						return ShapeType.Line;
					case ShapeType.Flexiline:
						return ShapeType.Flexiline;
					case ShapeType.Cloud:
						return ShapeType.Cloud;
					case ShapeType.Oval:
						return ShapeType.Oval;
					case ShapeType.RoundedRectangle:
						return ShapeType.RoundedRectangle;
					case ShapeType.ChamferedRectangle:
						return ShapeType.ChamferedRectangle;
					case ShapeType.ParallelogramLeft:
					case ShapeType.ParallelogramRight:
					case ShapeType.ArrowLeft:
					case ShapeType.ArrowRight:
						return TopicShapeStyle.ShapeType;
					case ShapeType.Custom:
						return TopicShapeStyle.ShapeType;
					case ShapeType.AngledRectangle:
						return ShapeType.Rectangle;
					case ShapeType.Default:
						Logger.Shared.Log(LogSeverity.Warning,
							"ShapeType '{0}' was not expected in ShapeStyle, returning 'ShapeType.Rectangle'.".
								FormatWith(TopicShapeStyle.ShapeType));
						break;
					default:
						Logger.Shared.Log(LogSeverity.Warning,
							"ShapeType '{0}' was not expected in ShapeStyle, returning 'ShapeType.Rectangle'.".
								FormatWith(TopicShapeStyle.ShapeType));
						break;
				}

				return ShapeType.Rectangle;
			}
			set
			{
				TopicShapeStyle.ShapeType = value;
			}
		}

		/// <summary>
		/// When drawing a rounded or chamfered rectangle, the amount of the rectangle corners to clip off. 
		/// </summary>
		/// <remarks>The corner amount may not be less than <see cref="MinimumCornerAmount"/>.</remarks>
		public double CornerAmount
		{
			get { return TopicShapeStyle.CornerAmount; }
			set { TopicShapeStyle.CornerAmount = value; }
		}

		#endregion

		#region Boundary Shapes

		private static AttachedProperty boundaryShapeStyle = AttachedProperty.RegisterProperty("BoundaryShapeStyle", "MineTro.Data.ShapeStyle", typeof(BoundaryShapeStyle));

		/// <summary>
		/// The <see cref="BoundaryShapeStyle"/> governing a topic boundary.
		/// </summary>
		public BoundaryShapeStyle BoundaryShapeStyle
		{
			get { return GetEnclosedStyle<BoundaryShapeStyle>(boundaryShapeStyle, true); }
			private set { SetEnclosedStyle<BoundaryShapeStyle>(boundaryShapeStyle, value); }
		}

		/// <summary>
		/// The <see cref="BoundaryType"/> determining the shape to use for a topic boundary.
		/// </summary>
		public BoundaryType BoundaryType
		{
			get { return BoundaryShapeStyle.BoundaryType; }
			set { BoundaryShapeStyle.BoundaryType = value; }
		}

		/// <summary>
		/// The boundary margin for drawing ellipse boundaries.
		/// </summary>
		/// <remarks>The margin may not be less than <see cref="MinimumBoundaryMargin"/>.</remarks>
		public double BoundaryMargin
		{
			get { return BoundaryShapeStyle.BoundaryMargin; }
			set { BoundaryShapeStyle.BoundaryMargin = value; }
		}

		/// <summary>
		/// When drawing a chamfered rectangle boundary, the amount of the rectangle corners to clip off. 
		/// </summary>
		/// <remarks>The margin may not be less than <see cref="MinimumCornerAmount"/>.</remarks>
		public double BoundaryCornerAmount
		{
			get { return BoundaryShapeStyle.BoundaryCornerAmount; }	
			set { BoundaryShapeStyle.BoundaryCornerAmount = value; }
		}

		#endregion

		#region Styles

		/// <summary>
		/// The child styles of this style.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<Style> EnclosedStyles
		{ get { return new Style[] { TopicShapeStyle, BoundaryShapeStyle }; } }

		/// <summary>
		/// Create a theme style.
		/// </summary>
		/// <returns>A copy of this style.</returns>
		public override Style CreateThemeStyle()
		{
			ShapeStyle styleCopy = Clone() as ShapeStyle;

			styleCopy.TopicShapeStyle = TopicShapeStyle.CreateThemeStyle() as TopicShapeStyle;
			styleCopy.BoundaryShapeStyle = BoundaryShapeStyle.CreateThemeStyle() as BoundaryShapeStyle;

			return styleCopy;
		}

		internal void CopyShapesFrom(ShapeStyle s)
		{
			TopicShapeStyle.CopyFrom(s.TopicShapeStyle);
			BoundaryShapeStyle.CopyPropertiesFrom(s.BoundaryShapeStyle);
		}

		#endregion
	}
}
