/*
 * Registers OPML as a file format for the shared converter base class. It supplies the name, a
 * localised description, an icon and the extension list. Conversion passes both paths on to the
 * inherited overload, together with a script name and the format label.
 */
using System;
using System.Collections.Generic;

namespace MineTro.MainApplication.ImportExport {
    /// <summary>
    /// Provides OPML import and export.
    /// </summary>
    public class OpmlExport : RubyConverter {
        public override string Title {
            get { return "OPML"; }
        }
        public override string Description {
            get { return "MineTro.MainApplication.Strings.ImportExport.OPMLDescription".Localize(); }
        }

        public override System.Windows.UIElement CreateIcon() 
        {
            return base.CreateIcon("Img/ImportOPML.xaml");
        }

        public override string FriendlyFileFormatName {
            get { return "OPML"; }
      }

    /// <summary>
    /// The extension has no leading dot, and each call returns a new single-element array.
    /// </summary>
    public override IEnumerable<string> FileExtensions {
            get {
                return new[]{".opml"};
        }
      }

    /// <summary>
    /// Both paths are passed through unchanged; "opml.rb" and "OPML" pick the script and label that
    /// the base conversion uses.
    /// </summary>
    public override void Convert(string input, string outpout) {
            Convert(input, outpout, @"opml.rb", "OPML");
      }
    }
}
