namespace MineTro.Common.Resources
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	public class Gallery {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal Gallery() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("MineTro.Common.Resources.Gallery", typeof(Gallery).Assembly);
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		public static string templatesCatagory {
			get {
				return ResourceManager.GetString("templatesCatagory", resourceCulture);
			}
		}
		
		public static string customCatagory {
			get {
				return ResourceManager.GetString("customCatagory", resourceCulture);
			}
		}
		
		public static string newFromExistingMapCatagory {
			get {
				return ResourceManager.GetString("newFromExistingMapCatagory", resourceCulture);
			}
		}
		
		public static string newFromExistingMapTitle {
			get {
				return ResourceManager.GetString("newFromExistingMapTitle", resourceCulture);
			}
		}
		
		public static string newFromExistingMapDescription {
			get {
				return ResourceManager.GetString("newFromExistingMapDescription", resourceCulture);
			}
		}
		
		public static string newBlankMapTitle {
			get {
				return ResourceManager.GetString("newBlankMapTitle", resourceCulture);
			}
		}
		
		public static string newBlankMapDescription {
			get {
				return ResourceManager.GetString("newBlankMapDescription", resourceCulture);
			}
		}
		
		public static string openEditorButtonTitle {
			get {
				return ResourceManager.GetString("openEditorButtonTitle", resourceCulture);
			}
		}
		
		public static string openTemplateButtonTitle {
			get {
				return ResourceManager.GetString("openTemplateButtonTitle", resourceCulture);
			}
		}
	}
}
