namespace MineTro.Controller
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	public class Messages {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal Messages() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("MineTro.Controller.Messages", typeof(Messages).Assembly);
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
		
		public static string Delete_Topic {
			get {
				return ResourceManager.GetString("Delete_Topic", resourceCulture);
			}
		}
		
		public static string Left {
			get {
				return ResourceManager.GetString("Left", resourceCulture);
			}
		}
		
		public static string Msg_DeleteTopic {
			get {
				return ResourceManager.GetString("Msg_DeleteTopic", resourceCulture);
			}
		}
		
		public static string New_Topic_Node {
			get {
				return ResourceManager.GetString("New_Topic_Node", resourceCulture);
			}
		}
		
		public static string Right {
			get {
				return ResourceManager.GetString("Right", resourceCulture);
			}
		}
		
		public static string Title {
			get {
				return ResourceManager.GetString("Title", resourceCulture);
			}
		}
		
		public static string Undo_CopyTopicNode {
			get {
				return ResourceManager.GetString("Undo_CopyTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_CreateSiblingTopicNode {
			get {
				return ResourceManager.GetString("Undo_CreateSiblingTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_CreateTopicNode {
			get {
				return ResourceManager.GetString("Undo_CreateTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_CutTopicNode {
			get {
				return ResourceManager.GetString("Undo_CutTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_Delete {
			get {
				return ResourceManager.GetString("Undo_Delete", resourceCulture);
			}
		}
		
		public static string Undo_GroupTopicNodes {
			get {
				return ResourceManager.GetString("Undo_GroupTopicNodes", resourceCulture);
			}
		}
		
		public static string Undo_IndentTopicNode {
			get {
				return ResourceManager.GetString("Undo_IndentTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_MoveTopicNodesDown {
			get {
				return ResourceManager.GetString("Undo_MoveTopicNodesDown", resourceCulture);
			}
		}
		
		public static string Undo_MoveTopicNodesLeftRight {
			get {
				return ResourceManager.GetString("Undo_MoveTopicNodesLeftRight", resourceCulture);
			}
		}
		
		public static string Undo_MoveTopicNodesUp {
			get {
				return ResourceManager.GetString("Undo_MoveTopicNodesUp", resourceCulture);
			}
		}
		
		public static string Undo_OutdentTopicNode {
			get {
				return ResourceManager.GetString("Undo_OutdentTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_PasteTopicNode {
			get {
				return ResourceManager.GetString("Undo_PasteTopicNode", resourceCulture);
			}
		}
		
		public static string Undo_UngroupTopicNodes {
			get {
				return ResourceManager.GetString("Undo_UngroupTopicNodes", resourceCulture);
			}
		}
	}
}
