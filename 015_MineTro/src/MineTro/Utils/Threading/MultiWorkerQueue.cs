/*
 * Runs queued callbacks on at most a fixed number of dedicated threads, handing out one pending
 * item per pass. Queuing an item appends it under a lock and posts a pass to the application's
 * dispatcher at the chosen priority. Each pass takes an idle worker, or creates one while below
 * the limit, and gives it the oldest item. It then stops and drops every worker left idle. A
 * finishing worker raises Completed on its own thread, which starts another pass, so a busy queue
 * drains through the workers themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MineTro.Utils.Logging;

namespace MineTro.Utils.Threading
{
    public class MultiWorkerQueue
    {
        /// <summary>
        /// Pending items in arrival order, locked on itself; loadItems takes this lock inside the
        /// workers lock.
        /// </summary>
        List<WorkItemInfo> queue = new List<WorkItemInfo>();
        /// <summary>
        /// Live workers, guarded by locking this list; getWorker only adds one while the count
        /// differs from workerCount.
        /// </summary>
        List<Worker> workers = new List<Worker>();
        
        int workerCount;
        DispatcherPriority priority;
        public MultiWorkerQueue(int workerCount, DispatcherPriority priority = DispatcherPriority.ContextIdle)
        {
            this.workerCount = workerCount;
            this.priority = priority;
        }

        public WorkItemInfo QueueWorkItem(WaitCallback callback, object status)
        {
            var itemInfo = new WorkItemInfo(callback, status);
            lock (queue)
                queue.Add(itemInfo);
            // Each queued item posts exactly one pass. The pass runs later on the UI thread, so by
            // then the item may be cancelled or already taken by a finishing worker.
            // Application.Current must exist.
            Application.Current.Dispatcher.BeginInvoke(new Action(queueChanged), priority);
            return itemInfo;
        }

        /// <summary>
        /// Assigns at most one item per call, then stops idle workers. Example with workerCount 2,
        /// both busy and three items queued: getWorker returns null and nothing changes. Each
        /// worker that finishes clears its item first, so its Completed pass finds it idle and
        /// gives it the next item.
        /// </summary>
        void loadItems()
        {
            lock (workers)
            {
                var worker = getWorker();

                if (worker == null)
                    return;

                lock (queue)
                    if (queue.Count > 0)
                    {
                        var itemInfo = queue.First();
                        queue.Remove(itemInfo);
                        worker.Assign(itemInfo);
                    }

                // Any worker given nothing in this pass, including one just created, is removed
                // here. The worker just assigned is busy and stays.
                var deadWorkers = workers.Where(
                // Find all idle workers
                    delegate(Worker item)
                    {
                        return !item.IsBusy();
                    }
                ).ToArray();

                foreach (Worker worker2 in deadWorkers)
                {
                    // Remove this worker
                    workers.Remove(worker2);
                    // Unhooked before Stop so a stopping worker no longer starts passes.
                    worker2.Completed -= workerTerminated;
                    worker2.Stop();
                }
            }
        }

        /// <summary>
        /// Called only under the workers lock. Returns an existing idle, unstopped worker first;
        /// otherwise it registers a new one unless the list already holds workerCount workers.
        /// </summary>
        Worker getWorker()
        {
            foreach (var worker in workers)
            {
                if (!worker.IsBusy() && !worker.IsStopped)
                    return worker;
            }

            if (workers.Count == workerCount)
                return null;


            var newWorker = new Worker();
            newWorker.Completed += workerTerminated;
            workers.Add(newWorker);

            return newWorker;
        }

        /// <summary>
        /// Runs on the finishing worker's thread, not the dispatcher. The lock in loadItems
        /// serializes it with dispatcher passes.
        /// </summary>
        void workerTerminated(object sender, EventArgs e)
        {
            loadItems();
        }

        /// <summary>
        /// Affects only items still pending; a running item keeps running.
        /// </summary>
        public void Cancel(WorkItemInfo itemInfo)
        {
            // Try to just remove it from the queue
            lock (queue)
            {
                // Checked under the lock because a pass may be dequeuing items meanwhile.
                if (!queue.Contains(itemInfo))
                    return;

                queue.Remove(itemInfo);
            }
        }

        void queueChanged()
        {
            loadItems();
        }

        public class WorkItemInfo
        {
            public string ID { get; private set; }
            public WaitCallback Callback { get; set; }
            public object Status { get; set; }

            public WorkItemInfo(WaitCallback callback, object status)
            {
                ID = Guid.NewGuid().ToString();
                Callback = callback;
                Status = status;
            }
        }


        class Worker
        {
            /// <summary>
            /// Counter shared by all workers, giving each new worker the next number.
            /// </summary>
            static int i = 0;
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            EventHandler onQueueChanged;
            WorkItemInfo itemInfo;
            Thread myThread;      // Worker thread
            string indentifier;

            /// <summary>
            /// Lock-free add and remove: the new delegate is built from a snapshot and stored only
            /// if the field still holds that snapshot; otherwise the loop retries.
            /// </summary>
            public event EventHandler Completed
            {
                add
                {
                    while (true)
                    {
                        var currentHandler = onQueueChanged;
                        var newHandler = (EventHandler)Delegate.Combine(currentHandler, value);
                        if ((object)Interlocked.CompareExchange(ref onQueueChanged, newHandler, currentHandler) == (object)currentHandler)
                            break;
                    }
                }
                remove
                {
                    while (true)
                    {
                        var currentHandler = onQueueChanged;
                        var newHandler = (EventHandler)Delegate.Remove(currentHandler, value);
                        if ((object)Interlocked.CompareExchange(ref onQueueChanged, newHandler, currentHandler) == (object)currentHandler)
                            break;
                    }
                }
            }

            public bool IsBusy()
            {
                return itemInfo != null;
            }

            public Worker()
            {
                IsStopped = false;
                indentifier = (i++).ToString();
            }

            /// <summary>
            /// Throws if an item is still held. The thread is created on the first assignment and
            /// reused afterwards. It is a background thread, so it does not keep the process alive;
            /// it also runs at lowest priority in an STA apartment.
            /// </summary>
            public void Assign(WorkItemInfo itemInfo)
            {
                if (IsBusy())
                    throw new InvalidOperationException();

                this.itemInfo = itemInfo;

                if (myThread == null)
                {
                    myThread = new Thread(new ThreadStart(threadStart));
                    myThread.IsBackground = true;
                    myThread.Priority = ThreadPriority.Lowest;
                    myThread.SetApartmentState(ApartmentState.STA);
                    myThread.Start();
                }
                // If the thread is still finishing its previous loop, the signal stays set and its
                // next WaitOne returns at once.
                autoResetEvent.Set();
            }

            void threadStart()
            {
                while (!IsStopped)
                {
                    autoResetEvent.WaitOne();

                    // Callback exceptions are logged and swallowed so the thread keeps serving
                    // items.
                    try
                    {
                        if (itemInfo != null)
                            itemInfo.Callback(itemInfo.Status);
                    }
                    catch (Exception ex)
                    {
                        using (Logger.Shared.BeginGroup("Error while handling Status"))
                        {
                            Logger.Shared.Log(LogSeverity.Error, "Exception:", ex);
                        }
                    }
                    // Cleared before Completed is raised, so the pass that event starts sees this
                    // worker as idle and can reuse it.
                    itemInfo = null;

                    // This is so we haven't terminated while handling status
                    // If we terminated, this will most likely be exited before queue the items again
                    if (!IsStopped)
                    {
                        try
                        {
                            onQueueChanged.RaiseEvent(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            using (Logger.Shared.BeginGroup("Error while handling Status"))
                            {
                                Logger.Shared.Log(LogSeverity.Error, "Exception:", ex);
                            }
                        }
                    }
                }
            }

            public bool IsStopped
            {
                get;
                private set;
            }
            /// <summary>
            /// The flag is set before waking the thread, so a waiting loop exits. A running
            /// callback is not interrupted; the loop ends after it.
            /// </summary>
            public void Stop()
            {
                IsStopped = true;
                autoResetEvent.Set();
            }
        }
    }
}
