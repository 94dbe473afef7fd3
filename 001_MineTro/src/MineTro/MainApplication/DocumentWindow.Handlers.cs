/*
 * Nested helper classes of DocumentWindow. A drop-down ribbon button wrapper translates image
 * position and size between this application's enums and the DevComponents button. A single-map
 * selection service re-raises the map view's selection events and can widen the selection to
 * related nodes. Small state classes keep the fields that update-check, download, install-on-exit,
 * focus, theme and extension-list callbacks need. ConverterJob runs a file conversion on a worker
 * thread, reports progress, and ends on Owner's dispatcher, where it opens the result and disposes
 * the temporary file.
 */
namespace MineTro.MainApplication {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui;
using MineTro.Gui.View;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using MineTro.Wpf.Controls;
using MineTro.MainApplication.Update;
using MineTro.MainApplication.ImportExport;
using Theme = MineTro.Data.Theme;
using Map = MineTro.Data.Map;
using ExtensionMethods = MineTro.ExtensionMethods;

/// <summary>
/// Interaction logic for DocumentWindow.xaml
/// </summary>
public partial class DocumentWindow : RibbonWindow, IApplicationContext, ISelectionService, IColorSetProvider, IFontSetProvider, IPluginHost, IUIProvider, ISearchResultNavigator, INotifyPropertyChanged {
	public partial class RibbonButtonWrapper : GuiCommand, IRibbonButton {


		/// <summary>
		/// Header and image factories and the command are stored before CreateNMButtonDropdown
		/// receives this wrapper, so they are already set if that call reads them. The drop-down is
		/// set to expand its content rather than expand inline.
		/// </summary>
		public RibbonButtonWrapper(Func<object> createHeader, Func<object> createImage, NMCommand command) {
			CreateHeader = createHeader;
			CreateImage = createImage;
			NMCommand = command;
			DropDownButton = CreateNMButtonDropdown(this);

			DropDownButton.ContentExpands = true;
			DropDownButton.InlineExpand = false;
		}

		/// <summary>
		/// Left and Right are mirrored between the two enums in both directions, so values
		/// round-trip. For example, setting Left stores the library's Right, and the getter maps
		/// that back to Left. Top and any unlisted library value read as Top.
		/// </summary>
		public RibbonButtonImagePosition ImagePosition
		{
			get
			{
				switch (DropDownButton.ImagePosition)
				{
					case eButtonImagePosition.Bottom:
						return RibbonButtonImagePosition.Bottom;
					case eButtonImagePosition.Left:
						return RibbonButtonImagePosition.Right;
					case eButtonImagePosition.Right:
						return RibbonButtonImagePosition.Left;
					default:
						return RibbonButtonImagePosition.Top;
				}
			}
			// Each position also fixes the expand side: Bottom and Right expand to the right,
			// while Left and Top expand to the left.
			set
			{
				switch (value)
				{
					case RibbonButtonImagePosition.Bottom:
						DropDownButton.ImagePosition = eButtonImagePosition.Bottom;
						DropDownButton.ExpandPosition = eExpandPosition.Right;
						break;
					case RibbonButtonImagePosition.Left:
						DropDownButton.ImagePosition = eButtonImagePosition.Right;
						DropDownButton.ExpandPosition = eExpandPosition.Left;
						break;
					case RibbonButtonImagePosition.Right:
						DropDownButton.ImagePosition = eButtonImagePosition.Left;
						DropDownButton.ExpandPosition = eExpandPosition.Right;
						break;
					default:
						DropDownButton.ImagePosition = eButtonImagePosition.Top;
						DropDownButton.ExpandPosition = eExpandPosition.Left;
						break;
				}
			}
		}

		public RibbonButtonDefaultImageSize ImageSize
		{
			get
			{
				// DropDownButton.Image must be a ContentPresenter. Size is inferred from its width
				// alone: 32 reads as Big, while 16 or an unset (NaN) width reads as Small.
				var imageHost = DropDownButton.Image as ContentPresenter;
				if (imageHost.Width > 16)
				{
					return RibbonButtonDefaultImageSize.Big;
				}
				else
				{
					return RibbonButtonDefaultImageSize.Small;
				}

			}
			set
			{
				ContentPresenter imageHost = (DropDownButton.Image as ContentPresenter);
				// Big gives 32 by 32 and Small gives 16 by 16, which the getter's
				// greater-than-16 test reads back correctly.
				double size = value == RibbonButtonDefaultImageSize.Big ? 32 : 16;
				imageHost.Width = size;
				imageHost.Height = size;
			}
		}
	}

	private partial class MapSelectionService : ISelectionService {
		public MapSelectionService(MapView map, bool selectChildTypes) {
			MapView = map;
			IncludeRelatedNodes = selectChildTypes;
			// The map view's selection event is re-raised as SelectedTopicNodesChanged with this
			// service as sender. The handler is copied to a local first so a concurrent
			// unsubscribe cannot null it between the check and the call.
			MapView.SelectedNodesChanged += (sender, args) => {
				var handler = SelectedTopicNodesChanged;
				if (handler != null) {
					handler(this, args);
				}
			};
		}

		private MapView MapView { get; set; }
		private bool IncludeRelatedNodes { get; set; }

		public IEnumerable<IMap> SelectedMaps {
			get {
				// The map is always the view's single map, so this is always a one-element array.
				return new[] { MapView.Map };
			}
		}

		public event EventHandler SelectedMapsChanged;
		
		public IEnumerable<ITopicNode> SelectedTopicNodes {
			get {
				if (IncludeRelatedNodes)
				{
					// When widening, each selected node adds every node of its own kind. A
					// default-type topic adds all default-type topics at its level, a callout adds
					// all callouts, a floating topic adds all floating topics, and a link line
					// adds all link lines. Only the first matching kind counts. The loop walks a
					// snapshot array because newList grows inside it.
					var newList = MapView.SelectedNodes.ToList();
					foreach (var node in newList.ToArray()) {
					 if (node.IsDefaultTopicType) {
							newList.AddRange(MapView.Map.AllTopicNodes.Where(e => e.IsDefaultTopicType && e.Level == node.Level));
					 } else if (node.IsCallout) {
						 newList.AddRange(MapView.Map.AllTopicNodes.Where(e => e.IsCallout));
						} else if (node.IsFloatingTopic) {
							newList.AddRange(MapView.Map.FloatingTopics);
						} else if (node.IsLinkLine) {
							newList.AddRange(MapView.Map.LinkLines);
						}
					}
					// Distinct removes repeats, such as the selected node itself coming back from
					// its own group.
					return newList.Distinct().ToArray();
				}
				// Without widening, the view's own selection is returned unchanged.
				return MapView.SelectedNodes;
	 }
		}

		public event EventHandler SelectedTopicNodesChanged;
	}

	private sealed class CheckUpdateState {
		public UpdateProgressWindow ProgressWindow;
		public DocumentWindow Owner;
		public bool IsCancelled;

		public void HandleUpdateResult(object sender, GenericEventArgs<UpdateManifest> args) {
			ExtensionMethods.Send(Owner, () => {
				if (ProgressWindow != null) {
					ProgressWindow.Close();
				}

				// A null manifest means no update was found. The about dialog is shown only if the
				// check was not cancelled. A found update is always offered, even after a cancel.
				if (args.Value == null && !IsCancelled) {
					Owner.ShowAboutDialog();
				} else if (args.Value != null) {
					Owner.ShowUpdateAvailable(args.Value);
				}
			});
		}

		public void HandleUpdateError(object sender, GenericEventArgs<Exception> args) {
			ExtensionMethods.Send(Owner, () => {
				if (ProgressWindow != null) {
					ProgressWindow.Close();
				}
				// Message text is a localized prefix, a separator string and the exception's
				// message.
				MessageBox.Show(Application.Current.MainWindow, LocalizeStringExtension.Localize(StringTable.LookupString(38541)) + StringTable.LookupString(38573) + args.Value.Message, LocalizeStringExtension.Localize(StringTable.LookupString(40083)));
			});
		}
	}

	private sealed class LinkMenuHandler {
		public DocumentWindow Owner;
		public UpdateManifest Release;

		public void InstallRelease(object sender, EventArgs e) {
			// The flag tells StartUpdateDownload whether to close after installing: false here,
			// true in InstallReleaseAndClose.
			Owner.StartUpdateDownload(Release, false);
		}

		public void InstallReleaseAndClose(object sender, EventArgs e) {
			Owner.StartUpdateDownload(Release, true);
		}

		public void OpenReleaseWebsite(object sender, EventArgs e) {
			MineTro.Utils.Shell.OpenWebBrowser(Release.ReleaseNotes);
		}
	}

	private sealed class ClosingHandler {
		public UpdateChecker Loader;
		public UpdateProgressWindow ProgressWindow;
		public DocumentWindow Owner;
		public bool IsCloseRequested;

		public void HandleLoadCompleted(object sender, UpdateChecker.DownloadedEventArgs args) {
			// The barrier makes sure IsCloseRequested and Owner.isCheckingForUpdates are read
			// fresh, since they may be written on another thread.
			Thread.MemoryBarrier();
			// When closing and no check is running, the installer is only scheduled for exit and
			// no UI is shown.
			if (IsCloseRequested && !Owner.isCheckingForUpdates) {
				DocumentWindow.ScheduleInstallOnExit(Loader, args.Path);
				return;
			}

			ExtensionMethods.Send(Application.Current, () => {
				if (IsCloseRequested) {
					ProgressWindow = DocumentWindow.CreateUpdateProgressWindow(Loader);
					ProgressWindow.Show();
				}

				// If the user keeps any document open, the progress window closes and installation
				// is deferred to exit. Otherwise the installer's second argument is true only when
				// no close was requested.
				if (!(Application.Current as App).QueryCloseAllDocuments()) {
					ProgressWindow.Close();
					DocumentWindow.ScheduleInstallOnExit(Loader, args.Path);
					return;
				}

				Loader.LaunchInstaller(args.Path, !IsCloseRequested);
			});
		}
	}

	private sealed class ErrorMessageHandler {
		public GenericEventArgs<Exception> Error;

		public void ShowError() {
			MessageBox.Show(Application.Current.MainWindow, LocalizeStringExtension.Localize(StringTable.LookupString(38568)) + StringTable.LookupString(38573) + Error.Value.Message, LocalizeStringExtension.Localize(StringTable.LookupString(40083)));
		}
	}

	private sealed class InstallOnExitState {
		public UpdateChecker Loader;
		public string FilePath;

		public void RequestOpen() {
			ExtensionMethods.Send(Application.Current, OpenDocumentIfAllowed);
		}

		public void OpenDocumentIfAllowed() {
			// The installer is started only after every open document has agreed to close.
			// Otherwise this returns and nothing happens.
			if (!(Application.Current as App).QueryCloseAllDocuments()) {
				return;
			}
			DocumentWindow.CreateUpdateProgressWindow(Loader).Show();
			Loader.LaunchInstaller(FilePath, false);
		}
	}

	private sealed class ProgressWindowState {
		public UpdateProgressWindow ProgressWindow;

		public void HandleProgressChanged(object sender, UpdateChecker.ProgressEventArgs args) {
			ProgressWindow.SetProgress(args.Status, args.Percent, args.HasPercent);
		}
	}

	private sealed class FocusTopicContext {
		public DocumentWindow View;
		public ITopicNode Node;

		/// <summary>
		/// Focus is restored only if Node is still the first selected topic on the first selected
		/// map. If the selection changed in the meantime, it is left alone.
		/// </summary>
		public void RestoreTopicFocus() {
			if (View.SelectedMaps.FirstOrDefault() != Node.Map || View.SelectedTopicNodes.FirstOrDefault() != Node) {
				return;
			}
			View._documentView.SelectedView.FocusOnTopic(Node as TopicNode);
		}
	}

	private sealed class ThemeChangeHandler {
		public Theme NewTheme;
		public DocumentWindow Owner;

		public void ReplaceTheme(object sender, EventArgs e) {
			Theme oldTheme = Owner.themeEditorMapView.Map.Theme;
			// Every map whose theme Id matches the old one (case-insensitively) switches to
			// NewTheme inside one undo group, so a single undo reverts them all.
			using (UndoManager.BeginGroup(Owner._documentView.Document)) {
				foreach (Map map in Owner._documentView.Document.Maps) {
					if (string.Equals(map.Theme.Id, oldTheme.Id, StringComparison.InvariantCultureIgnoreCase)) {
						map.Theme = NewTheme;
					}
				}
			}

			// Favorite status is read before the old custom theme is deleted and is then given to
			// the replacement.
			bool wasFavorite = DataProvider.IsFavorite(oldTheme);
			DataProvider.DeleteCustomTheme(oldTheme);
			DataProvider.AddAndSaveNewTheme(NewTheme);
			if (wasFavorite) {
				DataProvider.Favorite(NewTheme);
			}
			Owner.RefreshThemes();
		}

		public void AddTheme(object sender, EventArgs e) {
			DataProvider.AddAndSaveNewTheme(NewTheme);
			Owner.RefreshThemes();
		}
	}

	private sealed class ThemeFilter {
		public List<string> ExcludedThemeNames;
		public List<string> ReservedThemeNames;

		public bool IsNotExcluded(KeyValuePair<string, Theme> entry) {
			// An entry is excluded if its key appears in either list. The comparison is
			// case-sensitive, and the union is rebuilt on each call.
			return !ExcludedThemeNames.Union(ReservedThemeNames).Contains(entry.Key);
		}
	}

	private sealed class ExtensionListAppender {
		public List<string> Extensions;
		public DocumentWindow Owner;

		public void AppendExtensions(IFileConverter converter) {
			ExtensionMethods.ForEach(converter.FileExtensions, AppendExtension);
		}

		public void AppendExtension(string extension) {
			// Each extension gets the string-table prefix and is appended to the shared Extensions
			// list.
			Extensions.Add(StringTable.LookupString(38870) + extension);
		}
	}

	private sealed class ExtensionListBuilder {
		public List<string> Extensions;
		public DocumentWindow Owner;

		public void AppendExtensions(IFileConverter converter) {
			ExtensionMethods.ForEach(converter.FileExtensions, AppendExtension);
		}

		public void AppendExtension(string extension) {
			Extensions.Add(StringTable.LookupString(38870) + extension);
		}
	}

	private sealed class ExtensionMatcher {
		public string Target;

		public bool MatchesTarget(string value) {
			// Matching is culture-invariant and ignores case.
			return string.Equals(Target, value, StringComparison.InvariantCultureIgnoreCase);
		}
	}

	/// <summary>
	/// Shared by the worker running RunConversion and the UI thread running the cancel, progress and
	/// completion callbacks. HasFailed, set by a cancel or any error, stops CompleteConversion from
	/// opening the result.
	/// </summary>
	private sealed class ConverterJob {
		public TemporaryFile TemporaryFile;
		public bool HasFailed;
		public ProgressBarWindow ProgressWindow;
		public DocumentWindow Owner;
		public IFileConverter Converter;
		public string FilePath;
		public bool ConvertToTemp;
		public bool OpenAfterConversion;

		public void OnCancelClicked(object sender, RoutedEventArgs e) {
			// Failure is marked before cancelling so completion never opens a partial file.
			// Disabling the button blocks repeated cancels.
			HasFailed = true;
			Converter.Cancel();
			ProgressWindow.CancelButton.IsEnabled = false;
		}

		public void RunConversion() {
			try {
				try {
					Converter.ProgressChanged += HandleConversionProgress;
					// With ConvertToTemp, the source FilePath is converted into the temporary
					// file. When the result will not replace FilePath and needs an upgrade, it is
					// upgraded into a second temporary file and copied back over the first.
					// Otherwise the temporary file is written out to FilePath.
					if (ConvertToTemp) {
						Converter.Convert(FilePath, TemporaryFile.Path);
						if (!OpenAfterConversion && Owner.NeedsUpgrade(TemporaryFile.Path)) {
							using (var upgradedFile = new TemporaryFile()) {
								new UpgradeConverter().Convert(TemporaryFile.Path, upgradedFile.Path);
								System.IO.File.Copy(upgradedFile.Path, TemporaryFile.Path, true);
							}
						}
					} else {
						try {
							Converter.Convert(TemporaryFile.Path, FilePath);
						} catch (System.IO.IOException ioException) {
							ExtensionMethods.Send(Owner, () => Owner.ShowSaveError(ioException, FilePath));
							HasFailed = true;
						} catch (UnauthorizedAccessException accessException) {
							ExtensionMethods.Send(Owner, () => Owner.ShowSaveError(accessException, FilePath));
							HasFailed = true;
						}
					}
				} catch (Exception ex) {
					// Any other error is logged with the path, the converter's format name and the
					// message, and marks the job failed.
					Logger.Shared.Log(LogSeverity.Error, ExtensionMethods.FormatWith(StringTable.LookupString(38604), FilePath, Converter.FriendlyFileFormatName, ex.Message), ex);
					HasFailed = true;
				}
			} finally {
				// Completion is always queued on Owner's dispatcher, so the progress window closes
				// and the temporary file is disposed even after a failure.
				Owner.Dispatcher.BeginInvoke(new Action(CompleteConversion));
			}
		}

		public void HandleConversionProgress(object sender, ProgressChangedEventArgs args) {
			// The percentage is passed in as the action's argument. The first update turns off the
			// indeterminate bar. Only a string UserState changes the status text.
			Owner.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<int>(percent => {
				ProgressWindow.ProgressBar.IsIndeterminate = false;
				ProgressWindow.ProgressBar.Value = percent;
				if (args.UserState is string) {
					ProgressWindow.StatusText = args.UserState as string;
				}
			}), args.ProgressPercentage);
		}

		public void CompleteConversion() {
			ProgressWindow.Close();
			// Only a successful conversion into the temporary file is opened. With
			// OpenAfterConversion the document then points at the original FilePath. FilePath is
			// added to recent files in both cases.
			if (ConvertToTemp && !HasFailed) {
				DocumentManager manager = Owner.OpenDocumentFile(TemporaryFile.Path, true, false);
				if (OpenAfterConversion) {
					manager.DocumentFilePath = FilePath;
				}
				DocumentManager.AddToRecentFiles(FilePath);
			}
			TemporaryFile.Dispose();
		}
	}
}
}
