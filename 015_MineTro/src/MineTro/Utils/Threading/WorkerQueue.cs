using System.Threading;

namespace MineTro.Utils.Threading
{
    /// <summary>
    /// Runs work items on the threads of the thread pool.
    /// </summary>
    public class WorkerQueue
    {
        private static readonly WorkerQueue _shared = new WorkerQueue();

        public static WorkerQueue Shared
        {
            get { return _shared; }
        }

        public void QueueWorkItem(WaitCallback callback)
        {
            ThreadPool.QueueUserWorkItem(callback);
        }
    }
}
