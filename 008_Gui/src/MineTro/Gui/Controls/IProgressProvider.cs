using System;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// A job that reports how far it has come, for the progress window.
    /// </summary>
    public interface IProgressProvider
    {
        event EventHandler<ProgressEventArg> ProgressChanged;
    }
}
