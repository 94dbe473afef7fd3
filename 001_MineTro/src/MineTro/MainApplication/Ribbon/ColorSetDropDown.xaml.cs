/*
 * A ribbon drop-down that lists color sets under localized group headings, sorted by
 * ColorSetComparer. The list is rebuilt in place on load and each time the popup opens. It
 * combines DataProvider's sets with those used by the maps of the hosting DocumentWindow. Item
 * buttons carry their ColorSet in Tag and pass delete, add and edit requests to DataProvider or
 * GuiCommands.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Utils;

namespace MineTro.MainApplication.Ribbon
{
    /// <summary>
    /// Interaction logic for ColorSetDropDown.xaml
    /// </summary>
    public partial class ColorSetDropDown
    {
        public ColorSetDropDown()
        {
            InitializeComponent();
            ColorSets = new ObservableCollection<ColorSet>();
            Loaded += OnLoad;
        }

        #region Private fields and properties

        private DocumentWindow _documentWindow;

        private DocumentWindow Window
		{
			get { return _documentWindow; }
			set { _documentWindow = value; }
		}

        #endregion

        void OnLoad( object sender, RoutedEventArgs e )
        {
            // Detaching stops the grouping and sort from being added a second time if Loaded fires
            // again.
            Loaded -= OnLoad;
            // This is null when the hosting window is not a DocumentWindow, and then only
            // DataProvider's sets are listed.
            DocumentWindow window = System.Windows.Window.GetWindow( this ) as DocumentWindow;
            Window = window;
            CreateGrouping();
            
            RefreshButtonList();
        }

        void CreateGrouping()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView( ColorSets ) as System.Windows.Data.ListCollectionView;
            // Local built-in sets go under the "LocalTemplate" text, other local sets under
            // "LocalTemplates" and non-local sets under "Other"; an item that is not an
            // IColorSetFontSet is its own group key.
            view.GroupDescriptions.Add( new System.Windows.Data.PropertyGroupDescription( null, new Wpf.GenericConverter( b =>
            {
                var t = b as IColorSetFontSet;
                if( t != null )
                {
                    if( DataProvider.IsLocalSet( t ) )
                    {
                        if( t.IsBuiltInSet )
                        {
                            return LocalizeStringExtension.Localize(("LocalTemplate"));
                        }
                        else
                        {
                            return LocalizeStringExtension.Localize(("LocalTemplates"));
                        }
                    }
                    else
                    {
                        return LocalizeStringExtension.Localize(("Other"));
                    }
                }
                return b;
            })));
            // Grouping and sort belong to the default view of this collection instance, which is
            // why RefreshButtonList refills it rather than assigning a new one.
            view.CustomSort = new ColorSetComparer();
        }

        protected override void OnIsPopupOpenChanged(bool oldValue, bool newValue)
        {
            base.OnIsPopupOpenChanged(oldValue, newValue);
            // Refreshing on every open picks up sets that were added, deleted or changed since the
            // last open.
            if (newValue)
            {
                RefreshButtonList();
            }
        }

        bool ContainsTheme( IColorSetFontSet t )
        {
        	// Ids are matched with an invariant case-insensitive comparison, so "Blue" and "blue"
        	// count as the same set.
        	return ColorSets.Any(s => String.Equals(s.Id, t.Id, StringComparison.InvariantCultureIgnoreCase));
        }
        
        void RefreshButtonList()
        {
            // force refresh
            ObservableCollection<ColorSet> colorsets = ColorSets;
        	{
                colorsets.Clear();
                // DataProvider's sets come first, with no duplicate check.
                foreach (ColorSet colorSet in DataProvider.ColorSets)
                {
                    ColorSets.Add(colorSet);
                }
                
                // Add local ColorSets if there are such (i.e. if the Document window is open)
                if (Window != null && Window.Document != null)
                {
                    // Each map gives its own color set and its theme's color set. Distinct drops
                    // repeated instances by equality, and ContainsTheme then drops any whose Id is
                    // already listed.
                    var localColorSets = Window.Document.Maps.Cast<Map>().SelectMany(m => new[] { m.ColorSet, m.Theme.ColorSet }).Distinct();
                    foreach (var c in localColorSets)
                    {
                        // Local sets are skipped in this pass.
                        if (!DataProvider.IsLocalSet(c) && !ContainsTheme(c))
                            ColorSets.Add(c);
                    }

                    // Add the color sets of the current map that are not listed yet
                    if( Window.IsThemeEditorVisible )
                    {
                        // While the theme editor is shown, the current map's sets are added even
                        // if they are local, as long as their Id is not yet listed.
                        foreach( var c in new[] { Window.CurrentMap.ColorSet, Window.CurrentMap.Theme.ColorSet }.Distinct() )
                        {
                            if( !ContainsTheme( c ) )
                                ColorSets.Add( c );
                        }
                    }
                }
            }
        }

        public ObservableCollection<ColorSet> ColorSets
        {
            get { return (ObservableCollection<ColorSet>)GetValue(ColorSetsProperty); }
            set { SetValue(ColorSetsProperty, value); }
        }

        public static readonly DependencyProperty ColorSetsProperty =
            DependencyProperty.Register("ColorSets", typeof (ObservableCollection<ColorSet>),
                                        typeof (ColorSetDropDown), new UIPropertyMetadata(null));

        #region Event handlers

        [DoNotObfuscate]
        private void deleteColorSetButton_Click(object sender, RoutedEventArgs e)
        {
            ColorSet colorSet = (sender as FrameworkElement).Tag as ColorSet;
            // If the user does not confirm the deletion
            if (MessageBox.Show(LocalizeStringExtension.Localize(("DeleteThemeNotUndone")), LocalizeStringExtension.Localize(("ConfirmDeletion")), MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
            {
                // No and Cancel both end here, so deletion happens only after Yes.
                return;
            }

            DataProvider.DeleteCustomColorSet(colorSet);
        }

        [DoNotObfuscate]
        private void addColorSetButton_Click( object sender, RoutedEventArgs e )
        {
            var colorSet = (sender as FrameworkElement).Tag as ColorSet;
            DataProvider.AddAndSaveNewColorSet(colorSet);
        }

        [DoNotObfuscate]
        private void colorSetEditButton_Click(object sender, RoutedEventArgs e)
        {
            var colorSet = (sender as FrameworkElement).Tag as ColorSet;
            // The set is passed as the command parameter, with no explicit target element.
            GuiCommands.EditColorSet.Execute(colorSet, null);
        }

        #endregion // Event handlers
    } // class ColorSetDropDown
} // namespace MineTro.MainApplication.Ribbon
