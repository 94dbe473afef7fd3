/*
 * Exports a map visual to PDF by first drawing it into an XPS file and then converting that file.
 * ExportPdf gets a temporary path, WriteXpsFile renders the visual into it, and XpsConverter
 * writes the PDF to the destination. WriteXpsFile changes shared state while it writes: the thread
 * culture, topic adorners, the selection of topics and link lines, and the visual's transform and
 * bitmap scaling. Finally blocks put that state back even if writing throws, so the visual must be
 * used on its own UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using System.IO;
using MineTro;
using MineTro.Wpf.Controls;
using System.Globalization;
using MineTro.Data;
using PdfSharp.Xps;
using MineTro.Extensibility;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;
using MineTro.Gui.View;
using MineTro.Utils.IO;

internal class PdfFileConverter : IFileConverter {
    //
    // Events.
    //

    public event ProgressChangedEventHandler ProgressChanged;

    public string Title { get { return "XPS"; } }

    public string Description { get { return "export_to_xps_description".Localize(); } }

    // http://stackoverflow.com/questions/216447/how-do-you-have-an-image-in-wpf-obtained-through-an-iconextractor
    public UIElement CreateIcon() {
        string uri = StringTable.LookupString(39991).FormatWith("plugin-resources/XpsSerializerIcon.png");

        // Get source image.
        BitmapImage bmp_image = new BitmapImage();
        // BeginInit and EndInit group the setup so the image loads once, with UriSource already
        // set. Freeze makes the bitmap read-only, so WPF does not track it for changes.
        bmp_image.BeginInit();
        bmp_image.UriSource = new Uri(uri);
        bmp_image.EndInit();
        bmp_image.Freeze();

        Image img = new Image();
        img.Source = bmp_image;
        return img;
    }

    //
    // IFileConverter implementation.
    // 

    public string FriendlyFileFormatName { get { return "XPS"; } }

    public IEnumerable<string> FileExtensions { get { return new[] { ".xps" }; } }

    // Renders a map visual into an XPS file.
    private void WriteXpsFile(String path, MapVisual visual) {
        // The culture is saved here so that the outer finally can restore it even when opening or
        // writing the document fails.
        CultureInfo current_culture = Thread.CurrentThread.CurrentCulture;
        try {
            // Set culture to use invariant since this may affect decimal separation (because we encode double values to strings). This is important for this serializer to work in e.g. swiss locales.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (XpsDocument doc = new XpsDocument(path, FileAccess.Write)) {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                SerializerWriterCollator collator = writer.CreateVisualsCollator();
                {
                    Map map = visual.RootTopic.Map;
                    double scale_factor = visual.ZoomFactor;

                    // Adorners are turned off so they are not serialized into the exported page.
                    visual.SetTopicAdornersStatus(false, false);

                    // ToArray records which topics were selected before they are cleared. A lazy
                    // Where would be evaluated again in the finally after deselection, find
                    // nothing, and leave the selection lost.
                    var selection_state = map.AllVisibleTopicNodes.Where(t => t.IsSelected).ToArray();
                    foreach (var t in selection_state) {
                        t.IsSelected = false;
                    }
                    var relation_selection_state = map.LinkLines.Where(t => t.IsSelected).ToArray();
                    foreach (var t in relation_selection_state) {
                        t.IsSelected = false;
                    }
                    const double width_pad = 20;

                    // The bounds are grown by width_pad + 1 so that the content has a margin in
                    // the page.
                    Rect content_bounds = visual.GetContentBounds().GetInflated(width_pad + 1);
                    visual.Arrange(new Rect(0, 0, content_bounds.Width, content_bounds.Height));
                    TransformGroup transformGroup = new TransformGroup();
                    // The transforms run in order: translate, then scale. With zoom 2 and a bounds
                    // X of 79, a point at 158 moves to 0 and is then halved, so the page starts at
                    // the content edge at 1:1 size.
                    transformGroup.Children.Add(new TranslateTransform(-content_bounds.X * scale_factor, -content_bounds.Y * scale_factor));
                    transformGroup.Children.Add(new ScaleTransform(1 / scale_factor, 1 / scale_factor));
                    visual.RenderTransform = transformGroup;
                    var old_bitmap_scale = RenderOptions.GetBitmapScalingMode(visual);
                    RenderOptions.SetBitmapScalingMode(visual, BitmapScalingMode.HighQuality);
                    // Layout must be updated so that the new arrangement and transform apply
                    // before the collator captures the visual.
                    visual.UpdateLayout();
                    try {
                        collator.Write(visual);
                        collator.EndBatchWrite();
                        // The document is closed here, inside the try, so the XPS file is complete
                        // before any conversion reads it.
                        doc.Close();
                    }
                    finally {
                        // Only the items recorded before writing are reselected. Adorners are then
                        // switched on again and the transform and scaling are reset, whether or
                        // not writing succeeded.
                        foreach (var t in selection_state) {
                            t.IsSelected = true;
                        }
                        foreach (var t in relation_selection_state) {
                            t.IsSelected = true;
                        }
                        visual.RenderTransform = null;
                        visual.SetTopicAdornersStatus(true, true);
                        RenderOptions.SetBitmapScalingMode(visual, old_bitmap_scale);
                        visual.UpdateLayout();
                    }
                }
            }
        }
        finally {
            Thread.CurrentThread.CurrentCulture = current_culture;
        }
    }

    public void ExportPdf(MapVisual visual, String destination_path) {
        // Disposing the temporary file comes after the conversion, because the converter reads it.
        using (var t = new TemporaryFile()) {
            var temp_path = t.Path;

            WriteXpsFile(temp_path, visual);
            
            XpsConverter.Convert(temp_path, destination_path, 0);
        }
    }

    /// <summary>
    /// Every call throws, so output is only produced through ExportPdf.
    /// </summary>
    public void Convert(String input, String output) {
        throw new NotSupportedException();
    }

    public void Cancel() {
    }

    public bool IsAvailable { get { return true; } }
}
