/*
 * Hosts a child NovaView (the `view` field) that draws an NMMap, and routes WPF commands, context
 * menus and search navigation to it. Setting Map raises a bubbling MapChanged event and hands the
 * map to the child view. When the view then has a map UI, the control rebuilds its command
 * bindings and re-subscribes to selection and double-click events. Most command handlers forward
 * to the child view, and their CanExecute checks read its selection, editing state or clipboard.
 * Selection and editing changes call CommandManager.InvalidateRequerySuggested so that bound
 * controls update their enabled state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using MineTro.Data;
using MineTro.Search;
using MineTro.Utils;
using System.Windows.Threading;
using MineTro.Data.Graphics;
using PowerGui.Text;

namespace MineTro.GUI
{
	/// <summary>
	/// Interaction logic for WpfNovaView.xaml
	/// </summary>
	public partial class WpfNovaView : UserControl, ISearchResultNavigator
	{
		/// <summary>
		/// Holds the value last read from MapProperty. OnMapChanged clears it so that the next Map
		/// read fetches the new value. Only a non-null value is kept, so a null map is re-read on
		/// every access.
		/// </summary>
		private NMMap _cachedMap;

		/// <summary>
		/// Registered with a null default. Every change goes through the static OnMapChanged
		/// callback, which forwards to the instance override.
		/// </summary>
		public static DependencyProperty MapProperty =
			DependencyProperty.Register("Map", typeof(NMMap), typeof(WpfNovaView), new PropertyMetadata(null,
				new PropertyChangedCallback(OnMapChanged)));

		/// <summary>
		/// Bubbles up the element tree with the old and new map. It is raised before the child view
		/// receives the new map.
		/// </summary>
		public static readonly RoutedEvent MapChangedEvent = EventManager.RegisterRoutedEvent(
			"MapChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMMap>), typeof(WpfNovaView));

			public WpfNovaView()
				: base()
			{
				// The child view exists only after InitializeComponent, so the subscriptions to
				// its events must come after this call.
				InitializeComponent();
				this.view.IsEditingChanged += new EventHandler(view_IsEditingChanged);
				this.view.ContexMenuEvent += new EventHandler<NovaView.NovaViewContextMenuEventArgs>(view_ContexMenuEvent);
				this.view.BranchNotesClicked += new EventHandler<GenericEventArgs<NMMapBranch>>(view_BranchNotesClicked);
                this.view.ScreenwritingtextIndicatorClicked += new EventHandler<GenericEventArgs<NMMapBranch>>(view_ScreenwritingtextIndicatorClicked);
				// DelayedFocusView returns early when Focusable is false, so FocusView needs this
				// to be set.
				Focusable = true;

			// The hyperlinks entries of the graphic context menu are hidden when this is false,
			// which is the case in the express version.
			EnableHyperlinksContextMenuItem = NMRuntime.IsExpressVersion == false;
		}

		 public bool EnableHyperlinksContextMenuItem { get; private set; }

        void view_ScreenwritingtextIndicatorClicked(object sender, GenericEventArgs<NMMapBranch> e)
        {
            // Passing this as the target makes the command look for its binding starting at this
            // control.
            Commands.EditScreenScript.Execute(null, this);
        }

        public bool Select(string branchText)
		{
			if (view != null)
			{
				// Returns the child view's result; returns false only when there is no child view.
				return view.Select(branchText);
			}
			return false;
		}

		#region Print Commands

		private void cmdHasMap(Object sender, CanExecuteRoutedEventArgs e)
		{
			// Shared CanExecute for Print, PrintPreview and QuickPrint: all three stay disabled
			// until the child view has a map.
			e.CanExecute = view.Map != null;
		}

		private void cmdPrint(Object sender, ExecutedRoutedEventArgs e)
		{
			// When the app is unlicensed, this shows the demo warning and does not print. The
			// preview and quick-print handlers below use the same guard.
			if (NMRuntime.AppLicensed == false)
			{
				NMRuntime.ShowDemoModeWarning();
				return;
			}
			this.view.Print();
		}

		private void cmdPrintPreview(Object sender, ExecutedRoutedEventArgs e)
		{
			if (NMRuntime.AppLicensed == false)
			{
				NMRuntime.ShowDemoModeWarning();
				return;
			}
			this.view.PrintPreview();
		}

		private void cmdQuickPrint(Object sender, ExecutedRoutedEventArgs e)
		{
			if (NMRuntime.AppLicensed == false)
			{
				NMRuntime.ShowDemoModeWarning();
				return;
            }
            view.QuickPrint();
        }

        #endregion

        void view_BranchNotesClicked(object sender, GenericEventArgs<NMMapBranch> e)
        {
          Commands.EditBranchNotes.Execute(null, this);
       }

        void view_ContexMenuEvent(object sender, NovaView.NovaViewContextMenuEventArgs e)
		{
			// Chooses the menu resource that matches the kind of element that was right-clicked.
			// If no resource matches, cmToShow stays null.
			ContextMenu cmToShow = null;
			if (e.MenuType == NovaView.NovaViewContextMenuEventArgs.ContextMenuType.Background)
			{
				if (this.Resources.Contains("cmBackground"))
				{
					cmToShow = this.Resources["cmBackground"] as ContextMenu;
					MenuItem item = this.FindName("menuItemSnapLines") as MenuItem;
					if (item != null)
					{
						// Syncs the check mark with the stored preference each time the menu
						// opens, because command_SnapLines_exec toggles only the preference.
						item.IsChecked = NMPreferences.Instance.SnapLines;
					}
				}
			}
            else if (e.MenuType == NovaView.NovaViewContextMenuEventArgs.ContextMenuType.Graphic)
            {
            if (this.Resources.Contains("cmGraphic"))
            {
              cmToShow = this.Resources["cmGraphic"] as ContextMenu;
				}
				// The hyperlink separator and item are collapsed on each graphic-menu request
				// while the feature is disabled.
				if (!EnableHyperlinksContextMenuItem)
				{
					(FindName("separatorHyperlinks") as Separator).Visibility = Visibility.Collapsed;
					(FindName("menuItemHyperlinks") as MenuItem).Visibility = Visibility.Collapsed;
				}
            }
			if (cmToShow != null)
			{
				this.ContextMenu = cmToShow;
				cmToShow.PlacementTarget = this;
				// AbsolutePoint with a zero-size rectangle at the event's screen location opens
				// the menu exactly where the click happened.
				cmToShow.Placement = PlacementMode.AbsolutePoint;
				cmToShow.PlacementRectangle = new Rect(new Point(e.ScreenLocation.X, e.ScreenLocation.Y), new Size(0, 0));
				cmToShow.IsOpen = true;
				// Makes the menu items re-run their CanExecute checks against the current
				// selection.
				CommandManager.InvalidateRequerySuggested();
			}
			else
			{
				// Clears the control's menu so that a menu from an earlier request is not shown
				// for an unmatched menu type.
				this.ContextMenu = null;
			}
		}

		private void RefreshBindings()
		{
			// Clears all existing bindings first, so calling this on every map change does not
			// pile up duplicate bindings. The map UI's own bindings are then added before the ones
			// below.
			CommandBindings.Clear();

			// explicitly bind the mapui objects we want on the uservew
			if (view.MapUI != null)
			{
				view.MapUI.InitializeBindings(this);
			}
			
			// miscellaneous commands
			CommandBindings.Add(new CommandBinding(Commands.Select, Select));
			CommandBindings.Add(new CommandBinding(Commands.CreateLinkLine, CreateLinkLine));
			CommandBindings.Add(new CommandBinding(Commands.AddHyperlink, AddHyperlink, CanAddHyperlink));
			CommandBindings.Add(new CommandBinding(Commands.ZoomToWindow, ZoomToWindow));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste, CanPaste));
			CommandBindings.Add(new CommandBinding(Commands.PasteAsPlaintext, PasteAsPlaintext, CanPasteAsPlaintext));
			CommandBindings.Add(new CommandBinding(Commands.PasteAsShape, PasteAsShape, CanPasteAsShape));
			CommandBindings.Add(new CommandBinding(Commands.PageLayoutMode, PageLayoutMode));
			CommandBindings.Add(new CommandBinding(Commands.ToggleSnapLines, command_SnapLines_exec));
			CommandBindings.Add(new CommandBinding(Commands.EditText, command_EditText_execute, command_EditText_can));

            // text editing commands (for the child text view)
            TextViewCommandBindings.InitializeBindings(this, view.EditingTextView, delegate() { return view.IsEditing; });
			CommandBindings.Add(new CommandBinding(Commands.ToggleRapidFireMode, command_ToggleRapidFireMode_exec, command_ToggleRapidFireMode_can));
           // print commands
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, this.cmdPrint, this.cmdHasMap));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.PrintPreview, this.cmdPrintPreview, this.cmdHasMap));
            this.CommandBindings.Add(new CommandBinding(Commands.QuickPrint, this.cmdQuickPrint, this.cmdHasMap));

            // presentation mode commands
            CommandBindings.Add(new CommandBinding(PresentationModeCommands.MoveToStart, command_MoveToStart_exec, command_MoveToStart_can));
            CommandBindings.Add(new CommandBinding(PresentationModeCommands.ShowOverview, command_ShowOverview_exec, command_ShowOverview_can));
            CommandBindings.Add(new CommandBinding(PresentationModeCommands.MoveNext, command_MoveNext_exec, command_MoveNext_can));
            CommandBindings.Add(new CommandBinding(PresentationModeCommands.MovePrevious, command_MovePrevious_exec, command_MovePrevious_can));
            CommandBindings.Add(new CommandBinding(PresentationModeCommands.CenterCurrent, command_CenterCurrent_exec, command_CenterCurrent_can));

        }

		void command_ToggleRapidFireMode_exec(object sender, ExecutedRoutedEventArgs e)
		{
			// Flips the editing text view's RapidFire flag. The CanExecute below allows this only
			// while a text is being edited.
			view.EditingTextView.RapidFire = !view.EditingTextView.RapidFire;
		}

		void command_ToggleRapidFireMode_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = view.IsEditing;
		}

		/// <summary>
		/// Set the keyboard focus to the graphics view. The focusing is queued from a worker thread
		/// and runs on the UI thread at background priority.
		/// </summary>
		public void FocusView()
		{
			// Queues work on the thread pool, which then invokes back onto the UI thread at
			// Background priority. Focusing therefore runs after higher-priority pending
			// dispatcher work, and the worker thread blocks until it is done.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object foo)
				{
				Dispatcher.Invoke(DispatcherPriority.Background, new VoidTarget(delegate()
					{
					DelayedFocusView();
					}));
				});
		}

		void DelayedFocusView()
		{
			// Does nothing when the control is hidden or not focusable, for example when it was
			// hidden between the queueing and the run.
			if (IsVisible == false || Focusable == false)
			{
				return;
			}

			Focus();

			// Moves focus on into the child view after this control takes it, then asks commands
			// to re-query, since focus changes where routed commands go.
			view.FocusView();
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Convience method to call StopEditing on the child view
		/// </summary>
		public void StopEditing()
		{
			view.StopEditing();
		}

		/// <summary>
		/// Convience method to call StartEditing on the child view
		/// </summary>
		public void StartEditing()
		{
			view.StartEditing();

			FocusView(); // we need to set focus or else we miss keyboard input
		}

		/// <summary>
		/// The Map object containing all the data to display. 
		/// </summary>
		public NMMap Map
		{
			get
			{
				if (_cachedMap == null)
				{
					// Reads the property only when nothing is cached. Because OnMapChanged clears
					// the cache, the cached value stays equal to the property.
					_cachedMap = (NMMap)GetValue(MapProperty);
				}
				return _cachedMap;
			}
			set
			{

				// Goes through the dependency property, so OnMapChanged runs only when the
				// effective value actually changes.
				SetValue(MapProperty, value);
			}
		}

		/// <summary>
		/// The map UI of the child view
		/// </summary>
		public NMMapUI MapUI
		{
			get { return view.MapUI; }
		}

		/// <summary>
		/// The child view
		/// </summary>
		public NovaView View
		{
			get { return view; }
		}

		#region map data property
		private static void OnMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WpfNovaView c = (WpfNovaView)d;
			c.OnMapChanged((NMMap)e.OldValue, (NMMap)e.NewValue);
		}

		public event RoutedPropertyChangedEventHandler<NMMap> MapChanged
		{
			add
			{
				AddHandler(MapChangedEvent, value);
			}
			remove
			{
				RemoveHandler(MapChangedEvent, value);
			}
		}

		protected virtual void OnMapChanged(NMMap oldValue, NMMap newValue)
		{
			// Drops the cached map, then tells listeners about the change before the child view is
			// updated.
			_cachedMap = null;
			RoutedPropertyChangedEventArgs<NMMap> args = new RoutedPropertyChangedEventArgs<NMMap>(oldValue, newValue);
			args.RoutedEvent = MapChangedEvent;
			RaiseEvent(args);
			// Handlers are removed from the map UI the view has before the switch and added to the
			// one it has after it. This stops an old selection from calling back into this
			// control. If the new map UI is null, the earlier command bindings are left in place.
			if (view.MapUI != null)
			{
				view.MapUI.GraphicsSelection.SelectionChanged -= new EventHandler<MineTro.Utils.GenericEventArgs<ICollection<NMGraphic>>>(GraphicsSelection_SelectionChanged);
				view.GraphicDoubleClicked -= view_GraphicDoubleClicked;
			}
			view.Map = newValue;
			if (view.MapUI != null)
			{
				RefreshBindings();
				view.MapUI.GraphicsSelection.SelectionChanged += new EventHandler<MineTro.Utils.GenericEventArgs<ICollection<NMGraphic>>>(GraphicsSelection_SelectionChanged);
				view.GraphicDoubleClicked += view_GraphicDoubleClicked;
			}
		}
		#endregion

		void command_EditText_execute(object sender, ExecutedRoutedEventArgs e)
		{
			view.StartEditing();
		}

		void command_EditText_can(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled for exactly one selected branch, or for exactly one selected graphic that
			// can hold text. For example, two branches plus one text-capable graphic gives true
			// through the second test, while two branches alone gives false.
			e.CanExecute = (view.MapUI.SelectedBranches.Length == 1) ||
					(view.MapUI.SelectedGraphics.Length == 1 && view.MapUI.SelectedGraphics[0].CanHaveText);
		}

		/// <summary>
		/// Toggle the draw guide lines command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void command_SnapLines_exec(object sender, ExecutedRoutedEventArgs e)
		{
			// Inverts the global snap-lines preference; the background menu reads it back when it
			// opens.
			NMPreferences.Instance.SnapLines = !NMPreferences.Instance.SnapLines;
		}

		private void GraphicsSelection_SelectionChanged(object sender, MineTro.Utils.GenericEventArgs<System.Collections.Generic.ICollection<NMGraphic>> e)
		{
			// The selection feeds several CanExecute checks (edit text, hyperlink), so bound
			// controls must re-query them.
			CommandManager.InvalidateRequerySuggested();
		}

		void view_IsEditingChanged(object sender, EventArgs e)
		{
			CommandManager.InvalidateRequerySuggested();
		}

		private bool HasBranchSelection()
		{
			// With no map UI there is no selection, so branch-based commands stay disabled.
			if (view.MapUI == null)
			{
				return false;
			}
			return view.MapUI.SelectedBranches.Length > 0;
		}

		private void CanAddHyperlink(object sender, CanExecuteRoutedEventArgs e)
		{
			// Needs at least one selected branch and must not be in text editing. AddHyperlink
			// repeats the editing check.
			e.CanExecute = !view.IsEditing && HasBranchSelection();
		}

		#region Select command
		private void Select(object sender, ExecutedRoutedEventArgs e)
		{
			// Switches back to the default mode with no expiry, unlike CreateLinkLine, whose mode
			// lasts for one use only.
			view.SetMode(NovaView.ViewMode.Default, NovaView.ViewModeLifetime.Infinite);
		}
		#endregion

		#region CreateLinkLine command
		private void CreateLinkLine(object sender, ExecutedRoutedEventArgs e)
		{
			// The Once lifetime means that the link-line mode ends after a single use.
			view.SetMode(NovaView.ViewMode.LinkLine, NovaView.ViewModeLifetime.Once);
		}
		#endregion

		private void PageLayoutMode(object sender, ExecutedRoutedEventArgs e)
		{
		}

		#region AddHyperlink command
		private void AddHyperlink(object sender, ExecutedRoutedEventArgs e)
		{
			if (view.IsEditing == false)
			{
				view.AddAndEditHyperlink();
			}
		}
		#endregion

		#region ZoomToWindow command
		private void ZoomToWindow(object sender, ExecutedRoutedEventArgs e)
		{
			view.ZoomToBounds();
		}
		#endregion

		#region Paste command

		private void CanPaste(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.view.CanPaste(NovaView.PasteMode.Object);
		}

		private void Paste(object sender, ExecutedRoutedEventArgs e)
		{
			view.Paste();
		}
		#endregion

		#region Paste as plaintext command
		private void PasteAsPlaintext(object sender, ExecutedRoutedEventArgs e)
		{
			view.Paste(NovaView.PasteMode.Text);
		}
		private void CanPasteAsPlaintext(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.view.CanPaste(NovaView.PasteMode.Text);
		}
		#endregion

		#region Paste as shape command
		private void PasteAsShape(object sender, ExecutedRoutedEventArgs e)
		{
			view.Paste(NovaView.PasteMode.Graphic);
		}
		private void CanPasteAsShape(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.view.CanPaste(NovaView.PasteMode.Graphic);
		}
		#endregion

		public event EventHandler<GenericEventArgs<NMGraphic>> GraphicDoubleClicked;

		private void view_GraphicDoubleClicked(object sender, GenericEventArgs<NMGraphic> e)
		{
			// Copies the delegate to a local so that a handler removed between the null test and
			// the call cannot cause a null invocation. The child view's sender is passed on
			// unchanged.
			EventHandler<GenericEventArgs<NMGraphic>> handler = GraphicDoubleClicked;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		#region Presentation Mode
		private void command_MoveToStart_exec(object sender, ExecutedRoutedEventArgs e)
		{
			// Starts the presentation at the map's root branch. The CanExecute below ensures that
			// the view, the map and the root all exist.
			this.View.PresentBranch(this.Map.Root, true);
		}

		private void command_MoveToStart_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.View != null && this.Map != null && this.Map.Root != null;
		}

		private void command_ShowOverview_exec(object sender, ExecutedRoutedEventArgs e)
		{
			// Unhides the children of every branch, so that the overview covers the whole map.
			foreach (NMMapBranch b in this.Map.AllBranches())
			{
				b.ChildrenHidden = false;
			}
			this.MapUI.GraphicsSelection.DeSelectAll();
			// Redraws before the bounds are read, so that the bounds include the branches that
			// were just unhidden.
			this.View.UpdateMapCanvas();
			this.View.ZoomAndScrollToRectangle(this.Map.GetDrawingBoundsForAllGraphics());
			// NOTE: WE SHOW **TWO** ZOOMS, BECAUSE THE FIRST ZOOM LEAVES THE _VIEWPORT_ SLIGHTLY TOO SMALL TO ACCOMODATE
			// THE FULL OVERVIEW. TO FIX THIS, WE CAN JUST RUN THE ZOOM TWICE...
			this.View.ZoomAndScrollToRectangle(this.Map.GetDrawingBoundsForAllGraphics());
			// Centers the view on the middle of the bounds of all graphics after zooming.
			this.View.Center(MineTro.Utils.Geometry.Middle(this.Map.GetDrawingBoundsForAllGraphics()));
		}

		private void command_ShowOverview_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.View != null && this.Map != null;
		}

		private void command_MoveNext_exec(object sender, ExecutedRoutedEventArgs e)
		{
			this.View.MoveToNextPresentationNode();
		}

		private void command_MovePrevious_can(object sender, CanExecuteRoutedEventArgs e)
		{
			// Relies on the child view's own flag; moving next and centering instead require a
			// current presentation node.
			e.CanExecute = this.View.CanMovePreviousPresentationMode;
		}

		private void command_MovePrevious_exec(object sender, ExecutedRoutedEventArgs e)
		{
			this.View.MovePreviousPresentationNode();
		}

		private void command_CenterCurrent_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.View.CurrentPresentationNode != null;
		}

		private void command_CenterCurrent_exec(object sender, ExecutedRoutedEventArgs e)
		{
			this.View.FocusCurrentPresentationNode();
		}

		private void command_MoveNext_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.View.CurrentPresentationNode != null;
		}
		#endregion

		#region IsPresentationMode dependency property
		public bool IsPresentationMode
		{
			get { return (bool)GetValue(IsPresentationModeProperty); }
			set { SetValue(IsPresentationModeProperty, value); }
		}

		public static DependencyProperty IsPresentationModeProperty =
			DependencyProperty.Register("IsPresentationMode", typeof(bool), typeof(WpfNovaView), new PropertyMetadata(false,
				new PropertyChangedCallback(OnIsPresentationModeChanged)));

		public static readonly RoutedEvent IsPresentationModeChangedEvent = EventManager.RegisterRoutedEvent(
			"IsPresentationModeChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(WpfNovaView));

		private static void OnIsPresentationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WpfNovaView c = (WpfNovaView)d;
			c.OnIsPresentationModeChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		/// <summary>
		/// Raises the bubbling change event first, then passes the new value to the child view's
		/// PresentationMode when the view exists.
		/// </summary>
		protected virtual void OnIsPresentationModeChanged(bool oldValue, bool newValue)
		{
			RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
			args.RoutedEvent = IsPresentationModeChangedEvent;
			RaiseEvent(args);
			if (this.View != null)
			{
				this.View.PresentationMode = newValue;
			}
		}
		#endregion

		#region ISearchResultNavigator Implementation
		public bool CanNavigateTo(SearchResultDescriptor obj)
		{
			// Returns true only for a text area or attached text whose branch belongs to the map
			// shown in this view. Every other source object gives false.
			if (obj.SourceObject is NMTextArea)
			{
				if ((obj.SourceObject as NMTextArea).Branch.Map == this.view.Map)
				{
					return true;
				}
			}
			else if (obj.SourceObject is NMAttachedText)
			{
				if ((obj.SourceObject as NMAttachedText).Branch.Map == this.view.Map)
				{
					return true;
				}
			}

			return false;
		}

		public void NavigateTo(SearchResultDescriptor obj)
		{
			if (obj.SourceObject is NMTextArea)
			{
				// Opens the matched text area for editing, then selects the hit range given by
				// Start and Length.
				this.view.StartEditing(obj.SourceObject as NMTextArea);
				this.view.EditingTextView.Select(obj.Start, obj.Length);
			}
			else if (obj.SourceObject is NMAttachedText)
			{
				// Makes the branch's main graphic the only selection, so the notes command that
				// follows executes with that branch selected.
				this.view.MapUI.GraphicsSelection.SelectExclusive(new NMGraphic[] { (obj.SourceObject as NMAttachedText).Branch.MainGraphic });
				Commands.EditBranchNotes.Execute(null, this);
			}
		}
		#endregion
	}
}
