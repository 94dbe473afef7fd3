/*
 * Imports a plain text file into a map by running a text-import script through RubyConverter. The
 * script expects UTF-8. Convert reads the file once to learn its encoding and passes UTF-8 files
 * straight through. Other files are re-encoded by TransvertToUtf8 into a temporary UTF-8 file,
 * which is converted instead. If the script rejects the input as invalid UTF-8, the file is
 * re-read in the system default encoding and run through TransvertToUtf8.
 */
using System;
using MineTro.Extensibility;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using MineTro.Utils;
using MineTro.Utils.IO;
using File = System.IO.File;
using ExtensionMethods = MineTro.ExtensionMethods;
using MineTro.Utils.Logging;
using System.Text;

namespace MineTro.MainApplication.ImportExport
{
    /// <summary>
    /// Converts a plain text file to a .minetro file.
    /// </summary>
    public class PlaintextImport : RubyConverter
    {
        /// <inheritdoc select="summary"/>
        public override string Title
        {
            get { return LocalizeStringExtension.Localize("txt_format_title"); }
        }

        /// <inheritdoc select="summary"/>
        public override string Description
        {
            get { return LocalizeStringExtension.Localize("txt_format_description"); }
        }

        /// <inheritdoc select="summary"/>
        public override UIElement CreateIcon()
        {
            return CreateIcon("exporter_icon_txt.xaml");
        }

        /// <inheritdoc select="summary"/>
        public override string FriendlyFileFormatName
        {
            get { return "Plaintext"; }
        }

        /// <inheritdoc select="summary"/>
        public override IEnumerable<string> FileExtensions
        {
            get { return new[] { ".txt" }; }
        }

        /// <inheritdoc select="summary"/>
        public override void Convert(string input, string output)
        {
            string contents;
		    Encoding encoding;
            // Without a byte order mark the reader keeps its UTF-8 default, so such files take the
            // direct path. If their bytes are not valid UTF-8, they reach the fallback below.
            using (var reader = new StreamReader(input, detectEncodingFromByteOrderMarks: true))
            {
                contents = reader.ReadToEnd();
				// CurrentEncoding is only available after the stream has been read.
				// The Encoding property is useless here.
                encoding = reader.CurrentEncoding;
            }
			try
			{
				// If it's UTF-8 we don't need to do anything
				if (encoding == Encoding.UTF8)
				{
					this.Convert(input, output, "import_from_txt.rb", "minetro");
					return;
				}
				else
				{
					Logger.Shared.Log(LogSeverity.Info, ExtensionMethods.FormatWith("Text file is encoded in {0}.", encoding.EncodingName));
					TransvertToUtf8(output, encoding, contents);
				}
			}
			catch (ApplicationException rex)
			{
				// If the RubyConverter can't decode the file it'll throw this
				// exception and include both the console output and the exception's
				// message.
				if (rex.Message.Contains("invalid byte sequence in UTF-8"))
				{
					// Encoding.Default is the system ANSI code page, so the text is reinterpreted
					// byte for byte under that code page.
					contents = File.ReadAllText(input, Encoding.Default);
					Logger.Shared.Log(LogSeverity.Info, ExtensionMethods.FormatWith("Encoding of text file could not be detected. It will be assumed to be in {0}.", Encoding.Default.EncodingName), rex);
					TransvertToUtf8(output, Encoding.Default, contents);
				}
				else
				{
					throw;
				}
			}
		}

		private void TransvertToUtf8(string output, Encoding inputEncoding, string contents)
		{
			// The temporary file lives until the using block ends. The script therefore runs while
			// it still exists, and it is disposed after conversion returns.
			using (var newInput = new TemporaryFile())
			{
				// For some reason (I guess a bug in .NET) using Encoding.Convert and writing to a TextWriter
				// with a different (customized) encoding doesn't work. The output is always in the encoding
				// of the input. So, we'll just do that manually...
				var bytes = inputEncoding.GetBytes(contents);
				var result = Encoding.UTF8.GetString(Encoding.Convert(inputEncoding, Encoding.UTF8, bytes));

				var text = result;
				// Encoding.UTF8 writes a byte order mark, so the script sees the file as
				// explicitly UTF-8.
				File.WriteAllText(newInput.Path, text, Encoding.UTF8);

				this.Convert(
					newInput.Path,
					output,
					"import_from_txt.rb",
					"minetro");
			}
		}
	}
}
