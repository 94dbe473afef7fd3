using System.Windows;
using System.Windows.Controls;
using MineTro.Utils;
using MineTro.MediaLibrary.Data;

namespace MineTro.MediaLibrary
{
	/// <summary>
	/// The side panel of the plugin.
	/// </summary>
	/// <remarks>This class is the outermost user-control of the plugin.</remarks>
	public partial class SidePanel : UserControl
	{
		private static bool manifestLoaded;

		private readonly SidePanelViewModel sidePanelVM;

		public SidePanel()
		{
			sidePanelVM = new SidePanelViewModel();
			DataContext = sidePanelVM;
			InitializeComponent();

			// Update the display width and display height of the UI components so we can see them
			_images.Vm.ElementWidth = 48.0;
			_images.Vm.ElementHeight = 48.0;
			_images.Vm.FilterVM = _filterView.Vm;

			_adornments.Vm.ElementWidth = 24.0;
			_adornments.Vm.ElementHeight = 24.0;
			_adornments.Vm.FilterVM = _filterView.Vm;

			_backgrounds.Vm.ElementWidth = 64.0;
			_backgrounds.Vm.ElementHeight = 64.0;
			_backgrounds.Vm.FilterVM = _filterView.Vm;

			sidePanelVM.ImagesVM = _images.Vm;
			sidePanelVM.AdornmentsVM = _adornments.Vm;
			sidePanelVM.BackgroundImagesVM = _backgrounds.Vm;

			_installUpdate.Vm.InstallationComplete += delegate
			                                          	{
			                                          		Vm.IsUpdateInstallVisible = false;
			                                          		Vm.IsMediaLibraryVisible = true;
			                                          		_updateBanner.Visibility = Visibility.Collapsed;
			                                          		Plugin.ReloadLibraries();
			                                          	};
			_installUpdate.Vm.UpdateAvailable += delegate { _updateBanner.Visibility = Visibility.Visible; };
			_updateBanner.PerformInstall += delegate
			                                	{
			                                		Vm.IsUpdateInstallVisible = true;
			                                		Vm.IsMediaLibraryVisible = false;
			                                	};
		}

		/// <summary>
		/// Gets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public SidePanelViewModel Vm
		{
			get { return sidePanelVM; }
		}

		/// <summary>
		/// Initializes the side panel with the application context and the plugin.
		/// </summary>
		/// <param name="context">The application context.</param>
		/// <param name="plugin">The plugin.</param>
		public SidePanel(MineTro.Extensibility.IApplicationContext context, Plugin plugin) : this()
		{
			ApplicationContext = context;
			Plugin = plugin;

			if (Plugin.IsLibraryEmpty)
			{
				_installUpdate.UpateManifestAsync();

				Vm.IsMediaLibraryVisible = false;
				Vm.IsUpdateInstallVisible = true;
			}
			else
			{
				Vm.IsMediaLibraryVisible = true;
				Vm.IsUpdateInstallVisible = false;

				if (!manifestLoaded)
				{
					_installUpdate.Vm.CheckForUpdateAsync();
				}
			}

			manifestLoaded = true;
		}

		/// <summary>
		/// Gets the application context.
		/// </summary>
		/// <value>The application context.</value>
		public MineTro.Extensibility.IApplicationContext ApplicationContext { get; private set; }

		/// <summary>
		/// Gets the plugin.
		/// </summary>
		/// <value>The plugin.</value>
		public Plugin Plugin { get; private set; }
	}
}
