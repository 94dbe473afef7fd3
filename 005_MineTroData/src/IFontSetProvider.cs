namespace MineTro.Data
{
    /// <summary>
    /// Something that has a current font set.
    /// </summary>
    public interface IFontSetProvider
    {
        FontSet FontSet { get; }

        event System.EventHandler FontSetChanged;
    }
}
