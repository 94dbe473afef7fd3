/*
 * Packs resource files into a zip archive with an XML manifest, and restores them from one.
 * WriteResourceArchive gives each resource and its optional fallback file a unique entry name
 * under ArchivePrefix, copies the files in, and writes the chosen names and the main file's SHA-1
 * hash back onto the resource. SaveManifest and LoadManifest turn a resource array into XML and
 * back. FetchResources finds entries by the same ArchivePrefix plus Url naming, or reuses an
 * already registered resource whose hash matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using MineTro;
using MineTro.Data;
using MineTro.Data.Resources;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using MineTro.Utils.Web;
using File = System.IO.File;
using Path = System.IO.Path;

internal static class ResourcePackager
{
	/// <summary>
	/// Both writing and reading put this prefix in front of every entry name, so entries are found
	/// only when the two sides agree on it.
	/// </summary>
	private static string ArchivePrefix = PayloadLoader.LookupString(4620);

	internal static void SaveManifest(Stream target, Resource[] resources)
	{
		XElement xElement = new XElement(PayloadLoader.LookupString(490));
		XElement xElement2 = new XElement(PayloadLoader.LookupString(509));
		for (int i = 0; i < resources.Length; i++)
		{
			Resource resource = resources[i];
			xElement2.Add(resource.ToXElement());
		}
		xElement.Add(xElement2);
		XmlWriterSettings settings = new XmlWriterSettings
		{
			Indent = true
		};
		// With default settings the writer leaves the target stream open; disposing it in the
		// finally flushes the XML even if writing throws.
		XmlWriter xmlWriter = XmlWriter.Create(target, settings);
		try
		{
			xElement.WriteTo(xmlWriter);
		}
		finally
		{
			if (xmlWriter != null)
			{
				xmlWriter.Dispose();
			}
		}
	}

	internal static Resource[] LoadManifest(Stream sourceStream)
	{
		List<Resource> list = new List<Resource>();
		using (XmlReader reader = XmlReader.Create(sourceStream))
		{
			XElement xElement = XElement.Load(reader);
			XElement xElement2 = xElement.Element(PayloadLoader.LookupString(509));
			// A missing container element yields an empty array rather than an error.
			if (xElement2 != null)
			{
				XElement xElement3;
				Resource item;
				foreach (XElement item2 in xElement2.Elements(PayloadLoader.LookupString(342)))
				{
					// Each element is parsed again from its text, so FromXElement gets a
					// standalone copy detached from the loaded tree.
					xElement3 = XElement.Parse(item2.ToString());
					item = new Resource();
					item.FromXElement(xElement3);
					list.Add(item);
				}
			}
		}
		return list.ToArray();
	}

	internal static void FetchResources(ZipArchiveReader archive, Resource[] resources)
	{
		string entryName = string.Empty;
		for (int i = 0; i < resources.Length; i++)
		{
			Resource resource = resources[i];
			entryName = ArchivePrefix + resource.Url;
			// A hash match reuses the existing files and skips this resource's archive entries,
			// including its fallback.
			if (!string.IsNullOrEmpty(resource.Sha1Hash))
			{
				Resource resourceWithHash = ResourceManager.GetResourceWithHash(resource.Sha1Hash);
				if (resourceWithHash != null)
				{
					resource.FilePath = resourceWithHash.FilePath;
					resource.FallbackFilePath = resourceWithHash.FallbackFilePath;
					ResourceManager.RegisterResource(resource);
					continue;
				}
			}
			Stream stream = archive.OpenEntry(entryName);
			if (stream == null)
			{
				// Retries with the URL-decoded name so that escaped and plain entry names both
				// resolve.
				stream = archive.OpenEntry(HttpUtility.UrlDecode(entryName));
				if (stream == null)
				{
					// A missing main entry is only logged; the loop still goes on to the fallback.
					Logger.Shared.Log(LogSeverity.Error, new object[] { PayloadLoader.LookupString(7).FormatWith(new object[] { entryName }) });
				}
			}
			if (stream != null)
			{
				using (stream)
				{
					// The main file goes through the verified save, while the fallback below uses
					// the plain save.
					ResourceManager.SaveVerifiedResourceStream(resource, resource.Url, stream);
				}
			}
			if (string.IsNullOrEmpty(resource.FallbackUrl))
			{
				continue;
			}
			entryName = ArchivePrefix + resource.FallbackUrl;
			using (Stream stream2 = archive.OpenEntry(entryName))
			{
				if (stream2 == null)
				{
					Logger.Shared.Log(LogSeverity.Error, new object[] { PayloadLoader.LookupString(7).FormatWith(new object[] { entryName }) });
				}
				else
				{
					ResourceManager.SaveResourceStream(resource, resource.FallbackUrl, stream2);
				}
			}
		}
	}

	internal static void WriteResourceArchive(ZipOutputStream zipStream, Resource[] resources)
	{
		List<string> list = new List<string>();
		string fallbackEntryName = string.Empty;
		for (int i = 0; i < resources.Length; i++)
		{
			Resource resource = resources[i];
			if (resource == null)
			{
				continue;
			}
			string entryName = resource.Url;
			string originalFilename = resource.OriginalFilename;
			if (originalFilename != null)
			{
				// Names with non-ASCII characters are replaced by the resource Id.
				originalFilename = SafeEntryName(originalFilename, resource.Id);
			}
			if (entryName == null)
			{
				if (originalFilename != null)
				{
					entryName = ArchivePrefix + originalFilename;
					resource.Url = originalFilename;
				}
			}
			else
			{
				entryName = ArchivePrefix + entryName;
			}
			// The check ignores case, so "a.png" and "A.PNG" collide; the second one gets a new
			// GUID, the separator and its filename, or the bare GUID if it has no filename.
			if (entryName == null || list.Any((string name) => string.Equals(name, entryName, StringComparison.OrdinalIgnoreCase)))
			{
				string url = Guid.NewGuid().ToString();
				if (!string.IsNullOrEmpty(originalFilename))
				{
					url = url + PayloadLoader.LookupString(3885) + originalFilename;
				}
				entryName = ArchivePrefix + url;
				resource.Url = url;
			}
			list.Add(entryName);
			zipStream.PutNextEntry(new ZipEntry(entryName));
			try
			{
				using (FileStream fileStream = File.OpenRead(resource.FilePath))
				{
					// The hash is computed during the copy, so the file is read only once.
					resource.Sha1Hash = StreamHelper.CopyAndComputeSha1Hash(fileStream, zipStream);
				}
			}
			finally
			{
				// CloseEntry runs even if the copy fails, so the stream can still take the next
				// entry.
				zipStream.CloseEntry();
			}
			if (string.IsNullOrEmpty(resource.FallbackFilePath))
			{
				continue;
			}
			fallbackEntryName = resource.FallbackUrl;
			string fileName = Path.GetFileName(resource.FallbackFilePath);
			fileName = SafeEntryName(fileName, Guid.NewGuid().ToString());
			if (fallbackEntryName == null)
			{
				fallbackEntryName = ArchivePrefix + fileName;
				resource.FallbackUrl = fileName;
			}
			else
			{
				fallbackEntryName = ArchivePrefix + fallbackEntryName;
			}
			// Unlike the main-entry check, this List.Contains match is case-sensitive.
			if (list.Contains(fallbackEntryName))
			{
				string fallbackUrl = string.Concat(Guid.NewGuid(), PayloadLoader.LookupString(3885), fileName);
				fallbackEntryName = ArchivePrefix + fallbackUrl;
				resource.FallbackUrl = fallbackUrl;
			}
			list.Add(fallbackEntryName);
			zipStream.PutNextEntry(new ZipEntry(fallbackEntryName));
			try
			{
				using (FileStream fileStream2 = File.OpenRead(resource.FallbackFilePath))
				{
					StreamHelper.Copy(fileStream2, zipStream);
				}
			}
			finally
			{
				zipStream.CloseEntry();
			}
		}
	}

	private static string SafeEntryName(string fileName, string replacement)
	{
		// Any character above 127 makes the name non-ASCII. For example, "résumé.pdf" with
		// replacement "42" becomes "42.pdf", and a non-ASCII extension returns just "42".
		if (fileName.Any((char c) => Convert.ToInt32(c) > 127))
		{
			string extension = Path.GetExtension(fileName);
			if (extension.Any((char c) => Convert.ToInt32(c) > 127))
			{
				return replacement;
			}
			return replacement + extension;
		}
		return fileName;
	}
}
