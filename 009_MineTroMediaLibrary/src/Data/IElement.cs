#region Namespaces

using System.Collections.ObjectModel;

#endregion

namespace MineTro.MediaLibrary.Data
{
   /// <summary>
   /// The base interface for Element data.
   /// </summary>
   public interface IElement
   {
      #region Properties

      /// <summary>
      /// Gets or sets the id.
      /// </summary>
      /// <value>
      /// The id.
      /// </value>
      string Id { get; set; }

      /// <summary>
      /// Gets or sets the type.
      /// </summary>
      /// <value>
      /// The type.
      /// </value>
      string Type { get; set; }

      /// <summary>
      /// The hash for the element.
      /// </summary>
      /// <value>
      /// The hash.
      /// </value>
      string Hash { get; set; }

      /// <summary>
      /// Gets or sets the URL.
      /// </summary>
      /// <value>
      /// The URL.
      /// </value>
      string Url { get; set; }

      /// <summary>
      /// Gets or sets the original file name.
      /// </summary>
      /// <value>
      /// The original file name.
      /// </value>
      string OriginalFilename { get; set; }

      /// <summary>
      /// Gets or sets the fallback URL.  If a URL and flash form is used, 
      /// fallback URL should be an image URL.
      /// </summary>
      /// <value>
      /// The fallback URL.
      /// </value>
      string FallbackUrl { get; set; }

      /// <summary>
      /// Gets or sets the thumbnail.
      /// </summary>
      /// <value>
      /// The thumbnail.
      /// </value>
      string Thumbnail { get; set; }

      /// <summary>
      /// Gets or sets the root URL.
      /// </summary>
      /// <value>
      /// The root URL.
      /// </value>
      string RootUrl { get; set; }

      /// <summary>
      /// Gets the absolute URL.
      /// </summary>
      /// <value>
      /// The absolute URL.
      /// </value>
      string AbsoluteUrl { get; }

      /// <summary>
      /// Gets the absolute fallback URL.
      /// </summary>
      /// <value>
      /// The absolute fallback URL.
      /// </value>
      string AbsoluteFallbackUrl { get; }

      /// <summary>
      /// Gets the absolute thumbnail URL.
      /// </summary>
      /// <value>
      /// The absolute thumbnail URL.
      /// </value>
      string AbsoluteThumbnailUrl { get; }

      /// <summary>
      /// Gets or sets the category ids.
      /// </summary>
      /// <value>
      /// The category ids.
      /// </value>
      ObservableCollection<string> CategoryIds { get; set; }

      #endregion
   }
}
