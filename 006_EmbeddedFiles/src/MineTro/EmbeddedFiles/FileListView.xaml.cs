/*
 * Shows the attachments of one topic as a list inside an action popup and lets the user open,
 * rename, add, delete and export them. The constructor builds one FileView per attachment, and the
 * handlers added on load keep that list in step with the topic's attachment collection until the
 * view unloads. Renaming works on a cloned attachment held in editingCopy; OnEditEmbeddedFile
 * starts it and the OK or Cancel handler ends it through OnEmbeddedFileDone. Export picks a folder
 * and then copies files on a background thread while a progress window reports each file and can
 * cancel the run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Common;
using MineTro.Data;
using MineTro.Gui.Controls;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Wpf.Controls;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MineTro.EmbeddedFiles
{
    /// <summary>
    /// Interaction logic for FileListView.xaml
    /// </summary>
    public partial class FileListView : INotifyPropertyChanged
    {
        #region fields
        EmbeddedFiles plugin;
        ActionUIElement actionUi;
        ObservableCollection<FileView> fileViews;
        /// <summary>
        /// Auto-fade state of the popup saved when an edit starts, so OnEmbeddedFileDone can put it
        /// back.
        /// </summary>
        bool oldAutoFade;
        /// <summary>
        /// Clone of the attachment being renamed; the alias edit binds to it, and only OK copies
        /// the alias back to the real view.
        /// </summary>
        Attachment editingCopy;
        #endregion
        #region constructor
        public FileListView(EmbeddedFiles plugin, ActionUIElement actionUI)
        {
            this.plugin = plugin;
            this.actionUi = actionUI;
            // Set before InitializeComponent so the XAML bindings resolve against this instance.
            this.DataContext = this;
            InitializeComponent();
            this.fileViews = new ObservableCollection<FileView>();
            foreach (Attachment a in this.actionUi.TopicNode.Topic.Attachments)
            {
                this.fileViews.Add(new FileView(this, a, this.actionUi.TopicNode));
            }
            // Collection events are hooked on load rather than here, so each hook-up is paired
            // with the unhook in OnUnloaded.
            this.Loaded += OnLoaded;
        }
        #endregion
        #region events
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the subscriptions below are made only once.
            this.Loaded -= OnLoaded;
            this.Unloaded += OnUnloaded;
            this.actionUi.TopicNode.Topic.Attachments.ItemAdded += OnAttachmentAdded;
            this.actionUi.TopicNode.Topic.Attachments.ItemRemoved += OnAttachmentRemoved;
            // Raises a change notification under the name EmbeddedFiles so bindings using that
            // name re-read their values.
            OnPropertyChanged("EmbeddedFiles");
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= OnUnloaded;
            this.actionUi.TopicNode.Topic.Attachments.ItemAdded -= OnAttachmentAdded;
            this.actionUi.TopicNode.Topic.Attachments.ItemRemoved -= OnAttachmentRemoved;
        }

        void OnAttachmentAdded(object sender, GenericEventArgs<Attachment> e)
        {
            var eFile = e.Value;
            // Uses the attachment's position in the topic's list, so the views keep the same
            // order; an attachment at position 2 becomes FileViews[2].
            var index = this.actionUi.TopicNode.Topic.Attachments.IndexOf(eFile);
            var fileView = new FileView(this, eFile, this.actionUi.TopicNode);
            this.FileViews.Insert(index, fileView);
            OnPropertyChanged("EmbeddedFiles");
        }

        void OnAttachmentRemoved(object sender, GenericEventArgs<Attachment> e)
        {
            var eFile = e.Value;
            // Iterates over a snapshot because Remove changes FileViews during the loop; only the
            // first matching view is removed before returning.
            foreach (var fileView in this.FileViews.ToArray())
            {
                if (fileView.IsParent(eFile))
                {
                    this.FileViews.Remove(fileView);
                    OnPropertyChanged("EmbeddedFiles");
                    return;
                }
            }
        }

        void OnEditEmbeddedFile(FileView fileView)
        {
            // Only one rename may run at a time; a second request is ignored while any view is
            // editing.
            if (IsEditing) return;
            if(fileView == null) return;
            if (!Context.Instance.ProFeaturesEnabled)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }
            if (Context.Instance.IsViewer)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }

            var emFile = fileView.EmbeddedFile;
            // Edits go to a clone, so Cancel leaves the real attachment's alias untouched.
            this.editingCopy = emFile.Clone();
            OnPropertyChanged("EditingCopy");
            // Auto-fade is turned off during the edit so the popup stays open while the user
            // types; the old value is restored later.
            oldAutoFade = ActionUIElement.Popup.IsAutoFading;
            if (oldAutoFade) ActionUIElement.Popup.IsAutoFading = false;
            // Every other view is disabled and leaves edit mode, so only the chosen view stays
            // active.
            foreach (var fv in this.FileViews)
            {
                if (fv != fileView)
                {
                    fv.IsEditing = false;
                    fv.IsEnabled = false;
                }
            }
            // Dims the main window to show a modal edit is in progress; OnEmbeddedFileDone sets it
            // back to 1.
            Application.Current.MainWindow.Opacity = 0.8;
            ActionUIElement.Popup.Focus();

            fileView.IsEditing = true;
            OnPropertyChanged("EmbeddedFiles");
        }

        /// <summary>
        /// Ends an edit started by OnEditEmbeddedFile: restores auto-fade and opacity and
        /// re-enables every view, including the one that was edited.
        /// </summary>
        void OnEmbeddedFileDone()
        {
            ActionUIElement.Popup.IsAutoFading = oldAutoFade;
            Application.Current.MainWindow.Opacity = 1;
            foreach (var fileView in this.FileViews)
                fileView.IsEnabled = true;
            OnPropertyChanged("EmbeddedFiles");
        }

        /// <summary>
        /// True when at least one view is in edit mode.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return !this.FileViews.Where(e => e.IsEditing).IsEmpty();
            }
        }
        #endregion
        #region properties

        public ActionUIElement ActionUI
        {
            get
            {
                return this.actionUi;
            }
        }

        #endregion

        public ObservableCollection<FileView> FileViews { get { return this.fileViews; } }

        public Attachment EditingCopy { get { return this.editingCopy; } }


        #region event handler
        /// <summary>
        /// Handles the Click event of the ButtonOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void OnButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The button lives inside the item template, so its DataContext is the FileView of
            // that row.
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            if (fileView == null) return;
            if (this.editingCopy == null) return;
            fileView.IsEditing = false;
            // Copies only the alias from the clone; nothing else edited on the copy is carried
            // over.
            fileView.Alias = this.editingCopy.Alias;
            this.editingCopy = null;
            OnEmbeddedFileDone();
        }

        void OnButtonEmbeddededFileEditCancel_Click(object sender, RoutedEventArgs e)
        {
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            if (fileView != null)
            {
                // Closes the edit without copying anything back from editingCopy.
                fileView.IsEditing = false;
            }
            OnEmbeddedFileDone();
        }

        void OnEditNameBtn_Click(object sender, RoutedEventArgs e)
        {
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            OnEditEmbeddedFile(fileView);
        }

        void OnFileViewClicked(object sender, MouseButtonEventArgs e)
        {
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            if (fileView != null)
            {
                // Opens the attachment by its resource ID in the current document, then hides the
                // popup.
                ExternalFileOpener.OpenEmbeddedFile(this.actionUi.ApplicationContext.Document, fileView.EmbeddedFile.ResourceID);
                this.actionUi.HidePopup();
            }
        }

        void OnAddEFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Context.Instance.ProFeaturesEnabled)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }
            if (Context.Instance.IsViewer)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }
            // The popup is made non-topmost and the main window is disabled so the file dialog
            // shows above them and acts modally.
            var dlg = new System.Windows.Forms.OpenFileDialog();
            { 
                this.IsEnabled = false;
                dlg.CheckFileExists = true;
                dlg.Multiselect = true;
                dlg.ValidateNames = true;
                ActionUIElement.Popup.IsTopmost = false;
                Application.Current.MainWindow.IsEnabled = false;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Passes the chosen paths for this topic as a single-element node array, along
                    // with this view's dispatcher.
                    EmbeddedFiles.AddEmFiles(new TopicNode[] {this.actionUi.TopicNode}, dlg.FileNames, this.Dispatcher);
                } 
                // Re-enables and activates the main window before the popup is made topmost again.
                Application.Current.MainWindow.IsEnabled = true;
                Application.Current.MainWindow.Activate();
                this.IsEnabled = true;
            }
            ActionUIElement.Popup.IsTopmost = true;
        }
        void OnExportFileButton_Click(object sender, RoutedEventArgs e)
        {
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            if (fileView == null) return;
            // IsEnabled is false while a folder or file dialog is open, which blocks a second
            // export from starting.
            if (!this.IsEnabled) return;

            var destDir = SelectExportDestinationDir();
            if (string.IsNullOrEmpty(destDir)) return;
            // A null result (dialog cancelled) or a folder that no longer exists stops the export.
            if (!Directory.Exists(destDir)) return;
            this.ExportAttachments(this.actionUi.TopicNode, new Attachment[] { fileView.EmbeddedFile }, destDir);
        }

        void OnDeleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Context.Instance.ProFeaturesEnabled)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }
            if (Context.Instance.IsViewer)
            {
                NotSupportedDialog.ShowWarningMessage();
                return;
            }
            var fileView = (sender as FrameworkElement).DataContext as FileView;
            if (fileView != null)
            {
                EmbeddedFiles.RemoveEmFile(this.actionUi.TopicNode, fileView.EmbeddedFile);
            }
        }

        void OnExportAllFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to export when the topic has no attachments, so no folder dialog is shown.
            if (this.actionUi.TopicNode.Topic.Attachments.IsEmpty())
                return;

            var destDir = SelectExportDestinationDir();
            if (string.IsNullOrEmpty(destDir)) return;
            if (!Directory.Exists(destDir)) return;

            this.ExportAttachments(this.actionUi.TopicNode, this.actionUi.TopicNode.Topic.Attachments, destDir);
        }

        /// <summary>
        /// Returns the chosen folder path, or null when the dialog is cancelled; a chosen folder is
        /// stored in LastSelectedFolder and preselected next time if it still exists.
        /// </summary>
        string SelectExportDestinationDir()
        {
            string destDir = null;
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            {
                this.IsEnabled = false;
                ActionUIElement.Popup.IsTopmost = false;
                Application.Current.MainWindow.IsEnabled = false;
                if (Directory.Exists(EmbeddedFiles.LastSelectedFolder))
                    dlg.SelectedPath = EmbeddedFiles.LastSelectedFolder;
                dlg.Description = LocalizeStringExtension.Localize("ExportAttachments");
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    destDir = dlg.SelectedPath;
                    EmbeddedFiles.LastSelectedFolder = destDir;
                }
                Application.Current.MainWindow.IsEnabled = true;
                Application.Current.MainWindow.Activate();
            }
            this.IsEnabled = true;
            ActionUIElement.Popup.IsTopmost = true;
            return destDir;
        }

        static bool IsInsideFolder(string folder, string path)
        {
            // Normalises the folder to exactly one trailing separator so a sibling with a longer
            // name does not match; folder "C:\Out" gives root "C:\Out\", which rejects
            // "C:\Outside\a.txt".
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            // Comparison is on full paths and ignores case; "C:\Out\..\a.txt" resolves to
            // "C:\a.txt" and fails the check.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starts the copy and returns at once; the work runs on a background thread, and the
        /// progress window closes itself when the loop ends or is cancelled.
        /// </summary>
        public void ExportAttachments(TopicNode node, IEnumerable<Attachment> attachments, string destDir)
        {
            var cancel = false;
            var progressWnd = new ProgressBarWindow();
            {
                progressWnd.Owner = Application.Current.MainWindow;
                progressWnd.ProgressBar.IsIndeterminate = false;
                // The cancel flag is checked before each file and passed to the stream copy, so
                // Cancel stops both between files and during a copy.
                progressWnd.CancelButton.Click += (s, e) => cancel = true;
                var thread = new Thread(() => 
                { 
                    foreach (var emf in attachments)
                    {
                        if (cancel) break;
                        var res = ResourceManager.GetResourceWithId(emf.ResourceID);
                        // Attachments whose resource is not registered, or whose stored file is
                        // gone, are skipped silently.
                        if (res == null) continue;
                        var srcPath = node.Document.GetResourcePath(emf.ResourceID);
                        if (!File.Exists(srcPath))
                            continue;
                        var fileInfo = new FileInfo(srcPath);
                        // The target name comes from the resource's original file name, not from
                        // the alias.
                        var fileName = res.OriginalFilename;
                        var destPath = Path.Combine(destDir, fileName);
                        // A name that resolves outside the chosen folder, such as one containing
                        // "..", is skipped.
                        if (!IsInsideFolder(destDir, destPath))
                            continue;
                        if (File.Exists(destPath))
                        {
                            var mbr = MessageBox.Show(
                                LocalizeStringExtension.Localize("ExportAttachmentOverwriteQuestion").FormatWith(destPath),
                                LocalizeStringExtension.Localize("FileExists"), 
                                MessageBoxButton.YesNo, MessageBoxImage.Question);
                            // Declining the overwrite question skips only this file; the loop goes
                            // on with the next one.
                            if (mbr != MessageBoxResult.Yes) continue;
                        }
                        // UI updates go through the window's dispatcher because this code runs on
                        // the worker thread.
                        progressWnd.Dispatcher.BeginInvoke(new Action(() =>
                            { progressWnd.Title = string.Format(LocalizeStringExtension.Localize("ExportAttachmentFormat"), fileName); }),
                            System.Windows.Threading.DispatcherPriority.Send);
                        try
                        {
                            // Non-empty files are copied through a stream that reports progress
                            // against the source length; empty files use a plain File.Copy.
                            if (fileInfo.Length > 0)
                            {
                                using (var destStrm = File.Create(destPath))
                                using (var destStrmProgress = new WriteProgressStream(destStrm, fileInfo.Length))
                                using (var srcStrm = File.OpenRead(srcPath))
                                {
                                    ProgressChangedEventHandler pe = (o, a) =>
                                    {
                                        progressWnd.Dispatcher.BeginInvoke(new Action(() =>
                                            { progressWnd.ProgressBar.Value = a.ProgressPercentage; }),
                                                System.Windows.Threading.DispatcherPriority.Send);
                                    };
                                    destStrmProgress.ProgressChanged += pe;
                                    StreamHelper.Copy(srcStrm, destStrmProgress, () => cancel);
                                }
                            }
                            else
                            {
                                File.Copy(srcPath, destPath, true);
                            }
                        }
                        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                        {
                            // Read or write errors are reported for this file and the loop goes on
                            // with the next attachment.
                            MessageBox.Show(ex.Message, LocalizeStringExtension.Localize("ExportAttachments"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // Closing is queued at Background priority, so the queued progress updates are
                    // handled first.
                    progressWnd.Dispatcher.BeginInvoke(new Action(() => { progressWnd.Close(); }),
                        System.Windows.Threading.DispatcherPriority.Background);
                });
                // A background thread does not keep the process alive if the application exits
                // during an export.
                thread.IsBackground = true;
                thread.Name = GetType().Name;
                progressWnd.Show();
                thread.Start();
            }
        }
        void OnAttachmentAliasEdit_Loaded(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox == null) return;
            {
                // Focusing is deferred to Background priority so it runs after layout; the popup
                // gets focus first, then the text box with the caret at the start.
                if (txtBox.IsVisible)
                {
                    txtBox.Dispatcher.BeginInvoke(
                        priority:
                            System.Windows.Threading.DispatcherPriority.Background,
                        method:
                            new Action(() =>
                            {
                                ActionUIElement.Popup.Focus();
                                txtBox.CaretIndex = 0;
                                txtBox.Focus();
                            }));
                }
            }

            // Removing before adding keeps the handler attached once, even if Loaded fires more
            // than once for the same text box.
            txtBox.IsVisibleChanged -= OnAttachmentAliasEdit_IsVisibleChanged;
            txtBox.IsVisibleChanged += OnAttachmentAliasEdit_IsVisibleChanged;
        }

        private void OnAttachmentAliasEdit_IsVisibleChanged(object s, DependencyPropertyChangedEventArgs args)
        {
            var sender1 = s as TextBox;
            if (sender1 != null)
            {
                // When the alias box appears, its text is selected and focused, and the mouse
                // handler is attached; it is detached again when the box hides.
                if ((bool)args.NewValue)
                {
                    sender1.SelectAll();
                    ActionUIElement.Popup.Focus();
                    sender1.Focus();
                    sender1.PreviewMouseLeftButtonDown -= OnAttachmentAliasEdit_DeactivateParent;
                    sender1.PreviewMouseLeftButtonDown += OnAttachmentAliasEdit_DeactivateParent;
                }
                else
                {
                    sender1.PreviewMouseLeftButtonDown -= OnAttachmentAliasEdit_DeactivateParent;
                }
            }
        }

        void OnAttachmentAliasEdit_DeactivateParent(object sender, MouseButtonEventArgs e)
        {
            // A click in the alias box while the main window is inactive activates the main window
            // first.
            if (!Application.Current.MainWindow.IsActive)
            {
                var tb = sender as TextBox;
                if (tb == null) return;
                Application.Current.MainWindow.Activate();
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; nothing happens when no listener is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
