/*
 * Describes a PNG export entry directly through IFileConverter rather than RubyConverter. It
 * supplies its own title, localized description, icon and ".png" extension, and reports itself
 * available. Convert always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using MineTro.Extensibility;

namespace MineTro.MainApplication.ImportExport
{

	/// <summary>
	/// Converts a .minetro file to a .png image.
	/// </summary>
	public class PNGExport : IFileConverter
	{
		/// <summary>
		/// Event triggered when progress has been made converting the
		/// map.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		/// <inheritdoc select="summary"/>
		public string Title
		{
			get { return "Portable Network Graphics"; }
		}

        /// <inheritdoc select="summary"/>
        public string Description
        {
            get { return LocalizeStringExtension.Localize("png_format_description"); }
        }

		public UIElement CreateIcon()
		{
			// The icon location is built by inserting the XAML file name into a format string from
			// StringTable. It must form an absolute URI for the Uri constructor.
			string resource = ExtensionMethods.FormatWith(
				StringTable.LookupString(39534),
				"exporter_icon_png.xaml");
			// The XAML resource is read as a stream and parsed into the icon element.
			var info = Application.GetResourceStream(new Uri(resource));
			using (info.Stream)
			{
				return (UIElement)XamlReader.Load(info.Stream);
			}
		}

		/// <inheritdoc select="summary"/>
		public string FriendlyFileFormatName
		{
			get { return "Portable Network Graphics"; }
		}

		/// <inheritdoc select="summary"/>
		public IEnumerable<string> FileExtensions
		{
			get { return new[]{ ".png" }; }
		}

		/// <inheritdoc select="summary"/>
		public void Convert(string input, string output)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc select="summary"/>
		public void Cancel()
		{
		}

		/// <inheritdoc select="summary"/>
		public bool IsAvailable
		{
			get { return true; }
		}
	}
}
