/*
 * Stores map background settings (color, image bytes, offset, opacity, size and tile mode) as keys
 * in the owning style's "map" section. Update captures a map's NMBackgroundSettings into the part,
 * and Apply(NMBackgroundSettings) writes them back onto a background. Apply(objects,
 * matchingStyle) stamps each NMMap with this style's ID. It replaces the map's background only
 * when ApplyBackground is set and the current background still equals the matching style's, so a
 * background changed away from that style is kept.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

using MineTro.Utils;

using MineTro.Utils.Security.Cryptography;

using MineTro.Data.Utils;



namespace MineTro.Data.Styles
{
	public class MapStylePart : StylePart
	{

		internal MapStylePart(Style provider)
			: base(provider)
		{
		}

		/// <summary>
		/// Returns the first MapStylePart among the style's parts, or null when the style has none.
		/// </summary>
		public static MapStylePart GetPart(Style s)
		{
			foreach (StylePart sy in s.StyleParts)
			{
				if (sy as MapStylePart != null)
					return sy as MapStylePart;
			}
			return null;
		}


		#region properties

		public bool ApplyBackground
		{
			get
			{
				return GetValue<bool>("applyBackground");
			}
			set
			{
				SetValue<bool>("applyBackground", value);
			}
		}


		public int BackgroundImageOffsetX
		{
			get
			{
				return GetValue<int>("backgroundImageOffsetX");
			}
			set
			{
				SetValue<int>("backgroundImageOffsetX", value);
			}
		}


		public int BackgroundImageOffsetY
		{
			get
			{
				return GetValue<int>("backgroundImageOffsetY");
			}
			set
			{
				SetValue<int>("backgroundImageOffsetY", value);
			}
		}


		public float BackgroundImageOpacity
		{
			get
			{
				return GetValue<float>("backgroundImageOpacity");
			}
			set
			{
				SetValue<float>("backgroundImageOpacity", value);
			}
		}


		public byte[] BackgroundImageData
		{
			get
			{
				return GetValue<byte[]>("backgroundImageData");
			}
			set
			{
				SetValue<byte[]>("backgroundImageData", value);
			}
		}

		public float BackgroundImageWidth
		{
			get
			{
				// An unset width reads as 0. In Apply, a zero width or height means the image's
				// own size is used.
				return GetValue<float>("backgroundImageWidth", 0f);
			}
			set
			{
				SetValue<float>("backgroundImageWidth", value);
			}
		}


		public float BackgroundImageHeight
		{
			get
			{
				return GetValue<float>("backgroundImageHeight", 0f);
			}
			set
			{
				SetValue<float>("backgroundImageHeight", value);
			}
		}

		public Image GetBackgroundImage()
		{
			return MineTro.Data.Utils.ImageUtil.GetImage(BackgroundImageData);
		}

		public void SetBackgroundImage(Image image)
		{
			BackgroundImageData = MineTro.Data.Utils.ImageUtil.GetData(image);
		}

		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return GetValue<Color>("backgroundColor");
			}
			set
			{
				SetValue<Color>("backgroundColor", value);
			}
		}


		public ImageTileMode BackgroundImageTileMode
		{
			get
			{
				return GetValue<ImageTileMode>("backgroundImageTileMode");
			}
			set
			{
				SetValue<ImageTileMode>("backgroundImageTileMode", value);
			}
		}
		#endregion

		public override string ClassIdentifier
		{
			get
			{
				return "map";
			}
		}

		public override void Apply(IEnumerable objects, StylePart matchingStyle)
		{
			foreach (object o in objects)
			{
				if (o is NMMap)
				{
					NMMap map = o as NMMap;
					// The style ID is set on every NMMap, even when its background is left
					// unchanged.
					map.MapStyleID = StyleID.ToString();
					MapStylePart match = matchingStyle as MapStylePart;
					if(ApplyBackground)
					{
						// Without a matching MapStylePart the background is always overwritten.
						if (match == null || match.MatchesBackground(map.BackgroundSettings))
						{
							Apply(map.BackgroundSettings);
						}
					}
				}
			}
		}

		public void Apply(NMBackgroundSettings background)
		{
			background.Color = BackgroundColor;
			background.ImageData = BackgroundImageData;
			background.ImageOffset = new System.Drawing.PointF(BackgroundImageOffsetX, BackgroundImageOffsetY);
			background.ImageOpacity = BackgroundImageOpacity;
			// Size is set only when an image exists. For example, width 200 with height 0 falls
			// back to the image's natural size.
			if (background.Image != null)
			{
				if(BackgroundImageWidth == 0 || BackgroundImageHeight == 0)
				{
					background.ImageSize = background.Image.Size;
				}
				else
				{
					background.ImageSize = new SizeF(BackgroundImageWidth, BackgroundImageHeight);
				}
			}
			background.ImageTileMode = BackgroundImageTileMode;
		}


		private bool MatchesBackground(NMBackgroundSettings background)
		{
			// Checks run in stages, each only while the previous ones agree. First the color is
			// compared by ARGB value, then the image bytes through their MD5 hashes. Only when the
			// map has an image are offset, opacity and tile mode compared. Size is compared only
			// when this part stores a nonzero width and height.
			bool result = background.Color.ToArgb() == BackgroundColor.ToArgb();
			if (result)
			{
				result = Md5.CreateHash(background.ImageData) == Md5.CreateHash(BackgroundImageData);
			}
			if (result && background.Image != null)
			{
				result = background.ImageOffset.X == BackgroundImageOffsetX &&
					background.ImageOffset.Y == BackgroundImageOffsetY &&
					background.ImageOpacity == BackgroundImageOpacity &&
					background.ImageTileMode == BackgroundImageTileMode;

				if (result && background.Image != null && (BackgroundImageWidth != 0 && BackgroundImageHeight != 0))
				{
					result = background.ImageSize.Width == BackgroundImageWidth && background.ImageSize.Height == BackgroundImageHeight;
				}
			}
			return result;
		}


		public void Update(NMBackgroundSettings background)
		{
			// Capturing a background also switches ApplyBackground on, so later Apply calls copy
			// it to maps.
			ApplyBackground = true;
			BackgroundColor = background.Color;
			BackgroundImageData = background.ImageData;
			BackgroundImageHeight = background.ImageSize.Height;
			BackgroundImageWidth = background.ImageSize.Width;
			// The cast truncates toward zero: an offset of 12.7 is stored as 12, and -3.4 as -3.
			BackgroundImageOffsetX = (int)background.ImageOffset.X;
			BackgroundImageOffsetY = (int)background.ImageOffset.Y;
			BackgroundImageOpacity = background.ImageOpacity;
			BackgroundImageTileMode = background.ImageTileMode;

		}


		/// <summary>
		/// Returns true as soon as one NMMap appears. An empty sequence returns false.
		/// </summary>
		public override bool CanApply(IEnumerable objects)
		{
			foreach (object o in objects)
			{
				if (o is NMMap)
					return true;
			}
			return false;
		}
	}
}
