using System;

namespace MineTro.Utils
{
    /// <summary>
    /// A weak reference to an object of type <typeparamref name="T"/>.
    /// </summary>
    public class WeakReference<T> : WeakReference where T : class
    {
        public WeakReference(T target)
            : base(target)
        {
        }

        /// <summary>
        /// The target, or null once it has been collected.
        /// </summary>
        public T TypedTarget
        {
            get { return Target as T; }
        }
    }
}
