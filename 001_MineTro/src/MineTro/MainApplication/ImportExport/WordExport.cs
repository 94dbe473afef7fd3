/*
 * Registers a Word export entry for maps. Title, icon, description and the ".docx" extension
 * describe the entry to the import/export UI. The conversion itself is handed to RubyConverter's
 * four-argument Convert.
 */
using System.Collections.Generic;
using System.Windows;
using MineTro.Extensibility;

namespace MineTro.MainApplication.ImportExport
{
	/// <summary>
	/// Converts a .minetro file to a Word file.
	/// </summary>
	public class WordExport : RubyConverter
	{
		/// <inheritdoc select="summary"/>
		public override string Title
		{
			get { return "doc"; }
		}

		public override string Description
		{
			get { return LocalizeStringExtension.Localize("doc_format_description"); }
		}

		public override UIElement CreateIcon()
		{
			return CreateIcon("exporter_icon_word.xaml");
		}

		/// <inheritdoc select="summary"/>
		public override string FriendlyFileFormatName
		{
			get { return "Microsoft Word Document"; }
		}

		/// <inheritdoc select="summary"/>
		public override IEnumerable<string> FileExtensions
		{
			get { return new[]{ ".docx" }; }
		}

		/// <inheritdoc select="summary"/>
		public override void Convert(string input, string outpout)
		{
			// Forwards to the base conversion with "minetro" as the source format and the same name
			// FriendlyFileFormatName reports as the target.
			this.Convert(input, outpout, "minetro", "Microsoft Word Document");
		}
	}
}
