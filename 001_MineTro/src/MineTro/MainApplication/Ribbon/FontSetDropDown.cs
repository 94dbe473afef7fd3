/*
 * Ribbon drop-down that lists the font sets a user can apply, grouped into labelled sections and
 * rebuilt each time the popup opens. The list joins the sets the data provider knows with those
 * used by the open document's maps and, while the theme editor is shown, by the current map.
 * Buttons on each item delete, copy or edit a set, and the visibility converter picks which
 * buttons each set shows. Grouping and sorting are attached once, on first load, to the default
 * view of the FontSets collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.MainApplication.Ribbon
{
	public partial class FontSetDropDown : NMButtonDropDown
	{
		public FontSetDropDown()
		{
			this.InitializeComponent();
			// Created before load because the grouping attaches to this instance's default view;
			// assigning a new collection later would lose the grouping and sort.
			this.FontSets = new ObservableCollection<FontSet>();
			base.Loaded += this.OnLoaded;
		}

		private DocumentWindow OwnerWindow { get; set; }

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing first means a later Loaded event cannot add a second group
			// description.
			base.Loaded -= this.OnLoaded;
			// Null when the control is not inside a DocumentWindow; refreshes then list only the
			// provider's sets.
			this.OwnerWindow = (Window.GetWindow(this) as DocumentWindow);
			this.InitializeGrouping();
			this.RefreshFontSets();
		}

		private void InitializeGrouping()
		{
			ListCollectionView listCollectionView = CollectionViewSource.GetDefaultView(this.FontSets) as ListCollectionView;
			// The default view of an ObservableCollection is a ListCollectionView, which supports
			// CustomSort; each item's group key comes from GetGroupName.
			listCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("", new GenericConverter((object e) => FontSetDropDown.GetGroupName(e))));
			listCollectionView.CustomSort = new ColorSetComparer();
		}

		protected override void OnIsPopupOpenChanged(bool oldValue, bool newValue)
		{
			base.OnIsPopupOpenChanged(oldValue, newValue);
			if (newValue)
			{
				// Rebuilding on every open picks up sets added, edited or deleted since the last
				// open.
				this.RefreshFontSets();
			}
		}

		private bool ContainsFontSet(IColorSetFontSet colorSet)
		{
			// Matches by Id, ignoring case, not by reference.
			return this.FontSets.Any((FontSet e) => string.Equals(e.Id, colorSet.Id, StringComparison.InvariantCultureIgnoreCase));
		}

		private void RefreshFontSets()
		{
			ObservableCollection<FontSet> fontSets = this.FontSets;
			// Clearing and refilling keeps the same collection instance, so the grouped view stays
			// attached.
			fontSets.Clear();
			foreach (FontSet set in DataProvider.FontSets)
			{
				FontSets.Add(set);
			}
			if (this.OwnerWindow != null && this.OwnerWindow.Document != null)
			{
				// Each map adds its own font set and its theme's. Distinct uses the sets' own
				// equality, but the Id check below still merges two objects whose Ids are "A" and
				// "a".
				IEnumerable<FontSet> enumerable = (from e in this.OwnerWindow.Document.Maps.Cast<Map>()
				from t in new FontSet[]
				{
					e.FontSet,
					e.Theme.FontSet
				}
				select t).Distinct();
				foreach (FontSet set2 in enumerable)
				{
					// Only sets that are not local and whose Id is not yet listed are added.
					if (!DataProvider.IsLocalSet(set2) && !this.ContainsFontSet(set2))
					{
						FontSets.Add(set2);
					}
				}
				// While the theme editor is open, the current map's sets are added even when
				// local, as long as no listed set has the same Id.
				if (this.OwnerWindow.IsThemeEditorVisible)
				{
					foreach (FontSet set3 in new FontSet[]
					{
						this.OwnerWindow.CurrentMap.FontSet,
						this.OwnerWindow.CurrentMap.Theme.FontSet
					}.Distinct())
					{
						if (!this.ContainsFontSet(set3))
						{
							FontSets.Add(set3);
						}
					}
				}
			}
		}

		public ObservableCollection<FontSet> FontSets
		{
			get
			{
				return (ObservableCollection<FontSet>)base.GetValue(FontSetDropDown.FontSetsProperty);
			}
			set
			{
				base.SetValue(FontSetDropDown.FontSetsProperty, value);
			}
		}

		[DoNotObfuscate]
		private void deleteFontSetButton_Click(object sender, RoutedEventArgs e)
		{
			// Tag holds the item's FontSet, bound in the item template.
			FontSet fontSetToDelete = (sender as FrameworkElement).Tag as FontSet;
			if (MessageBox.Show(LocalizeStringExtension.Localize("AreYouSureToDeleteFontSet"), LocalizeStringExtension.Localize("PromptTitle"), MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
			{
				return;
			}
			DataProvider.DeleteCustomFontSet(fontSetToDelete);
		}

		[DoNotObfuscate]
		private void fontSetEditButton_Click(object sender, RoutedEventArgs e)
		{
			FontSet sendingFontSet = (sender as FrameworkElement).Tag as FontSet;
			GuiCommands.EditFontSet.Execute(sendingFontSet, null);
		}

		[DoNotObfuscate]
		private void addFontSetButton_Click(object sender, RoutedEventArgs e)
		{
			FontSet baseFontSet = (sender as FrameworkElement).Tag as FontSet;
			DataProvider.AddAndSaveNewFontSet(baseFontSet);
		}

		private static object GetGroupName(object item)
		{
			// Three groups: sets the provider does not count as local, local built-in sets and
			// local custom sets; an item that is not a set becomes its own group key.
			IColorSetFontSet fontSet = item as IColorSetFontSet;
			if (fontSet == null)
			{
				return item;
			}
			if (!DataProvider.IsLocalSet(fontSet))
			{
				return LocalizeStringExtension.Localize(StringTable.LookupString(39252));
			}
			if (fontSet.IsBuiltInSet)
			{
				return LocalizeStringExtension.Localize(StringTable.LookupString(39267));
			}
			return LocalizeStringExtension.Localize(StringTable.LookupString(39256));
		}

		public static readonly DependencyProperty FontSetsProperty = DependencyProperty.Register("FontSets", typeof(ObservableCollection<FontSet>), typeof(FontSetDropDown), new UIPropertyMetadata(null));
	}
}
