/*
 * Wraps an OutlineView in a WPF user control and exposes IsReadOnly, Document and FilterMap as
 * dependency properties. Each property change raises a bubbling routed event and then copies the
 * new value into the inner view. The constructor wires text-editing commands, drag behaviour and
 * edition limits. It then binds outline commands to handlers that forward to the view with no
 * arguments. Whether a command is enabled depends on FilterMap and the view's selection, which is
 * re-queried on every selection change.
 */
using System.Windows;
using System.Windows.Controls;

using MineTro.Data;
using MineTro.Utils;
using System.ComponentModel;
using System.Windows.Input;
using System.Runtime.Remoting.Contexts;

namespace MineTro.GUI
{
	public partial class WpfOutlineView : UserControl
	{
		public WpfOutlineView()
		{
			this.InitializeComponent();
			// Hooks text-editing commands to the default cell's editor, with the lambda telling
			// them whether an edit is active; the casts need the default cell to be an OutlineCell
			// whose editing control is a TextView, or the constructor throws.
			TextViewCommandBindings.InitializeBindings(this, (PowerGui.Text.TextView)((PowerGui.Tree.TreeCell)(view.Cells.DefaultValue as OutlineCell)).EditingControl, () => view.EditorManager.IsEditing);

			view.DragBehavior = PowerGui.Controls.DragBehavior.DragDropInPlace;
			// WPF re-checks CanExecute only when asked; forcing a requery here keeps the commands
			// gated by cmd_IsSelected in step with the selection.
			view.Selection.SelectionChanged += new PowerGui.Tree.TreeSelectionChangedHandler(delegate { CommandManager.InvalidateRequerySuggested(); });
			// The express edition turns off grafting and grouping in the view; the Group and
			// Ungroup bindings below are still added.
			if (NMRuntime.IsExpressVersion)
			{
				view.EnableGrafting = false;
				view.EnableGrouping = false;
			}

			// Commands acting on the selection use cmd_IsSelected; CollapseAll and ExpandAll use
			// cmd_HasMap, so they stay enabled with nothing selected. Indent shares cmd_MoveRight
			// with MoveRight.
			CommandBindings.Add(new CommandBinding(Commands.NewBranch, cmd_NewBranch, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(Commands.NewSiblingBranch, cmd_NewSiblingBranch, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Collapse, cmd_Collapse, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.CollapseAll, cmd_CollapseAll, cmd_HasMap));
			CommandBindings.Add(new CommandBinding(OutlineCommands.CollapseCompletely, cmd_CollapseCompletely, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Expand, cmd_Expand, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.ExpandAll, cmd_ExpandAll, cmd_HasMap));
			CommandBindings.Add(new CommandBinding(OutlineCommands.ExpandCompletely, cmd_ExpandCompletely, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Group, cmd_Group, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Ungroup, cmd_Ungroup, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Indent, cmd_MoveRight, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.Outdent, cmd_Outdent, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.MoveDown, cmd_MoveDown, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.MoveLeft, cmd_MoveLeft, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.MoveRight, cmd_MoveRight, cmd_IsSelected));
			CommandBindings.Add(new CommandBinding(OutlineCommands.MoveUp, cmd_MoveUp, cmd_IsSelected));
		}

		#region IsReadOnly Dependency Property
		/// <summary>
		/// Defaults to false; changes pass through OnIsReadOnlyChanged to the inner view.
		/// </summary>
		public static DependencyProperty IsReadOnlyProperty =
					DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(WpfOutlineView),
						new PropertyMetadata(false, OnIsReadOnlyChanged));
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
		private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WpfOutlineView ctrl = (WpfOutlineView)d;
			ctrl.OnIsReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
		}
		/// <summary>
		/// Raises IsReadOnlyChangedEvent before updating view, so handlers run while the inner view
		/// still has the old setting.
		/// </summary>
		protected virtual void OnIsReadOnlyChanged(bool oldValue, bool newValue)
		{
			RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
			args.RoutedEvent = IsReadOnlyChangedEvent;
			RaiseEvent(args);
			view.IsReadOnly = newValue;
		}

		public static readonly RoutedEvent IsReadOnlyChangedEvent = EventManager.RegisterRoutedEvent
			("IsReadOnlyChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(WpfOutlineView));
		#endregion

		public OutlineView View
		{
			get { return view; }
		}

		public void FocusView()
		{
			View.Focus();
		}
		
		#region Document Dependency Property
		/// <summary>
		/// Null by default; the inner view gets no document until one is set here.
		/// </summary>
		public static readonly DependencyProperty DocumentProperty =
					DependencyProperty.Register("Document", typeof(NMMapsDoc), typeof(WpfOutlineView),
						new PropertyMetadata(null, OnDocumentChanged));
		public NMMapsDoc Document
		{
			get { return (NMMapsDoc)GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}
		private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WpfOutlineView ctrl = (WpfOutlineView)d;
			ctrl.OnDocumentChanged((NMMapsDoc)e.OldValue, (NMMapsDoc)e.NewValue);
		}

		public event RoutedPropertyChangedEventHandler<NMMapsDoc> DocumentChanged
		{
			add { AddHandler(DocumentChangedEvent, value); }
			remove { RemoveHandler(DocumentChangedEvent, value); }
		}

		public static readonly RoutedEvent DocumentChangedEvent = EventManager.RegisterRoutedEvent
			("DocumentChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMMapsDoc>), typeof(WpfOutlineView));

		/// <summary>
		/// Same order as the other properties: the routed event goes out first, then view.Document
		/// takes the new value, which may be null.
		/// </summary>
		protected virtual void OnDocumentChanged(NMMapsDoc oldValue, NMMapsDoc newValue)
		{
			RoutedPropertyChangedEventArgs<NMMapsDoc> args = new RoutedPropertyChangedEventArgs<NMMapsDoc>(oldValue, newValue);
			args.RoutedEvent = DocumentChangedEvent;
			RaiseEvent(args);
			view.Document = newValue;
		}
		#endregion
		#region FilterMap Dependency Property
		/// <summary>
		/// While this is null, every command bound in the constructor reports CanExecute false,
		/// since both CanExecute handlers test it.
		/// </summary>
		public static readonly DependencyProperty FilterMapProperty =
					DependencyProperty.Register("FilterMap", typeof(NMMap), typeof(WpfOutlineView),
						new PropertyMetadata(null, OnFilterMapChanged));
		public NMMap FilterMap
		{
			get { return (NMMap)GetValue(FilterMapProperty); }
			set { SetValue(FilterMapProperty, value); }
		}
		private static void OnFilterMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WpfOutlineView ctrl = (WpfOutlineView)d;
			ctrl.OnFilterMapChanged((NMMap)e.OldValue, (NMMap)e.NewValue);
		}

		public event RoutedPropertyChangedEventHandler<NMMap> FilterMapChanged
		{
			add { AddHandler(FilterMapChangedEvent, value); }
			remove { RemoveHandler(FilterMapChangedEvent, value); }
		}

		public static readonly RoutedEvent FilterMapChangedEvent = EventManager.RegisterRoutedEvent
			("FilterMapChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMMap>), typeof(WpfOutlineView));

		/// <summary>
		/// Raises FilterMapChangedEvent, then hands the map to view; setting it back to null passes
		/// null on to view as well.
		/// </summary>
		protected virtual void OnFilterMapChanged(NMMap oldValue, NMMap newValue)
		{
			RoutedPropertyChangedEventArgs<NMMap> args = new RoutedPropertyChangedEventArgs<NMMap>(oldValue, newValue);
			args.RoutedEvent = FilterMapChangedEvent;
			RaiseEvent(args);
			view.FilterMap = newValue;
		}
		#endregion

		/// <summary>
		/// Enabled only with a FilterMap and a non-null, non-empty selection; for example, a map
		/// that is set but has nothing selected gives false.
		/// </summary>
		private void cmd_IsSelected(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = FilterMap != null && View.Selection != null && !View.Selection.IsEmpty;
		}
		/// <summary>
		/// Used by the whole-outline commands, which need a map but no selection.
		/// </summary>
		private void cmd_HasMap(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = FilterMap != null;
		}
		/// <summary>
		/// The Executed handlers pass no arguments, so what each one affects is decided inside
		/// OutlineView.
		/// </summary>
		private void cmd_Group(object sender, ExecutedRoutedEventArgs e)
		{
			View.Group();
		}

		private void cmd_Ungroup(object sender, ExecutedRoutedEventArgs e)
		{
			View.Ungroup();
		}
		private void cmd_Outdent(object sender, ExecutedRoutedEventArgs e)
		{
			View.Outdent();
		}

		/// <summary>
		/// Also runs for OutlineCommands.Indent.
		/// </summary>
		private void cmd_MoveRight(object sender, ExecutedRoutedEventArgs e)
		{
			View.MoveRight();
		}

		private void cmd_MoveLeft(object sender, ExecutedRoutedEventArgs e)
		{
			View.MoveLeft();
		}

		private void cmd_MoveUp(object sender, ExecutedRoutedEventArgs e)
		{
			View.MoveUp();
		}

		private void cmd_MoveDown(object sender, ExecutedRoutedEventArgs e)
		{
			View.MoveDown();
		}

		/// <summary>
		/// Handles Commands.NewBranch, which is gated by cmd_IsSelected like the move commands.
		/// </summary>
		private void cmd_NewBranch(object sender, ExecutedRoutedEventArgs e)
		{
			View.AddChildren();
		}

		private void cmd_NewSiblingBranch(object sender, ExecutedRoutedEventArgs e)
		{
			View.AddSibling();
		}

		private void cmd_Collapse(object sender, ExecutedRoutedEventArgs e)
		{
			View.Collapse();
		}

		private void cmd_CollapseCompletely(object sender, ExecutedRoutedEventArgs e)
		{
			View.CollapseCompletely();
		}

		private void cmd_CollapseAll(object sender, ExecutedRoutedEventArgs e)
		{
			View.CollapseAll();
		}

		private void cmd_Expand(object sender, ExecutedRoutedEventArgs e)
		{
			View.Expand();
		}

		private void cmd_ExpandAll(object sender, ExecutedRoutedEventArgs e)
		{
			View.ExpandAll();
		}

		private void cmd_ExpandCompletely(object sender, ExecutedRoutedEventArgs e)
		{
			View.ExpandCompletely();
		}

		private static PowerGui.Tree.TreeSelectionChangedHandler hc;
		
	}
}
