/*
 * Declares what a map gallery asks of a provider for each document: the caption for the button on
 * its thumbnail that opens it, and whether its preview picture is an icon, plus one read-only
 * customized item.
 */
using System;
using MineTro.DocumentMetadata;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// It is used to provide extra info for every map.
    /// </summary>
    public interface IGalleryExtraInfomationProvider
    {
        /// <summary>
        /// It returns the text for the button that come to thumbnail which is used to open the map.
        /// </summary>
        /// <param name="doc">The map doc</param>
        String GetOpenButtonTitle(documentinfo doc);
        
        /// <summary>
        /// it indicate whether the preview image is icon or not.
        /// </summary>
        /// <param name="doc">The map doc</param>
        /// <returns>If it is icon return true. Other return false.</returns>
        Boolean PreviewImageIsIcon(documentinfo doc);

        /// <summary>
        /// Takes no document, so the value is the same for every gallery item.
        /// </summary>
        CustomizedItem CustomizedItem { get;}
    }
}
