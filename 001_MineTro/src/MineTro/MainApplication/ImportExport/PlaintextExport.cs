/*
 * Plain-text conversion offered as a converter with a localized title and description, a
 * bullet-list icon and the .txt extension. Convert passes the input and output paths to the base
 * converter, together with a text-file filter and a format argument.
 */
using System.Collections.Generic;
using System.Windows;

namespace MineTro.MainApplication.ImportExport
{
	public class PlaintextExport : RubyConverter
	{
		public override string Title
		{
			get
			{
				return LocalizeStringExtension.Localize("PlaintextFormat");
			}
		}

		public override string Description
		{
			get
			{
				return LocalizeStringExtension.Localize("PlaintextTreeDescription");
			}
		}

		public override UIElement CreateIcon()
		{
			return base.CreateIcon("BulletList");
		}

		public override string FriendlyFileFormatName
		{
			get
			{
				return "Plaintext";
			}
		}

		public override IEnumerable<string> FileExtensions
		{
			get
			{
				return new string[]
				{
					".txt"
				};
			}
		}

		public override void Convert(string input, string outpout)
		{
			base.Convert(input, outpout, "**/*.txt", "PlainText");
		}
	}
}
