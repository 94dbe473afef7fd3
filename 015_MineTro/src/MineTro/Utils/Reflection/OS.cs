using System;

namespace MineTro.Utils.Reflection
{
    /// <summary>
    /// Versions of the operating system to compare <see cref="System.Environment.OSVersion"/> against.
    /// </summary>
    public static class OS
    {
        public static readonly Version WindowsXP = new Version(5, 1);
    }
}
