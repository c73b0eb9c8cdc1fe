namespace TaldaRio.Jobs
{
    using System;
    using System.Collections.Generic;
    using static TaldaRio.PSLog;

    public class AsyncJobQueue
    {
        /// <summary>
        /// The busy flag is keyed by the queue instance and kept statically, so wrappers sharing
        /// the same Queue also share one busy state.
        /// </summary>
        private static readonly Dictionary<Queue<IAsyncJob>, bool> activeQueues = new Dictionary<Queue<IAsyncJob>, bool>();
        private readonly Queue<IAsyncJob> queue;

        public AsyncJobQueue(Queue<IAsyncJob> q = null)
        {
            queue = q ?? new Queue<IAsyncJob>();
        }

        private bool Busy
        {
            get
            {
                lock (activeQueues)
                {
                    if (!activeQueues.ContainsKey(queue))
                        activeQueues.Add(queue, false);

                    return activeQueues[queue];
                }
            }

            set
            {
                lock (activeQueues)
                {
                    if (!activeQueues.ContainsKey(queue))
                        activeQueues.Add(queue, false);

                    activeQueues[queue] = value;
                }
            }
        }

        public void Enqueue(AsyncJobDelegate taskDlgt)
        {
            Enqueue(new AsyncJobInner(taskDlgt));
        }

        public void Enqueue(IAsyncJob task)
        {
            lock (queue)
            {
                if (Busy)
                {
                    /// if we are currently running a job the add the new job to the que.
                    queue.Enqueue(task);
                }
                else
                {
                    /// if this is the first item added to the queue then we need to trigger the first job to start.
                    Busy = true;
                    // The first job starts right away on the caller's path instead of being
                    // queued, so the queue holds only the jobs waiting behind it.
                    TriggerTask(task);
                }
            }
        }

        private void TriggerTask(IAsyncJob task)
        {
            AsyncJobDelegate asyncTaskCallMethod = task.Run;
            // Runs the job asynchronously; TaskCallback fires when it ends, whether it succeeded
            // or failed.
            System.Threading.Tasks.Task.Run(() => asyncTaskCallMethod()).ContinueWith(TaskCallback);
        }

        private void TaskCallback(IAsyncResult ar)
        {
            try
            {
                ((System.Threading.Tasks.Task)ar).Wait();
            }
            catch(Exception e)
            {
                E(CommonLogCategories.Core)(Format("Error detected in job queue {0}: {1}", this, e));
            }
            finally
            {
                // Always moves on, so one failed job never stalls the queue.
                NextTask();
            }
        }

        private void NextTask()
        {
            IAsyncJob nextTask = null;
            lock (queue)
            {
                /// get the next task in the que.
                if (queue.Count > 0)
                {
                    nextTask = queue.Dequeue();
                }
                else
                {
                    /// if there are no more tasks then set the que state to not busy. The next task added will start the que again.
                    Busy = false;
                }
            }

            if (nextTask != null)
            {
                /// keep the que moving as long as there are more tasks.
                TriggerTask(nextTask);
            }
        }

        public void CancelJobs()
        {
            lock (queue)
            {
                queue.Clear();
                // A job that is already running is not stopped. Its callback then finds an empty
                // queue and leaves the state not busy.
            }
        }

        private class AsyncJobInner : IAsyncJob
        {
            private readonly AsyncJobDelegate dlgt;

            public AsyncJobInner(AsyncJobDelegate dlgt)
            {
                this.dlgt = dlgt;
            }

            public void Run()
            {
                dlgt();
            }
        }
    }
}
