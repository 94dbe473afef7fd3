using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data.Styles {
	/// <summary>
	/// A style part to hold information about NMStyle instances.
	/// </summary>
	public class BranchStylePart : StylePart {
		
		internal BranchStylePart(Style data)
			:base(data) { }
		
		public static BranchStylePart GetPart(Style style)
		{
			if (style == null)
				return null;

			foreach (StylePart part in style.StyleParts)
			{
				if (part is BranchStylePart)
					return part as BranchStylePart;
			}

			return null;
		}
		
		#region StylePart
		public override string ClassIdentifier { get { return "branch"; } }

		public override void Apply(IEnumerable objects, StylePart matchingStyle) {
			foreach (object item in objects) {
				if (item is NMMapBranch) {
					NMMapBranch branch = item as NMMapBranch;
					BranchStylePart branchMatching = matchingStyle as BranchStylePart;

					if (this.ApplyBranchType) {
						if (branchMatching == null || branchMatching.BranchType == branch.BranchType)
							branch.BranchType = this.BranchType;
					}
					if (this.ApplyTextRelativePosition) {
						if (branchMatching == null || branchMatching.TextRelativePosition == branch.TextRelativePosition) {
							if ( !IsThemeStyle ||
								(EnclosedImageData != null && EnclosedImageData.Length > 0)){
								branch.TextRelativePosition = this.TextRelativePosition;
							}							
						}
					}
					if (this.ApplyEnclosedImage) {
						if (branchMatching == null || branchMatching.MatchesEnclosedImageSettings(branch)) {
							if ( !IsThemeStyle ||
								(EnclosedImageData != null && EnclosedImageData.Length > 0)){
								if (this.EnclosedImageData == null ||
									this.EnclosedImageData.Length == 0)
									branch.EnclosedImage = null;
								else
								{
									Graphics.NMImage image = branch.EnclosedImage == null ?
										new Graphics.NMImage() : branch.EnclosedImage;
									
									image.Image = this.GetEnclosedImage();
									
									if (branch.EnclosedImage != image)
										branch.EnclosedImage = image;
									
									branch.EnclosedImageLayoutMode = this.EnclosedImageLayoutMode;
								}
							}
						}
					}
					if (this.ApplyOutlineNumbering) {
						if (branchMatching == null || branchMatching.MatchesOutlineNumbering(branch)) {
							branch.ShowChildrenOutlineNumbers = this.ShowChildrenOutlineNumbers;
							branch.ChildrenOutlineNumberFormatOverride.Clear();
							branch.ChildrenOutlineNumberFormatOverride.AddRange(this.ChildrenOutlineNumberFormatOverride);
						}
					}
					if (this.ApplyTextMaxWidth) {
						if (branchMatching == null || branchMatching.MatchesTextMaxWidth(branch)) {
							branch.TextMaxWidthSet = this.TextMaxWidthSet;
							branch.TextMaxWidth = this.TextMaxWidth;
						}
					}
					branch.MainGraphic.StyleId = base.StyleID.ToString();
				}
			}
		}

		// Checks if style settings matches with branch style
		private bool MatchesEnclosedImageSettings(NMMapBranch branch) {
			byte[] imageData = null;
			if(branch.EnclosedImage != null && !string.IsNullOrEmpty( branch.EnclosedImage.ImageFilename ) )
			{
				imageData = branch.EnclosedImage.ResourceProvider.LoadData(branch.EnclosedImage.ImageFilename);
			}
			
			byte[] styleData = this.EnclosedImageData;
			bool sameData = (imageData == null || styleData == null) ?
				imageData == styleData : imageData.SequenceEqual(styleData);
			
			return
				sameData &&
				this.EnclosedImageLayoutMode == branch.EnclosedImageLayoutMode;
		}

		// Checks if style settings matches with branch style
		private bool MatchesOutlineNumbering(NMMapBranch branch) {
			return
				branch.ShowChildrenOutlineNumbers == this.ShowChildrenOutlineNumbers &&
				branch.ChildrenOutlineNumberFormatOverride.ToArray().SequenceEqual(this.ChildrenOutlineNumberFormatOverride);
		}

		// Checks if style settings matches with branch style
		private bool MatchesTextMaxWidth(NMMapBranch branch) {
			return
				branch.TextMaxWidthSet == this.TextMaxWidthSet &&
				branch.TextMaxWidth == this.TextMaxWidth;
		}
		#endregion

		#region NMMapBranch properties
		/// <summary>
		/// Gets or sets whether apply the text relative position.
		/// </summary>
		public bool ApplyTextRelativePosition {
			get { return this.GetValue<bool>("applyTextRelativePosition"); }
			set { this.SetValue("applyTextRelativePosition", value); }
		}
		/// <summary>
		/// Gets or sets the text relative position.
		/// </summary>
		public TextRelativePosition TextRelativePosition {
			get { return this.GetValue<TextRelativePosition>("textRelativePosition", TextRelativePosition.Centered); }
			set { this.SetValue("textRelativePosition", value); }
		}
		
		
		private object[] InternalChildrenOutlineNumberFormatOverride {
			get { return this.GetValue<object[]>("childrenOutlineNumberFormatOverride"); }
			set { this.SetValue("childrenOutlineNumberFormatOverride", value); }
		}

		/// <summary>
		/// Gets or sets the children outline number format override.
		/// </summary>
		public OutlineFormat[] ChildrenOutlineNumberFormatOverride {
			get {
				List<OutlineFormat> result = new List<OutlineFormat>();
				
				if (InternalChildrenOutlineNumberFormatOverride != null) {
					foreach (object o in InternalChildrenOutlineNumberFormatOverride) {
						if (o != null && o is string) {
							string s = o as string;
							if (OutlineFormatEnumHelper.Instance.IsDefined(s))
								result.Add(OutlineFormatEnumHelper.Instance.FromString(s));
						}
					}
				}
				return result.ToArray();
			}
			set {
				List<string> strings = new List<string>();
				foreach (OutlineFormat format in value)
					strings.Add(OutlineFormatEnumHelper.Instance.ToString(format));
				
				InternalChildrenOutlineNumberFormatOverride = strings.ToArray();
			}
		}
		
		/// <summary>
		/// Gets or sets the boundary margin.
		/// </summary>
		public float BoundaryMargin {
			get { return this.GetValue<float>("boundaryMargin"); }
			set { this.SetValue("boundaryMargin", value); }
		}

		/// <summary>
		/// Gets or sets whether reset of the children outline numbers.
		/// </summary>
		public bool ResetChildrenOutlineNumbers {
			get { return this.GetValue<bool>("resetChildrenOutlineNumbers"); }
			set { this.SetValue("resetChildrenOutlineNumbers", value); }
		}
		
				/// <summary>
		/// Gets or sets whether apply boundary settings.
		/// </summary>
		public bool ApplyBoundary {
			get { return this.GetValue<bool>("applyBoundary"); }
			set { this.SetValue("applyBoundary", value); }
		}

		/// <summary>
		/// Gets or sets whether shows the boundary box.
		/// </summary>
		public bool HasBoundary {
			get { return this.GetValue<bool>("hasBoundary"); }
			set { this.SetValue("hasBoundary", value); }
		}

		/// <summary>
		/// Gets or sets whether apply the enclosed image.
		/// </summary>
		public bool ApplyEnclosedImage {
			get { return this.GetValue<bool>("applyEnclosedImage"); }
			set { this.SetValue("applyEnclosedImage", value); }
		}

		/// <summary>
		/// Gets or sets the enclosed image data.
		/// </summary>
		public byte[] EnclosedImageData {
			get { return this.GetValue<byte[]>("enclosedImageData"); }
			set {
				this.SetValue("enclosedImageData", value);
			}
		}
		
		/// <summary>
		/// Gets the image associated with this image node.
		/// </summary>
		/// <returns>an image object.</returns>
		public System.Drawing.Image GetEnclosedImage() {
			return ImageUtil.GetImage(this.EnclosedImageData);
		}

		/// <summary>
		/// Sets the enclosed image.
		/// </summary>
		/// <param name="img">the image object.</param>
		public void SetEnclosedImage(System.Drawing.Image img)
		{
			this.EnclosedImageData = ImageUtil.GetData(img);
		}
		
		/// <summary>
		/// Gets or sets the enclosed image align.
		/// </summary>
		public EnclosedImageLayoutMode EnclosedImageLayoutMode {
			get { return this.GetValue<EnclosedImageLayoutMode>("enclosedImageLayoutMode", EnclosedImageLayoutMode.Fit); }
			set { this.SetValue("enclosedImageLayoutMode", value); }
		}
		
		/// <summary>
		/// Gets or sets whether apply the branch type.
		/// </summary>
		public bool ApplyBranchType {
			get { return this.GetValue<bool>("applyBranchType"); }
			set { this.SetValue("applyBranchType", value); }
		}

		/// <summary>
		/// Gets or sets the branch type.
		/// </summary>
		public GRAPHIC_CLASS BranchType {
			get { return this.GetValue<GRAPHIC_CLASS>("branchType", GRAPHIC_CLASS.LINE); }
			set { this.SetValue("branchType", value); }
		}

		/// <summary>
		/// Gets or sets whether apply children connection style.
		/// </summary>
		public bool ApplyChildrenConnectionStyle {
			get { return this.GetValue<bool>("applyChildrenConnectionStyle"); }
			set { this.SetValue("applyChildrenConnectionStyle", value); }
		}
		
		/// <summary>
		/// Gets or sets the children connection style.
		/// </summary>
		public ChildrenConnectionStyle ChildrenConnectionStyle {
			get { return this.GetValue<ChildrenConnectionStyle>("childrenConnectionStyle", ChildrenConnectionStyle.Inherit); }
			set { this.SetValue("childrenConnectionStyle", value); }
		}

		/// <summary>
		/// Gets or sets whether apply text max width.
		/// </summary>
		public bool ApplyTextMaxWidth {
			get { return this.GetValue<bool>("applyTextMaxWidth"); }
			set { this.SetValue("applyTextMaxWidth", value); }
		}

		/// <summary>
		/// Gets or sets the text max width.
		/// </summary>
		public int TextMaxWidth {
			get { return this.GetValue<int>("textMaxWidth"); }
			set { this.SetValue("textMaxWidth", value); }
		}		
		
		/// <summary>
		/// Gets or sets whether apply children outline number ChildrenOutlineNumberFormatOverrideEnabled override.
		/// </summary>
		public bool ChildrenOutlineNumberFormatOverrideEnabled {
			get { return this.GetValue<bool>("childrenOutlineNumberFormatOverrideEnabled"); }
			set { this.SetValue("childrenOutlineNumberFormatOverrideEnabled", value); }
		}

		/// <summary>
		/// Gets or sets whether show children outline number.
		/// </summary>
		public bool ShowChildrenOutlineNumbers {
			get { return this.GetValue<bool>("showChildrenOutlineNumbers", false); }
			set { this.SetValue("showChildrenOutlineNumbers", value); }
		}

		/// <summary>
		/// Gets or sets whether text max width set.
		/// </summary>
		public bool TextMaxWidthSet {
			get { return this.GetValue<bool>("textMaxWidthSet"); }
			set { this.SetValue("textMaxWidthSet", value); }
		}

		/// <summary>
		/// Gets or sets whether the outline numbering should be applied with this style.
		/// </summary>
		public bool ApplyOutlineNumbering {
			get { return this.GetValue<bool>("applyOutlineNumbering"); }
			set { this.SetValue("applyOutlineNumbering", value); }
		}
		#endregion
		
		
		
		public override bool CanApply(IEnumerable objects)
		{
			foreach (object o in objects)
			{
				if (o is NMMapBranch)
					return true;
			}
			return false;
		}
	}
}
