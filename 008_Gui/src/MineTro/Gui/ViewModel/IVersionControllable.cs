namespace MineTro.Gui.ViewModel
{
    /// <summary>
    /// A model whose state is stamped with the number of the latest layout run, so that work
    /// started for an older version can tell that it is out of date.
    /// </summary>
    public interface IVersionControllable
    {
        long LatestVersionNumber { get; }
    }
}
