namespace MineTro.MainApplication
{
    /// <summary>
    /// Told when the window that holds the object has closed.
    /// </summary>
    public interface ICallback
    {
        void OnClosed();
    }
}
