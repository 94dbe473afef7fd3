/*
 * Builds the grouped, sorted theme list shown on the design tab, combining every theme from
 * DataProvider with any extra themes used by the open document's maps. Each theme is wrapped in a
 * ThemeViewModel that records its group, favourite, local and default flags at creation time.
 * Because those flags never raise change notifications, any change to the theme store, the
 * favourites, the default theme or the document clears and rebuilds the whole list. The default
 * collection view groups entries by Group and orders them with ThemeViewModelComparer.
 */
using System.Collections.ObjectModel;
using System.Windows;
using MineTro.Gui;
using System;
using DevComponents.WpfRibbon;
using System.Windows.Data;
using System.Linq;

namespace MineTro.MainApplication.Ribbon
{
	public partial class MapDesignRibbonTab
	{
		/// <summary>
		/// Backing store for Themes, the collection the tab's view groups and sorts.
		/// </summary>
		public static readonly DependencyProperty ThemesProperty = DependencyProperty.Register(
			"Themes",
			typeof(ObservableCollection<ThemeViewModel>),
			typeof(MapDesignRibbonTab),
			new UIPropertyMetadata(null));

		public MapDesignRibbonTab()
		{
			InitializeComponent();
			Themes = new ObservableCollection<ThemeViewModel>();
			this.Loaded += OnLoaded;
		}

		private DocumentWindow Window { get; set; }

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Detaches itself so the subscriptions below are made only once, even if the tab is
			// loaded again.
			Loaded -= OnLoaded;
			DataProvider.Themes.CollectionChanged += OnThemesCollectionChanged;
			Settings.Shared.FavoriteThemesChanged += OnFavoriteThemesChanged;
			Settings.Shared.CustomDefaultThemeIdChanged += OnCustomDefaultThemeIdChanged;

			// Window must be set before SetThemeCollectionData runs, because document themes are
			// added only when it is non-null.
			Window = System.Windows.Window.GetWindow(this) as DocumentWindow;
			Window.DocumentManager.DocumentChanged += OnDocumentChanged;
			Window.Closed += OnWindowClosed;

			var themeCollectionView = CollectionViewSource.GetDefaultView(Themes) as ListCollectionView;
			themeCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
			// CustomSort applies ThemeViewModelComparer to the items inside and across the groups.
			themeCollectionView.CustomSort = new ThemeViewModelComparer();

			SetThemeCollectionData();
		}

		/// <summary>
		/// Rebuilds the list from scratch, so every entry's flags reflect the current settings.
		/// </summary>
		private void SetThemeCollectionData()
		{
			Themes.Clear();
			foreach (var theme in DataProvider.Themes.Select(item => CreateTheme(item)))
			{
				Themes.Add(theme);
			}

			if (Window != null && Window.DocumentManager.Document != null)
			{
				// Document themes absent from the theme store are appended here, and an entry is
				// skipped if its Id already appears (case-insensitively).
				foreach (var theme in Window.DocumentManager.Document.Maps.Select(m => m.Theme).Distinct())
				{
					if (!ContainsThemeEqualsTo(theme))
					{
						Themes.Add(CreateTheme(theme));
					}
				}
			}
		}

		private ThemeViewModel CreateTheme(Data.Theme theme)
		{
			var viewModel = new ThemeViewModel();
			var isLocal = DataProvider.IsLocal(theme);
			bool isFavorite = Settings.Shared.FavoriteThemeIds.Any(id => string.Equals(id, theme.Id, StringComparison.InvariantCultureIgnoreCase));
			// Favourite status takes precedence, then built-in, then local. A built-in theme that
			// is a favourite goes under "Favorites", and any theme matching none of the three goes
			// under User Themes.
			string groupName = isFavorite ? "Favorites" : theme.IsBuiltIn ? LocalizeStringExtension.Localize("Built-in Themes") : isLocal ? LocalizeStringExtension.Localize("Local Themes") : LocalizeStringExtension.Localize("User Themes");
			string currentDefaultThemeId = Settings.Shared.CustomDefaultThemeId;
			// A blank custom default falls back to Data.Theme.DefaultTheme, so exactly the theme
			// with that Id is marked default.
			if (string.IsNullOrWhiteSpace(currentDefaultThemeId)) currentDefaultThemeId = Data.Theme.DefaultTheme.Id;
			viewModel.Theme = theme;
			viewModel.IsLocal = isLocal;
			viewModel.Group = groupName;
			viewModel.IsFavorite = isFavorite;
			viewModel.IsDefault = string.Equals(theme.Id, currentDefaultThemeId, StringComparison.InvariantCultureIgnoreCase);
			return viewModel;
		}

		private bool ContainsThemeEqualsTo(Data.Theme theme)
		{
			// Compares by Id ignoring case, so two theme objects with Ids "Blue" and "BLUE" count
			// as the same theme.
			return Themes.Any(themeViewModel => string.Equals(themeViewModel.Theme.Id, theme.Id, StringComparison.InvariantCultureIgnoreCase));
		}

		public ObservableCollection<ThemeViewModel> Themes
		{
			get { return (ObservableCollection<ThemeViewModel>)GetValue(ThemesProperty); }
			set { SetValue(ThemesProperty, value); }
		}

		private void OnThemesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			SetThemeCollectionData();
		}

		private void OnFavoriteThemesChanged(object sender, EventArgs e)
		{
			SetThemeCollectionData();
		}

		private void OnCustomDefaultThemeIdChanged(object sender, EventArgs e)
		{
			SetThemeCollectionData();
		}

		private void OnDocumentChanged(object sender, Utils.GenericOldNewValueEventArgs<Data.Document> e)
		{
			SetThemeCollectionData();
		}

		private void OnWindowClosed(object sender, EventArgs e)
		{
			Window.Closed -= OnWindowClosed;
			DataProvider.Themes.CollectionChanged -= OnThemesCollectionChanged;
			Settings.Shared.FavoriteThemesChanged -= OnFavoriteThemesChanged;
			Settings.Shared.CustomDefaultThemeIdChanged -= OnCustomDefaultThemeIdChanged;
			Window.DocumentManager.DocumentChanged -= OnDocumentChanged;
		}
	}

	/// <summary>
	/// Orders favourites first, then built-in, then local, then the rest, breaking ties by name
	/// with an invariant case-insensitive compare. For example, a favourite user theme "Zeta" sorts
	/// before a built-in "Alpha".
	/// </summary>
	public class ThemeViewModelComparer : System.Collections.Generic.Comparer<ThemeViewModel>
	{
		private static System.StringComparer Comparer = StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true);
		public override int Compare(ThemeViewModel x, ThemeViewModel y)
		{
			// When both are favourites, neither branch returns, and the built-in, local and name
			// checks decide the order.
			if (x.IsFavorite || y.IsFavorite)
			{
				if (x.IsFavorite && !y.IsFavorite) return -1;
				if (!x.IsFavorite && y.IsFavorite) return 1;
			}

			if (x.Theme.IsBuiltIn && !y.Theme.IsBuiltIn) return -1;
			if (!x.Theme.IsBuiltIn && y.Theme.IsBuiltIn) return 1;

			if (x.IsLocal || y.IsLocal)
			{
				if (x.IsLocal && !y.IsLocal) return -1;
				if (!x.IsLocal && y.IsLocal) return 1;
			}

			return Comparer.Compare(x.Theme.Name, y.Theme.Name);
		}
	}

	/// <summary>
	/// Holds plain fields with no change notification, so values must be set before the item is
	/// added to Themes.
	/// </summary>
	public class ThemeViewModel : DependencyObject
	{
		private Data.Theme mTheme;
		private bool mIsDefault;
		private bool mIsFavorite;
		private string mGroup;
		private bool mIsLocal;

		public ThemeViewModel()
		{
		}

		public Data.Theme Theme
		{
			get { return mTheme; }
			set { mTheme = value; }
		}

		public bool IsDefault
		{
			get { return mIsDefault; }
			set { mIsDefault = value; }
		}

		public bool IsFavorite
		{
			get { return mIsFavorite; }
			set { mIsFavorite = value; }
		}

		public string Group
		{
			get { return mGroup; }
			set { mGroup = value; }
		}

		public bool IsLocal
		{
			get
			{
				return mIsLocal;
			}
			set
			{
				mIsLocal = value;
			}
		}
	}
}
