/*
 * Manages the document window's side panel, full-screen chrome and slide presentation mode. The
 * side panel's width and last selected tab are written to shared settings when the user drags the
 * splitter or switches panels, and are read back from there. Full-screen hides the ribbon and
 * status bar and attaches a mouse-move handler that shows them again when the pointer nears their
 * edge overlays. Presentation mode is driven by a dependency property change: it stashes and
 * closes the side panel, enters full-screen, starts the idle-cursor timer and keeps the display
 * awake, and leaving it undoes each step. Escape and F5 are routed by the key handler into these
 * modes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WpfRibbon;

using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui;
using MineTro.Gui.Presentation;
using MineTro.Gui.View;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Wpf.Controls;
using MineTro.MainApplication;

namespace MineTro.MainApplication {
	using Artefact.Animation;
	using PresentationSlide = MineTro.Data.PresentationSlide;

	/// <summary>Interaction logic for DocumentWindow.xaml</summary>
	public partial class DocumentWindow : RibbonWindow,
		IApplicationContext,
		ISelectionService,
		IColorSetProvider,
		IFontSetProvider,
		IPluginHost,
		IUIProvider,
		ISearchResultNavigator,
		INotifyPropertyChanged
	{
		/// <summary>
		/// Setting the current panel also saves its name as the last selected tab, or clears it for
		/// null. It then checks only the button whose Tag is that panel, so the buttons and the
		/// settings stay in step.
		/// </summary>
		private SidePanel CurrentSidePanel {
			get { return activeSidePanel; }
			set {
				this.activeSidePanel = value;
				if (value == null) {
					Settings.Shared.LastSelectedTab = null;
				}
				else {
					Settings.Shared.LastSelectedTab = value.Name;
				}

				foreach (NMButtonDropDown button in sidePanelsButtons.Items) {
					button.IsChecked = button.Tag == value;
				}
			}
		}

		/// <summary>
		/// After a drag, the column's actual width becomes the panel's fixed width and the column
		/// goes back to Auto sizing. If the result is within 30 units of the column minimum, the
		/// panel snaps shut and no width is saved. For example, with MinWidth 20, a drag ending at
		/// 45 closes the panel, while one ending at 60 saves 60.
		/// </summary>
		private void OnSidePanelSplitterDragCompleted(object sender, DragCompletedEventArgs e) {
			sidePanel.Width = windowGrid.ColumnDefinitions.Last().ActualWidth;

			windowGrid.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
			if (sidePanel.Width - windowGrid.ColumnDefinitions.Last().MinWidth <= 30) {
				sidePanel.Width = windowGrid.ColumnDefinitions.Last().MinWidth;
                CurrentSidePanel = null;
			}
			else {
				Settings.Shared.SidePanelWidth = sidePanel.Width;
			}
		}

		/// <summary>
		/// During the drag, the last column switches to a star width equal to its share of the
		/// grid, so a 300-wide panel in a 1200-wide grid gives 0.25*. The panel's Width is cleared
		/// to NaN so it follows the column while the splitter moves. If no panel is open, the last
		/// selected one is activated first, so a closed panel shows content as it is dragged open.
		/// </summary>
		private void OnSidePanelSplitterDragStarted(object sender, DragStartedEventArgs e) {
			windowGrid.ColumnDefinitions.Last().Width = new GridLength(sidePanel.ActualWidth/windowGrid.ActualWidth, GridUnitType.Star);
			if (CurrentSidePanel == null && !String.IsNullOrEmpty(Settings.Shared.LastSelectedTab)) {
				ActivateLastSelectedPanel();
			}
			sidePanel.Width = Double.NaN;
		}

		/// <summary>
		/// Falls back to 30 percent of the grid's current width when no width has been saved, which
		/// shows up as NaN.
		/// </summary>
		public double SidePanelLastSavedWidth {
			get {
				var savedWidth = Settings.Shared.SidePanelWidth;
				if (!Single.IsNaN((float)savedWidth)) return savedWidth;
				return windowGrid.ActualWidth*0.3;
			}
		}

		private bool IsSidePanelRefreshing {
			get { return isSidePanelRefreshing; }
			set { isSidePanelRefreshing = value; }
		}

		/// <summary>
		/// A missing saved width, or one within 1 unit of the minimum, restores the panel closed;
		/// otherwise the last tab is activated. The refreshing flag is cleared in finally, so an
		/// exception cannot leave it set.
		/// </summary>
		private void RestoreSidePanelState() {
			IsSidePanelRefreshing = true;
			try {
				if (Single.IsNaN((float)Settings.Shared.SidePanelWidth) ||
					Settings.Shared.SidePanelWidth - windowGrid.ColumnDefinitions.Last().MinWidth <= 1) {
					AnimateSidePanelWidth(windowGrid.ColumnDefinitions.Last().MinWidth);
				}
				else {
					ActivateLastSelectedPanel();
				}
			}
			finally {
				IsSidePanelRefreshing = false;
			}
		}

		/// <summary>
		/// Activates the panel of the first button whose Tag has a Name matching the saved tab.
		/// Does nothing when no tab is saved or no panel matches.
		/// </summary>
		private void ActivateLastSelectedPanel() {
			if (!String.IsNullOrEmpty(Settings.Shared.LastSelectedTab)) {
				foreach (NMButtonDropDown button in sidePanelsButtons.Items) {
					var tab = button.Tag as SidePanel;
					if (tab != null && tab.Name == Settings.Shared.LastSelectedTab) {
						tab.Activate();
						return;
					}
				}
			}
		}

		private void OnSidePanelCloseRequested(object sender, RoutedEventArgs e) {
			CloseSidePanel();
		}

		/// <summary>
		/// Animates down to the column minimum rather than to zero. Clearing the current panel also
		/// clears the saved tab through the CurrentSidePanel setter.
		/// </summary>
		private void CloseSidePanel() {
			AnimateSidePanelWidth(windowGrid.ColumnDefinitions.Last().MinWidth);
			CurrentSidePanel = null;
		}

		#region Presentation

		/// <summary>
		/// Each command is bound to its execute and can-execute handlers on this window, so they
		/// apply to commands routed through it.
		/// </summary>
		private void BindPresentationCommands() {
			CommandBindings.Add(new CommandBinding(PresentationCommands.StartPresentation, executePresentMode, canExecutePresentMode));
			CommandBindings.Add(new CommandBinding(PresentationCommands.StartPresentationFromCurrentSlide, executePresentModeFromSelectedSlide, canExecutePresentModeFromSelectedSlide));
			CommandBindings.Add(new CommandBinding(PresentationCommands.ExitPresentation, executeExitPresentMode, canExecuteExitPresentMode));
            CommandBindings.Add(new CommandBinding(PresentationCommands.CreatePresentationSlide, OnCreatePresentationSlideExecuted, OnCreatePresentationSlideCanExecute));
			CommandBindings.Add(new CommandBinding(PresentationCommands.SelectPresentationSlide, OnSelectPresentationSlideExecuted, OnSelectPresentationSlideCanExecute));
			CommandBindings.Add(new CommandBinding(GuiCommands.ToggleFullscreenMode, executeFullscreenMode, canExecuteFullscreenMode));
			CommandBindings.Add(new CommandBinding(PresentationCommands.ToggleEditingPresentationSlide, ToggleSlideEditing, CanExecuteSlideEditing));
			CommandBindings.Add(new CommandBinding(PresentationCommands.ToggleSlidesPanelVisibility, OnToggleSlidesPanelExecuted, OnToggleSlidesPanelCanExecute));
			CommandBindings.Add(new CommandBinding(PresentationCommands.PresentNext, GoToNextSlide, CanGoToNextSlide));
			CommandBindings.Add(new CommandBinding(PresentationCommands.PresentPrevious, GoToPreviousSlide, CanGoToPreviousSlide));
			CommandBindings.Add(new CommandBinding(PresentationCommands.MoveSlideToTop, MoveSlideToTop, CanMoveSlideToTop));
			CommandBindings.Add(new CommandBinding(PresentationCommands.MoveSlideToBottom, MoveSlideToEnd, CanMoveSlideToEnd));
			CommandBindings.Add(new CommandBinding(PresentationCommands.PresentationSetting, OnPresentationSettingsExecuted, CanExecuteAlways));
			CommandBindings.Add(new CommandBinding(PresentationCommands.ToggleSlideMatrix, ToggleSlideMatrix, CanToggleSlideMatrix));
			CommandBindings.Add(new CommandBinding(PresentationCommands.ActivatePresentationMode, executeActivatePresentationMode, canExecuteActivatePresentationMode));

			CommandBindings.Add(new CommandBinding(PresentationCommands.StartWalkthrough, executeStartWalkthrough, canExecuteStartWalkthrough));
			CommandBindings.Add(new CommandBinding(PresentationCommands.SetSlideZoomMode, OnSlideZoomExecuted, CanExecuteSlideZoom));
			CommandBindings.Add(new CommandBinding(PresentationCommands.SetWalkthroughVisitAllTopics, executeSetWalkthroughVisitAllTopics, canExecuteSetWalkthroughVisitAllTopics));
			CommandBindings.Add(new CommandBinding(PresentationCommands.SetWalkthroughAutoCollapseTopics, executeSetWalkthroughAutoCollapseTopics, canExecuteSetWalkthroughAutoCollapseTopics));
			CommandBindings.Add(new CommandBinding(PresentationCommands.SetWalkthroughExpandTopicLevels, executeSetWalkthroughExpandTopicLevels, canExecuteSetWalkthroughExpandTopicLevels));

			CommandBindings.Add(new CommandBinding(PresentationCommands.ExportSlides, executeExportSlides, canExecuteExportSlides));
		}

		private void OnToggleSlidesPanelExecuted(object sender, ExecutedRoutedEventArgs e) {
			TogglePresentationPanel();
		}

		/// <summary>
		/// Always enabled; the checked state mirrors the ShowPresentationPanel setting.
		/// </summary>
		private void OnToggleSlidesPanelCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
			CommandTool.SetIsChecked(e, Settings.Shared.ShowPresentationPanel);
		}

		/// <summary>
		/// Implicit nodes are filtered out, and nothing happens if none remain. The insert index
		/// stays -1 unless the slide list exists and the panel is shown, in which case the list's
		/// current insert position is used. Any slide being edited is ended before the snapshot is
		/// generated.
		/// </summary>
		private void OnCreatePresentationSlideExecuted(object sender, ExecutedRoutedEventArgs e) {
			var items = _documentView.SelectedView.SelectedNodes.Where(item => !item.IsImplicit);
			if (items.IsEmpty()) { return; }
			int index = -1;
			if (slideList != null && Settings.Shared.ShowPresentationPanel) {
				index = slideList.GetCurrentInsertPosition();
			}
			_documentView.PresentationNavigator.EndEditSlide();
			_documentView.SelectedView.GenerateSnapshot(items, index);
		}

		private void OnCreatePresentationSlideCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = !Selection.SelectedTopicNodes.Where(item => !item.IsImplicit).IsEmpty();
		}

		public bool IsPresentationMode {
			get { return (bool)GetValue(IsPresentationModeProperty); }
		}
		/// <summary>
		/// Change callback for IsPresentationModeProperty; a true value enters presentation and
		/// false exits it.
		/// </summary>
		private static void OnIsPresentationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is DocumentWindow) { (d as DocumentWindow).ApplyPresentationMode((bool)e.OldValue, (bool)e.NewValue); }
		}
		private void ApplyPresentationMode(bool oldValue, bool newValue) {
			if (newValue) { EnterPresentation(); }
			else { ExitPresentation(); }
		}

		private void ToggleFullscreen() {
			if (isChromeHidden) { ExitFullscreen(); }
			else { EnterFullscreen(); }
		}

		/// <summary>
		/// Does nothing while the application menu popup is open or the chrome is already hidden.
		/// Holding Ctrl switches to the flat non-Aero style instead of setting IsFullscreen, and
		/// then no StateChanged handler is attached. The chrome-revealing mouse handler is attached
		/// in both cases, and isChromeHidden records the state for ExitFullscreen.
		/// </summary>
		private void EnterFullscreen() {
			if (ribbon.ApplicationMenu.IsPopupOpen) {
				return;
			}
			if (isChromeHidden) { return; }

			bool setNormalForUI = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			if (setNormalForUI) {
				UseNonAeroFlatWindowStyle = true;
			}else {
				IsFullscreen = true;
			}

			HideRibbon();
			statusBarPresenter.Hide(1);

			if (!setNormalForUI) {
				StateChanged += OnWindowStateChanged;
			}
			PreviewMouseMove += OnPresentationMouseMove;
			isChromeHidden = true;
		}
		/// <summary>
		/// A window state change while full-screen stops a running presentation, or otherwise
		/// leaves full-screen.
		/// </summary>
		private void OnWindowStateChanged(object sender, EventArgs e) {
			if (IsPresentationMode) {
				this._documentView.PresentationNavigator.StopPresentation();
			}
			else { ExitFullscreen(); }
		}
		/// <summary>
		/// NaN selects the default duration of 1. The document tabs are hidden in both branches,
		/// and the user status margin is removed.
		/// </summary>
		private void HideRibbon(double time = Double.NaN) {
			if (Single.IsNaN((float)time)) {
				ribbonPresenter.Hide(1);
				this._documentView.AreTabsVisible = false;
			}
			else {
				ribbonPresenter.Hide(time);
				this._documentView.AreTabsVisible = false;
			}
			userStatusRibbon.Margin = new Thickness(0);
		}
		/// <summary>
		/// Mirrors HideRibbon: the default duration is 1, the document view recomputes tab
		/// visibility, and the user status ribbon gets back its top margin of 20.
		/// </summary>
		private void ShowRibbon(double time = Double.NaN) {
			if (Single.IsNaN((float)time)) {
				ribbonPresenter.Show(0, 1);
				this._documentView.RefreshAreTabsVisible();
			}
			else {
				ribbonPresenter.Show(0, time);
				this._documentView.RefreshAreTabsVisible();
			}
			userStatusRibbon.Margin = new Thickness(0, 20.0, 0, 0);
		}

		/// <summary>
		/// Ignores moves that leave the position equal to lastMousePosition, moves with the left or
		/// right button held, and moves while the application menu is open. The point goes to
		/// screen coordinates and then into each overlay's space. Inside the status bar overlay,
		/// stretched 2 units taller, the bar appears only over the map area, and it hides once the
		/// pointer is more than 120 above the overlay. The ribbon overlay is stretched 2 units
		/// above its top; the ribbon shows over 1, and hides over 2 once the pointer is more than
		/// 180 below the overlay.
		/// </summary>
		private void OnPresentationMouseMove(object sender, MouseEventArgs e) {
			if (lastMousePosition == e.GetPosition(this)) { return; }
			if ((e.LeftButton == MouseButtonState.Pressed) || (e.RightButton == MouseButtonState.Pressed)) { return; }

			if (ribbon.ApplicationMenu.IsPopupOpen) {
				return;
			}
			var screenPoint = PointToScreen(e.GetPosition(this));

			var relPoint = statusBarShowOverlay.PointFromScreen(screenPoint);
			if (new Rect(0, 0, statusBarShowOverlay.ActualWidth, statusBarShowOverlay.ActualHeight + 2).Contains(relPoint)) {
				if (_documentView.IsMouseOverMapArea) {
					statusBarPresenter.Show(0, .5);
				}
				return;
			}
			else if (statusBarPresenter.IsVisible && relPoint.Y < -120) {
				statusBarPresenter.Hide(1);
			}

			relPoint = ribbonShowOverlay.PointFromScreen(screenPoint);
			if (new Rect(0, -2, ribbonShowOverlay.ActualWidth, ribbonShowOverlay.ActualHeight + 2).Contains(relPoint)) {
				if (_documentView.IsMouseOverMapArea) {
					ShowRibbon(1);
				}
				return;
			}
			if (ribbonPresenter.IsVisible) {
				if (relPoint.Y - ribbonShowOverlay.ActualHeight > 180) {
					HideRibbon(2);
				}
			}
		}

		/// <summary>
		/// Does nothing unless the chrome is hidden. Clears both full-screen styles, shows the
		/// chrome again and detaches the handlers that EnterFullscreen attached.
		/// </summary>
		private void ExitFullscreen() {
			if (!isChromeHidden) { return; }

			IsFullscreen = false;

			UseNonAeroFlatWindowStyle = false;

			ShowRibbon();
			statusBarPresenter.Show(0, 1);

			PreviewMouseMove -= OnPresentationMouseMove;
			StateChanged -= OnWindowStateChanged;
			isChromeHidden = false;
		}

		#region Fullscreen Mouse Cursor

		/// <summary>
		/// Backed by isCursorAutoHide, with cursorIdleTimer created on first use at a 2.5-second interval.
		/// Enabling starts the timer, records the pointer position and subscribes to mouse moves;
		/// disabling unsubscribes, stops the timer and shows the cursor. Setting the current value
		/// returns early, so the handler is never subscribed twice.
		/// </summary>
		bool IsCursorAutoHide {
			get { return isCursorAutoHide; }
			set {
				if (Object.Equals(isCursorAutoHide, value)) { return; }
				if (cursorIdleTimer == null) {
					cursorIdleTimer = new DispatcherTimer {
						Interval = TimeSpan.FromSeconds(2.5)
					};
					cursorIdleTimer.Tick += OnCursorIdleTick;
				}
				if (value) {
					cursorIdleTimer.Start();
					lastMousePosition = Mouse.GetPosition(this);
					this.PreviewMouseMove += OnCursorAutoHideMouseMove;
				}
				else {
					this.PreviewMouseMove -= OnCursorAutoHideMouseMove;
					cursorIdleTimer.Stop();
					ShowCursor();
				}

				isCursorAutoHide = value;
			}
		}

		/// <summary>
		/// When a tick arrives and the pointer is over the document view's map area, it hides the
		/// cursor and the presentation panel. ForceCursor makes the hidden cursor apply over child
		/// elements too.
		/// </summary>
		void OnCursorIdleTick(object sender, EventArgs e) {
			if (_documentView.IsMouseOver) {
				if (!_documentView.IsMouseOverMapArea) return;
				Cursor = Cursors.None;
				ForceCursor = true;
				_documentView.IsPresentationPanelVisible = false;
			}
		}

		/// <summary>
		/// Outside the map area, every move shows the cursor and restarts the timer; over the map
		/// area, only a real change of position does. lastMousePosition is updated in finally, so
		/// it is also updated on the early return.
		/// </summary>
		void OnCursorAutoHideMouseMove(object sender, MouseEventArgs e) {
			var currPoint = e.GetPosition(this);
			try {
				if (!_documentView.IsMouseOver || !_documentView.IsMouseOverMapArea) {
					ShowCursor();
					ResetCursorIdleTimer();
				}else {
					if (lastMousePosition == currPoint) { return; }
					ShowCursor();
					ResetCursorIdleTimer();
				}
			}finally {
				lastMousePosition = currPoint;	
			}
		}

		/// <summary>
		/// Stopping and then starting restarts the full 2.5-second interval.
		/// </summary>
		void ResetCursorIdleTimer() {
			cursorIdleTimer.Stop();
			cursorIdleTimer.Start();
		}

		/// <summary>
		/// The presentation panel's visibility follows IsPresentationMode, so outside presentation
		/// the panel is hidden.
		/// </summary>
		void ShowCursor() {
			Cursor = null;
			ForceCursor = false;
			_documentView.IsPresentationPanelVisible = IsPresentationMode;
		}

		#endregion

		/// <summary>
		/// Skipped while the application menu is open. The current side panel is kept in
		/// pendingSidePanel, and wasPresentationPanelShown records whether the presentation panel was shown, so
		/// ExitPresentation can restore both. The selection is cleared so that no topic starts out
		/// selected.
		/// </summary>
		private void EnterPresentation() {
			if (ribbon.ApplicationMenu.IsPopupOpen) {
				return;
			}
			this.pendingSidePanel = CurrentSidePanel;
			CloseSidePanel();
			this.wasPresentationPanelShown = Settings.Shared.ShowPresentationPanel;
			HidePresentationPanel();
			_startupPanelPresenter.Hide(1);
			CloseToolWindow();
			_documentView.SelectedView.SelectExclusively(null);
			_documentView.IsPresentationPanelVisible = true;
			EnterFullscreen();
			FadeOutUserStatus();
			statusBarPresenter.Hide(1);
			HideRibbon();
			IsCursorAutoHide = true;
			KeepDisplayAwake();
		}

		/// <summary>
		/// The stashed side panel comes back only if no other panel was opened meanwhile, and the
		/// presentation panel only if it was shown on entry. Cursor auto-hide and the display wake
		/// lock end here.
		/// </summary>
		private void ExitPresentation() {
			if (CurrentSidePanel == null) {
				CurrentSidePanel = this.pendingSidePanel;
			}
			if (this.wasPresentationPanelShown) {
				ShowPresentationPanel();
			}
			_documentView.StopOutro(true);
			_documentView.IsPresentationPanelVisible = false;
			ExitFullscreen();
			FadeOutUserStatusIfUnlicensed();
			this.pendingSidePanel = null;
			statusBarPresenter.Show(0, 1);
			ShowRibbon();
			IsCursorAutoHide = false;
			AllowDisplaySleep();
		}

		/// <summary>
		/// Fades the user status ribbon back in for trial or unlicensed use, undoing
		/// FadeOutUserStatus from entry.
		/// </summary>
		private void FadeOutUserStatusIfUnlicensed() {
            if (global::LicenseManager.IsTrial || !MineTro.Common.Context.Instance.IsLicensed) {
                userStatusRibbon.AutoAlphaCollapsedTo(1, 0.5, null, 0);
            }
		}

		private void FadeOutUserStatus() {
			if (userStatusRibbon.IsVisible) {
				userStatusRibbon.AutoAlphaCollapsedTo(0, 0.5, null, 0);
			}
		}

		/// <summary>
		/// Escape closes the slide matrix first. In presentation it clears a non-empty selection,
		/// or otherwise exits presentation; outside presentation it leaves full-screen. F5 is
		/// ignored during presentation, and Shift+F5 starts from the current slide.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
            switch(e.Key) {
            case Key.Escape:
                if (_documentView.IsSlideMatrixVisible()) {
                    _documentView.CloseSlideMatrix();
                    return;
                }
                if (IsPresentationMode) {
                    if (SelectedTopicNodes.IsEmpty())
                    {
                        PresentationCommands.ExitPresentation.Execute(null, null);
                    }
                    else
                    {
                        _documentView.SelectedView.SelectExclusively(null);
                    }
                    e.Handled = true;
                }
                else if (isChromeHidden) {
                    ExitFullscreen();
                    e.Handled = true;
                }
                break;
            case Key.F5:
                if (IsPresentationMode) { break; }
                if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0) {
                    PresentationCommands.StartPresentationFromCurrentSlide.Execute(null, null);
                    return;
                }
                PresentationCommands.StartPresentation.Execute(null, null);
                break;
            }
		}

		/// <summary>
		/// The parameter is cast with as, so a parameter that is not a slide passes null to
		/// ShowSlide.
		/// </summary>
		private void OnSelectPresentationSlideExecuted(object sender, ExecutedRoutedEventArgs e) {
			_documentView.PresentationNavigator.ShowSlide(CommandTool.GetParameter(e) as PresentationSlide);
		}
		private void OnSelectPresentationSlideCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}
		#endregion

	}
}
