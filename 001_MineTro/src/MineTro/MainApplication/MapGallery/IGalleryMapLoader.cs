/*
 * Declares a contract that exposes a catalogue of map metadata, can refresh it, and loads images
 * for one map at a time, returning each through a callback.
 */
using System;

using System.Windows.Media.Imaging;

using MineTro.DocumentMetadata;

namespace MineTro.MainApplication.MapGallery
{
	/// <summary>
	/// Passes back the requested map along with its image, so one handler can tell apart the
	/// results of several requests.
	/// </summary>
	public delegate void LoadImageFinished(mapinfo map, BitmapSource image);

	public interface IGalleryMapLoader
	{

		/// <summary>
		/// Gets whether the data can provide metadata itself.
		/// </summary>
		/// <value><c>true</c> mata is loaded,otherwise, <c>false</c>.</value>
		bool IsDataLoaded { get; }

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		metadata Data { get; }

		/// <summary>
		/// Reloads the data, forces loading new data from source
		/// </summary>
		void Reload();

		event EventHandler DataChanged;

		event EventHandler ErrorOccured;

		Exception Error { get; }

		void LoadThumbnail( mapinfo map, LoadImageFinished callback );

		/// <summary>
		/// Takes the same callback type as LoadThumbnail, so one handler can accept either kind of
		/// image.
		/// </summary>
		void LoadPreviewImage( mapinfo map, LoadImageFinished callback );

	}

}
