// Stand-in for the MineTro 3 document importer. Neither the importer nor a description of the
// MineTro 3 file format is to be had, so this importer recognises no file: the template loader and
// any other user of the import list go on to the next importer (NMDocumentImport for current files).
using System;
using System.ComponentModel;
using MineTro.Data;

namespace MineTro3
{
	public class ImportMineTro3 : IImport
	{
		public bool CanImportDocument(string filePath)
		{
			return false;
		}

		public NMMapsDoc ImportDocument(string filePath)
		{
			throw new NotSupportedException("MineTro 3 documents can't be read.");
		}

		public event ProgressChangedEventHandler ImportProgressChanged
		{
			add { }
			remove { }
		}

		public bool CanCancelImport()
		{
			return false;
		}

		public void CancelImport()
		{
			throw new NotSupportedException();
		}
	}
}
