/*
 * The store of the files that documents embed (images, attachments). Each resource is copied into
 * one folder under its id, is known by its id and by the SHA1 hash of its content, and keeps the
 * path of its stored copy (FilePath) and of its fallback copy (FallbackFilePath), which the
 * resource packager reads when it writes a package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MineTro.Data.Resources;

// In the global namespace, as ResourcePackager is: its callers share no namespace of their own.
public static class ResourceManager
{
    private static readonly Dictionary<string, Resource> ResourcesById = new Dictionary<string, Resource>();

    private static string _folder;

    private static string Folder
    {
        get
        {
            if (_folder == null)
            {
                Initialize();
            }

            return _folder;
        }
    }

    /// <summary>
    /// Creates the folder that holds the stored copies.
    /// </summary>
    public static void Initialize()
    {
        _folder = Path.Combine(Path.GetTempPath(), "MineTro", "Resources");
        Directory.CreateDirectory(_folder);
    }

    public static void RegisterResource(Resource resource)
    {
        ResourcesById[resource.Id] = resource;
    }

    public static Resource GetResourceWithId(string id)
    {
        Resource resource;
        return id != null && ResourcesById.TryGetValue(id, out resource) ? resource : null;
    }

    public static Resource GetResourceWithHash(string sha1Hash)
    {
        foreach (Resource resource in ResourcesById.Values)
        {
            if (resource.Sha1Hash == sha1Hash)
            {
                return resource;
            }
        }

        return null;
    }

    public static string GetResourcePath(string id)
    {
        Resource resource = GetResourceWithId(id);
        return resource != null ? resource.FilePath : null;
    }

    /// <summary>
    /// Stores a copy of the file and of its fallback file, if any, as a new resource; a file
    /// whose content is already stored gives the resource that holds it.
    /// </summary>
    public static Resource CreateResource(string file, string fallbackFile)
    {
        Resource resource;
        using (FileStream input = File.OpenRead(file))
        {
            resource = Store(input, Path.GetFileName(file));
        }

        if (!string.IsNullOrEmpty(fallbackFile) && resource.FallbackFilePath == null)
        {
            resource.FallbackFilePath = Path.Combine(Folder, resource.Id + ".fallback" + Path.GetExtension(fallbackFile));
            File.Copy(fallbackFile, resource.FallbackFilePath, true);
        }

        return resource;
    }

    public static string CreateResourceFromImage(string file)
    {
        return CreateResource(file, null).Id;
    }

    /// <summary>
    /// Stores a copy of the file and reports the share copied, in percent, when it is done.
    /// </summary>
    public static string CreateResourceFromFile(string file, bool keepOriginalName, Action<int> progress)
    {
        string id = CreateResource(file, null).Id;
        if (progress != null)
        {
            progress(100);
        }

        return id;
    }

    /// <summary>
    /// The same, giving the resource itself. The copy of one file is not broken off: the caller
    /// checks cancel between files.
    /// </summary>
    public static Resource CreateResourceFromFile(string file, bool keepOriginalName, Action<int> progress, Func<bool> cancel)
    {
        return GetResourceWithId(CreateResourceFromFile(file, keepOriginalName, progress));
    }

    /// <summary>
    /// Writes the content read from a package as the stored copy of the resource, after its
    /// hash is checked against the one the manifest gives.
    /// </summary>
    internal static void SaveVerifiedResourceStream(Resource resource, string url, Stream stream)
    {
        string path = Path.Combine(Folder, resource.Id + Path.GetExtension(url));
        string hash;
        using (FileStream output = File.Create(path))
        {
            hash = MineTro.Utils.IO.StreamHelper.CopyAndComputeSha1Hash(stream, output);
        }

        if (!string.IsNullOrEmpty(resource.Sha1Hash) && !string.Equals(hash, resource.Sha1Hash, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(path);
            throw new InvalidDataException("The content of resource " + resource.Id + " does not match its hash.");
        }

        resource.Sha1Hash = hash;
        resource.FilePath = path;
        RegisterResource(resource);
    }

    internal static void SaveResourceStream(Resource resource, string url, Stream stream)
    {
        string path = Path.Combine(Folder, resource.Id + ".fallback" + Path.GetExtension(url));
        using (FileStream output = File.Create(path))
        {
            MineTro.Utils.IO.StreamHelper.Copy(stream, output);
        }

        resource.FallbackFilePath = path;
    }

    private static Resource Store(Stream input, string originalFilename)
    {
        string temporary = Path.Combine(Folder, Guid.NewGuid().ToString());
        string hash;
        using (FileStream output = File.Create(temporary))
        {
            hash = MineTro.Utils.IO.StreamHelper.CopyAndComputeSha1Hash(input, output);
        }

        Resource existing = GetResourceWithHash(hash);
        if (existing != null)
        {
            File.Delete(temporary);
            return existing;
        }

        var resource = new Resource(hash, originalFilename);
        resource.FilePath = Path.Combine(Folder, resource.Id + Path.GetExtension(originalFilename));
        File.Move(temporary, resource.FilePath);
        RegisterResource(resource);
        return resource;
    }
}
