/*
 * Defines the clipboard data formats and the shared WPF routed commands for the editor, and gives
 * many of the commands keyboard shortcuts. A RoutedCommand holds no execution logic. When it is
 * invoked, WPF routes it through the element tree to whichever CommandBinding handles it, so these
 * instances act only as shared identities and gesture lists. The static constructor creates every
 * command exactly once, and it runs before any member of the class is first used. Callers
 * therefore never see a null command unless one is reassigned through a public setter.
 */
using System.Windows;
using System.Windows.Input;

namespace MineTro.Controller
{
	public static class DataCommands
	{
        /// <summary>
        /// GetDataFormat registers the name with the system clipboard the first time it is seen.
        /// Later calls with the same name return the same format, so copy and paste code elsewhere
        /// that uses this name sees matching data.
        /// </summary>
        public static readonly DataFormat NM5DataFormat = DataFormats.GetDataFormat("NM5DataFormat");
        /// <summary>
        /// This uses the standard Xaml format name instead of a custom one. Content placed under it
        /// can be recognised by other programs that understand that format.
        /// </summary>
        public static readonly DataFormat NM5ImageFormat = DataFormats.GetDataFormat("Xaml");
        public static readonly DataFormat NM5AdornmentFormat = DataFormats.GetDataFormat("NM5AdornmentFormat");


		#region Add Topics
		/// <summary>
		/// The backing fields are static, so one command instance is shared by the whole process.
		/// The public setter in this first group lets any caller swap in a different instance.
		/// Elements that have already read the property keep the old instance, so a swap only
		/// affects later reads.
		/// </summary>
		static RoutedCommand _createTopicNode;
		public static RoutedCommand CreateTopicNode
		{
			get { return _createTopicNode; }
			set { _createTopicNode = value; }
		}

		static RoutedCommand _createSiblingNode;
		public static RoutedCommand CreateSiblingNode
		{
			get { return _createSiblingNode; }
			set { _createSiblingNode = value; }
		}

		static RoutedCommand _createShape;
		public static RoutedCommand CreateShape
		{
			get { return _createShape; }
			set { _createShape = value; }
		}

		static RoutedCommand _createCallout;
		public static RoutedCommand CreateCallout
		{
			get { return _createCallout; }
			set { _createCallout = value; }
		}

		static RoutedCommand _createFloatingTopic;
		public static RoutedCommand CreateFloatingTopic
		{
			get { return _createFloatingTopic; }
			set { _createFloatingTopic = value; }
		}

		static RoutedCommand _createBoundary;
		public static RoutedCommand CreateBoundary
		{
			get { return _createBoundary; }
			set { _createBoundary = value; }
		}
		#endregion


		#region Move Topics
		static RoutedCommand _outdent;
		public static RoutedCommand Outdent
		{
			get { return _outdent; }
			set { _outdent = value; }
		}

		static RoutedCommand _indent;
		public static RoutedCommand Indent
		{
			get { return _indent; }
			set { _indent = value; }
		}

		static RoutedCommand _expandAll;
		public static RoutedCommand ExpandAll
		{
			get { return _expandAll; }
			set { _expandAll = value; }
		}

		static RoutedCommand _collapseAll;
		public static RoutedCommand CollapseAll
		{
			get { return _collapseAll; }
			set { _collapseAll = value; }
		}

		static RoutedCommand _expandCompletely;
		public static RoutedCommand ExpandCompletely
		{
			get { return _expandCompletely; }
			set { _expandCompletely = value; }
		}

		static RoutedCommand _collapseCompletely;
		public static RoutedCommand CollapseCompletely
		{
			get { return _collapseCompletely; }
			set { _collapseCompletely = value; }
		}

		static RoutedCommand _moveUp;
		public static RoutedCommand MoveUp
		{
			get { return _moveUp; }
			set { _moveUp = value; }
		}

		static RoutedCommand _moveDown;
		public static RoutedCommand MoveDown
		{
			get { return _moveDown; }
			set { _moveDown = value; }
		}

		static RoutedCommand _moveLeft;
		public static RoutedCommand MoveLeft
		{
			get { return _moveLeft; }
			set { _moveLeft = value; }
		}

		static RoutedCommand _moveRight;
		public static RoutedCommand MoveRight
		{
			get { return _moveRight; }
			set { _moveRight = value; }
		}
		#endregion


		#region Select Topics
		static RoutedCommand _group;
		public static RoutedCommand Group
		{
			get { return _group; }
			set { _group = value; }
		}

		static RoutedCommand _ungroup;
		public static RoutedCommand UnGroup
		{
			get { return _ungroup; }
			set { _ungroup = value; }
		}

		static RoutedCommand _selectRight;
		public static RoutedCommand SelectRight
		{
			get { return _selectRight; }
			set { _selectRight = value; }
		}

		static RoutedCommand _selectLeft;
		public static RoutedCommand SelectLeft
		{
			get { return _selectLeft; }
			set { _selectLeft = value; }
		}

		static RoutedCommand _selectUp;
		public static RoutedCommand SelectUp
		{
			get { return _selectUp; }
			set { _selectUp = value; }
		}

		static RoutedCommand _selectDown;
		public static RoutedCommand SelectDown
		{
			get { return _selectDown; }
			set { _selectDown = value; }
		}
		#endregion


		static RoutedCommand _edit;
		public static RoutedCommand Edit
		{
			get { return _edit; }
			set { _edit = value; }
		}

		static RoutedCommand _expand;
		public static RoutedCommand Expand
		{
			get { return _expand; }
			set { _expand = value; }
		}

		static RoutedCommand _collapse;
		public static RoutedCommand Collapse
		{
			get { return _collapse; }
			set { _collapse = value; }
		}

		static RoutedCommand _selectTopic;
		public static RoutedCommand SelectTopic
		{
			get { return _selectTopic; }
			set { _selectTopic = value; }
		}

		static RoutedCommand _forceArrangeSubNodes;
		public static RoutedCommand ForceArrangeSubNodes
		{
			get { return _forceArrangeSubNodes; }
			set { _forceArrangeSubNodes = value; }
		}

		static RoutedCommand _ignoreShapeInLayout;
		public static RoutedCommand IgnoreShapeInLayout
		{
			get { return _ignoreShapeInLayout; }
			set { _ignoreShapeInLayout = value; }
		}

		/// <summary>
		/// From this property on, the setters are private, so only the static constructor assigns
		/// these commands.
		/// </summary>
		static RoutedCommand _applyStyle;
		public static RoutedCommand ApplyStyle
		{
			get { return _applyStyle; }
			private set { _applyStyle = value; }
		}

		static RoutedCommand _resetStyle;
		public static RoutedCommand ResetStyle
		{
			get { return _resetStyle; }
			private set { _resetStyle = value; }
		}

		static RoutedCommand _setChildrenInheritValues;
		public static RoutedCommand SetChildrenInheritValues
		{
			get { return _setChildrenInheritValues; }
			private set { _setChildrenInheritValues = value; }
		}

		static RoutedCommand _cycleExpandCollapseLevel;
		public static RoutedCommand CycleExpandCollapseLevel
		{
			get { return _cycleExpandCollapseLevel; }
			private set { _cycleExpandCollapseLevel = value; }
		}

		static RoutedCommand _expandOneLevel;
		public static RoutedCommand ExpandOneLevel
		{
			get { return _expandOneLevel; }
			private set { _expandOneLevel = value; }
		}

		static RoutedCommand _expandTwoLevels;
		public static RoutedCommand ExpandTwoLevels
		{
			get { return _expandTwoLevels; }
			private set { _expandTwoLevels = value; }
		}

		static RoutedCommand _expandAllLevels;
		public static RoutedCommand ExpandAllLevels
		{
			get { return _expandAllLevels; }
			private set { _expandAllLevels = value; }
		}

		static RoutedCommand _resetFormatting;
		public static RoutedCommand ResetFormatting
		{
			get { return _resetFormatting; }
			private set { _resetFormatting = value; }
		}

		static RoutedCommand _createMapFromTopic;
		public static RoutedCommand CreateMapFromTopic
		{
			get { return _createMapFromTopic; }
			private set { _createMapFromTopic = value; }
		}

		/// <summary>
		/// The static field initializers for the three data formats run before this body, and the
		/// CLR runs this constructor at most once.
		/// </summary>
		static DataCommands()
		{
			#region Add Topics
			CreateTopicNode = new RoutedCommand();
			// Several gestures can target one command. Insert and Alt+Return both raise
			// CreateTopicNode.
			CreateTopicNode.InputGestures.Add(new KeyGesture(Key.Insert));
			CreateTopicNode.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.Alt));

			CreateSiblingNode = new RoutedCommand();
			// WPF compares modifiers exactly. Return alone and Shift+Return both raise
			// CreateSiblingNode, while Alt+Return goes to CreateTopicNode and Ctrl+Shift+Return
			// goes to CreateCallout. Keep each key and modifier pair unique across this
			// constructor so a shortcut is claimed by only one command.
			CreateSiblingNode.InputGestures.Add(new KeyGesture(Key.Return));
			CreateSiblingNode.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.Shift));

			// This command has no gesture, so it can only be raised by code or by a UI element
			// whose Command property points at it.
			CreateShape = new RoutedCommand();

			CreateCallout = new RoutedCommand();
			CreateCallout.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.Control | ModifierKeys.Shift));


			CreateFloatingTopic = new RoutedCommand();
			CreateBoundary = new RoutedCommand();
			#endregion

			#region Move Topics
			// The arrow keys form a grid of modifiers. Ctrl+Left/Right maps to Outdent/Indent,
			// Ctrl+Shift+Left/Right to MoveLeft/MoveRight, Alt+Left/Right to
			// CollapseCompletely/ExpandCompletely, and Alt+Shift+Left/Right to
			// CollapseAll/ExpandAll. A new arrow shortcut must use a combination not already taken
			// here.
			Outdent = new RoutedCommand();
			Outdent.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control));
			Indent = new RoutedCommand();
			Indent.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control));
			ExpandAll = new RoutedCommand();
			ExpandAll.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Alt | ModifierKeys.Shift));
			CollapseAll = new RoutedCommand();
			CollapseAll.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Alt | ModifierKeys.Shift));
			ExpandCompletely = new RoutedCommand();
			ExpandCompletely.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Alt));
			CollapseCompletely = new RoutedCommand();
			CollapseCompletely.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Alt));
			// Up and Down take only Ctrl here, for MoveUp and MoveDown, which leaves the other
			// modifier combinations on those keys free.
			MoveUp = new RoutedCommand();
			MoveUp.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Control));
			MoveDown = new RoutedCommand();
			MoveDown.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Control));
			MoveLeft = new RoutedCommand();
			MoveLeft.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control | ModifierKeys.Shift));
			MoveRight = new RoutedCommand();
			MoveRight.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control | ModifierKeys.Shift));
			#endregion

			#region Arrange Topics
			// Group and UnGroup differ only by Shift on the same G key.
			Group = new RoutedCommand();
			Group.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
			UnGroup = new RoutedCommand();
			UnGroup.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift));
			#endregion

			#region Select Topics
			// The selection commands use bare arrow keys with no modifiers. This is what separates
			// them from the move, indent and expand commands above, which all need Ctrl, Alt or
			// Shift.
			SelectRight = new RoutedCommand();
			SelectRight.InputGestures.Add(new KeyGesture(Key.Right));

			SelectLeft = new RoutedCommand();
			SelectLeft.InputGestures.Add(new KeyGesture(Key.Left));

			SelectUp = new RoutedCommand();
			SelectUp.InputGestures.Add(new KeyGesture(Key.Up));

			SelectDown = new RoutedCommand();
			SelectDown.InputGestures.Add(new KeyGesture(Key.Down));
			#endregion

			Edit = new RoutedCommand();
			Edit.InputGestures.Add(new KeyGesture(Key.F2));

			// Expand has no shortcut, although Collapse does.
			Expand = new RoutedCommand();

			Collapse = new RoutedCommand();
			// Oem keys name a key position, and the character printed on that key depends on the
			// keyboard layout. Alt+Shift+OemComma and Alt+Shift+OemPeriod (ExpandAllLevels) may
			// therefore sit on different physical keys for different users.
			Collapse.InputGestures.Add(new KeyGesture(Key.OemComma, ModifierKeys.Alt | ModifierKeys.Shift));

			SelectTopic = new RoutedCommand();

			ForceArrangeSubNodes = new RoutedCommand();
			// Oem5 is another layout-dependent key, combined with Ctrl.
			ForceArrangeSubNodes.InputGestures.Add(new KeyGesture(Key.Oem5, ModifierKeys.Control));

			IgnoreShapeInLayout = new RoutedCommand();

			// The style, inheritance and reset commands are created without shortcuts.
			ApplyStyle = new RoutedCommand();

			ResetStyle = new RoutedCommand();

			SetChildrenInheritValues = new RoutedCommand();

			CycleExpandCollapseLevel = new RoutedCommand();
			// Ctrl+D is used by no other command in this class.
			CycleExpandCollapseLevel.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));

			ExpandOneLevel = new RoutedCommand();
			// D1 and D2 are the digit keys in the top row, not the number pad keys, which WPF
			// names NumPad1 and NumPad2. So Alt+Shift+1 on the main row raises ExpandOneLevel, and
			// Alt+Shift+1 on the number pad does not.
			ExpandOneLevel.InputGestures.Add(new KeyGesture(Key.D1, ModifierKeys.Alt | ModifierKeys.Shift));

			ExpandTwoLevels = new RoutedCommand();
			ExpandTwoLevels.InputGestures.Add(new KeyGesture(Key.D2, ModifierKeys.Alt | ModifierKeys.Shift));

			ExpandAllLevels = new RoutedCommand();
			ExpandAllLevels.InputGestures.Add(new KeyGesture(Key.OemPeriod, ModifierKeys.Alt | ModifierKeys.Shift));


			// The last two commands get no gestures and can only be reached through code or a
			// bound UI element.
			ResetFormatting = new RoutedCommand();

			CreateMapFromTopic = new RoutedCommand();
		}
	}

}
