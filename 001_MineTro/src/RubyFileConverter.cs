/*
 * Offers a converter for .jldb files under the Ruby format name, with its own title, localized
 * description and icon. Conversion runs the base class's four-argument Convert with fixed format
 * identifiers, but only when Context.Instance reports that platinum features are enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MineTro;
using MineTro.Common;
using MineTro.DocumentMetadata;
using MineTro.Extensibility;
using MineTro.Globalization;
using MineTro.MainApplication.ImportExport;

internal class RubyFileConverter : RubyConverter
{
    public override string Title => Res.Strings.ProvidersFormatsRuby;

    public override string Description => LocalizeStringExtension.Localize(Res.Strings.ProvidersFormatsRubyDescription);

    public override UIElement CreateIcon()
    {
        return CreateIcon("icoXls");
    }
    
    public override string FriendlyFileFormatName => "Ruby";

    public override IEnumerable<string> FileExtensions => new[] {".jldb"};
    public override void Convert(string input, string outpout)
    {
        // On other editions the method returns at once, writing no output and raising nothing.
        if (!Context.Instance.PlatinumFeaturesEnabled) return;
        Convert(input, outpout, "ruby2", "Ruby");
    }
}
