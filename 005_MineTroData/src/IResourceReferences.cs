namespace MineTro.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// An object that refers to resources by their ids.
    /// </summary>
    public interface IResourceReferences
    {
        IEnumerable<string> ResourcesInUse { get; }

        void RenameResource(string oldKey, string newKey);
    }
}
