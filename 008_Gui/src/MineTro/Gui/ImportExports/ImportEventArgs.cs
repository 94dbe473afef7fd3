using System;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Names the part of a file that a reader has just loaded.
    /// </summary>
    public class ImportEventArgs : EventArgs
    {
        public ImportEventArgs(string part)
        {
            Part = part;
        }

        public string Part { get; private set; }
    }
}
