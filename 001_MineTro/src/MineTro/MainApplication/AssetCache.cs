namespace MineTro.MainApplication
{
    /// <summary>
    /// The cache of assets kept between runs. Nothing in the program puts an asset into it, so
    /// persisting it writes nothing.
    /// </summary>
    internal class AssetCache
    {
        private static readonly AssetCache shared = new AssetCache();

        public static AssetCache Shared
        {
            get { return shared; }
        }

        public void Persist()
        {
        }
    }
}
