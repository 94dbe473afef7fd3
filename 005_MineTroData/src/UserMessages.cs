namespace MineTro.Data
{
    /// <summary>
    /// Messages of the errors that plug-in data stores raise.
    /// </summary>
    internal static class UserMessages
    {
        internal const string AttachedObjectNotInitialized = "The attached object has no owning plug-in.";
    }
}
