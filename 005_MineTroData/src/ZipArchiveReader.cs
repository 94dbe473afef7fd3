/*
 * Wraps a SharpZipLib ZipFile built over a caller's stream, letting callers open entries by name,
 * list entries under a folder, or walk all entries. OpenEntry returns null rather than throwing
 * when no entry has the given name. Dispose closes the archive.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;

internal class ZipArchiveReader : IDisposable
{
	private readonly ICSharpCode.SharpZipLib.Zip.ZipFile mZipFile = null;

	public ZipArchiveReader(Stream inputStream)
	{
		mZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(inputStream);
	}

	public Stream OpenEntry(string pFileName)
	{
		ICSharpCode.SharpZipLib.Zip.ZipEntry lZipEntry = mZipFile.GetEntry(pFileName);
		return OpenEntryStream(lZipEntry);
	}

	/// <summary>
	/// Runs lazily through yield, so the archive is scanned only while the result is enumerated.
	/// </summary>
	public IEnumerable<string> EnumerateEntryNames(string pFolderName)
	{
		foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry lEntry in mZipFile)
		{
			// The appended slash keeps "Images" from matching "ImagesOld/y.png" while still
			// matching "Images/x.png".
			if (lEntry.Name.StartsWith(pFolderName + "/"))
			{
				yield return lEntry.Name;
			}
		}
	}

	public Stream OpenEntryStream(ICSharpCode.SharpZipLib.Zip.ZipEntry pEntry)
	{
		if (pEntry != null)
		{
			return mZipFile.GetInputStream(pEntry);
		}
		else
		{
			return null;
		}
	}

	public IEnumerator GetEntries()
	{
		return mZipFile.GetEnumerator();
	}

	public void Dispose()
	{
		if(mZipFile != null)
		{
			mZipFile.Close();
		}
	}
}
