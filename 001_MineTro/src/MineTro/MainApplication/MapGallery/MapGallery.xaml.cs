/*
 * Lists the loader's maps, keeps SelectedDocument in step with the list selection, and runs
 * Command on a double-click or on the open button after closing any backstage menu around it.
 * Assigning Loader shows data already loaded, then subscribes to the loader's data and error
 * events so that later loads refill the shared collectionMaps source or show the error prompt.
 * Each new selection resets the thumbnails and sets the open button title and whether the big
 * image can be enlarged, using IGalleryExtraInfomationProvider when the loader has it. Retry hides
 * the error and asks the loader to reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Wpf.Controls;
using MineTro.DocumentMetadata;
using MineTro.Utils;
using MineTro.Wpf;
using DevComponents.WpfRibbon;
using System.Windows.Media.Animation;
using MineTro.Gui;
using Artefact.Animation;
namespace MineTro.MainApplication.MapGallery
{
    // It cannot be obsfucated because it's set by control template
    [DoNotObfuscate]
    public partial class MapGallery : UserControl, ICommandSource
    {
       
        /// <summary>
        /// Registered with a change callback, so every assignment of Loader, whether from code or a
        /// binding, wires the control to the new loader through LoadDataLoader.
        /// </summary>
        public static DependencyProperty LoaderProperty = DependencyProperty.Register(
            "Loader",
            typeof(IGalleryMapLoader),
            typeof(MapGallery),
            new PropertyMetadata(LoaderPropertyChanged));

        public static readonly DependencyProperty SelectedDocumentProperty;
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;

        public IGalleryMapLoader Loader
        {
            get { return (IGalleryMapLoader)GetValue(LoaderProperty); }
            set { SetValue(LoaderProperty, value); }
        }
        /// <summary>
        /// Command defaults to null, so TriggerCommand only closes the backstage until a command is
        /// assigned.
        /// </summary>
        static MapGallery()
        {
            SelectedDocumentProperty =
                DependencyProperty.Register("SelectedDocument",
                                            typeof(documentinfo),
                                            typeof(MapGallery));
            CommandProperty = DependencyProperty.Register(
                "Command", typeof(ICommand), typeof(MapGallery), new PropertyMetadata((object)null));
            CommandParameterProperty = DependencyProperty.Register(
                "CommandParameter", typeof(object), typeof(MapGallery));
        }

        private static void LoaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapGallery gallery = (MapGallery)d;
            IGalleryMapLoader oldLoader = e.OldValue as IGalleryMapLoader;
            if (oldLoader != null)
            {
                oldLoader.DataChanged -= new EventHandler(gallery.Loader_DataChanged);
                oldLoader.ErrorOccured -= gallery.Loader_ErrorOccured;
            }
            gallery.LoadDataLoader();
        }

        public MapGallery()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MapGallery_Loaded);
            // SelectedDocument follows galleryList.SelectedItem, so consumers can read the current
            // pick without handling SelectionChanged.
            Binding binding = new Binding();
            binding.Source = galleryList;
            binding.Path = new PropertyPath("SelectedItem");
            SetBinding(SelectedDocumentProperty, binding);
            // A double-click on the list takes the same path as the open button.
            galleryList.MouseDoubleClick += new MouseButtonEventHandler(MapGallery_MouseDoubleClick);
        }
       [DoNotObfuscate]
        private void MapGallery_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TriggerCommand();
        }

        private void TriggerCommand()
        {
            CloseBackstage();
            if (Command != null)
            {
                // A RoutedCommand is executed against CommandTarget so routing starts there; a
                // null target makes WPF route from the element with keyboard focus.
                if (Command is RoutedCommand)
                {
                    (Command as RoutedCommand).Execute(CommandParameter, CommandTarget);
                }
                else
                {
                    Command.Execute(CommandParameter);
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree and stops at the first BackstageContentAdorner. It closes that
        /// adorner's ButtonDropDown popup only when the adorner has an ApplicationMenu. Without
        /// such an ancestor, it does nothing.
        /// </summary>
        private void CloseBackstage()
        {
            DependencyObject o = VisualTreeHelper.GetParent(this);
            while (o != null)
            {
                if (o is BackstageContentAdorner)
                {
                    BackstageContentAdorner adorner = o as BackstageContentAdorner;
                    if (adorner.ApplicationMenu == null)
                    {
                        return;
                    }
                    // Deferred to the dispatcher so the popup closes after the current click or
                    // double-click has been handled, not while it is still being processed.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        (adorner.ApplicationMenu as ButtonDropDown).IsPopupOpen = false;
                    }));
                    return;
                }

                o = VisualTreeHelper.GetParent(o);
            }
        }
        [DoNotObfuscate]
        private void MapGallery_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first map once the control is loaded. With no items yet, nothing is
            // selected.
            if (galleryList.Items.Count > 0)
            {
                galleryList.SelectedIndex = 0;
            }
        }         

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void LoadDataLoader()
        {
            // A loader that finished before it was attached is shown at once; later loads arrive
            // through DataChanged.
            if (Loader == null)
            {
                return;
            }
            if (Loader.IsDataLoaded)
            {
                Loading_Completed();
            }

            Loader.DataChanged += new EventHandler(Loader_DataChanged);
            Loader.ErrorOccured += Loader_ErrorOccured;
            // An error the loader already recorded is shown immediately rather than waiting for
            // another ErrorOccured.
            if (Loader.Error != null)
            {
                ShowError(Loader.Error);
            }
        }

        [DoNotObfuscate]
        private void Loader_ErrorOccured(object sender, EventArgs e)
        {
            ShowError(Loader.Error);
        }

        private void ShowError(Exception e)
        {
            errorPrompt.Visibility = Visibility.Visible;
            // The exception message is appended directly to the localized prefix, with no
            // separator added here.
            errorMessage.Text = "common.errormaploadexception".Localize() + e.Message;
        }

        /// <summary>
        /// The loading prompt is hidden even when Data is null, which leaves the list unchanged.
        /// The documents are copied into a new list, so the extra item can be appended without
        /// touching the loader's data. Replacing Source makes the list rebuild as a whole. Example:
        /// three documents plus a customized item give four entries, with the customized item last.
        /// </summary>
        private void Loading_Completed()
        {
            loadingPrompt.Visibility = Visibility.Collapsed;
            if (Loader.Data == null)
            {
                return;
            }
            CollectionViewSource collectionMaps = this.FindResource("collectionMaps") as CollectionViewSource;
            List<object> dataItems = new List<object>(Loader.Data.document);
            IGalleryExtraInfomationProvider extraLoader = Loader as IGalleryExtraInfomationProvider;
            CustomizedItem item = extraLoader == null ? null : extraLoader.CustomizedItem;
            if (item != null)
            {
                dataItems.Add(item);
            }
            collectionMaps.Source = dataItems;
        }

        /// <summary>
        /// Depth-first search using an explicit stack. It matches the exact runtime type, so
        /// subclasses don't count. Children are pushed in order, so later siblings are visited
        /// first. It returns null when nothing matches.
        /// </summary>
        private FrameworkElement FindFirstElementInVisualTree(Type type, FrameworkElement parentElement)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(parentElement);
            while (stack.Count > 0)
            {
                FrameworkElement element = stack.Pop();
                if (element.GetType() == type) { return element; }
                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject obj = VisualTreeHelper.GetChild(element, i);
                    if (obj is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)obj);
                    }
                }
            }
            return null;
        }


        private void Loader_DataChanged(object sender, EventArgs e)
        {
           Loading_Completed();
        }

        [DoNotObfuscate]
        private void nextSlide_Click(object sender, RoutedEventArgs e)
        {
            // The loop returns on its first pass, so at most one step is taken. Example: with 5
            // thumbnails, max is 4, and at index 4 nothing moves. With an empty list, max is -1
            // and nothing moves.
            int index = mapThumbList.SelectedIndex;
            int max = mapThumbList.Items.Count - 1;
            while (index < max)
            {
                mapThumbList.SelectedIndex += 1;
                mapThumbList.ScrollIntoView(mapThumbList.SelectedItem);
                return;
            }
        }
        [DoNotObfuscate]
        private void prevSlide_Click(object sender, RoutedEventArgs e)
        {
            // At index 0, or -1 with no selection, nothing moves; otherwise it steps back once and
            // scrolls the thumbnail into view.
            int index = mapThumbList.SelectedIndex;
            int min = 0;
            while (index > min)
            {
                mapThumbList.SelectedIndex -= 1;
                mapThumbList.ScrollIntoView(mapThumbList.SelectedItem);
                return;
            }
        }
        [DoNotObfuscate]
        private void fullScreenViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapses only when the fade to 0 completes, so the viewer stays visible and still
            // receives clicks while it fades.
            fullScreenViewer.AlphaTo(0, 0.3).OnComplete(
                (item, amountDone) => fullScreenViewer.Visibility = Visibility.Collapsed);
        }
        [DoNotObfuscate]
        private void bigImageViewBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Enlarging is refused when there is no image, when the selection is not a
            // documentinfo, or when the provider reports the preview as an icon. The last check
            // matches the cursor and tooltip set in galleryList_SelectionChanged.
            if (bigImage.Image == null) { return; }

            documentinfo doc;
            doc = galleryList.SelectedItem as documentinfo;
            if (doc == null) { return; }
            IGalleryExtraInfomationProvider extraLoader = Loader as IGalleryExtraInfomationProvider;
            if (extraLoader != null)
            {
                IGalleryExtraInfomationProvider provider = Loader as IGalleryExtraInfomationProvider;
                if (provider.PreviewImageIsIcon(doc))
                {
                    return;
                }
            }
            fullScreenViewer.Visibility = Visibility.Visible;
            // Opacity is reset to 0 first so the fade always starts from transparent, even if an
            // earlier fade left it at 1.
            fullScreenViewer.Opacity = 0;
            fullScreenViewer.AlphaTo(1, 0.3);
        }

        /// <summary>
        /// If click on an extra item (appended to document list by user), clicking big image won't enlarge it.
        /// </summary>
        [DoNotObfuscate]
        private void galleryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            documentinfo doc;
            doc = galleryList.SelectedItem as documentinfo;
            // A selection that isn't a documentinfo is reverted to the previous item when that
            // item was a documentinfo. Setting SelectedItem raises SelectionChanged again, and
            // that call takes the document path below.
            if (doc == null)
            {
                if (e.RemovedItems.Count > 0)
                {
                    if (e.RemovedItems[0] is documentinfo)
                    {
                        galleryList.SelectedItem = e.RemovedItems[0];
                        return;
                    }
                }
                galleryList.SelectedIndex = 0;
                return;
            }
            // Each newly chosen map starts at its first thumbnail.
            mapThumbList.SelectedIndex = 0;
            if (Loader is IGalleryExtraInfomationProvider)
            {
                IGalleryExtraInfomationProvider extraLoader = Loader as IGalleryExtraInfomationProvider;
                openButton.Content = extraLoader.GetOpenButtonTitle(doc);
                // Icon previews get no tooltip and the default cursor, showing that clicking them
                // will not enlarge anything.
                if (extraLoader.PreviewImageIsIcon(doc))
                {
                    ToolTipService.SetIsEnabled(bigImage, false);
                    bigImage.Cursor = null;
                    return;
                }
            } else
            {
                openButton.Content = "button.open".Localize();
            }
            // Real previews get a tooltip and a hand cursor to show they can be enlarged.
            ToolTipService.SetIsEnabled(bigImage, true);
            bigImage.Cursor = Cursors.Hand;
        }

        public documentinfo SelectedDocument
        {
            get { return (documentinfo)GetValue(SelectedDocumentProperty); }
            set { SetValue(SelectedDocumentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// A plain CLR property rather than a dependency property, so it can't be bound. It is read
        /// only when Command is a RoutedCommand.
        /// </summary>
        public IInputElement CommandTarget { get; set; }

        [DoNotObfuscate]
        private void openButton_Click(object sender, RoutedEventArgs e)
        {
            TriggerCommand();
        }

        [DoNotObfuscate]
        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the error prompt is hidden; the loading prompt is not shown again. A failed
            // reload shows the error again through ErrorOccured.
            errorPrompt.Visibility = Visibility.Collapsed;
            Loader.Reload();
        }

        [DoNotObfuscate]
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Hyperlink.Click bubbles up from the description content, and OriginalSource is the
            // link that was clicked. Links without a NavigateUri are ignored; other links open in
            // the external browser.
            var hyperlink = e.OriginalSource as Hyperlink;
            if (hyperlink != null)
            {
                if (hyperlink.NavigateUri != null)
                {
                    Shell.OpenWebBrowser(hyperlink.NavigateUri.ToString());
                    return;
                }
            }
        }
    }
}
