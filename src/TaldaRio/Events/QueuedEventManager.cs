/*
 * Unity component that wraps an EventManager and adds deferred delivery. QueueEvent places events
 * on eventQueue, and each Update drains that queue through TriggerEvent, optionally stopping once
 * the time it has counted passes a limit. Events that find no listener are dropped unless their
 * type carries EventInfoAttribute with RejectIfNoListener false. Those go to retryQueue and move
 * back onto eventQueue after a full drain, so they are retried on each following update until a
 * listener appears. Awake must run first, since every member uses the wrapped manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Events
{
    public class QueuedEventManager : MonoBehaviour, IQueuedEventManager
    {
        private EventManager manager;
        /// <summary>
        /// These non-generic queues hold plain objects, and items are cast back to IEvent when they
        /// are dequeued.
        /// </summary>
        private readonly Queue eventQueue = new Queue();
        private readonly Queue retryQueue = new Queue();
        /// <summary>
        /// The limit applies only when this flag is true and QueueProcessTime is above zero.
        /// </summary>
        public bool LimitQueueProcesing = false;
        public float QueueProcessTime = 0f;

        public Enum LogCategory
        {
            // Forwards to the wrapped manager, so it works only after Awake.
            // PersistentEventManager sets it right after it gets the component.
            get { return manager.LogCategory; }
            set { manager.LogCategory = value; }
        }

        private void Awake()
        {
            manager = new EventManager();
        }

        public void AddListener<T>(EventDelegate<T> del) where T : IEvent
        {
            manager.AddListener(del);
        }

        public void AddListenerOnce<T>(EventDelegate<T> del) where T : IEvent
        {
            manager.AddListenerOnce(del);
        }

        public void RemoveListener<T>(EventDelegate<T> del) where T : IEvent
        {
            manager.RemoveListener(del);
        }

        public void RemoveAll()
        {
            manager.RemoveAll();
        }

        public bool HasListener<T>(EventDelegate<T> del) where T : IEvent
        {
            return manager.HasListener(del);
        }

        public bool HasListener<T>() where T : IEvent
        {
            return manager.HasListener<T>();
        }

        public bool TriggerEventConditional<T>(Func<IEvent> e) where T : IEvent
        {
            return HasListener<T>() && TriggerEvent(e());
        }

        // Immediately trigger an event
        // Returns true if event was passed to delegates
        // Returns false if the event was not processed
        public bool TriggerEvent(IEvent e)
        {
            bool result = manager.TriggerEvent(e);
            if (!result)
            {
                // If the manager can't find any delegates, try adding the event to a queue to retry
                var attribute = Utils.GetAttribute<EventInfoAttribute>(e.GetType());
                // A type without the attribute is treated as rejecting, which matches the
                // attribute's own default of true.
                if (attribute == null || attribute.RejectIfNoListener)
                {
                    return false;
                }

                // Reported as handled because the event is kept. It is sent again after the
                // current drain, not immediately.
                retryQueue.Enqueue(e);
                return true;
            }

            return result;
        }

        // Adds event to queue to be processed in the future
        // Returns true if event was able to be queued, false if event type not registered
        public bool QueueEvent(IEvent e)
        {
            var attribute = Utils.GetAttribute<EventInfoAttribute>(e.GetType());
            // Rejecting types are checked here, so QueueEvent fails at once rather than when the
            // event is dequeued. Types that allow retry are queued regardless of listeners.
            if (attribute == null || attribute.RejectIfNoListener)
            {
                // Only the exact event type is checked, which matches how EventManager routes
                // events.
                if (!manager.Delegates.ContainsKey(e.GetType()))
                {
                    return false;
                }
            }
            eventQueue.Enqueue(e);
            return true;
        }

        public bool IsEventQueued(IEvent e)
        {
            // Matches by Equals, which is by reference unless an event type overrides it.
            return eventQueue.Contains(e);
        }

        void Update()
        {
            UpdateQueue();
        }

        // Updates the queue and processes the pending events
        public void UpdateQueue()
        {
            float timePerCall = 0f;
            
            while (eventQueue.Count > 0)
            {
                // The check comes before each dequeue, so at least one event runs per call.
                // Stopping early leaves the rest, and retryQueue, for the next frame.
                if (LimitQueueProcesing && QueueProcessTime > 0
                    && timePerCall > QueueProcessTime)
                {
                    PSLog.L(LogCategory, true).Invoke(PSLog.Format("Event Manager exceeded processing time limit: {0} > {1} ",
                        timePerCall, QueueProcessTime));

                    return;
                }
                
                IEvent e = eventQueue.Dequeue() as IEvent;
                TriggerEvent(e);
                
                // Time.deltaTime is fixed within a frame, so this adds the same amount per event.
                // With deltaTime 0.02 and a limit of 0.05, three events run, and the fourth check
                // (0.06 > 0.05) stops the loop.
                if (LimitQueueProcesing && QueueProcessTime > 0)
                    timePerCall += Time.deltaTime;
            }

            // Retry any events that could not find a listener

            while (retryQueue.Count > 0)
            {
                // Events are moved only once eventQueue is empty, so an event that fails again in
                // this pass goes back to retryQueue instead of looping within the same frame.
                eventQueue.Enqueue(retryQueue.Dequeue());
            }
        }

        public void OnApplicationQuit()
        {
            // Listeners and pending events are dropped, so nothing still queued is delivered.
            RemoveAll();
            eventQueue.Clear();
        }
        
        public void DumpEventInfo()
        {
            if (PSLog.IsEnabled(LogCategory))
            {
                var builder = new StringBuilder();

                List<IEvent> q = eventQueue.ToList<IEvent>();
                builder.AppendLine("Event Manager Dump");
                builder.AppendLine("Pending events");
                foreach (var evt in q)
                {
                    builder.AppendLineFormat(" - {0}", evt);
                }

                builder.AppendLine("Delegates");
                {
                    // Original listeners are grouped by their ToString text, which for a delegate
                    // is its type name, so groups form per delegate type such as each
                    // EventDelegate<T>.
                    Dictionary<string, List<Delegate>> indexed = new Dictionary<string, List<Delegate>>();
                    // Index by target name, delegate
                    foreach (var dk in manager.DelegateLookup)
                    {
                        string name = dk.Key.ToString();

                        if (!indexed.ContainsKey(name))
                            indexed[name] = new List<Delegate>();

                        indexed[name].Add(dk.Key);
                    }

                    foreach (var d in indexed)
                    {
                        builder.AppendLineFormat("\n -> {0}:", d.Key);
                        foreach (Delegate del in d.Value)
                            builder.AppendLineFormat("    - {0}::{1}", del.Target, del.Method);
                    }

                    PSLog.L(LogCategory, true).Invoke(PSLog.Format("{0}", builder.ToString()));
                }
            }
        }
    }
}
