using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Creates, on first use, the one instance of <typeparamref name="T"/>, through its constructor without parameters, public or not.
    /// </summary>
    public static class Singleton<T> where T : class
    {
        private static readonly object _lock = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = (T)Activator.CreateInstance(typeof(T), true);
                    return _instance;
                }
            }
        }
    }
}
