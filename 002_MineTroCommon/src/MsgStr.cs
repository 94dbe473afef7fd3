using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using System.ComponentModel;

namespace MineTro.Common
{
	/// <summary>
	///   Provides a strongly-typed localizable string lookup resource.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]

	internal class MsgStr {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal MsgStr() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MineTro.Common.Resources.MsgTxt_Common", typeof(MsgStr).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string for the support portal caption.
		/// </summary>
		internal static string DiagnosticsTroubleshootinginfoSupportfilecaptionText {
			get {
				return ResourceManager.GetString("Diagnostics_Troubleshootinginfo_supportfilecaptionText", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Stack Trace (for diagnostics):.
		/// </summary>
		internal static string DiagnosticsTroubleshootinginfoTracecaptionText {
			get {
				return ResourceManager.GetString("Diagnostics_Troubleshootinginfo_tracecaptionText", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string asking the user to contact support and include the log file.
		/// </summary>
		internal static string DiagnosticsTroubleshootinginfoTracemessageText {
			get {
				return ResourceManager.GetString("Diagnostics_Troubleshootinginfo_tracemessageText", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to developer.
		/// </summary>
		internal static string FileTypesDemoLowercase {
			get {
				return ResourceManager.GetString("FileTypes_Demo_lowercase", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Mind Map.
		/// </summary>
		internal static string FiletypesMindmap {
			get {
				return ResourceManager.GetString("FiletypesMindmap", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Stencils.
		/// </summary>
		internal static string FiletypesStencils {
			get {
				return ResourceManager.GetString("FiletypesStencils", resourceCulture);
			}
		}
	}
}
