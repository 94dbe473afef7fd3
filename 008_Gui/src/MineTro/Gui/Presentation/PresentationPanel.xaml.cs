/*
 * A WPF panel with a PresentationMode dependency property that defaults to Edit. Changing the mode
 * shows or hides two button decorators and swaps the mode button's icon. The three icons are
 * loaded once, in the static constructor, and shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro.Utils.Logging;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.Presentation
{
	public partial class PresentationPanel
	{
		private static readonly ImageSource ImageSourceEdit;
		private static readonly ImageSource ImageSourceWalkthrough;
		private static readonly ImageSource ImageSourceSlides;

		public static readonly DependencyProperty PresentationModeProperty;
		
		static PresentationPanel()
		{
			PresentationModeProperty = DependencyProperty.Register(
				"PresentationMode", typeof(PresentationMode), typeof(PresentationPanel),
				new UIPropertyMetadata(PresentationMode.Edit));
			// Registration comes before this block, so the property exists even if image loading
			// fails. A failure leaves the failed image and any later ones null.
			try
			{ 
				ImageSourceEdit = CreateImage("Resources/PresentationModes/pictograms_24px-01.png");
				ImageSourceWalkthrough = CreateImage("Resources/PresentationModes/pictograms_24px-02.png");
				ImageSourceSlides = CreateImage("Resources/PresentationModes/pictograms_24px-03.png");
			}
			catch (Exception ex)
			{
				Logger.Shared.Log(LogSeverity.Error, "Failed to load resource images. {0}", ex);
			}
		}

		private static ImageSource CreateImage(string absoluteImagePath)
		{
			const string packUri = "http://MineTro.com/resources/{0}";
			BitmapImage img = new BitmapImage();
			img.BeginInit();
			img.UriSource = new Uri(packUri.FormatWith(absoluteImagePath));
			// OnLoad reads the whole image at EndInit, so the frozen bitmap holds no open stream
			// and can be shared by all panels.
			img.CacheOption = BitmapCacheOption.OnLoad;
			img.EndInit();
			img.Freeze();
			return img;
		}
		
		public PresentationPanel()
		{
			InitializeComponent();
			// Bindings in the panel's XAML resolve against the panel's own properties.
			DataContext = this;
			// OnPropertyChanged fires only on actual changes, so the button for the default Edit
			// mode must be set here.
			UpdatePresentationModeButton();
		}
		
		public PresentationMode PresentationMode
		{
			get { return (PresentationMode)GetValue(PresentationModeProperty); }
			set { SetValue(PresentationModeProperty, value); }
		}
		
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == PresentationModeProperty)
			{
				HandlePresentationModeChanged();
			}
		}
		
		private void HandlePresentationModeChanged()
		{
			// Edit hides both decorators, and each other mode shows exactly one. A value outside
			// these cases leaves the decorators unchanged.
			switch (this.PresentationMode)
			{
				case PresentationMode.Edit:
					navigationButtonsSlideDecorator.Hide(1);
					walkthroughButtonsSlideDecorator.Hide(1);
					break;
				case PresentationMode.Slides:
					navigationButtonsSlideDecorator.Show(0, 1);
					walkthroughButtonsSlideDecorator.Hide(1);
					break;
				case PresentationMode.Walkthrough:
					navigationButtonsSlideDecorator.Hide(1);
					walkthroughButtonsSlideDecorator.Show(0, 1);
					break;
			}
			UpdatePresentationModeButton();
		}
		
		private void UpdatePresentationModeButton()
		{
			ImageSource source;
			switch (this.PresentationMode)
			{
				case PresentationMode.Edit:
					source = ImageSourceEdit;
					break;
				case PresentationMode.Walkthrough:
					source = ImageSourceWalkthrough;
					break;
				case PresentationMode.Slides:
				// Any unrecognised mode falls back to the Slides icon.
				default:
					source = ImageSourceSlides;
					break;
			}
			 
			// Each update builds a new Image element, fixed at 24 wide, rather than reusing one.
			buttonPresentationMode.Image = new System.Windows.Controls.Image
			{ 
				Source = source,
				Width = 24
			};
		}
	}
}
