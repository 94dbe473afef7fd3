using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;

#region Usings
using System.IO;
using MineTro.Extensibility.NMDataFormats;
using MineTro.Extensibility.Resources;
using File = System.IO.File;
using Path = System.IO.Path;
#endregion

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Interaction logic for MediaBrowser.xaml
    /// </summary>
    public partial class MediaBrowser : UserControl
    {
        /// <summary>
        /// <see cref="ViewModel"/>
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof (MediaBrowserViewModel), typeof (MediaBrowser),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Specifies the X,Y co-ordinates of the mouse when the button the event originated from was pressed.
        /// </summary>
	    private Point _mouseDownPoint;

        /// <summary>
        /// Specifies the UI Element the drag and drop was initiated from.
        /// </summary>
        private object _sourceElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaBrowser"/> class.
        /// </summary>
        public MediaBrowser()
        {
            ViewModel = new MediaBrowserViewModel();
            DataContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public MediaBrowserViewModel ViewModel
        {
            get { return (MediaBrowserViewModel) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Gets the view model, as the side panel names it.
        /// </summary>
        public MediaBrowserViewModel Vm
        {
            get { return ViewModel; }
        }
    
        #region Event Handlers

		private void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		    _sourceElement = e.OriginalSource;
		    _mouseDownPoint = e.GetPosition(null);
		}

        private void listBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            //Handle the Mouse Move Only if the original source was a Presenter
            MediaElementPresenter presenter = _sourceElement as MediaElementPresenter;
            if (presenter == null)
                return;

            //Extract the Element
            MineTro.MediaLibrary.Data.Element element = presenter.MediaElement;
            if (element == null)
                return;

            //Check for Threshold values
            //Threshold is the minimum distance that needs to be moved from the initial contact with the mouse button.
            Vector vector = _mouseDownPoint - e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(vector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(vector.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
				//Data-bind by creating a Resource
	            try
	            {
		            //Create or extract the resource and obtain its Id - a unique Media Guid
		            IResource resource = CreateResource(element);

		            //Media Type used for Switch
		            MediaType mediaType = (MediaType)Enum.Parse(typeof(MediaType), element.Type);

		            //Setup the current Data Object
		            SetupDataObjectForMediaType(mediaType, resource);
	            }
	            catch (Exception ex)
	            {
		            Logger.Shared.Log(LogSeverity.Error, "Error in MediaBrowser.ListBoxPreviewMouseMove: ", ex);
	            }
            }
        }
        #endregion

        /// <summary>
	    /// Creates a Resource in the <see cref="ResourceManager"/> given the Element.
	    /// </summary>
	    /// <param name="e"></param>
	    /// <returns></returns>
    	private static IResource CreateResource(MineTro.MediaLibrary.Data.Element e)
    	{
		    //Create or extract the resource
		    IResource resource = ResourceManager.GetResourceWithHash(e.Hash);
		    if (resource == null)
		    {
			    using (var temporaryDirectory = new TemporaryDirectory())
			    {
				    //Determine the filename
				    string filename = string.IsNullOrEmpty(e.OriginalFilename)
                        ? Path.GetFileName(e.Url)
					    : Path.GetFileName(e.OriginalFilename);
				    //Determine target URL
				    string toUrl = Path.Combine(temporaryDirectory.Path, filename);
				    //Read the File
				    var bytes = File.ReadAllBytes(e.AbsoluteUrl);
				    bytes.Validate();
				    //Copy the main file
				    File.WriteAllBytes(toUrl, bytes);

				    //Setup target file under the file:/// scheme
				    string toFallbackUrl = null;
				    if (!string.IsNullOrEmpty(e.FallbackUrl))
				    {
					    filename = filename + "_secondary";
					    toFallbackUrl = Path.Combine(temporaryDirectory.Path, filename);
					    //Read the File
					    bytes = File.ReadAllBytes(e.AbsoluteFallbackUrl);
					    bytes.Validate();
					    //Copy the File
					    File.WriteAllBytes(toFallbackUrl, bytes);
				    }

				    //Create the Resource
				    resource = ResourceManager.CreateResource(toUrl, toFallbackUrl);
			    }
		    }
		    return resource;
    	}

        /// <summary>
        /// Setups the DataObject so that it can be dragged and dropped to a compatible application.
        /// </summary>
        /// <param name="mediaType">Type of the media.</param>
        /// <param name="resource">The resource.</param>
        private void SetupDataObjectForMediaType(MediaType mediaType, IResource resource)
        {
            string dataFormat = MineTroImageFormat.Name;
            switch (mediaType)
            {
                case MediaType.Adornment:
                    dataFormat = MineTroAdornmentFormat.Name;
                    break;
            }

            DataObject obj = new DataObject(dataFormat, resource.Id);

            if (mediaType == MediaType.BackgroundImage)
            {
                obj.SetData(MineTroBackgroundImageFormat.Name, resource.Id);
            }

            try
            {
                DragDrop.DoDragDrop(this, obj, DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error,
                                  "Error initiating drag. Most likely a native error when finalising the export",
                                  ex);
            }
        }
    }
}
