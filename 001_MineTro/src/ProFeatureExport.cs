/*
 * Converter for a mind-map format, offered for files ending in .xmind or .zip. It runs only when
 * paid-tier features are enabled and otherwise returns without writing anything. The input's
 * extension decides which XML entries the filter handed to the base converter names.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using MineTro;
using MineTro.Common;
using MineTro.MainApplication.ImportExport;

internal class ProFeatureExport : RubyConverter
{
	public override string Title
	{
		get
		{
			return "XMind";
		}
	}

	public override string Description
	{
		get
		{
			return LocalizeStringExtension.Localize("XMindTreeDescription");
		}
	}

	public override UIElement CreateIcon()
	{
		return base.CreateIcon("XMind");
	}

	public override string FriendlyFileFormatName
	{
		get
		{
			return "XMind";
		}
	}

	public override IEnumerable<string> FileExtensions
	{
		get
		{
			return new string[]
			{
				".xmind",
				".zip"
			};
		}
	}

	public override void Convert(string input, string output)
	{
		if (!Context.Instance.ProFeaturesEnabled)
		{
			return;
		}
		bool flag = string.Equals(Path.GetExtension(input), ".xmind", System.StringComparison.OrdinalIgnoreCase);
		string filter;
		if (flag)
		{
			filter = "**/content.xml";
		}
		else
		{
			filter = "*/*.xml";
		}
		base.Convert(input, output, filter, "**/*.txt");
	}
}
