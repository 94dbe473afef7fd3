using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Frees memory at once, before work that needs much of it.
    /// </summary>
    public static class GCHelper
    {
        /// <summary>
        /// Collects all generations, runs the pending finalizers, and collects what they released.
        /// </summary>
        public static void ForceGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
