namespace MineTro.Utils
{
    /// <summary>
    /// An object that makes its own copies for <see cref="ObjectCloner"/>.
    /// </summary>
    public interface IDeepCloneable
    {
        object Clone(bool deepClone);
    }
}
