namespace MineTro.Data
{
    /// <summary>
    /// Something that has a current colour set.
    /// </summary>
    public interface IColorSetProvider
    {
        ColorSet ColorSet { get; }

        event System.EventHandler ColorSetChanged;
    }
}
