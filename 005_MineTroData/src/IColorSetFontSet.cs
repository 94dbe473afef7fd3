namespace MineTro.Data
{
    /// <summary>
    /// What colour sets and font sets share: an id, a name and whether the set is built in.
    /// </summary>
    public interface IColorSetFontSet
    {
        string Id { get; }

        string Name { get; }

        string DisplayName { get; }

        bool IsBuiltInSet { get; }
    }
}
