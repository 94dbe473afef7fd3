/*
 * Lets the user print a document's maps, outline or presentation slides, either straight to a
 * printer or first into a preview window. The constructor fills the printer list from the local
 * print server and opens an undo group on the document, and choosing a printer reloads its paper
 * sizes and orientation. Both printing paths copy the chosen settings into the queue's user print
 * ticket, clone the document and build a print helper for the selected content tab. They then
 * render it into a temporary XPS file on a separate STA thread. Progress and closing go back
 * through the Dispatcher, and the shared helper and temporary-file fields link the worker threads,
 * the preview window and the cancel button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;
using Microsoft.Win32;
using MineTro.Common;
using MineTro.Gui.Controls;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Utils.IO;

using MineTro.Wpf;
using MineTro.Wpf.Controls;
using MineTro.Data;

namespace MineTro.Gui.Printing
{
    /// <summary>
    /// Interaction logic for PrintDialog.xaml
    /// </summary>
    public partial class PrintDialog
    {
        /// <summary>
        /// The document property
        /// </summary>
        public static readonly DependencyProperty DocumentProperty
            = DependencyProperty.Register(
                "Document",
                typeof(Document),
                typeof(PrintDialog),
                new UIPropertyMetadata(null));

        /// <summary>
        /// The use old way to get page sizes property
        /// </summary>
        public static readonly DependencyProperty UseOldWayToGetPageSizesProperty
            = DependencyProperty.Register(
                "UseOldWayToGetPageSizes",
                typeof(bool),
                typeof(PrintDialog),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The is map selection enabled property
        /// </summary>
        public static readonly DependencyProperty IsMapSelectionEnabledProperty
            = DependencyProperty.Register(
                "IsMapSelectionEnabled",
                typeof(bool),
                typeof(PrintDialog),
                new UIPropertyMetadata(true));

        /// <summary>
        /// The is map selection visible property
        /// </summary>
        public static readonly DependencyProperty IsMapSelectionVisibleProperty
            = DependencyProperty.Register(
                "IsMapSelectionVisible",
                typeof(bool),
                typeof(PrintDialog),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Helper built by the latest preview or print run; the worker thread drives it, and the
        /// cancel button sets its IsCanceled flag, which the thread reads after the helper's Print
        /// call returns.
        /// </summary>
        private PrintHelperBase _printHelper;

        /// <summary>
        /// Queues enumerated once in the constructor; the PrintQueue property looks up the combo's
        /// selected name in this list. It is not assigned if GetPrintQueues itself throws.
        /// </summary>
        private PrintQueueCollection _printQueues;
        /// <summary>
        /// Holds an undo group object to block further actions while the dialog is showing
        /// </summary>
        private UndoManagerGroup _undoGroup;

        /// <summary>
        /// Temporary XPS file of the current run. Print creates and disposes its own inside its
        /// thread; OnPrint hands its file to LoadPreview through this field, and the preview window
        /// disposes it on close.
        /// </summary>
        private TemporaryFile _temporaryXpsFile;

        /// <summary>
        /// Value of the FilePath header/footer field; null until SetDocumentFullPath is called.
        /// </summary>
        private string _documentFullPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintDialog" /> class.
        /// </summary>
        /// <param name="document">The document.</param>
        public PrintDialog(Document document)
        {
            InitializeComponent();
            this.mapSelectionControl.VM.Document = document;
            // The map selection list is shown only when there is more than one map to choose from;
            // otherwise IsMapSelectionVisible keeps its false default.
            if (document.Maps.Count > 1)
                IsMapSelectionVisible = true;
            this.printBackground.IsChecked = Settings.Shared.PrintMapBackground;
            this.Icon = Application.Current.MainWindow.Icon;
            Document = document;
            // The range editor is told how many slides exist; the page numbers it returns are used
            // by GetSelectedSlides as 1-based indexes.
            rangeEditor.PageCount = Document.PresentationSlides.Count;
            // Landscape is added first, so index 0 means landscape and index 1 portrait; the save
            // and load default handlers rely on this order.
            this.orientationCombo.Items.Add(new ComboBoxItem { Content = PageOrientation.Landscape });
            this.orientationCombo.Items.Add(new ComboBoxItem { Content = PageOrientation.Portrait });

            var ps = new LocalPrintServer();
            try
            {
                // Local and connected queues are listed; the worker threads and LoadPreview
                // re-query the same two types and find their target by FullName.
                this._printQueues = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                foreach (var printQueue in this._printQueues)
                {
                    // Null entries are logged and skipped so the remaining queues are still
                    // listed.
                    if (printQueue == null)
                    {
                        Logger.Shared.Log(LogSeverity.Error, "PrintQueue is null in while iterating throw print queues.");
                        continue;
                    }
                    this.printerCombo.Items.Add(new ComboBoxItem { Content = printQueue.Name });
                }
                try
                {
                    // The default queue is selected by matching its Name against the combo items;
                    // if none matches, the selection stays as it was.
                    this.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                }
                catch (PrintQueueException printQueueException)
                {
                    MessageBox.Show(LocalizeStringExtension.Localize("Error getting default printer: {0}").FormatWith(printQueueException.Message));
                }
            }
            catch (Exception ex)
            {
                // Any other failure while listing printers is only logged, leaving the combo empty
                // or partly filled; the server object is released in the finally block either way.
                Logger.Shared.Log(LogSeverity.Error, "Error in getting printers:", ex);
            }
            finally
            {
                ps.Dispose();
            }
            // Without the platinum feature flag the slides tab is hidden entirely; with it but
            // with at most one slide, the slides options panel is disabled.
            if (!Context.Instance.PlatinumFeaturesEnabled)
                this.slidesPrintTabItem.Visibility = Visibility.Collapsed;
            else if (document.PresentationSlides.Count <= 1)
                this.slidesPrintUIPanel.IsEnabled = false;

            Loaded += OnLoaded;
            // The DataContext is the document's own PrintSettings object, so bound controls edit
            // the document itself rather than a copy.
            this.DataContext = this.Document.PrintSettings;
            // The group stays open for the dialog's lifetime; it is disposed either by
            // ShowOrHideProgressBar after a successful print, which then nulls the field, or by
            // OnClosed.
            this._undoGroup = UndoManager.BeginGroup(Document, "Print Dialog");
        }

        /// <summary>
        /// Runs once: it unsubscribes itself, then binds the shared FontFamily command so the font
        /// picker edits the header or footer chosen by the options tab.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            this.CommandBindings.Add(new CommandBinding(GuiCommands.FontFamily, OnSetFontFamily, OnQueryFontFamily));
        }

        /// <summary>
        /// Applies the font passed as the command parameter to the header or footer settings of the
        /// current options tab.
        /// </summary>
        private void OnSetFontFamily(object sender, ExecutedRoutedEventArgs e)
        {
            FooterOrHeaderSettings selectedTextBox = GetSettingFromTabIndex();
            var selectedFont = (NMFont)CommandTool.GetParameter(e);
            selectedTextBox.Font = selectedFont;
        }

        /// <summary>
        /// Options tab index 1 maps to the header settings and any other index to the footer
        /// settings; the assert states that only tabs 1 and 2 are expected here.
        /// </summary>
        private FooterOrHeaderSettings GetSettingFromTabIndex()
        {
            int selectedTabIndex = this.optionsTabControl.SelectedIndex;
            Debug.Assert(selectedTabIndex == 1 || selectedTabIndex == 2, "Unexpected selected tab index, dialog: " + this.GetType().FullName);
            return selectedTabIndex == 1 ? this.Document.PrintSettings.HeaderSettings : this.Document.PrintSettings.FooterSettings;
        }

        /// <summary>
        /// Enables the font command unconditionally and reports the current tab's header or footer
        /// font, so the font picker shows the active value.
        /// </summary>
        private void OnQueryFontFamily(object sender, CanExecuteRoutedEventArgs e)
        {
            FooterOrHeaderSettings headerSetting = GetSettingFromTabIndex();
            e.CanExecute = true;
            CommandTool.SetValue(e, headerSetting.Font);
        }

        /// <summary>
        /// Gets or sets the <see cref="Document"/> to be printed.
        /// </summary>
        /// <value>The document.</value>
        public Document Document
        {
            get { return (Document)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Resolves the printer from the combo's selected item by matching queue Name against the
        /// list filled in the constructor; returns null when no queue has that name.
        /// </summary>
        private PrintQueue PrintQueue
        {
            get
            {
                var printerQueueName = (this.printerCombo.SelectedItem as ComboBoxItem).Content as string;
                return this._printQueues.FirstOrDefault(printer => printer.Name == printerQueueName);
            }
            // Selects the combo item whose text equals the queue's Name; when none matches, the
            // current selection is left unchanged.
            set
            {
                foreach (ComboBoxItem cbi in this.printerCombo.Items)
                    if (value.Name == (cbi.Content as string))
                    {
                        this.printerCombo.SelectedItem = cbi;
                        break;
                    }
            }
        }

        /// <summary>
        /// The paper combo holds PageSize objects directly, unlike the printer and orientation
        /// combos, which hold ComboBoxItems.
        /// </summary>
        private PageSize PageSize
        {
            get { return this.paperCombo.SelectedItem as PageSize; }
            set
            {
                // A null value, as when the printer's ticket names no listed size, falls back to
                // the first paper in the list.
                if (value == null)
                {
                    this.paperCombo.SelectedIndex = 0;
                    return;
                }
                // Matching is by DisplayName, so an equal size from another list still selects the
                // entry; if none matches, the selection is left unchanged.
                foreach (var obj in this.paperCombo.Items)
                {
                    var pageSize = obj as PageSize;
                    if (pageSize != null && pageSize.DisplayName == value.DisplayName)
                    {
                        this.paperCombo.SelectedItem = pageSize;
                        break;
                    }
                }
            }
        }

        private PageOrientation Orientation
        {
            // The selected ComboBoxItem's Content is the PageOrientation value added in the
            // constructor.
            get { return (PageOrientation)(this.orientationCombo.SelectedItem as ComboBoxItem).Content; }
            set
            {
                foreach (ComboBoxItem cbi in this.orientationCombo.Items)
                    if ((PageOrientation)cbi.Content == value)
                    {
                        this.orientationCombo.SelectedItem = cbi;
                        return;
                    }
                // A value that is not among the two listed orientations clears the selection.
                this.orientationCombo.SelectedItem = null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use old way to get page sizes.
        /// </summary>
        /// <value>
        /// <c>true</c> if use old way to get page sizes; otherwise, <c>false</c>.
        /// </value>
        public bool UseOldWayToGetPageSizes
        {
            get { return (bool)GetValue(UseOldWayToGetPageSizesProperty); }
            set { SetValue(UseOldWayToGetPageSizesProperty, value); }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the printerCombo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnPrinterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the paper list for the newly chosen printer, then selects the orientation
            // and paper size stored in that printer's user print ticket. Everything runs under a
            // wait cursor, and any exception is logged rather than shown.
            try
            {
                using (CursorHelper.UseTemporaryCursor(this, Cursors.Wait))
                {
                    var printerName = ((ComboBoxItem)this.printerCombo.SelectedItem).Content;
                    // Returns early when the selected name has no matching queue.
                    if (this.PrintQueue == null)
                        return;
                    var pt = this.PrintQueue.UserPrintTicket;
                    // For better support with Adobe PDFWriter.
                    if (pt == null)
                        this.PrintQueue.UserPrintTicket = new PrintTicket();
                    // Sizes are read either through the PrintCapabilities object model or, by
                    // default, by parsing the capabilities XML with
                    // PageSize.ParseFromPrinterCapabilities.
                    PageSize[] sizes = null;
                    if (UseOldWayToGetPageSizes)
                    {
                        var capabilities = this.PrintQueue.GetPrintCapabilities();
                        var sizesCapa = capabilities.PageMediaSizeCapability;
                        sizes = sizesCapa.Select(s => new PageSize(s)).ToArray();
                    }
                    else
                    {
                        using (MemoryStream msDefaultCaps = this.PrintQueue.GetPrintCapabilitiesAsXml())
                            sizes = PageSize.ParseFromPrinterCapabilities(msDefaultCaps).ToArray();
                    }
                    // The list is cleared before refilling, and the two named sizes are excluded
                    // from the choices.
                    this.paperCombo.Items.Clear();
                    foreach (var q in sizes)
                        if (
                            !q.Name.IsEqualToAny(
                                new[] { "MineTro_BusinessCard", "MineTro_PostCard" })
                            )
                            this.paperCombo.Items.Add(q);
                    // If nothing is left, the error is logged and orientation and paper are left
                    // unset.
                    if (this.paperCombo.Items.Count == 0)
                    {
                        Logger.Shared.Log(LogSeverity.Error, "No sutiable printer size found for: {0}" +
                                                             "\nPlease install a real printer driver. e.g. HP,Canon,...", this.PrintQueue.FullName);
                        return;
                    }
                    var printTicket = this.PrintQueue.UserPrintTicket;
                    Orientation = printTicket.PageOrientation.Value;
                    // Picks the size whose Name equals the ticket's PageMediaSizeName as text. If
                    // the ticket has no name, or no size carries it, FirstOrDefault yields null
                    // and the PageSize setter selects the first paper in the list.
                    this.PageSize = sizes.FirstOrDefault(
                        ps => ps.Name == (printTicket.PageMediaSize.PageMediaSizeName.HasValue ? printTicket.PageMediaSize.PageMediaSizeName.Value.ToString() : null));
                }
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, "Exception while selection chagned:", ex);
            }
        }

        /// <summary>
        /// Page limits for map printing: fitting on one page forces 1 by 1; otherwise the spinner
        /// values are used, truncated to int.
        /// </summary>
        private int MaxPagesWide { get { return this.fitOnOnePage.IsChecked == true ? 1 : (int)this.maxPagesWide.Value.Value; } }

        private int MaxPagesHigh { get { return this.fitOnOnePage.IsChecked == true ? 1 : (int)this.maxPagesHigh.Value.Value; } }


        /// <summary>
        /// Yields the slides to print. With null indexes it walks all slides; otherwise the indexes
        /// are 1-based page numbers, so page 3 yields slides[2]. Hidden slides are dropped only
        /// while skip hidden slides is checked, and the result is lazy, so the checkbox is read
        /// during enumeration.
        /// </summary>
        private IEnumerable<PresentationSlide> GetSelectedSlides(NMList<PresentationSlide> slides, int[] includedPageIndexes)
        {
            if (includedPageIndexes == null)
            {
                foreach (var slide in slides)
                {
                    if (this.skipHiddenSlides.IsChecked.Value && slide.IsHidden)
                        continue;
                    yield return slide;
                }
            }
            else
                foreach (int page in includedPageIndexes)
                {
                    if (this.skipHiddenSlides.IsChecked.Value && slides[page - 1].IsHidden)
                        continue;
                    yield return slides[page - 1];
                }
        }

        /// <summary>
        /// Preview path: validates, writes the settings into the live queue's ticket, clones the
        /// document and builds the helper for the selected content tab. It then renders on an STA
        /// thread into a temporary XPS file that LoadPreview opens. Unlike Print, the helper is
        /// flagged InPreview and the dialog stays open afterwards.
        /// </summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            if (!CheckIsValid())
                return;
            SetupPageSettings();
            var doc = GetClonedDoc();
            // The queue name and a cloned ticket are captured here on the UI thread, because the
            // PrintQueue property reads the combo box; the worker uses only these copies.
            var ticket = this.PrintQueue.UserPrintTicket.Clone();
            var targetName = this.PrintQueue.FullName;
            InitProgressBar();
            UpdateProgress(0, 1);
            // Content tab 0 prints maps, tab 1 the outline, and any other index the slides.
            if (this.printContentTabControl.SelectedIndex == 0)
                _printHelper = CreateMapPrinter(doc);
            else if (this.printContentTabControl.SelectedIndex == 1)
                _printHelper = CreateOutlinePrinter(doc);
            else
                _printHelper = CreateSlidePrinter(doc);
            _printHelper.InPreview = true;
            AddPrintFooterAndHeaderInfo(_printHelper);
            // The worker creates its own LocalPrintServer, looks up the target by FullName and
            // applies the captured ticket to that queue object.
            Thread thread = new Thread(delegate()
                                       {
                                           using (var ps = new LocalPrintServer())
                                           {
                                               _printHelper.PrintQueue = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                                                   .First(printer => printer.FullName == targetName);
                                               _printHelper.PrintQueue.UserPrintTicket = ticket;
                                               TemporaryFile xpsFile = null;
                                               var isPreviewing = false;
                                               try
                                               {
                                                   xpsFile = new TemporaryFile();
                                                   // The file is published through the shared field so
                                                   // that LoadPreview can open it on the UI thread.
                                                   this._temporaryXpsFile = xpsFile;
                                                   using (var xpsDocument = new XpsDocument(xpsFile.Path, FileAccess.Write))
                                                       _printHelper.Print(XpsDocument.CreateXpsDocumentWriter(xpsDocument));
                                                   // A canceled run returns here; because isPreviewing
                                                   // is still false, the finally block disposes the
                                                   // file.
                                                   if (_printHelper.IsCanceled)
                                                       return;
                                                   UpdateProgress(1, 1);
                                                   // From this point the preview window owns the file
                                                   // and disposes it on close, so the finally block
                                                   // leaves it alone.
                                                   isPreviewing = true;
                                                   Dispatcher.BeginInvoke(new Action(LoadPreview));
                                               }
                                               catch (PrintingCanceledException)
                                               {
                                                   //Canceled, nothing to do
                                               }
                                               catch (Exception ex)
                                               {
                                                   Logger.Shared.Log(LogSeverity.Error, "Unable to show print preview for printer:", targetName, ex);
                                               }
                                               finally
                                               {
                                                   if (!isPreviewing && xpsFile != null)
                                                       xpsFile.Dispose();
                                                   // The progress panel is hidden after every outcome;
                                                   // passing false keeps the dialog open.
                                                   ShowOrHideProgressBar(false);
                                               }
                                           }
                                       });
            // The apartment state has to be set before Start; this thread is not marked as a
            // background thread, unlike the one in Print.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Slides come from the range editor when the range radio is checked; otherwise all slides
        /// are used, skipping hidden ones only while skip hidden slides is checked. The
        /// slides-per-page count is parsed from the combo's text, and progress events are forwarded
        /// to UpdateProgress.
        /// </summary>
        private DocumentPrinter CreateSlidePrinter(Document doc)
        {
            PresentationSlide[] slides;
            if (this.slidesRangeRadio.IsChecked.Value)
                slides = GetSelectedSlides(doc.PresentationSlides, rangeEditor.SelectedPages).ToArray();
            else
                slides = doc.PresentationSlides.Where(i => !i.IsHidden || !this.skipHiddenSlides.IsChecked.Value).ToArray();
            var printer = new DocumentPrinter(doc.PrintSettings, doc.Maps.First(), doc, slides)
                          {
                              PrintBackground = this.printBackground.IsChecked.Value,
                              HideTopicText = this.hideTopicText.IsChecked.Value,
                              DrawBorder = this.frameSlideCheckBox.IsChecked.Value,
                              layoutMode = this.printWhatComboBox.SelectedIndex,
                              slidesPerPage = Converter.ToValue<int>(this.slidesPerPageCombobox.Text),
                              ShowNotes = this.horizontalOrderButton.IsChecked.Value
                          };
            printer.ProgressChanged += OnRaiseProgress;
            return printer;
        }

        /// <summary>
        /// Adds one to the reported maximum before updating. For example, value 3 with max 9 shows
        /// 3 of 10, or 30 percent, while any max of 1 or less becomes 2 or less and shows the
        /// indeterminate bar.
        /// </summary>
        private void OnRaiseProgress(object o, ProgressEventArg val)
        {
            UpdateProgress(val.ProgressValue, val.ProgressMax + 1);
        }

        /// <summary>
        /// The map selection refers to maps of the live document, so each selected map is looked up
        /// by Id in the clone before it is handed to the helper.
        /// </summary>
        private PrintHelperBase CreateOutlinePrinter(Document doc)
        {
            var selectedMaps = this.mapSelectionControl.VM.SelectedMaps.Select(map => doc.Maps.First(m=>m.Id==map.Id)).ToArray();
            return new MapPrintHelper(doc.PrintSettings, doc.SelectedMap, selectedMaps, alternatingBackgroundCheckbox.IsChecked.Value, includeTopicNodesCheckbox.IsChecked.Value, FlowDirection);
        }

        /// <summary>
        /// Uses the same Id remapping as the outline printer; orientation, background, topic text
        /// and the page limits come from the dialog's controls.
        /// </summary>
        private MapPrinter CreateMapPrinter(Document doc)
        {
            var selectedMaps = this.mapSelectionControl.VM.SelectedMaps.Select(map => doc.Maps.First(m=>m.Id==map.Id)).ToArray();
            return new MapPrinter(doc.PrintSettings, doc.Maps.First(), selectedMaps)
            {
                IsLandscape = Orientation == PageOrientation.Landscape,
                PrintBackground = this.printBackground.IsChecked.Value,
                HideTopicText = this.hideTopicText.IsChecked.Value,
                PagesWide = MaxPagesWide,
                PagesTall = MaxPagesHigh
            };
        }

        /// <summary>
        /// Checks the selection before printing. On the slides tab with the range radio checked, an
        /// empty range fails with NoSlideSelected, and a range whose slides are all hidden and
        /// skipped fails with NoValidMap. Every other tab needs at least one map selected in the
        /// map selection control.
        /// </summary>
        private bool CheckIsValid()
        {
            switch (this.printContentTabControl.SelectedIndex)
            {
                case 2:
                    {
                        var slides = rangeEditor.SelectedPages;
                        {
                            if (slides == null || slides.IsEmpty())
                                if (this.slidesRangeRadio.IsChecked.Value)
                                {
                                    MessageBox.Show(LocalizeStringExtension.Localize("NoSlideSelected"));
                                    rangeEditor.Focus();
                                    return false;
                                }
                            // Passes when the range radio is off or the range yields at least one
                            // slide after hidden ones are skipped; for example, range 2 with slide
                            // 2 hidden and skip checked yields nothing and fails.
                            if (!this.slidesRangeRadio.IsChecked.Value ||
                                !GetSelectedSlides(Document.PresentationSlides, rangeEditor.SelectedPages).IsEmpty())
                                break;
                            MessageBox.Show(LocalizeStringExtension.Localize("NoValidMap"));
                            rangeEditor.Focus();
                            return false;
                        }
                    }
                default:
                    {
                        if (!this.mapSelectionControl.VM.SelectedMaps.IsEmpty())
                            break;
                        MessageBox.Show(LocalizeStringExtension.Localize("NoMapSelected"));
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Opens the rendered temporary XPS file in a modeless PrintPreview owned by this dialog.
        /// The preview gets its own queue object, found by FullName, with a copy of the current
        /// ticket, and its print command reruns Print with the dialog's current settings.
        /// </summary>
        private void LoadPreview()
        {
            var queueName = this.PrintQueue.FullName;
            var printTicket = this.PrintQueue.UserPrintTicket.Clone();
            using (var server = new LocalPrintServer())
            {
                var queue = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).First(q => q.FullName == queueName);
                queue.UserPrintTicket = printTicket;
                PrintPreview preview = new PrintPreview();
                var xpsFile = this._temporaryXpsFile;
                preview.Document = new XpsDocument(this._temporaryXpsFile.Path, FileAccess.Read);
                preview.Owner = this;
                preview.Viewer.PrintCommand += delegate
                              {
                                  Print();
                              };
                preview.viewer.XpsFile = this._temporaryXpsFile.Path;
                preview.viewer.Title = this.Document.Title;
                preview.viewer.PrintQueue = queue;
                preview.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // On close the XPS document is closed first, then the captured file is disposed;
                // the field is cleared only if it still points at this file, since a later run may
                // have replaced it.
                preview.Closed += delegate 
                              {
                                  if (preview.Document != null)
                                  {
                                      preview.Document.Close();
                                      preview.Document = null;
                                  }
                                  xpsFile.Dispose();
                                  if (this._temporaryXpsFile == xpsFile)
                                      this._temporaryXpsFile = null;
                              };
                preview.Show();
            }
        }

        /// <summary>
        /// Writes the dialog's orientation, copy count and paper into the selected queue's user
        /// ticket. A PageSize that carries a MediaSize object is assigned directly. Otherwise the
        /// ticket is saved to XML, its PageMediaSize feature is replaced with the size's source
        /// XML, and a new ticket is built from the result.
        /// </summary>
        private void SetupPageSettings()
        {
            this.PrintQueue.UserPrintTicket.PageOrientation = Orientation;
            // Copies default to 1 when the numeric box has no value.
            int copyCount = this.numberOfCopies.HasValue ? (int)this.numberOfCopies.Value.Value : 1;
            this.PrintQueue.UserPrintTicket.CopyCount = copyCount;
            if (this.PageSize.MediaSize != null)
            {
                this.PrintQueue.UserPrintTicket.PageMediaSize = this.PageSize.MediaSize;
                return;
            }
            using (var stream = new MemoryStream())
            {
                this.PrintQueue.UserPrintTicket.SaveTo(stream);
                // Both streams are rewound before reading, because writing leaves the position at
                // the end.
                stream.Position = 0;
                var node = XElement.Load(stream);
                this.SetDeafultXElementValue(node, this.PageSize.SourceXml);
                using (var modifiedTicketStream = new MemoryStream())
                {
                    node.Save(modifiedTicketStream);
                    modifiedTicketStream.Position = 0;
                    try
                    {
                        this.PrintQueue.UserPrintTicket = new PrintTicket(modifiedTicketStream);
                    }
                    catch (Exception e)
                    {
                        // A ticket the print system rejects surfaces as an ApplicationException,
                        // with the original exception kept as the inner exception.
                        throw new ApplicationException("Error in setting up printer settings.", e);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the Feature element named ns0000:PageMediaSize under the ticket root, in the
        /// namespace given on the next line. It replaces all of that element's children with the
        /// given node after renaming the node's keyword prefixes; if no such feature exists, it
        /// only logs.
        /// </summary>
        private void SetDeafultXElementValue(XElement rootNode, XElement newNode)
        {
            XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
            var sizeNode = rootNode.Elements(ns + "Feature").FirstOrDefault(n => n.Attribute("name").GetValue() == "ns0000:PageMediaSize");
            if (sizeNode != null)
            {
                CleanPSKeyWords(newNode);
                sizeNode.RemoveNodes();
                sizeNode.Add(newNode);
            }
            else
                Logger.Shared.Log(LogSeverity.Error, "Cannot find size node");
        }

        /// <summary>
        /// Works recursively, children first, rewriting any name attribute in the keyword namespace
        /// that starts with ns0000: to use psk: instead, so ns0000:Foo becomes psk:Foo. A null node
        /// is ignored.
        /// </summary>
        private void CleanPSKeyWords(XElement node)
        {
            if (node == null)
                return;
            XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywordns");
            foreach (var child in node.Elements())
                CleanPSKeyWords(child);
            var nameAttribute = node.Attribute(ns + "name");
            if (null != nameAttribute && nameAttribute.Value.StartsWith("ns0000:"))
                nameAttribute.Value = nameAttribute.Value.Replace("ns0000:", "psk:");
        }

        /// <summary>
        /// Copies the document by saving it to memory and loading it back, so the worker thread
        /// renders a separate instance rather than the one the dialog and its bindings keep
        /// editing.
        /// </summary>
        private Document GetClonedDoc()
        {
            using (var cloneStream = new MemoryStream())
            {
                this.Document.SaveDocument(cloneStream);
                byte[] cloneByteArray = cloneStream.ToArray();
                using (var stream = new MemoryStream(cloneByteArray))
                {
                    return Document.LoadDocument(stream);
                }
            }
        }

        /// <summary>
        /// Opens the driver's properties window for the selected queue.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            PrinterProperties.Show(this, PrintQueue);
        }

        /// <summary>
        /// Validation runs here rather than inside Print, so a Print started from the preview's
        /// print command skips CheckIsValid.
        /// </summary>
        private void OnButtonPrintClick(object sender, RoutedEventArgs e)
        {
            if (!CheckIsValid())
                return;
            Print();
        }

        /// <summary>
        /// Direct print path with the same setup as OnPrint. Here the XPS file is created and
        /// disposed inside the worker, the thread is a background thread, and a successful run
        /// closes the dialog through ShowOrHideProgressBar.
        /// </summary>
        public void Print()
        {
            SetupPageSettings();
            var doc = GetClonedDoc();
            // The outline tab skips the final progress update; on other tabs UpdateProgress(1, 1)
            // sets the bar to indeterminate, since a maximum of 1 is at most 2.
            var showShowProgress = this.printContentTabControl.SelectedIndex != 1;
            var targetName = this.PrintQueue.FullName;
            var ticket = this.PrintQueue.UserPrintTicket.Clone();

            InitProgressBar();
            UpdateProgress(0, 1);

            if (this.printContentTabControl.SelectedIndex == 0)
                _printHelper = CreateMapPrinter(doc);
            else if (this.printContentTabControl.SelectedIndex == 1)
                _printHelper = CreateOutlinePrinter(doc);
            else
                _printHelper = CreateSlidePrinter(doc);
            AddPrintFooterAndHeaderInfo(_printHelper);
            Thread thread = new Thread(delegate()
                                       {
                                           using (var ps = new LocalPrintServer())
                                           {
                                               _printHelper.PrintQueue = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                                                   .First(printer => printer.FullName == targetName);
                                               _printHelper.PrintQueue.UserPrintTicket = ticket;
                                               var printFailed = false;
                                               // This run creates the shared file on the worker
                                               // thread and disposes and clears it in its finally
                                               // block.
                                               this._temporaryXpsFile = new TemporaryFile();
                                               try
                                               {
                                                   using (var xpsDocument = new XpsDocument(this._temporaryXpsFile.Path, FileAccess.Write))
                                                       _printHelper.Print(XpsDocument.CreateXpsDocumentWriter(xpsDocument));
                                                   // On cancel, the return still runs the finally
                                                   // block, which disposes the file and keeps the
                                                   // dialog open because IsCanceled is true.
                                                   if (_printHelper.IsCanceled)
                                                       return;
                                                   if (showShowProgress)
                                                       UpdateProgress(1, 1);
                                                   // When the target's full name equals this exact
                                                   // string, the rendered file is also offered for
                                                   // saving, and the chosen path is overwritten with
                                                   // the temporary copy.
                                                   if (targetName == "XPS_DOCUMENT_WRITER_PRINTER_NAME")
                                                   {
                                                       SaveFileDialog dialog = new SaveFileDialog
                                                                               {
                                                                                   OverwritePrompt = true
                                                                                   ,
                                                                                   CheckPathExists = true
                                                                                   ,
                                                                                   DefaultExt = ".xps"
                                                                                   ,
                                                                                   Filter = LocalizeStringExtension.Localize("Xps Documents (.xps)") + "|*.xps"
                                                                               };
                                                       if (dialog.ShowDialog() == true)
                                                           System.IO.File.Copy(this._temporaryXpsFile.Path, dialog.FileName, true);
                                                   }
                                               }
                                               catch (PrintingCanceledException)
                                               {
                                                   //Canceled, nothing to do
                                               }
                                               catch (Exception ex)
                                               {
                                                   Logger.Shared.Log(LogSeverity.Error, "Unable to print to printer:", targetName, ex);
                                                   printFailed = true;
                                                   // The message box is shown on the UI thread, and
                                                   // printFailed makes the finally block keep the
                                                   // dialog open.
                                                   Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this, LocalizeStringExtension.Localize("Unable to print: {0}").FormatWith(ex.Message))));
                                               }
                                               finally
                                               {
                                                   this._temporaryXpsFile.Dispose();
                                                   this._temporaryXpsFile = null;
                                                   // Closes the dialog only when the run was neither
                                                   // canceled nor failed; otherwise it just hides the
                                                   // progress panel.
                                                   ShowOrHideProgressBar(!_printHelper.IsCanceled && !printFailed);
                                               }
                                           }
                                       });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Fills the header/footer fields on the helper: the topic count summed over all maps of
        /// the dialog's document, today's short date, and the path from SetDocumentFullPath, which
        /// is null if that was never called.
        /// </summary>
        private void AddPrintFooterAndHeaderInfo(PrintHelperBase printHelper)
        {
            var topicsCount = Document.Maps.Sum(map => map.AllTopicNodes.Count());
            printHelper.AddOrSetFieldValue("TopicsCount", topicsCount.ToString());
            printHelper.AddOrSetFieldValue("CurrentDate", DateTime.Now.ToShortDateString());
            printHelper.AddOrSetFieldValue("FilePath", this._documentFullPath);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The null check is needed because a successful print has already disposed the group and
        /// cleared the field.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (this._undoGroup != null)
                this._undoGroup.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Stores the background choice in the shared settings at once; the constructor reads it
        /// back for the next dialog.
        /// </summary>
        private void OnPrintBackgroundClick(object sender, RoutedEventArgs e)
        {
            Settings.Shared.PrintMapBackground = this.printBackground.IsChecked.Value;
        }

        /// <summary>
        /// Shows the progress panel reset to zero and re-enables the cancel button, which
        /// OnCancelButtonClick disables.
        /// </summary>
        private void InitProgressBar()
        {
            this.progressPanel.Visibility = Visibility.Visible;
            this.progressBar.Value = 0;
            this.progressPrompt.Text = string.Empty;
            this.cancelPrintButton.IsEnabled = true;
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it re-posts itself through the Dispatcher. A
        /// maximum of 2 or less shows an indeterminate bar; otherwise value and maximum are set,
        /// and the prompt shows the ratio as a whole percentage, so 1 of 4 reads 25 percent.
        /// </summary>
        private void UpdateProgress(double progress, double maximum)
        {
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(new Action(() => UpdateProgress(progress, maximum)));
            else
            {
                if (maximum <= 2)
                {
                    this.progressBar.IsIndeterminate = true;
                    this.progressPrompt.Text = LocalizeStringExtension.Localize("Printing...");
                }
                else
                {
                    this.progressBar.IsIndeterminate = false;
                    this.progressBar.Maximum = maximum;
                    this.progressBar.Value = progress;
                    this.progressPrompt.Text = string.Format("{0} - {1:p0}", LocalizeStringExtension.Localize("Printing..."),
                        this.progressBar.Value / this.progressBar.Maximum);
                }
            }
        }

        /// <summary>
        /// Callable from any thread. It fills and hides the progress panel; with true it also
        /// disposes and clears the undo group and closes the dialog, which is how a successful
        /// Print ends.
        /// </summary>
        private void ShowOrHideProgressBar(bool isShow)
        {
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(new Action(delegate { ShowOrHideProgressBar(isShow); }));
            else
            {
                this.progressBar.Value = this.progressBar.Maximum;
                this.progressPanel.Visibility = Visibility.Collapsed;
                if (isShow)
                {
                    this._undoGroup.Dispose();
                    this._undoGroup = null;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Switchs to slides print.
        /// </summary>
        public void SwitchToSlidesPrint()
        {
            // Also records tab 2 as the last content tab, so OnIndexChanged restores the slides
            // tab rather than the previous one when the options return to tab 0.
            this.printContentTabControl.SelectedIndex = 2;
            _lastTabIndex = 2;
        }

        /// <summary>
        /// Only sets the helper's cancel flag; the running worker observes it, and the cancel
        /// button stays disabled until the next run's InitProgressBar.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this._printHelper.IsCanceled = true;
            this.cancelPrintButton.IsEnabled = false;
        }

        /// <summary>
        /// Handles the Click event of the button for image to set as footer or header.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRemoveImageButtonClick(object sender, RoutedEventArgs e)
        {
            // Passing null clears the image of the current header or footer.
            ChangeImageOfSelectedControl(null);
        }

        /// <summary>
        /// Changes the image of selected control.
        /// </summary>
        /// <param name="imageResourceID">The image resource ID.</param>
        private void ChangeImageOfSelectedControl(string imageResourceID)
        {
            var selectedTextBox = GetSettingFromTabIndex();
            selectedTextBox.ImageResourceID = imageResourceID;
        }

        /// <summary>
        /// Handles the Click event of the buttons in header or footer settings.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnInsertVariableClick(object sender, RoutedEventArgs e)
        {
            // Inserts the variable name held in the clicked drop-down button's Tag at the caret of
            // whichever of the three part boxes has focus: header boxes on options tab 1, footer
            // boxes otherwise. With no focused box nothing changes. For example, text ab, caret 1
            // and tag {X} give a{X}b, with the caret moved to 4.
            var selectedIndex = this.optionsTabControl.SelectedIndex;
            Debug.Assert(selectedIndex == 1 || selectedIndex == 2, "Unexpected selected tab index!");
            var leftPartTextBoxOfSelectedTab = new[]
                                               {
                                                   this.leftPartEditTextBox,
                                                   this.centerPartEditTextBox,
                                                   this.rightPartEditTextBox
                                               };

            if (selectedIndex != 1)
                leftPartTextBoxOfSelectedTab = new[]
                                               {
                                                   this.footerLeftPartEditTextBox,
                                                   this.footerCenterPartEditTextBox,
                                                   this.footerRightPartEditTextBox
                                               };

            var focusedTextBox = leftPartTextBoxOfSelectedTab.FirstOrDefault(tb => tb.IsFocused);
            if (focusedTextBox == null)
                return;

            var dropDownButton = sender as NMButtonDropDownEx;
            Debug.Assert(dropDownButton != null);
            var variabelName = dropDownButton.Tag as string;
            Debug.Assert(variabelName != null);
            int caretIndex = focusedTextBox.CaretIndex;
            focusedTextBox.Text = focusedTextBox.Text.Insert(caretIndex, variabelName);
            focusedTextBox.CaretIndex = caretIndex + variabelName.Length;
        }

        /// <summary>
        /// Sets the name of the document file.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        public void SetDocumentFullPath(string fullPath)
        {
            this._documentFullPath = fullPath;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is map selection enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is map selection enabled; otherwise, <c>false</c>.</value>
        public bool IsMapSelectionEnabled
        {
            get { return (bool)GetValue(IsMapSelectionEnabledProperty); }
            set { SetValue(IsMapSelectionEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is map selection visible.
        /// </summary>
        /// <value><c>true</c> if this instance is map selection visible; otherwise, <c>false</c>.</value>
        public bool IsMapSelectionVisible
        {
            get { return (bool)GetValue(IsMapSelectionVisibleProperty); }
            set { SetValue(IsMapSelectionVisibleProperty, value); }
        }

        /// <summary>
        /// Map selection is disabled while the slides tab (index 2) is active; the slide printer is
        /// built from the document's first map rather than the selection.
        /// </summary>
        private void OnSelectedTabPageChanged(object sender, SelectionChangedEventArgs el)
        {
            IsMapSelectionEnabled = this.printContentTabControl.SelectedIndex != 2;
        }

        /// <summary>
        /// Copies the dialog's controls and the document's print settings into the shared settings,
        /// and OnLoadDefaultSetting reads the same fields back. Orientation index 1 is portrait and
        /// printWhat index 0 is slides, matching the combo orders.
        /// </summary>
        private void OnSaveDefaultSetting(object sender, RoutedEventArgs e)
        {
            Settings.Shared.IsOrientationPotrait = this.orientationCombo.SelectedIndex == 1;
            Settings.Shared.IsFitToPage = this.fitOnOnePage.IsChecked.Value;
            Settings.Shared.MaximumPageWidth = (int)this.maxPagesWide.Value.Value;
            Settings.Shared.MaximumPageHeight = (int)this.maxPagesHigh.Value.Value;
            Settings.Shared.AlternatingBackgroundColor = this.alternatingBackgroundCheckbox.IsChecked.Value;
            Settings.Shared.IncludeTopicNotes = this.includeTopicNodesCheckbox.IsChecked.Value;
            Settings.Shared.IsPrintSlides = this.printWhatComboBox.SelectedIndex == 0;
            Settings.Shared.SlidesPerPageIndex = this.slidesPerPageCombobox.SelectedIndex;
            Settings.Shared.IsSlidesOrderByHorizontal = this.horizontalOrderButton.IsChecked.Value;
            Settings.Shared.FrameSlides = this.frameSlideCheckBox.IsChecked.Value;
            Settings.Shared.SkipHiddenSlides = this.skipHiddenSlides.IsChecked.Value;
            Settings.Shared.SavePrintSetting(this.Document.PrintSettings);
            Settings.Shared.HeaderImageID = this.Document.PrintSettings.HeaderSettings.ImageResourceID;
            Settings.Shared.FooterImageID = this.Document.PrintSettings.FooterSettings.ImageResourceID;
        }

        /// <summary>
        /// Mirror of OnSaveDefaultSetting. Both fit radio buttons are set explicitly, and the saved
        /// header and footer image IDs are applied after LoadPrintSetting.
        /// </summary>
        private void OnLoadDefaultSetting(object sender, RoutedEventArgs e)
        {
            this.orientationCombo.SelectedIndex = Settings.Shared.IsOrientationPotrait ? 1 : 0;
            this.fitOnOnePage.IsChecked = Settings.Shared.IsFitToPage;
            this.fitOnMultiplePages.IsChecked = !Settings.Shared.IsFitToPage;
            this.maxPagesWide.Value = Settings.Shared.MaximumPageWidth;
            this.maxPagesHigh.Value = Settings.Shared.MaximumPageHeight;
            this.alternatingBackgroundCheckbox.IsChecked = Settings.Shared.AlternatingBackgroundColor;
            this.includeTopicNodesCheckbox.IsChecked = Settings.Shared.IncludeTopicNotes;
            this.printWhatComboBox.SelectedIndex = Settings.Shared.IsPrintSlides ? 0 : 1;
            this.slidesPerPageCombobox.SelectedIndex = Settings.Shared.SlidesPerPageIndex;
            this.horizontalOrderButton.IsChecked = Settings.Shared.IsSlidesOrderByHorizontal;
            this.frameSlideCheckBox.IsChecked = Settings.Shared.FrameSlides;
            this.skipHiddenSlides.IsChecked = Settings.Shared.SkipHiddenSlides;
            Settings.Shared.LoadPrintSetting(this.Document.PrintSettings);
            this.Document.PrintSettings.HeaderSettings.ImageResourceID = Settings.Shared.HeaderImageID;
            this.Document.PrintSettings.FooterSettings.ImageResourceID = Settings.Shared.FooterImageID;
        }

        /// <summary>
        /// Only stores the choice in the shared settings; the printers read the checkbox itself
        /// when they are created.
        /// </summary>
        private void OnCheckHideTopicText(object sender, RoutedEventArgs e)
        {
            Settings.Shared.HideTopicNodeText = this.hideTopicText.IsChecked.Value;
        }

        /// <summary>
        /// Content tab index remembered while the options tab control shows a tab other than tab 0.
        /// </summary>
        private int _lastTabIndex;

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors, so only events raised by the options
        /// tab control itself are handled. Leaving options tab 0 saves the content tab index, with
        /// a negative index becoming 0. Returning to tab 0 restores it through the Dispatcher,
        /// after the current selection change has been processed.
        /// </summary>
        private void OnIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != optionsTabControl)
                return;

            if (this.optionsTabControl.SelectedIndex != 0)
            {
                _lastTabIndex = printContentTabControl.SelectedIndex < 0 ? 0 : printContentTabControl.SelectedIndex;
                return;
            }
            Action slectionRestore = delegate { printContentTabControl.SelectedIndex = _lastTabIndex; };
            Dispatcher.BeginInvoke(slectionRestore);
        }
    }
}
