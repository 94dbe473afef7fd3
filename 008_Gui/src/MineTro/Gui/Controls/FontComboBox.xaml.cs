/*
 * A user control that lists fonts in an editable combo box, grouped by category with theme fonts
 * and regular fonts kept apart. It fills its Fonts collection from the shared FontListProvider
 * once that provider reports it is initialized. If the main window supplies a font set and
 * EnableThemeFonts is true, that set's theme fonts are added too. Changes to the provider's font
 * collection, to the main window's font set or to EnableThemeFonts rebuild the list. Unloaded
 * detaches these subscriptions, and the next Loaded attaches them again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using MineTro.Wpf;
using MineTro.Data;
namespace MineTro.Gui.Controls
{
    public partial class FontComboBox : UserControl
    {
        public static readonly DependencyProperty FontsProperty = DependencyProperty.Register(
          "Fonts", typeof(ObservableCollection<NMFont>), typeof(FontComboBox), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
          "Command", typeof(ICommand), typeof(FontComboBox), new UIPropertyMetadata(GuiCommands.FontFamily));

        public static readonly DependencyProperty EnableThemeFontsProperty = DependencyProperty.Register(
         "EnableThemeFonts", typeof(bool), typeof(FontComboBox), new UIPropertyMetadata(true));
        public FontComboBox()
        {
            InitializeComponent();
            LoadFontsWhenInitialized();
            Loaded += FontComboBox_Loaded;
            Unloaded += FontComboBox_Unloaded;
        }

        /// <summary>
        /// Set by Unloaded so that Loaded reloads only after handlers were detached; the
        /// constructor already handles the first load.
        /// </summary>
        bool isUnloaded;

        void FontComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isUnloaded)
                return;
            isUnloaded = false;
            LoadFontsWhenInitialized();
        }

        /// <summary>
        /// If the provider is not ready yet, loading is deferred to its Initialized event, which
        /// calls LoadFonts.
        /// </summary>
        void LoadFontsWhenInitialized()
        {
            if (FontListProvider.Instance.IsInitialized)
                LoadFonts();
            else
                FontListProvider.Instance.Initialized += new EventHandler(LoadFontsFromProvider);
        }

        void FontComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            isUnloaded = true;
            // Removing the handler is harmless if it was never attached, so Unloaded can run
            // whether or not loading was deferred.
            FontListProvider.Instance.Initialized -= LoadFontsFromProvider;
            if (FontListProvider.Instance.IsInitialized)
                FontListProvider.Instance.NMFonts.CollectionChanged -= NewFonts_CollectionChanged;
            if (CurrentFontSetProvider != null)
                CurrentFontSetProvider.FontSetChanged -= CurrentFontSetProvider_FontSetChanged;
        }



        /// <summary>
        /// Hooks the template's editable text box so that Return typed into it is swallowed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            comboBoxFonts.ApplyTemplate();
            TextBox editTextBox = comboBoxFonts.Template.FindName("PART_EditableTextBox", comboBoxFonts) as TextBox;
            if (editTextBox != null)
                editTextBox.KeyDown += new KeyEventHandler(editTextBox_KeyDown);
        }

        void editTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                e.Handled = true;
        }

        /// <summary>
        /// Rebuilds Fonts as the provider's fonts followed by the theme fonts. It needs Fonts to be
        /// non-null, which LoadFonts ensures, because the old collection is cleared first.
        /// </summary>
        void RefreshFontList()
        {
            List<NMFont> newFonts = new List<NMFont>();
            Fonts.Clear();
            newFonts.AddRange(FontListProvider.Instance.NMFonts);
            if (CurrentFontSetProvider != null && EnableThemeFonts && CurrentFontSetProvider.FontSet != null)
            {
                newFonts.AddRange(CurrentFontSetProvider.FontSet.ThemeFonts);
            }
            // A new collection gets a new default view, so grouping and sorting must be set up
            // again right after.
            Fonts = new ObservableCollection<NMFont>(newFonts);
            SetupFontsGroups();
        }

        void LoadFontsFromProvider(object sender, EventArgs e)
        {
            LoadFonts();
        }

        void LoadFonts()
        {
            Fonts = new ObservableCollection<NMFont>();
            RefreshFontList();
            SetupFontsGroups();
            // Reads the main window as the font set provider with no null check, so LoadFonts
            // expects that window to implement IFontSetProvider.
            CurrentFontSetProvider.FontSetChanged += CurrentFontSetProvider_FontSetChanged;
            FontListProvider.Instance.NMFonts.CollectionChanged += new NotifyCollectionChangedEventHandler(NewFonts_CollectionChanged);
        }

        void CurrentFontSetProvider_FontSetChanged(object sender, EventArgs e)
        {
            RefreshFontList();
        }

        void NewFonts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshFontList();
        }

        private void SetupFontsGroups()
        {
            var coll = System.Windows.Data.CollectionViewSource.GetDefaultView(Fonts);

            coll.GroupDescriptions.Clear();
            coll.SortDescriptions.Clear();
            coll.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            // The direction is chosen by comparing the two category strings, so the theme category
            // always sorts first. For example, if the all-fonts name sorts before the theme name,
            // the order is reversed to Descending.
            coll.SortDescriptions.Add(new SortDescription("Category", NMFont.AllFontsCategoryString.CompareTo(NMFont.ThemeFontsCategoryString) < 0 ? ListSortDirection.Descending : ListSortDirection.Ascending));
            // A secondary sort with no property name, applied within each category after the
            // category ordering.
            coll.SortDescriptions.Add(new SortDescription() { Direction = ListSortDirection.Ascending });
        }
        #region Properties

        public ObservableCollection<NMFont> RecentlyUsedFonts { get; set; }
        public ObservableCollection<NMFont> Fonts
        {
            get { return (ObservableCollection<NMFont>)GetValue(FontsProperty); }
            set { SetValue(FontsProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public NMFont SelectedFont
        {
            get
            {
                if (comboBoxFonts == null)
                    return null;
                return comboBoxFonts.SelectedValue as NMFont;
            }
        }
        /// <summary>
        /// Reads and writes the combo box's text, which can be typed text that matches no font,
        /// unlike SelectedFont.
        /// </summary>
        public string SelectedFontName
        {
            get { return comboBoxFonts.Text; }
            set { comboBoxFonts.Text = value; }
        }
        public bool EnableThemeFonts
        {
            get { return (bool)GetValue(EnableThemeFontsProperty); }
            set { SetValue(EnableThemeFontsProperty, value); }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The refresh reads the provider's fonts, so it runs only once the provider is
            // initialized.
            if (e.Property == EnableThemeFontsProperty && FontListProvider.Instance.IsInitialized)
                RefreshFontList();

        }
        #endregion


        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        void comboBoxFonts_DropDownClosed(object sender, EventArgs e)
        {
            ControlTemplate p = comboBoxFonts.Template;
            if (p != null)
            {
                TextBox editTextBox = comboBoxFonts.Template.FindName("PART_EditableTextBox", comboBoxFonts) as TextBox;
                if (editTextBox != null)
                {
                    // Clears any highlighted text after a pick by putting the caret at the start.
                    editTextBox.Select(0, 0);
                }
            }
            // Sends focus back to the command's target once the drop-down is closed.
            CommandTool.Execute(GuiCommands.FocusTarget, null, null);
        }

        /// <summary>
        /// Reads the main window on every access, so it is null whenever that window does not
        /// implement IFontSetProvider.
        /// </summary>
        IFontSetProvider CurrentFontSetProvider { get { return Application.Current.MainWindow as IFontSetProvider; } }

        /// <summary>
        /// Groups items by whatever NameSelector returns for them; if no selector is set, it
        /// returns null.
        /// </summary>
        private class FontGroupDescription : GroupDescription
        {
            internal GroupNameSelector NameSelector;

            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                if (NameSelector != null)
                    return NameSelector(item);
                return null;
            }

            internal delegate string GroupNameSelector(object item);
        }
    }
}
