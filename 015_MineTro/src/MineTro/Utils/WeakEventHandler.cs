/*
 * Forwards an event to a handler that is built on each call from a target held through the
 * WeakReference<T> base. Subscribing therefore does not by itself keep that target alive. Callers
 * attach HandleEvent to the source event. Once the target is gone, the unregister callback
 * receives the sender and this instance so it can detach it.
 */
using System;
using System.Windows;

namespace MineTro.Utils
{
    /// <summary>
    /// separate the GC function for easier abstraction
    /// 大小事件分別做GC
    /// </summary>
    /// <typeparam name="T">a singleton</typeparam>
    /// <typeparam name="EA">EventArgs</typeparam>
    /// <example>
    ///  ClassTypeHandler wh = new ClassTypeHandler(
    ///  type, 
    ///  delegate(Type target) { return new EventHandler<EventArgs>(type.Instance.HandleItemChanged); },
    ///  delegate(object sender, WeakEventHandler<System.Type,EventArgs> instance) {  });
    /// Source.SomeEvent += wh.HandleEvent;
    /// </example>
    public class WeakEventHandler<T, EA>
          : WeakReference<T> where T : class where EA : EventArgs
    {
        public delegate EventHandler<EA>
          GetEventHandler(T target);

        public delegate void UnregisterHandler(object sender, WeakEventHandler<T, EA> instance);

        private GetEventHandler mGetHandler;
        private UnregisterHandler mUnregister;
        public WeakEventHandler(T target, GetEventHandler gethandler, UnregisterHandler unregister)
            : base(target)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (gethandler == null)
                throw new ArgumentNullException("gethandler");
            if (unregister == null)
                throw new ArgumentNullException("unregister");
            mGetHandler = gethandler;
            mUnregister = unregister;
        }


        /// <summary>
        /// The handler is fetched from mGetHandler on every event rather than cached, because a
        /// stored delegate bound to the target would hold it strongly. The target is read into a
        /// local once, so the null check and the call see the same object.
        /// </summary>
        public void HandleEvent(object sender, EA e)
        {
            T target = TypedTarget;
            if (target != null)
                mGetHandler(target)(sender, e);
            else mUnregister(sender, this);
        }

    }


}
