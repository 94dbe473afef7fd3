using System;
using System.Windows;
using System.Windows.Media.Imaging;
using MineTro.Data;
using MineTro.Gui.ViewModel.NodeParts;

/// <summary>
/// A node part that shows one of a topic's images (left, right, top or bottom).
/// </summary>
internal interface IImageNodePart : INodePart
{
    event EventHandler ImageChanged;

    /// <summary>
    /// The layout the view keeps for this image: size, padding, opacity and stretch.
    /// </summary>
    ImageLayout ImageData { get; }

    BitmapImage Image { get; }

    /// <summary>
    /// Where the image sits inside the part.
    /// </summary>
    Point Position { get; }

    Size ImageSize { get; }

    /// <summary>
    /// The size the image's layout gives it, without padding.
    /// </summary>
    Size HardLayoutSize { get; }

    /// <summary>
    /// The height (left and right images) or width (top and bottom images) of the main content the image stands beside.
    /// </summary>
    double m_Matrics4Printing_MainContentHeight { get; set; }

    double GetRotation();

    void Remove();

    void SizeToContent();

    void SetMainContentHeight(double height);

    void SetWidth(double width);

    double GetLayoutMinWidth();

    double GetLayoutMinHeight();

    double GetPadding();

    bool CanChangeWidth(double delta);

    bool CanChangeHeight(double delta);
}
