namespace TaldaRio.Jobs
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    using static TaldaRio.PSLog;
    using System;
    using System.Linq;

    /// <summary>
    /// This class serves as a simple coroutine processing queue.
    /// </summary>
    public class CoroutineJobQueue
    {
        /// <summary>
        /// Access to the current queue of jobs.
        /// </summary>
        public IEnumerator[] Jobs { get { return jobQueue.ToArray(); } }

        // MonoBehaviour class that is the coroutine owner.
        private MonoBehaviour owner = null;

        // The currently processing coroutine. If all goes well this will always be the Process() job;
        private Coroutine currentCoroutine = null;

        // Flag that will get set to false when we need to stop the cycling and enquing of jobs.
        private bool run = false;

        // A Queue of jobs that will be processed in the order in which they were enqued.
        private Queue<IEnumerator> jobQueue = new Queue<IEnumerator>();

        /// <summary>
        /// Default constructor requires a MonoBehaviour owner.
        /// This is because you have to start and stop Coroutines from a MonoBehaviour.
        /// </summary>
        /// <param name="owner">The MonoBehaviour owner of the coroutines.</param>
        public CoroutineJobQueue(MonoBehaviour owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A fluent method to start the job queue.
        /// </summary>
        /// <returns>This instance.</returns>
        public CoroutineJobQueue Start()
        {
            run = true;
            // Calling Start again launches a second Process loop on the same queue.
            currentCoroutine = owner.StartCoroutine(Process());
            return this;
        }

        /// <summary>
        /// Safe method to ensure the queue stops processing jobs and disconnects the connections from the coroutines.
        /// This is mostly going to serve as a destructor so that the queue can be destroyed.
        /// </summary>
        /// <returns>This instance.</returns>
        public CoroutineJobQueue Stop()
        {
            try
            {
                // The owner may already be destroyed; Unity's overloaded null check catches that
                // case.
                if (owner != null && currentCoroutine != null)
                    owner.StopCoroutine(currentCoroutine); // Stop currently active coroutine. In theory this is Process();
                currentCoroutine = null;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            finally
            {
                run = false;
                currentCoroutine = null;
                // Jobs still queued are dropped. A job already running as its own coroutine on the
                // owner is not stopped.
                jobQueue.Clear();
            }

            return this;
        }

        /// <summary>
        /// A fluent method that allows you to add a single job to the queue.
        /// </summary>
        /// <param name="job">The IEnumerator that will be added to the queue.</param>
        /// <returns>This instance.</returns>
        public CoroutineJobQueue EnqueueJob(IEnumerator job)
        {
            // May be called before Start; the job waits until the loop runs.
            jobQueue.Enqueue(job);
            return this;
        }

        /// <summary>
        /// A fluent method that allows you to enqueue multiple jobs.
        /// This is a convenience method since each job can be enqueued individually as well in a foreach statement.
        /// </summary>
        /// <param name="jobs">An IEnumerable of type IEnumerator that will be fed to the queue.</param>
        /// <returns>This instance.</returns>
        public CoroutineJobQueue EnqueueJobs(IEnumerable<IEnumerator> jobs)
        {
            foreach (var job in jobs)
            {
                EnqueueJob(job);
            }
            return this;
        }

        /// <summary>
        /// A fluent method that yields for the time provided.
        /// </summary>
        /// <param name="time">The amount of time to wait between jobs.</param>
        /// <returns>This instance.</returns>
        public CoroutineJobQueue EnqueueWait(float time)
        {
            jobQueue.Enqueue(Wait(time));
            return this;
        }

        /// <summary>
        /// A simple yield method that waits for the specified time.
        /// </summary>
        /// <param name="time">Time to wait</param>
        /// <returns>IEnumerator</returns>
        private IEnumerator Wait(float time)
        {
            // Scaled game time, so this wait stretches or pauses with Time.timeScale.
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// A loop method that dequeues and executes jobs.
        /// If there are no jobs in the queue it yields the process.
        /// </summary>
        /// <returns>IEnumerator</returns>
        private IEnumerator Process()
        {
            /// loop as long as the jobs queue is being run.
            while (run)
            {
                if (jobQueue.Count > 0)
                {
                    /// get the next job in the queue.
                    var job = jobQueue.Dequeue();

                    // The lambda delays building the argument array until the message is actually
                    // logged.
                    L(CommonLogCategories.Core)(Format("Starting job: {0}", () => new[] { job }));

                    /// block until the job is complete.
                    yield return owner.StartCoroutine(job);

                    L(CommonLogCategories.Core)(Format("Job finished: {0}", () => new[] { job }));
                }
                else
                {
                    /// block until the next job is enqueeued.
                    yield return null;
                }
            }
        }
    }
}
