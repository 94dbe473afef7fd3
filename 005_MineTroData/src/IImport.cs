/*
 * Importer contract: test a file path, import it as an NMMapsDoc, report progress and optionally
 * cancel.
 */
using System.ComponentModel;

namespace MineTro.Data
{
	public interface IImport
	{
		bool CanImportDocument(string filePath);
		NMMapsDoc ImportDocument(string filePath);
		event ProgressChangedEventHandler ImportProgressChanged;
		bool CanCancelImport();
		void CancelImport();
	}
}
