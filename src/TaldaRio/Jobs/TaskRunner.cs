/*
 * Collects actions from any thread and runs them inside the singleton's per-frame update or the
 * editor update. It also provides a counting gate that raises events when it closes and when it
 * reopens. Callers put work either straight into the immediate list or, with a delay, into a timed
 * list, each guarded by a lock on that list. Update copies the immediate list, appends due timed
 * items, runs the copy from its end under a per-frame budget, and then reconciles the shared lists
 * so that only actions that ran leave the queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.Jobs
{
    /// <summary>
    /// Counts nested holders. The gate is open only at zero, closes on the first Acquire and
    /// reopens when the last matching Release brings the count back to zero.
    /// </summary>
    public class SimpleMutex
    {
        public delegate void MutextDelegate ();
        public readonly string Name;

        /// <summary>
        /// Number of outstanding Acquire calls; Release never drives it below zero.
        /// </summary>
        private int mutex;

        public SimpleMutex (string name)
        {
            mutex = 0;
            Name = name;
        }

        public event MutextDelegate OnOpen;
        public event MutextDelegate OnClose;

        public bool IsOpen {get {return mutex == 0;}}

        public void Acquire ()
        {
            // Arguments are evaluated left to right, so the log gets the old count before the
            // increment takes effect, e.g. 0 -> 1.
            Track ("Acquire", mutex, ++mutex);
            // Only the 0 -> 1 step raises OnClose; nested acquires just raise the count.
            if (mutex == 1)
            {
                if (OnClose != null) OnClose ();
            }
        }

        public void Release ()
        {
            if (mutex > 0)
            {
                Track ("Release", mutex, --mutex);
                if (mutex == 0)
                {
                    if (OnOpen != null) OnOpen ();
                }
            }
            else
            {
                // A Release with nothing held changes nothing and is only logged, with equal old
                // and new values.
                Track ("Release", mutex, mutex);
            }
        }

        /// <summary>
        /// Forces the gate open however many holders remain. OnOpen fires only if the gate was
        /// actually closed, so resetting an open gate raises no event.
        /// </summary>
        public void Reset ()
        {
            Track ("Reset", mutex, 0);
            if (mutex > 0)
            {
                mutex = 0;
                if (OnOpen != null) OnOpen ();
            }
        }

        private void Track (string Event, int oldMutex, int newMutex)
        {
            PSLog.L (CommonLogCategories.CoreTrackMutex)
                  (
                   PSLog.Format ("[{0}] Mutex [{1}]: {2} -> {3}", () => new object[]
                   {
                       Name, Event, oldMutex, newMutex
                   })
                  );
        }


    }

    [ExecuteInEditMode]
    public class TaskRunner : Singleton<TaskRunner, SingletonFeaturesUpdate>
    {
        /// <summary>
        /// Compared against a running sum of Time.deltaTime added once per executed action. At a
        /// frame delta of 0.03 s, four actions run (sum 0.12) before the check stops the fifth.
        /// </summary>
        public const float QUEUE_PROCESS_TIME = 0.1f; // Limit the queue processing to this many seconds per frame.

        /// <summary>
        /// Timed entry. time is the absolute Time.time at which it becomes due, and name, when set,
        /// lets named callers avoid queuing twice.
        /// </summary>
        public class DelayedQueueItem
        {
            public float time;
            public System.Action action;
            public string name;
        }

        List<System.Action> _actions = new List<System.Action>();

        List<DelayedQueueItem> _delayed = new List<DelayedQueueItem>();

        /// <summary>
        /// Does nothing if a pending timed item already has this name. A zero delay bypasses the
        /// timed list and queues the action as immediate without its name, so later named calls are
        /// not matched against it.
        /// </summary>
        public static void QueueOnMainThread(System.Action action, float time, string name)
        {
            lock (Instance._delayed)
            {
                if (Instance._delayed.Any(d => d.name == name))
                    return;
                if (time != 0f)
                    Instance._delayed.Add(new DelayedQueueItem {time = Now() + time, action = action, name = name});
                else
                    QueueOnMainThread(action, time);
            }
        }

        public static void QueueOnMainThread(System.Action action, string name)
        {
            QueueOnMainThread(action, 0f, name);
        }

        /// <summary>
        /// A non-zero delay makes an unnamed timed item due at Now() + time; zero goes straight to
        /// the immediate list.
        /// </summary>
        public static void QueueOnMainThread(System.Action action, float time)
        {
            if (time != 0f)
            {
                lock (Instance._delayed)
                {
                    Instance._delayed.Add(new DelayedQueueItem {time = Now() + time, action = action});
                }
            }
            else
            {
                lock (Instance._actions)
                {
                    Instance._actions.Add(action);
                }
            }
        }

        private static float Now()
        {
            return UnityEngine.Time.time;
        }

        public static void QueueOnMainThread(System.Action action)
        {
            lock (Instance._actions)
            {
                Instance._actions.Add(action);
            }
        }

        /// <summary>
        /// Hands the action to TaskHelpers.RunAsync only when Instance is non-null; otherwise the
        /// action is dropped without notice.
        /// </summary>
        public static void RunAsync(System.Action a)
        {
            if (Instance != null)
            {
                TaskHelpers.RunAsync (a);
            }
        }
        public override void HandleUpdate ()
        {
            Update ();
        }

        public void HandleEditorUpdate ()
        {
            Update ();
        }

        public override int GetUpdateOrder ()
        {
            return 0;
        }

        public override bool CanUpdate ()
        {
            return true;
        }

        /// <summary>
        /// Immediate actions are copied, not removed, first. Due timed items are appended after
        /// them and removed from _delayed, and the combined list is run from its last element down.
        /// </summary>
        public void Update()
        {
            try
            {
                float deltaTimeSum = 0.0f;

                List<System.Action> actions = new List<System.Action>();
                lock (_actions)
                {
                    actions.AddRange(_actions);
                }
                // Boundary in the combined list: entries below it came from _actions, and entries
                // from it up came from _delayed.
                int immediateCount = actions.Count;

                lock (_delayed)
                {
                    // Walking backwards keeps the remaining indices valid while Remove shrinks the
                    // list. An item is due only once Now() is strictly past its time.
                    for (int i = _delayed.Count - 1; i >= 0; i--)
                    {
                        var item = _delayed[i];
                        if (item.time < Now())
                        {
                            actions.Add(item.action);
                            _delayed.Remove (item);
                        }
                    }
                }

                if (actions.Count == 0)
                {
                    return;
                }

                // Because execution runs from the end, due timed items run before immediate ones,
                // and the newest immediate action runs first.
                int index = actions.Count;

                for ( ; index > 0; )
                {
                    if (deltaTimeSum > QUEUE_PROCESS_TIME)
                    {
                        PSLog.D(CommonLogCategories.Core)
                              (
                               PSLog.Format ("TaskRunner exceeded processing time limit: {0} > {1} ", deltaTimeSum, QUEUE_PROCESS_TIME)
                              );
                        break;
                    }

                    index--;
                    var action = actions.ElementAt(index);
                    // One throwing action is logged and the rest still run; the failed one still
                    // counts as run and is dequeued.
                    try
                    {
                        action();
                    }
                    catch( System.Exception e)
                    {
                        PSLog.F(CommonLogCategories.Core    , e: e).Invoke(PSLog.Format("Failed to execute task runner action"));
                    }

                    deltaTimeSum += Time.deltaTime;
                }

                // Only jobs that ran are removed. Those from index up were executed, and the
                // skipped ones stay queued for the next frame. Delayed jobs that were skipped are
                // moved to _actions so they run on a later frame.
                lock (_actions)
                {
                    // Remove deletes the first equal delegate, so an action queued twice loses one
                    // entry per run.
                    for (int i = index; i < actions.Count; i++)
                    {
                        _actions.Remove(actions.ElementAt(i));
                    }

                    // Example: 3 immediate and 2 due timed actions occupy indices 0-2 and 3-4. If
                    // the loop stops with index 2, items 2-4 ran and 0-1 stay queued. If it stops
                    // with index 4, only item 4 ran, and timed item 3 is re-queued as immediate.
                    for (int i = immediateCount; i < index; i++)
                    {
                        _actions.Add(actions.ElementAt(i));
                    }

                }
            }
            catch(System.Exception e)
            {
                PSLog.F(CommonLogCategories.Core, e: e)(PSLog.Format("TaskRunner Error"));
            }
        }
    }
}
