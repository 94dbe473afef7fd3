/*
 * Runs the document window's plug-in facing services and its theme editor, which shares the window
 * with the document view. Plug-ins reach the window through its own interfaces: they subscribe to
 * save, close, activation and visual-initialisation events, register side panels, ribbon tabs and
 * per-area commands, and ask for a topic to be focused. The theme commands are bound once in
 * BindThemeCommands. EnterThemeEditor loads a showcase map into a lazily created
 * MapView and swaps the editor in. ConfirmLeaveThemeEditor, SaveTheme and LeaveThemeEditor work on that
 * same themeEditorMapView, so they assume the editor has been entered at least once. ImportThemes loads
 * files, stores the new ones through DataProvider and shows a single summary message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DevComponents.WpfRibbon;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui;
using MineTro.Gui.View;
using MineTro.MainApplication.Ribbon;
using MineTro.MainApplication.Resources;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Wpf.Controls;
using PdfSharp.Xps;
using Environment = System.Environment;
using IUndoSource = MineTro.Extensibility.ObjectModel.IUndoSource;

namespace MineTro.MainApplication
{
    public partial class DocumentWindow : IApplicationContext, ISelectionService, IColorSetProvider,
    IFontSetProvider, IPluginHost, IUIProvider, ISearchResultNavigator, INotifyPropertyChanged
    {
        #region Events & callbacks.

        /// <summary>
        /// Occurs when the document is saved.
        /// </summary>
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved
        {
            add { documentSaved += value; }
            remove { documentSaved -= value; }
        }

        internal void OnDocumentSaved(DocumentSavedEventArgs e)
        {
            // Only change this flag if this is a user save. If this is an autosave then the user still has a
            // a backup in case of a crash.
            if (!e.IsAutoSave)
                HasBeenRestored = false;

            // Subscribers are notified for autosaves as well as user saves; e.IsAutoSave lets them
            // tell the two apart.
            if (documentSaved != null)
                documentSaved(this, e);
        }

        /// <summary>
        /// Occurs when the user has requested the context to close.
        /// </summary>
        public event EventHandler ContextClosed
        {
            add { contextClosedHandler += value; }
            remove { contextClosedHandler -= value; }
        }

        private void OnContextClosed()
        {
            contextClosedHandler.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets whether the context (page) is currently active (focused).
        /// </summary>
        public bool IsContextActive
        {
            // Mirrors the WPF window's IsActive flag, so it is true only while this window has
            // focus.
            get { return IsActive; }
        }

        /// <summary>
        /// Occurs when the property IsContextActive changes.
        /// </summary>
        public event EventHandler IsContextActiveChanged
        {
            add { isContextActiveChangedHandler += value; }
            remove { isContextActiveChangedHandler -= value; }
        }

        private void OnIsContextActiveChanged()
        {
            isContextActiveChangedHandler.RaiseEvent(this, EventArgs.Empty);
        }

        public ISidePanel RegisterSidePanel(string name, Func<UIElement> createContentCallback)
        {
            // A null header callback is passed on to SidePanel unchanged, so the panel is built
            // from the content callback alone.
            return RegisterSidePanel(name, null, createContentCallback);
        }

        public ISidePanel RegisterSidePanel(string name, Func<UIElement> createHeaderCallback, Func<UIElement> createContentCallback)
        {
            var sidePanel = new SidePanel(this, name, createHeaderCallback, createContentCallback);

            // The panel's button is added to the window before the panel joins sidePanels, and the
            // returned panel stays tracked there for the window's lifetime.
            AddSidePanelButton(sidePanel);
            sidePanels.Add(sidePanel);

            return sidePanel;
        }

        /// <summary>
        /// Gets the selection service. Currently the DocumentWindow class implements both the application
        /// context interface and the selection service interface. This means that it returns itself on this
        /// property.
        /// </summary>
        public ISelectionService Selection
        {
            get { return this; }
        }

        /// <summary>
        /// Occurs when a topic node visual shape has been initialized.
        /// </summary>
        public event EventHandler<TopicNodeVisualEventArgs> InitializeTopicNodeVisual
        {
            add { initializeTopicNodeVisualHandler += value; }
            remove { initializeTopicNodeVisualHandler -= value; }
        }

        internal void OnInitializeTopicNodeVisual(ITopicNodeVisual visual)
        {
            // A new TopicNodeVisualEventArgs is made for each visual; with no subscribers the call
            // does nothing.
            if (initializeTopicNodeVisualHandler != null)
                initializeTopicNodeVisualHandler(this, new TopicNodeVisualEventArgs(visual));
        }

        /// <summary>
        /// Gets the UI provider.
        /// </summary>
        public IUIProvider UIProvider
        {
            get { return this; }
        }

        /// <summary>
        /// Finds the specified topic on the map and selects an zooms in on it.
        /// </summary>
        /// <param name="node">Topic node the select.</param>
        public void FocusOnTopic(ITopicNode node)
        {
            // Only nodes of the data layer's TopicNode type can be focused; any other ITopicNode
            // implementation, or a topic not attached to a map, is ignored.
            var topic = node as Data.TopicNode;

            if (topic == null || topic.Map == null)
                return;

            // Create an undo group so that the following change is not placed on the undo queue.
            // Important because we don't want the user to accidentally undo a navigation change when
            // he wants to undo the change he made.
            IUndoGroup group = ((IUndoSource)topic).BeginUndoGroup(Strings.UndoEvent_ChangeSelection);

            // The parent hierarchy is copied with ToArray before the loop, so expanding parents
            // cannot change the sequence being walked.
            try
            {
                // Make the topic visible
                foreach (Data.TopicNode parentTopic in topic.ParentHierarchy.ToArray())
                    parentTopic.IsExpanded = true;

                // Select the document
                Select(topic.Map);

                // Select the topic and make it visible
                Select(new ITopicNode[] { topic });
            }
            finally
            {
                // Disposing the group in finally closes it even when expanding or selecting
                // throws.
                if (group != null)
                    group.Dispose();
            }

            // The ensure visible request needs to be processed after the topic was painted.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Input priority runs after the pending render work, so the topic has a painted
                // position by the time the map scrolls to it.
                MapView.BringOnMapListToView(topic);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Implemented explicitly because the WPF window already has its own CommandBindings
        /// property; callers going through IApplicationContext get commandBindingList instead.
        /// </summary>
        IList<NMCommandBinding> IApplicationContext.CommandBindings
        {
            get
            {
                return this.commandBindingList;
            }
        }

        /// <summary>
        /// The list for an area is created on first use. The same command can be registered twice,
        /// and GuiCommandsChanged fires after every registration.
        /// </summary>
        public void RegisterGuiCommand(IGuiCommand guiCommand, UIArea targetArea)
        {
            // Add command to a GUI area
            if (!commandsByArea.ContainsKey(targetArea))
                commandsByArea[targetArea] = new List<IGuiCommand>();

            commandsByArea[targetArea].Add(guiCommand);

            commandsChanged.RaiseEvent(this, EventArgs.Empty);
        }

        public IEnumerable<IGuiCommand> GetGuiCommands(UIArea targetArea)
        {
            // Returns the stored list itself, so later registrations for the area also show up in
            // a list a caller is still holding.
            if (commandsByArea.ContainsKey(targetArea))
                return commandsByArea[targetArea];

            // An unknown area yields an empty array rather than null, so callers can enumerate the
            // result without checking.
            return new IGuiCommand[0];
        }

        public event EventHandler GuiCommandsChanged
        {
            add { commandsChanged += value; }
            remove { commandsChanged -= value; }
        }

        public void AddRibbonTab(IRibbonTab tab)
        {
            // Only RibbonTabWrapper instances carry a ribbon item that can be added; any other
            // IRibbonTab is silently ignored.
            if (tab is RibbonTabWrapper)
                this.ribbon.Items.Add((tab as RibbonTabWrapper).Item);
        }

        /// <summary>
        /// Backed by isThemeEditorVisible, which EnterThemeEditor sets to true and LeaveThemeEditor sets
        /// to false.
        /// </summary>
        internal bool IsThemeEditorVisible { get { return isThemeEditorVisible; } }

        internal Map CurrentMap
        {
            // Stays null until the theme editor has been opened once, because themeEditorMapView is only
            // created in EnterThemeEditor.
            get { return themeEditorMapView == null ? null : themeEditorMapView.Map; }
        }

        #endregion

        /// <summary>
        /// Binds the topic and shape commands to a map view of the document, as the theme editor's
        /// view is bound; in viewer mode the topic bindings leave out the editing commands.
        /// </summary>
        private void BindMapViewCommands(MapView view)
        {
            NMShapeCommandBindings.AddCommandBindings(view, new MapSelectionService(view, true), false);
            TopicNodeCommandBindings.AddCommandBindings(view, new MapSelectionService(view, false), Common.Context.Instance.IsViewer);
        }

        #region Theme editor methods.

        /// <summary>Shows the theme editor and hides the editor for the document.</summary>
        private void EnterThemeEditor(Theme theme)
        {
            // Kept so the ribbon can show the name of the theme being edited.
            currentTheme = theme;

            // The showcase map lives in its own throwaway document with a fresh UndoManager, so
            // edits in the editor never reach the user's document or its undo history.
            var doc = new Document();

            var map = ThemeHelper.CreateShowcaseMap(theme, true, true);
            doc.AddMap(map);
            map.Theme = theme;
            doc.UndoManager = new UndoManager();
            themeEditorRibbonTab.ThemeName = currentTheme.Name;

            // themeEditorPresenter was previously shown/hidden while setting Visible to true/false
            // -> Be sure to call themeEditorPresenter.Show() after themeEditor.IsSelected = true;
            themeEditorTab.Visibility = Visibility.Visible;
            themeEditorTab.IsSelected = true;

            // The MapView is built and wired only once and then reused. Re-creating it on each
            // entry would attach the selection handler and command bindings again.
            if (themeEditorMapView == null)
            {
                themeEditorMapView = new MapView();
                themeEditorMapView.SelectedNodesChanged += this.MapView_SelectedNodesChanged;
                NMShapeCommandBindings.AddCommandBindings(themeEditorMapView, new MapSelectionService(themeEditorMapView, true), true);
                TopicNodeCommandBindings.AddCommandBindings(themeEditorMapView, new MapSelectionService(themeEditorMapView, false), false, true);
            }

            // Each entry replaces the shown map with a new showcase map for the chosen theme.
            themeEditorMapView.Map = map;
            themeEditorHost.Content = themeEditorMapView;
            // The callback clears the showcase map's undo history. After that, ConfirmLeaveThemeEditor
            // only sees edits the user makes in the editor.
            this.themeEditorPresenter.Show(0.0, 1.0, () => themeEditorMapView.Map.UndoManager.Clear());
            themeEditorPanelPresenter.Show(0.5, 1.0);

            // The flag is set before the notifications so listeners reading IsThemeEditorVisible
            // already see the new state.
            isThemeEditorVisible = true;
            this.statusChanged.RaiseEvent(this, EventArgs.Empty);
            this.themeEditorUpdatedHandler.RaiseEvent(this, EventArgs.Empty);
            this.selectedMapsChangedHandler.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when the map has nothing to undo or the user answers No. Returns false on
        /// Cancel, and also on Yes after SaveTheme has shown its dialog.
        /// </summary>
        internal bool ConfirmLeaveThemeEditor()
        {
            // CanUndo is the only signal of change, so edits that were undone back to the start
            // count as unmodified.
            if (themeEditorMapView.Map.UndoManager.CanUndo)
            {
                var result = MessageBox.Show(
                    this,
                    Strings.SaveConfirmationSynthesizer_ConfirmSaveChangeThemeMessage,
                    Strings.SaveConfirmationSynthesizer_ConfirmSaveChangeThemeCaption,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Cancel)
                    return false;

                if (result == MessageBoxResult.Yes)
                {
                    SaveTheme();
                    return false;
                }
            }

            return true;
        }

        /// <summary>Hides the theme editor and shows the current document.</summary>
        internal void LeaveThemeEditor()
        {
            // If you need to work around hiding this, you probably want to fix the code to not set "IsSelected",
            // instead of doing a Show()/Hide() hack here.
            if (themeEditorTab.IsSelected)
                this.ribbonTabHome.IsSelected = true;

            this.themeEditorTab.Visibility = Visibility.Collapsed;
            this._documentView.Visibility = Visibility.Visible;
            this.themeEditorPresenter.Hide(1.0, () => this.themeEditorTab.Visibility = Visibility.Collapsed);
            themeEditorPanelPresenter.Hide(1.0);
            // Cleared before the notifications so listeners see the editor as hidden.
            isThemeEditorVisible = false;
            this.statusChanged.RaiseEvent(this, EventArgs.Empty);
            this.themeEditorUpdatedHandler.RaiseEvent(this, EventArgs.Empty);
            this.selectedMapsChangedHandler.RaiseEvent(this, EventArgs.Empty);
        }

        private void SaveTheme()
        {
            // Builds a new Theme from the edited showcase map and names it after the text in the
            // editor's ribbon tab.
            var theme = ThemeHelper.CreateSimpleTheme(themeEditorMapView.Map);
            theme.Name = themeEditorRibbonTab.ThemeName;

            // Plain Save is turned off when the map's current theme is built in, leaving only Save
            // As New for those themes.
            var window =
                new SaveThemeWindow
                    {
                        Theme = theme,
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        IsSaveEnabled = !themeEditorMapView.Map.Theme.IsBuiltIn,
                    };

            // Save registers the theme with DataProvider and then writes it, in that order.
            window.Save +=
                (sender, e) =>
                {
                    DataProvider.AddTheme(theme);
                    DataProvider.SaveTheme(theme);
                };

            // Save As New shows a wait cursor on the main window while the theme is added and
            // stored as a new one.
            window.SaveAsNew +=
                (sender, e) =>
                {
                    using (var cursor = CursorHelper.UseTemporaryCursor(Application.Current.MainWindow, Cursors.Wait))
                    {
                        DataProvider.AddAndSaveNewTheme(theme);
                    }
                };

            window.ShowDialog();
        }

        /// <summary>
        /// Adds the window's theme command bindings and subscribes to the editor ribbon tab's
        /// events; running it twice would duplicate both.
        /// </summary>
        private void BindThemeCommands()
        {
            // A new theme starts from ThemeHelper.This and can only be created once initialized
            // is true.
            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.CreateTheme,
                (sender, e) => EnterThemeEditor(ThemeHelper.This),
                (sender, e) => e.CanExecute = initialized));

            // Edits the copy DataProvider holds for the parameter's Id, not the parameter object
            // itself.
            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.EditTheme,
                (sender, e) => EnterThemeEditor(DataProvider.Get(((Theme)e.Parameter).Id))));

            // Deleting shows a wait cursor and is disabled for built-in themes.
            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.DeleteTheme,
                (sender, e) =>
                {
                    using (var cursor = CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
                    {
                        DataProvider.DeleteCustomTheme((Theme)e.Parameter);
                    }
                },
                (sender, e) => e.CanExecute = !((Theme)e.Parameter).IsBuiltIn));

            // Only the theme's Id is stored as the default.
            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.SetDefaultTheme,
                (sender, e) =>
                    {
                        DefaultThemeId = ((Theme)e.Parameter).Id;
                    }));

            // Flips the flag on the parameter, saves it, and then copies the flag onto the
            // instance DataProvider returns for the same Id, so both objects agree.
            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.ToggleIsFavoriteTheme,
                (sender, e) =>
                {
                    var theme = (Theme)e.Parameter;
                    theme.IsFavorite = !theme.IsFavorite;
                    DataProvider.SaveTheme(theme);
                    DataProvider.Get(theme.Id).IsFavorite = theme.IsFavorite;
                },
                (sender, e) =>
                {
                    e.CanExecute = !((Theme)e.Parameter).IsBuiltIn;
                }));

            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.ExportTheme,
                (sender, e) =>
                {
                    // The WinForms dialog opens in the user's documents folder, proposes the theme
                    // name as the file name, and is owned by this window through its Win32 handle;
                    // the theme is written only when the user confirms.
                    using (
                        var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                            {
                                RestoreDirectory = true,
                                DefaultExt = ".nmtheme",
                                FileName = ((Theme)e.Parameter).Name,
                                Filter = ThemeFileFilter,
                                InitialDirectory =
                                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            })
                        if (saveFileDialog.ShowDialog(this.ToWin32Window()) == System.Windows.Forms.DialogResult.OK)
                        {
                            ((Theme)e.Parameter).Save(saveFileDialog.FileName);
                        }
                },
                (sender, e) =>
                {
                    // Built-in themes cannot be exported.
                    e.CanExecute = !((Theme)e.Parameter).IsBuiltIn;
                }));

            this.CommandBindings.Add(new CommandBinding(
                GuiCommands.ImportTheme,
                (sender, e) => ShowImportThemesDialog()));

            // The editor tab's close and save buttons, and its line-width and font-size buttons,
            // act on the shown showcase map.
            this.themeEditorRibbonTab.Close += (sender, e) => LeaveThemeEditor();
            this.themeEditorRibbonTab.Save += (sender, e) => SaveTheme();
            this.themeEditorRibbonTab.IncreaseThemeLineWidth += (sender, e) => ChangeLineWidth(1);
            this.themeEditorRibbonTab.DecreaseThemeLineWidth += (sender, e) => ChangeLineWidth(-1);
            this.themeEditorRibbonTab.IncreaseThemeFontSize += (sender, e) => ChangeFontSize(2);
            this.themeEditorRibbonTab.DecreaseThemeFontSize += (sender, e) => ChangeFontSize(-2);
        }

        private void ShowImportThemesDialog()
        {
            using (
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    DefaultExt = ".nmtheme",
                    InitialDirectory =
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    RestoreDirectory = true,
                    Multiselect = true,
                    Filter = ThemeFileFilter,
                })
                if (openFileDialog.ShowDialog(this.ToWin32Window()) == System.Windows.Forms.DialogResult.OK)
                {
                    // Several files may be chosen; a cancelled dialog imports nothing.
                    ImportThemes(openFileDialog.FileNames);
                }
        }

        /// <summary>
        /// Static, so themes can be imported without a window instance; the report is owned by the
        /// main window when there is one. Example: given a.nmtheme (new theme), b.nmtheme (already
        /// stored locally) and c.txt (fails to load), the report lists a under success, b under
        /// already existing, and c under not a theme.
        /// </summary>
        internal static void ImportThemes(string[] filenames)
        {
            // Each file ends up in exactly one group: invalid (failed to load), skipped (already
            // local), error (failed to store), or imported (what is left).
            List<string> invalidFiles = new List<string>();
            Dictionary<string, Theme> themes = new Dictionary<string, Theme>();
            List<string> errorsThemes = new List<string>();
            List<string> skippedThemes = new List<string>();

            using (CursorHelper.UseTemporaryCursor(Application.Current.MainWindow, Cursors.Wait))
            {
                foreach (string filename in filenames)
                {
                    try
                    {
                        // Keyed by file name, so a name given twice is loaded and imported only
                        // once.
                        themes[filename] = Theme.Load(filename);
                    }
                    catch (Exception)
                    {
                        // Any exception from Theme.Load marks the file as not being a theme,
                        // whatever the cause.
                        invalidFiles.Add(filename);
                    }
                }

                foreach (var theme in themes)
                {
                    // Themes DataProvider already holds locally are skipped rather than stored a
                    // second time.
                    if (DataProvider.IsLocal(theme.Value))
                        skippedThemes.Add(theme.Key);
                    else
                    {
                        try
                        {
                            // A failure while storing one theme is recorded and the loop carries
                            // on with the others.
                            DataProvider.AddAndSaveNewTheme(theme.Value);
                        }
                        catch (Exception)
                        {
                            errorsThemes.Add(theme.Key);
                        }
                    }
                }
            }

            // Imported themes are those that loaded and were neither skipped nor failed to store.
            var imported = themes.Where(t => !errorsThemes.Contains(t.Key) && !skippedThemes.Contains(t.Key)).ToArray();
            StringBuilder sb = new StringBuilder();
            // Sections are written in the order success, already existing, store errors, invalid
            // files. A blank line separates a section from earlier text only when there is some.
            if (imported.Length > 0)
            {
                sb.AppendLine(Strings.DocumentWindow_ImportTheme_ImportSuccess);
                sb.AppendLine();
                foreach (var fileTheme in imported)
                {
                    sb.AppendLine(Strings.DocumentWindow_ImportTheme_ImportSuccessMessage.FormatWith(fileTheme.Value.Name, Path.GetFileName(fileTheme.Key)));
                }
            }

            if (skippedThemes.Count > 0)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.AppendLine(Strings.DocumentWindow_ImportTheme_ImportExistErrors);
                sb.AppendLine();
                foreach (var fileName in skippedThemes)
                {
                    sb.AppendLine(fileName);
                }
            }

            if (errorsThemes.Count > 0)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.AppendLine(Strings.DocumentWindow_ImportTheme_ImportErrors);
                sb.AppendLine();
                foreach (var fileName in errorsThemes)
                {
                    sb.AppendLine(fileName);
                }
            }

            if (invalidFiles.Count > 0)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.AppendLine(Strings.DocumentWindow_ImportTheme_NotTheme);
                sb.AppendLine();
                foreach (var fileName in invalidFiles)
                {
                    sb.AppendLine(fileName);
                }
            }

            // With no files given the message is empty but is still shown.
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
                MessageBox.Show(mainWindow, sb.ToString());
            else
                MessageBox.Show(sb.ToString());
        }

        /// <summary>
        /// The same filter is used by the import and export dialogs, built from resource strings
        /// for the theme file name and extension.
        /// </summary>
        private static string ThemeFileFilter
        {
            get { return Strings.ResourceFilesDialogFilter.FormatWith(Strings.ThemeFileRawName, Strings.ThemeFileExtension); }
        }

        #endregion
    }
}
