/*
 * Imports MineTro package files. CanImportDocument accepts a path only when it is a MineTro file
 * whose version can be read and is listed in NMDocumentPackage.CompatibleFileVersions.
 * ImportDocument opens the package and returns its document, passing package progress events on to
 * ImportProgressChanged while it works. Cancellation is not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MineTro.Common;
using MineTro.Data.Utils;

namespace MineTro.Data
{
	public class NMDocumentImport: IImport
	{
		#region IImport implementation
		public bool CanImportDocument(string filePath)
		{
			if (NMDocumentPackageHelper.IsMineTroFile(filePath)) {
				float? version = NMDocumentPackageHelper.GetVersion(filePath);
				if (version != null && ((IList<float>) NMDocumentPackage.CompatibleFileVersions).Contains(version.Value)) {
					return true;
				}
			}
				
			return false;
		}
		
		public NMMapsDoc ImportDocument(string filePath)
		{
			NMDocumentPackage package = new NMDocumentPackage(filePath);
			package.ProgressChanged += package_ProgressChanged;
			package.OpenPackage();
			// Detaching in finally drops the subscription whether GetDocument returns or throws.
			try {
				return package.GetDocument();
			} finally {
				package.ProgressChanged -= package_ProgressChanged;
			}
		}

		void package_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (ImportProgressChanged != null) ImportProgressChanged(sender, e);
		}

		public event ProgressChangedEventHandler ImportProgressChanged;

		
		public bool CanCancelImport() {
			return false;
		}
		public void CancelImport() {
			throw new NotSupportedException();
		}

		#endregion
	}
}
