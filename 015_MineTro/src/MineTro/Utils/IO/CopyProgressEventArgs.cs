using System;

namespace MineTro.Utils.IO
{
    /// <summary>
    /// The event data of a <see cref="CopyProgressEventHandler"/>.
    /// </summary>
    public class CopyProgressEventArgs : EventArgs
    {
    }
}
