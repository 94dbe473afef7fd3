/*
 * Handles the document window's file and panel work: registering converters, building the Open and
 * Save dialog filters, opening, importing, upgrading, exporting, saving, uploading and showing
 * side panels. Import and export converters are kept unique by extension, and the same lists drive
 * both the dialog filters and the choice of converter in OpenFile and ExportWithConverter.
 * Upgrade, import and most exports go through RunConverterWithProgress, which hands a ConverterJob
 * to a background thread and returns at once. PDF and PNG exports run on the UI thread under a
 * wait cursor. Side panel buttons carry their panel in Tag; checking or unchecking a button shows
 * or closes that panel with a width animation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Artefact.Animation;
using MineTro.Connect;
using MineTro.Data;
using MineTro.DocumentMetadata;
using MineTro.Extensibility;
using MineTro.Gui;
using MineTro.MainApplication.ImportExport;
using MineTro.MainApplication.MapGallery;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using MineTro.Wpf;
using MineTro.Wpf.Controls;
using Environment = System.Environment;
using File = System.IO.File;

namespace MineTro.MainApplication
{
    public partial class DocumentWindow
    {
        /// <summary>
        /// Shows a save dialog whose default name is the theme name, starting in the user's
        /// Personal folder. Any result other than OK returns without writing; otherwise theme.Save
        /// writes to the chosen path. The using block disposes the WinForms dialog on both paths.
        /// </summary>
        private void SaveThemeFile(Theme theme)
        {
            using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
            {
                // Characters that are invalid in file names are stripped so the theme name can be
                // used as the default file name.
                dialog.FileName = MineTro.Utils.IO.Path.RemoveInvalidFilenameCharacters(theme.Name);
                dialog.AddExtension = true;
                dialog.Filter = ThemeFileFilter;
                dialog.DefaultExt = StringTable.LookupString(40815);
                dialog.OverwritePrompt = true;
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog(this.ToWin32Window()) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                theme.Save(dialog.FileName);
            }
        }

        /// <summary>
        /// Adds change, which may be negative, to the font size of each topic node. All edits share
        /// one undo group, so a single undo reverts the whole step. Example: with change -2, a size
        /// of 10 becomes 8.
        /// </summary>
        private void ChangeFontSize(int change)
        {
            Map map = themeEditorMapView.Map;
            using (UndoManager.BeginGroup(map))
            {
                // Nodes whose font size is 0 are left out by this filter and keep that value.
                foreach (TopicNode node in map.AllTopicNodes.Where(node => node.View.TopicNodeStyle.TextStyle.FontSize != 0d))
                {
                    double fontSize = node.View.TopicNodeStyle.TextStyle.FontSize == 0d
                        ? 12d
                        : node.View.TopicNodeStyle.TextStyle.FontSize;

                    // Example: a size of 4 with change -2 would give 2, which is below 3, so that
                    // node is skipped and the loop goes on.
                    if (change + fontSize < 3d)
                    {
                        continue;
                    }
                    node.View.TopicNodeStyle.TextStyle.FontSize = fontSize + change;
                }
            }
        }

        /// <summary>
        /// Adds change to the stroke width of topic nodes that have a non-zero width, and to link
        /// lines, all inside one undo group. Union also drops an item that appears in both
        /// sequences, so none is changed twice.
        /// </summary>
        private void ChangeLineWidth(double change)
        {
            Map map = themeEditorMapView.Map;
            using (UndoManager.BeginGroup(map))
            {
                foreach (TopicNode node in map.AllTopicNodes.Where(node => node.View.TopicNodeStyle.LineStyle.StrokeWidth != 0d).Union(map.LinkLines))
                {
                    double strokeWidth = node.View.TopicNodeStyle.LineStyle.StrokeWidth;
                    // Only the offending line is skipped and the loop goes on. Example: with
                    // change -1, a width of 1.5 would give 0.5 and stays as it is, while a width
                    // of 3 becomes 2.
                    if (strokeWidth + change < 1d)
                    {
                        continue;
                    }
                    node.View.TopicNodeStyle.LineStyle.StrokeWidth += change;
                }
            }
        }

        [DoNotObfuscate]
        private void ThemeEditorPanel_CloseClicked(object sender, EventArgs e)
        {
            // When CanCloseThemeEditor() returns false the panel stays open.
            if (!CanCloseThemeEditor())
            {
                return;
            }

            themeEditorPanelPresenter.Hide(1d, (Action)null);
            // Schedules OnThemeEditorCloseTimeout to run 250 ms later through an Artefact Animation timeout, after the
            // hide has been started.
            new Artefact.Animation.Timeout(250d, true).OnComplete(new TimeoutHandler(OnThemeEditorCloseTimeout));
        }

        /// <summary>
        /// A converter is rejected if any of its extensions is already claimed by a registered
        /// import converter. The error names both converters, and the method returns without
        /// adding, so the first converter registered for an extension keeps it. A converter with no
        /// extensions is always added.
        /// </summary>
        public void RegisterImportConverter(IFileConverter converter)
        {
            foreach (IFileConverter registered in importConverters)
            {
                foreach (string extension in converter.FileExtensions)
                {
                    if (registered.FileExtensions.Contains(extension))
                    {
                        Logger.Shared.Log(LogSeverity.Error, "ImportExport Converter: {0} attempted to register {1}, but {2} already has".FormatWith(converter.FriendlyFileFormatName, extension, registered.FriendlyFileFormatName));
                        return;
                    }
                }
            }
            importConverters.Add(converter);
        }

        /// <summary>
        /// Applies the same first-wins rule to export converters. The export list is separate from
        /// the import list, so one extension may appear in both.
        /// </summary>
        public void RegisterExportConverter(IFileConverter converter)
        {
            foreach (IFileConverter registered in exportConverters)
            {
                foreach (string extension in converter.FileExtensions)
                {
                    if (registered.FileExtensions.Contains(extension))
                    {
                        Logger.Shared.Log(LogSeverity.Error, "Export Converter: {0} attempted to register {1}, but {2} already has".FormatWith(converter.FriendlyFileFormatName, extension, registered.FriendlyFileFormatName));
                        return;
                    }
                }
            }
            exportConverters.Add(converter);
        }

        /// <summary>
        /// When there is no file path yet, the work is passed to SaveDocument. Otherwise the window
        /// saves to the existing path under a wait cursor. IO and access errors are shown through
        /// ShowSaveError and give false; other exceptions propagate to the caller.
        /// </summary>
        private bool SaveDocumentInteractive()
        {
            if (string.IsNullOrEmpty(DocumentManager.DocumentFilePath))
            {
                return SaveDocument();
            }

            using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
            {
                try
                {
                    UpdateMapThumbnails();
                    if (!SaveUserDocument(DocumentManager.DocumentFilePath))
                        return false;
                }
                catch (IOException ex)
                {
                    ShowSaveError(ex, DocumentManager.DocumentFilePath);
                    return false;
                }
                catch (UnauthorizedAccessException ex)
                {
                    ShowSaveError(ex, DocumentManager.DocumentFilePath);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The user's save of the document to the file: the plug-ins hear of it before, and can
        /// cancel it, and after; the document's autosave is then deleted.
        /// </summary>
        private bool SaveUserDocument(string path)
        {
            var saving = new DocumentSavingEventArgs(Document, false);
            RaiseDocumentSaving(saving);
            if (saving.Cancel)
                return false;
            string autoSave = AutoSaveFilePath;
            DocumentManager.SaveDocument(path, false);
            DeleteAutoSave(autoSave);
            OnDocumentSaved(new DocumentSavedEventArgs(Document, false));
            return true;
        }

        /// <summary>
        /// Returns true only if Document reads back as null after the assignment.
        /// </summary>
        private bool CloseDocument()
        {
            DocumentManager.Document = null;
            return DocumentManager.Document == null;
        }

        /// <summary>
        /// Builds one dialog entry from the format name, a string-table separator and the
        /// extensions joined by another separator. Each extension gets a "*" prefix, so ".abc"
        /// becomes "*.abc".
        /// </summary>
        private string BuildFileDialogFilter(IFileConverter converter)
        {
            return converter.FriendlyFileFormatName
                + StringTable.LookupString(37164)
                + string.Join(StringTable.LookupString(37162), converter.FileExtensions.Select(s => "*" + s).ToArray());
        }

        private string AllSupportedFilesLabel
        {
            get
            {
                // The label is a localized string followed by a fixed string-table suffix. Both
                // the Open and Save filters list it among their leading entries.
                return LocalizeStringExtension.Localize(StringTable.LookupString(37160)) + StringTable.LookupString(37188);
            }
        }

        public static string MineTro5UserTemplateDirectory
        {
            get
            {
                // The path is rebuilt on every read from the Personal folder and a name made of a
                // string-table prefix and a localized part.
                return System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    StringTable.LookupString(37207) + LocalizeStringExtension.Localize(StringTable.LookupString(37213), StringTable.LookupString(37230)));
            }
        }

        public static string MineTroe5UserTemplateCacheMetadataFileName
        {
            get
            {
                return StringTable.LookupString(37275);
            }
        }

        /// <summary>
        /// Collects extension patterns with an ExtensionListAppender. The list starts with two
        /// fixed string-table entries, and each converter that passes the IsImporterAvailable filter then appends
        /// its own. The same string-table separator is used inside each entry and between entries.
        /// </summary>
        private string OpenFileFilter
        {
            get
            {
                ExtensionListAppender appender = new ExtensionListAppender();
                appender.Owner = this;
                IFileConverter[] converters = importConverters.Where(IsImporterAvailable).ToArray();
                appender.Extensions = new List<string>();
                appender.Extensions.Add(StringTable.LookupString(37292));
                appender.Extensions.Add(StringTable.LookupString(37302));
                converters.ForEach(new Action<IFileConverter>(appender.AppendExtensions));

                // The first entry covers every collected extension at once, both the fixed ones
                // and those of the converters.
                string allFilesFilter = LocalizeStringExtension.Localize(StringTable.LookupString(37304))
                    + StringTable.LookupString(37164)
                    + string.Join(StringTable.LookupString(37162), appender.Extensions.ToArray());
                IEnumerable<string> filters = converters.Select(converter => BuildFileDialogFilter(converter));

                // The order is fixed here: the combined entry, a fixed string-table entry, then
                // AllSupportedFilesLabel. Because a WinForms dialog starts on the first filter,
                // the combined entry is selected by default. The per-converter entries and a
                // localized trailing entry follow.
                string[] leadingFilters = new string[3];
                leadingFilters[0] = allFilesFilter;
                leadingFilters[1] = StringTable.LookupString(37330);
                leadingFilters[2] = AllSupportedFilesLabel;

                filters = leadingFilters
                    .Concat(filters)
                    .Concat(new string[] { LocalizeStringExtension.Localize(StringTable.LookupString(40596)) + StringTable.LookupString(37347) });
                return string.Join(StringTable.LookupString(37164), filters.ToArray());
            }
        }

        /// <summary>
        /// Builds the save filter the same way as OpenFileFilter, from the export converters that
        /// pass IsExporterAvailable. In viewer mode the two fixed extensions and the two leading entries are left
        /// out, so the combined entry covers only the converters' extensions. Unlike the open
        /// filter, no trailing entry is added.
        /// </summary>
        private string SaveFileFilter
        {
            get
            {
                ExtensionListBuilder builder = new ExtensionListBuilder();
                builder.Owner = this;
                IFileConverter[] converters = exportConverters.Where(IsExporterAvailable).ToArray();
                builder.Extensions = new List<string>();
                if (!Common.Context.Instance.IsViewer)
                {
                    builder.Extensions.Add(StringTable.LookupString(37292));
                    builder.Extensions.Add(StringTable.LookupString(37302));
                }
                converters.ForEach(new Action<IFileConverter>(builder.AppendExtensions));

                string allFilesFilter = LocalizeStringExtension.Localize(StringTable.LookupString(37304))
                    + StringTable.LookupString(37164)
                    + string.Join(StringTable.LookupString(37162), builder.Extensions.ToArray());
                List<string> filters = converters.Select(converter => BuildFileDialogFilter(converter)).ToList();

                if (!Common.Context.Instance.IsViewer)
                {
                    // Inserting at index 0 in reverse order gives this final order: the combined
                    // entry, the fixed string-table entry, AllSupportedFilesLabel, then the
                    // converter entries.
                    filters.Insert(0, AllSupportedFilesLabel);
                    filters.Insert(0, StringTable.LookupString(37330));
                }
                filters.Insert(0, allFilesFilter);
                return string.Join(StringTable.LookupString(37164), filters);
            }
        }

        private void OpenDocumentInfo(documentinfo template)
        {
            // The gallery's two special entries are handled before any path is resolved: the blank
            // entry calls NewBlankDocument, and new-from-existing lets the user pick a single file.
            if (template.url == MapLoaderForTemplatesOfNewFile.SPECIAL_DOCUMENT_URL_NEW_BLANK)
            {
                NewBlankDocument();
                return;
            }

            if (template.url == MapLoaderForTemplatesOfNewFile.SPECIAL_DOCUMENT_URL_NEW_FROM_EXISTING)
            {
                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    openFileDialog.Filter = OpenFileFilter;
                    openFileDialog.Multiselect = false;

                    if (openFileDialog.ShowDialog(this.ToWin32Window()) == System.Windows.Forms.DialogResult.OK)
                    {
                        OpenFile(openFileDialog.FileName, true);
                    }
                }
                return;
            }

            // Any other template URL is turned into a local path and opened with forceImport set.
            OpenFile(MapLoaderForTemplatesOfNewFile.ResolveLocalPath(template.url), true);
        }

        /// <summary>
        /// Decides by extension what to do with the file. Two string-table extensions count as
        /// documents, compared without regard to case. The second one always forces import. A
        /// document that needs an upgrade is converted first and then opened only when import is
        /// not forced; otherwise it opens directly. Any other file goes to the first import
        /// converter whose extensions match; with no match, a localized message is shown.
        /// IOException is reported in a message box, and other exceptions propagate.
        /// </summary>
        internal void OpenFile(string fileName, bool forceImport = false)
        {
            try
            {
                ExtensionMatcher matcher = new ExtensionMatcher();
                // GetExtension keeps the leading dot, so "notes.abc" gives ".abc".
                matcher.Target = System.IO.Path.GetExtension(fileName);

                bool isDocument = string.Equals(matcher.Target, StringTable.LookupString(36864), StringComparison.InvariantCultureIgnoreCase);
                if (!isDocument && string.Equals(matcher.Target, StringTable.LookupString(36877), StringComparison.InvariantCultureIgnoreCase))
                {
                    isDocument = true;
                    forceImport = true;
                }

                if (isDocument)
                {
                    if (!CloseShownDocument())
                        return;
                    if (NeedsUpgrade(fileName))
                    {
                        // Open import window to convert it.
                        OpenWithUpgrade(fileName, !forceImport);
                        return;
                    }
                    OpenDocumentFile(fileName, false, forceImport);
                    return;
                }

                foreach (IFileConverter converter in importConverters)
                {
                    // Because registration keeps extensions unique, at most one import converter
                    // can claim a given extension.
                    if (converter.FileExtensions.Any(matcher.MatchesTarget))
                    {
                        if (CloseShownDocument())
                            ImportWithConverter(converter, fileName);
                        return;
                    }
                }

                MessageBox.Show(LocalizeStringExtension.Localize(StringTable.LookupString(36894)));
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads only the file's metadata, with read sharing. Missing metadata or a version below 6
        /// means an upgrade is needed, and exactly 6 means it is not. A version above 6 shows a
        /// warning and returns false. OpenFile then opens that file directly. Example: version 5
        /// gives true; version 7 shows the message and gives false.
        /// </summary>
        internal bool NeedsUpgrade(string path)
        {
            using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Metadata metadata = MineTro.Data.Document.LoadMetadata(fileStream);
                if (metadata == null || metadata.FileVersion < 6)
                {
                    return true;
                }
                if (metadata.FileVersion > 6)
                {
                    MessageBox.Show(LocalizeStringExtension.Localize(StringTable.LookupString(36917)));
                    return false;
                }
            }
            return false;
        }

        internal void OpenWithUpgrade(string fileName, bool openAfterConversion = true)
        {
            // The upgrade runs as an import, writing to a temporary file, and openAfterConversion
            // is passed through to the job.
            RunConverterWithProgress(new UpgradeConverter(), fileName, true, openAfterConversion);
        }

        private void ImportWithConverter(IFileConverter converter, string filename)
        {
            // The import converts to a temporary file with openAfterConversion false. The job
            // handles whatever comes after the conversion.
            RunConverterWithProgress(converter, filename, true, false);
        }

        /// <summary>
        /// PDF and PNG exports skip the progress window, the background thread and the temporary
        /// save that RunConverterWithProgress performs. They run synchronously under a wait cursor.
        /// All other converters go through the threaded path as exports.
        /// </summary>
        private void ExportWithConverter(IFileConverter converter, string filename)
        {
            PdfFileConverter model = converter as PdfFileConverter;
            if (model != null)
            {
                using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
                {
                    // The PDF is rendered from the MapVisual of the currently selected view.
                    model.ExportPdf(_documentView.SelectedView.MapVisual, filename);
                }
                return;
            }

            if (converter is PNGExport)
            {
                using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
                {
                    ExportMapAsPng(filename);
                }
                return;
            }

            RunConverterWithProgress(converter, filename, false, false);
        }

        private void ShowSaveError(Exception ex, string path)
        {
            // The message joins localized text, the path, localized details, the exception message
            // and a localized closing line, with blank lines between the parts.
            string message = string.Concat(new string[]
            {
                LocalizeStringExtension.Localize("il_Document_OpenError_AltMessage"),
                "{0}\n\n".FormatWith(path),
                LocalizeStringExtension.Localize("il_Document_OpenError_AltMessageDetails"),
                "{0}\n\n".FormatWith(ex.Message),
                LocalizeStringExtension.Localize("il_Document_OpenError_AltContact")
            });
            MessageBox.Show(this, message, LocalizeStringExtension.Localize("on_Common_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Fills a ConverterJob that holds everything the worker thread needs, shows a progress
        /// window and starts the thread. The method returns at once, and the job handles the
        /// outcome. importFile true converts into a temporary file; false exports from a saved
        /// copy.
        /// </summary>
        private void RunConverterWithProgress(IFileConverter converter, string path, bool importFile, bool openAfterConversion = false)
        {
            ConverterJob job = new ConverterJob();
            job.Converter = converter;
            job.FilePath = path;
            job.ConvertToTemp = importFile;
            job.OpenAfterConversion = openAfterConversion;
            job.Owner = this;
            job.TemporaryFile = new TemporaryFile();

            // Exporting would otherwise use an old copy of the map, so the map is saved first.
            if (!job.ConvertToTemp)
            {
                // The document is written to the job's fresh temporary file before export, so the
                // converter reads the current map.
                DocumentManager.SaveDocument(job.TemporaryFile.Path, true);
            }

            job.HasFailed = false;
            job.ProgressWindow = new ProgressBarWindow();
            try
            {
                // Setting Window.Owner throws InvalidOperationException when the owner cannot own
                // a window, for example when it has not been shown yet. The exception is swallowed
                // so the progress window still opens, just without an owner.
                job.ProgressWindow.Owner = this;
            }
            catch (InvalidOperationException)
            {
            }
            job.ProgressWindow.Title = string.Format(StringTable.LookupString(37686), System.IO.Path.GetFileName(job.FilePath));
            job.ProgressWindow.CancelButton.Visibility = Visibility.Visible;
            // Cancel is wired to the job, which the worker thread also uses, so the job is where
            // the cancel request meets the running conversion.
            job.ProgressWindow.CancelButton.Click += new RoutedEventHandler(job.OnCancelClicked);
            job.ProgressWindow.Show();

            Thread thread = new Thread(new ThreadStart(job.RunConversion));
            // A background thread does not keep the process alive once the foreground threads end.
            thread.IsBackground = true;
            thread.Name = StringTable.LookupString(37694);
            thread.Start();
        }

        /// <summary>
        /// Uploads only when pro features are on and the user confirms the save warning. The
        /// document must save successfully first, because the upload reads the file from
        /// DocumentFilePath.
        /// </summary>
        private void UploadToConnect()
        {
            if (!Common.Context.Instance.ProFeaturesEnabled)
            {
                return;
            }

            if (!TorneRoSaveWarning.QuerySave())
            {
                return;
            }

            using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
            {
                if (!SaveDocumentInteractive())
                {
                    return;
                }
            }

            string connectId = DocumentManager.Document.ConnectId;
            string uploadedId = TorneRo.UploadDocument(this, DocumentManager.DocumentFilePath, connectId);

            // string.Equals also handles null. Example: a document that has never been uploaded
            // has a null id, so a new id differs and is stored and saved into the file.
            if (string.Equals(connectId, uploadedId))
            {
                return;
            }

            DocumentManager.Document.ConnectId = uploadedId;
            using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
            {
                SaveDocumentInteractive();
            }
        }

        private void BindCommands()
        {
            // The ActivateSidePanel command runs OnActivateSidePanelExecuted and asks OnActivateSidePanelCanExecute whether it can execute.
            CommandBindings.Add(new CommandBinding(GuiCommands.ActivateSidePanel, new ExecutedRoutedEventHandler(OnActivateSidePanelExecuted), new CanExecuteRoutedEventHandler(OnActivateSidePanelCanExecute)));
        }

        /// <summary>
        /// Finds the button whose Tag is this exact panel instance and checks it. Checking raises
        /// the Checked handler wired in AddSidePanelButton, which shows the panel. If no button
        /// matches, nothing happens.
        /// </summary>
        internal void SelectSidePanelButton(ISidePanel panel)
        {
            foreach (NMButtonDropDown button in sidePanelsButtons.Items)
            {
                if (button.Tag == panel)
                {
                    button.IsChecked = true;
                    return;
                }
            }
        }

        private void AddSidePanelButton(SidePanel side)
        {
            // The panel's header is scaled into a Viewbox 16 units tall so every button has the
            // same height.
            UIElement header = side.CreateHeader();
            Viewbox viewBox = new Viewbox();
            viewBox.Child = header;
            viewBox.Height = 16d;

            NMButtonDropDown button = new NMButtonDropDown();
            button.Header = viewBox;
            button.Tag = side;
            button.IsCheckable = true;
            button.Checked += new RoutedEventHandler(OnSidePanelButtonChecked);
            button.Unchecked += new RoutedEventHandler(OnSidePanelButtonUnchecked);

            // The header's tooltip is moved onto the button and then cleared from the header, so
            // only one tooltip is shown.
            ToolTipService.SetToolTip(button, ToolTipService.GetToolTip(header));
            ToolTipService.SetToolTip(header, null);

            sidePanelsButtons.Items.Add(button);
        }

        private void OnSidePanelButtonChecked(object sender, RoutedEventArgs e)
        {
            NMButtonDropDown button = sender as NMButtonDropDown;
            if (button == null)
            {
                return;
            }
            ShowSidePanel(button.Tag as SidePanel);
        }

        private void OnSidePanelButtonUnchecked(object sender, RoutedEventArgs e)
        {
            NMButtonDropDown button = sender as NMButtonDropDown;
            if (button == null)
            {
                return;
            }
            // The panel closes only if this button's panel is the one on show. Unchecking another
            // panel's button leaves the current panel open.
            if ((button.Tag as SidePanel) == CurrentSidePanel)
            {
                CloseSidePanel();
            }
        }

        /// <summary>
        /// Swaps in the content and reopens the panel to its last saved width only when it is
        /// effectively closed. That means the splitter is collapsed, or the panel is at most 3
        /// units wider than the last column's minimum. Example: width 152 with a minimum of 150
        /// gives 2, which triggers the animation; a width of 300 is kept.
        /// </summary>
        private void ShowSidePanel(SidePanel side)
        {
            sidePanel.Content = side;

            if (gridSpliter.Visibility == Visibility.Collapsed
                || sidePanel.ActualWidth - windowGrid.ColumnDefinitions.Last().MinWidth <= 3d)
            {
                AnimateSidePanelWidth(SidePanelLastSavedWidth);
            }
            CurrentSidePanel = side;
        }

        private void SetSidePanelWidth(double width)
        {
            // The width is set on the first visual child, not on sidePanel itself. GetChild throws
            // ArgumentOutOfRangeException if sidePanel has no visual child yet.
            DependencyObject child = VisualTreeHelper.GetChild(sidePanel, 0);
            if (child is FrameworkElement)
            {
                (child as FrameworkElement).Width = width;
            }
        }

        private void AnimateSidePanelWidth(double width)
        {
            // While the panel is refreshing, the width is set at once without animation. The
            // splitter is shown for a non-zero width but is not hidden for zero.
            if (IsSidePanelRefreshing)
            {
                sidePanel.Width = width;
                if (width != 0d)
                {
                    gridSpliter.Visibility = Visibility.Visible;
                }
                return;
            }

            if (width == 0d)
            {
                gridSpliter.Visibility = Visibility.Collapsed;
                // When closing, the child is pinned to its current width so its content does not
                // reflow while sidePanel shrinks around it.
                SetSidePanelWidth(sidePanel.ActualWidth);
            }
            else
            {
                gridSpliter.Visibility = Visibility.Visible;
                SetSidePanelWidth(width);
            }

            // Animates sidePanel.Width to the target with an exponential ease-out and no delay,
            // then calls OnSidePanelWidthAnimationComplete when the animation completes.
            sidePanel.WidthTo(width, 1d, AnimationTransitions.ExpoEaseOut, 0d).OnComplete(new EaseObjectHandler(OnSidePanelWidthAnimationComplete));
        }
    }
}
