/*
 * Exports a document's presentation slides as PNG images into a new subfolder of a user-chosen
 * directory, using a modal dialog for size, slide range and background options. DoExport fills the
 * private fields, prepares the controls and shows the window. The OK handler checks the input,
 * asks for the parent folder, deep-copies the document and starts an STA worker thread. That
 * thread renders and saves each selected slide, then posts progress, errors and the final close
 * back to the UI thread through the Dispatcher. Cancelling is shared through _cancelled and the
 * current SnapshotRender's IsCancelled, both set from OnClosing while an export thread exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Resources;
using Microsoft.WindowsAPICodePack.Dialogs;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Logging;
using Path = System.IO.Path;

namespace MineTro.Gui.Presentation
{
	/// <summary>
	/// Interaction logic for PresentationExportingWindow.xaml
	/// </summary>
	public partial class PresentationExportingWindow : Window
	{
		// File-Private

		private Document _document;
		/// <summary>
		/// Name of the subfolder created under the chosen directory; it is set only by DoExport.
		/// </summary>
		private string _mapsFolderName;
		/// <summary>
		/// Non-null while an export runs, so OnClosing prompts; _CloseAfterExport clears it so its
		/// own Close passes without a prompt.
		/// </summary>
		private Thread _exportThread;
		private string _exportFolderPath;
		/// <summary>
		/// One-based slide sequence numbers to export; its length is also the progress bar maximum.
		/// </summary>
		private int[] _exportPageSelection;
		private Size _size;
		private bool _exportBackground;
		private readonly List<Size> _defaultSizes;
		/// <summary>
		/// Written on the UI thread and read by the worker before it renders each slide and again
		/// before it writes each file.
		/// </summary>
		private bool _cancelled;
		/// <summary>
		/// Passed to SnapshotRender.IsBackgroundBlack; true when the second entry of the light/dark
		/// combo box is selected.
		/// </summary>
		private bool _lightBackground;
		/// <summary>
		/// Holds the renderer of the slide in progress so that OnClosing can flag it cancelled
		/// while it draws.
		/// </summary>
		private SnapshotRender _snapshotter;


		public PresentationExportingWindow()
		{
			InitializeComponent();

			// After the screen size is added the list holds four presets, indices 0 to 3; a combo
			// box index of 4 or more means a custom size in the selection handler.
			this._defaultSizes = new List<Size>
			{
				new Size( 1024d , 768d ),
				new Size( 1360d , 768d ),
				new Size( 1920d , 1080d ),
			};

			// Add the size of the operating system
			System.Drawing.Rectangle screenSize = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle).Bounds;
			int currentScreenWidth = screenSize.Width;
			int currentScreenHeight = screenSize.Height;
			this._defaultSizes.Add( new Size( currentScreenWidth , currentScreenHeight ) );

			this.Icon = Application.Current.MainWindow.Icon;
		}

		public static void DoExport( Document document , string directoryName )
		{
			// The object initializer sets _document before _InitializeWindow reads its slide
			// count; ShowDialog blocks until the window closes.
			var exportingWindow = new PresentationExportingWindow
			{
				_document = document,
				_mapsFolderName = directoryName
			};
			exportingWindow._InitializeWindow();
			exportingWindow.Owner = Application.Current.MainWindow;
			exportingWindow.ShowDialog();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Window.Closing"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs"/> that contains the event data.</param>
		protected override void OnClosing( CancelEventArgs e )
		{
			// Don't prompt if we're closing programmatically
			if ( this._exportThread != null )
			{
				// Yes lets the close go ahead and sets the flags, so the worker returns at its
				// next check without opening the folder; No keeps the window open.
				var result = MessageBox.Show(LocalizeStringExtension.Localize("@Export cancelled message"), "", MessageBoxButton.YesNo);
				if ( result == MessageBoxResult.Yes )
				{
					this._cancelled = true;
					if ( this._snapshotter != null )
						this._snapshotter.IsCancelled = true;
				}
				else
					e.Cancel = true;
			}
		}

		private void _InitializeWindow()
		{
			this.rangeEditor.PageCount = this._document.PresentationSlides.Count;

			this.progressGrid.Visibility = Visibility.Collapsed;

			this.sizeSelectionCombobox.IsEnabled = true;

			// Restore the last used size option
			this.sizeSelectionCombobox.SelectedIndex = Settings.Shared.ExportSlidesSizeType;
			// Called directly with null arguments, which the handler ignores, so that the width
			// and height boxes show the restored size option.
			this._sizeSelectionComboBox_OnSelectionChanged( null , null );
		}

		private void _okButton_OnClick( object sender , RoutedEventArgs e )
		{
			int[] selectedPages = this.rangeEditor.SelectedPages;
			// Goes on when a range is selected, or when the all-slides option is in use because
			// the range radio is unchecked.
			if ( selectedPages != null || !this.slidesRangeRadio.IsChecked.Value )
			{
				if ( !this.widthEditBox.Value.HasValue || this.widthEditBox.Value <= 0 )
				{
					MessageBox.Show(LocalizeStringExtension.Localize("@Export Width Invalid"));
					this.widthEditBox.Focus();
					return;
				}
				if ( !this.heightEditBox.Value.HasValue || this.heightEditBox.Value <= 0 )
				{
					MessageBox.Show(LocalizeStringExtension.Localize("@Export Height Invalid"));
					this.heightEditBox.Focus();
					return;
				}


				// GET THE FOLDER HERE!
				string directoryPath = null;

				// The WinFormsFolderBrowserDialog does not work on Vista or Windows 7
				// But the CommonFileDialog does NOT work on XP.
				// So we need to take into account the OS here

				// If we are on XP or earlier
				if ( System.Environment.OSVersion.Version.Major <= 5 )
				{
					using ( var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog() )
					{
						folderBrowserDialog.Description = LocalizeStringExtension.Localize("@Export Location");

						var result = folderBrowserDialog.ShowDialog();
						if ( result != System.Windows.Forms.DialogResult.OK )
							return;

						directoryPath = folderBrowserDialog.SelectedPath;
					}
				}
				else
				{
					using ( var dialog = new CommonOpenFileDialog() )
					{
						dialog.IsFolderPicker = true;
						dialog.RestoreDirectory = true;
						dialog.Title = LocalizeStringExtension.Localize("@Export Location");

						var result = dialog.ShowDialog();
						if ( result != CommonFileDialogResult.Ok )
							return;

						directoryPath = dialog.FileName;
					}
				}

				// A chosen folder D and the name N give D\N; CreateDirectory does not fail if that
				// folder already exists, and only access errors are caught here.
				string exportDirectoryName = Path.Combine(directoryPath, this._mapsFolderName);
				// Create the directory
				try
				{
					Directory.CreateDirectory(exportDirectoryName);
				}
				catch (UnauthorizedAccessException error)
				{
					MessageBox.Show(error.Message);
					return;
				}

				this._exportFolderPath = exportDirectoryName;

				// Get the size options
				this._size = new Size((double)this.widthEditBox.Value.Value, (double)this.heightEditBox.Value.Value);

				// Save off user preferences
				Settings.Shared.ExportSlidesSizeType = this.sizeSelectionCombobox.SelectedIndex;
				// The width box is enabled only in custom mode, so choosing a preset never
				// overwrites the saved custom size.
				if ( this.widthEditBox.IsEnabled )
					Settings.Shared.ExportSlidesSize = this._size;

				if ( this.slidesRangeRadio.IsChecked.Value )
					this._exportPageSelection = this.rangeEditor.SelectedPages.ToArray();
				else
					this._exportPageSelection = this._document.PresentationSlides.Select(x => x.SequenceNumber).ToArray();

				this._lightBackground = this.exportForLightOrDarkBackgroundComboBox.SelectedIndex == 1;
				this._exportBackground = this.exportMapBackgroundCheckBox.IsChecked.Value;

				// Needed to make a deep copy since we will be loading the layouts using a 
				// non-UI thread.
				using (var memStream = new MemoryStream())
				{
					// Saving and reloading creates a separate Document instance, which the worker
					// thread uses instead of the one the UI holds.
					this._document.SaveDocument(memStream);
					var bytes = memStream.ToArray();
					using (var newMemStream = new MemoryStream(bytes))
					{
						this._document = Document.LoadDocument(newMemStream);
					}
				}

				// _exportPageSelection is already set, so the progress bar maximum is correct
				// before the thread starts.
				this._UpdateProgress(0);
				this._ShowProgress();
				this._cancelled = false;

				this._exportThread = new Thread(this._ExportSlides);
				// STA is set because the worker builds WPF visuals and renders them.
				this._exportThread.SetApartmentState(ApartmentState.STA);
				this._exportThread.Start();
			}
			else
			{
				MessageBox.Show(LocalizeStringExtension.Localize("@No Slides are Selected"));
				this.rangeEditor.Focus();
			}
		}

		private void _UpdateProgress(int pagesCompleted)
		{
			// Called from both threads; calls from the worker are posted without waiting.
			if ( !this.Dispatcher.CheckAccess() )
			{
				this.Dispatcher.BeginInvoke(new Action(() => 
				{
					progressBar.Value = pagesCompleted;
					progressBar.Maximum = this._exportPageSelection.Length;
					// For example, three of ten pages done reads "@Exporting - 3 of 10".
					progressPrompt.Text = String.Format("@Exporting - {0} of {1}", pagesCompleted, progressBar.Maximum);
				}));
			}
			else
			{
				progressBar.Value = pagesCompleted;
				progressBar.Maximum = this._exportPageSelection.Length;
				progressPrompt.Text = String.Format("@Exporting - {0} of {1}", pagesCompleted, progressBar.Maximum);

			}
		}

		/// <summary> Executes the export as a thread. </summary>
		private void _ExportSlides()
		{
			try
			{
				int runningCount = 0;
				foreach (int pageNumber in this._exportPageSelection)
				{
					if (this._cancelled)
						return;
					// The one-based sequence number is used as a list index minus one, so page 1
					// reads element 0.
					MineTro.Data.PresentationSlide presentationSlide = this._document.PresentationSlides[(pageNumber - 1)];

					BitmapSource bitmapSource;
					// The welcome slide is built as an intro Viewbox, arranged at the export size
					// and rendered at 96 DPI, so a 1920×1080 size gives a 1920×1080 bitmap.
					if (presentationSlide == this._document.WelcomeScreenSlide)
					{
						// Nasty hack
						// We use an invisible window to render to a layout that we will not see
						// So, let's make an intro screen, render this to ourselves
						// And, we will get what we expect.
						Viewbox uic = PresentationSlide.CreateIntroSnapshot(this._document, this._size.Width, this._size.Height, false);
						uic.Arrange(new Rect(this._size));
						uic.UpdateLayout();

						RenderTargetBitmap highresRender = new RenderTargetBitmap((int)this._size.Width, (int)this._size.Height, 96, 96, PixelFormats.Pbgra32);

						highresRender.Render(uic);
						bitmapSource = highresRender;
					}
					else
					{
						// Every other slide is drawn by a SnapshotRender, which is stored in the
						// field so that a close can cancel it.
						this._snapshotter = new SnapshotRender(this._document, presentationSlide, this._size, 96d, 96d, 0)
						{
							IncludeBackground = this._exportBackground,
							IsBackgroundBlack = this._lightBackground,
							RemoveTopicsNotInSlides = false
						};

						bitmapSource = this._snapshotter.DrawSnapshot();
					}

					// Save off the image
					if (this._cancelled)
						return;
					// Page 7 becomes "@Presentation 7.png" in the export folder; FileMode.Create
					// overwrites an existing file.
					string finalName = Path.Combine(this._exportFolderPath, String.Format("@Presentation {0}.png", pageNumber));

					using (var fileStream = new FileStream(finalName, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
						encoder.Save(fileStream);
					}


					// Update the progress bar
					runningCount++;
					this._UpdateProgress(runningCount);
				}
			}
			catch (Exception exception)
			{
				// Any failure ends the whole export; the handling runs on the UI thread.
				this.Dispatcher.BeginInvoke( new Action( () => this._ExceptionDidOccurDuringExport( exception ) ) );
				return;
			}

			// Reached only when every page was written without cancelling; it opens the export
			// folder.
			System.Diagnostics.Process.Start(this._exportFolderPath);

			this.Dispatcher.BeginInvoke( new Action( this._CloseAfterExport ) );
		}

		/// <summary>
		/// Exceptions the did occur during export.
		/// </summary>
		/// <param name="exception">The exception.</param>
		private void _ExceptionDidOccurDuringExport( Exception exception )
		{
			// Access errors are shown to the user, other errors are only logged, and the window
			// closes in both cases.
			if ( exception is UnauthorizedAccessException )
				MessageBox.Show( exception.Message );
			else
				Logger.Shared.Log( LogSeverity.Error, exception );

			this._CloseAfterExport();
		}

		/// <summary>
		/// Closes the after export.
		/// </summary>
		private void _CloseAfterExport()
		{
			// Clearing the thread field first makes OnClosing skip the confirmation prompt.
			this._exportThread = null;
			this._snapshotter = null;
			this.Close();
		}

		/// <summary>
		///  This method disables the UI and displays the progress bar.
		/// </summary>
		private void _ShowProgress()
		{
			// Nothing enables these controls again, because the window closes when the export
			// ends.
			this.progressGrid.Visibility = Visibility.Visible;
			this.okButton.IsEnabled = false;
			this.widthEditBox.IsEnabled = false;
			this.heightEditBox.IsEnabled = false;
			this.rangeEditor.IsEnabled = false;
			this.allSlidesRadio.IsEnabled = false;
			this.slidesRangeRadio.IsEnabled = false;
			this.sizeSelectionCombobox.IsEnabled = false;
			this.optionsGroupBox.IsEnabled = false;
		}

		private void _sizeSelectionComboBox_OnSelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			int selectionIndex = this.sizeSelectionCombobox.SelectedIndex;
			int count = _defaultSizes.Count();

			// A preset index fills the boxes and locks them, so index 2 gives 1920×1080; a higher
			// index unlocks them and restores the last saved custom size.
			if ( selectionIndex < count )
			{
				this.widthEditBox.IsEnabled = false;
				this.widthEditBox.Value = (decimal)(this._defaultSizes[sizeSelectionCombobox.SelectedIndex].Width);
				this.heightEditBox.IsEnabled = false;
				this.heightEditBox.Value = (decimal)(this._defaultSizes[sizeSelectionCombobox.SelectedIndex].Height);
			}
			else
			{
				this.widthEditBox.IsEnabled = true;
				this.widthEditBox.Value = (decimal)(Settings.Shared.ExportSlidesSize.Width);
				this.heightEditBox.IsEnabled = true;
				this.heightEditBox.Value = (decimal)(Settings.Shared.ExportSlidesSize.Height);
			}
		}
	}
}
