namespace MineTro.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// An object that refers to styles by their keys.
    /// </summary>
    public interface IStyleReferences
    {
        IEnumerable<string> StylesInUse { get; }

        void RenameStyle(string oldKey, string newKey);
    }
}
