using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using MineTro;
using MineTro.Data;

/// <summary>
/// The model of a topic image part: the image is drawn at the size its layout (or the image itself)
/// gives, inside its padding, and the part grows to the main content beside it.
/// </summary>
internal class ImageNodePart : IImageNodePart
{
    private readonly NMImage _image;
    private readonly NMImageLocation _location;
    private Size _size;
    private BitmapImage _bitmap;

    public ImageNodePart(NMImage image, ImageLayout layout, NMImageLocation location)
    {
        _image = image;
        ImageData = layout;
        _location = location;
        _image.PropertyChanged += OnImagePropertyChanged;
        SizeToContent();
    }

    public event EventHandler SizeChanged;

    public event EventHandler ImageChanged;

    public ImageLayout ImageData { get; private set; }

    public Point Location { get; set; }

    public double m_Matrics4Printing_MainContentHeight { get; set; }

    public Size Size
    {
        get { return _size; }
        private set
        {
            if (_size != value)
            {
                _size = value;
                SizeChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }
    }

    public BitmapImage Image
    {
        get
        {
            if (_bitmap == null && _image.HasImage)
            {
                string path = ResourceManager.GetResourcePath(_image.ResourceID);
                if (path != null)
                {
                    _bitmap = new BitmapImage(new Uri(path));
                }
            }
            return _bitmap;
        }
    }

    private double Padding
    {
        get { return double.IsNaN(ImageData.Padding) ? 0 : ImageData.Padding; }
    }

    public Size ImageSize
    {
        get
        {
            double width = !double.IsNaN(ImageData.Width) ? ImageData.Width : _image.Width > 0 ? _image.Width : NMImage.DefaultWidth;
            double height = !double.IsNaN(ImageData.Height) ? ImageData.Height : _image.Height > 0 ? _image.Height : width;
            return new Size(width, height);
        }
    }

    public Point Position
    {
        get { return new Point((Size.Width - ImageSize.Width) / 2, (Size.Height - ImageSize.Height) / 2); }
    }

    public Size HardLayoutSize
    {
        get { return ImageSize; }
    }

    public double GetPadding()
    {
        return Padding;
    }

    public bool CanChangeWidth(double delta)
    {
        return ImageSize.Width + delta >= GetLayoutMinWidth();
    }

    public bool CanChangeHeight(double delta)
    {
        return ImageSize.Height + delta >= GetLayoutMinHeight();
    }

    private bool IsBeside
    {
        get { return _location == NMImageLocation.Left || _location == NMImageLocation.Right; }
    }

    public double GetRotation()
    {
        return 0d;
    }

    public void Remove()
    {
        _image.ResourceID = null;
    }

    public void SizeToContent()
    {
        Size imageSize = ImageSize;
        Size = new Size(imageSize.Width + Padding * 2, imageSize.Height + Padding * 2);
    }

    public void SetMainContentHeight(double height)
    {
        if (IsBeside && height > Size.Height)
        {
            Size = new Size(Size.Width, height);
        }
    }

    public void SetWidth(double width)
    {
        if (!IsBeside && width > Size.Width)
        {
            Size = new Size(width, Size.Height);
        }
    }

    public double GetLayoutMinWidth()
    {
        return NMImage.MinWidth;
    }

    public double GetLayoutMinHeight()
    {
        Size imageSize = ImageSize;
        return imageSize.Width > 0 ? NMImage.MinWidth * imageSize.Height / imageSize.Width : NMImage.MinWidth;
    }

    private void OnImagePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        _bitmap = null;
        SizeToContent();
        ImageChanged.RaiseEvent(this, EventArgs.Empty);
    }
}
