/*
 * Holds listeners per exact event type and dispatches events to them synchronously. Each typed
 * listener is wrapped in an untyped closure that casts the event back to its type. delegates maps
 * each event type to the multicast chain of wrappers. delegateLookup maps each original listener
 * to its wrapper so it can later be removed. onceLookups maps the wrappers of one-shot listeners
 * back to their originals. TriggerEvent invokes the chain, or only the last wrapper for validation
 * events, and then strips one-shot wrappers from all three maps.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Events
{
    public class EventManager : IEventManager
    {
        public delegate void EventDelegate(IEvent e);

        /// <summary>
        /// Entries are keyed by exact runtime type, so a subscriber to a base class or interface is
        /// not reached by events of a derived type.
        /// </summary>
        private readonly Dictionary<Type, EventDelegate> delegates = new Dictionary<Type, EventDelegate>();
        /// <summary>
        /// Entries are keyed by the listener as passed in. Delegate equality compares target and
        /// method, so the same method on the same object counts as one listener.
        /// </summary>
        private readonly Dictionary<Delegate, EventDelegate> delegateLookup = new Dictionary<Delegate, EventDelegate>();
        /// <summary>
        /// Entries are keyed by wrapper rather than by listener, because TriggerEvent walks the
        /// wrapper chain when it prunes one-shot entries.
        /// </summary>
        private readonly Dictionary<Delegate, Delegate> onceLookups = new Dictionary<Delegate, Delegate>();

        public Enum LogCategory = CommonLogCategories.EventManager;

        public Dictionary<Type, EventDelegate> Delegates
        {
            get { return delegates; }
        }

        public Dictionary<Delegate, EventDelegate> DelegateLookup
        {
            get { return delegateLookup; }
        }

        /// <summary>
        /// Returns null when this listener is already registered, so a repeated add does nothing;
        /// otherwise it returns the new wrapper.
        /// </summary>
        private EventDelegate AddDelegate<T>(EventDelegate<T> del) where T : IEvent
        {
            if (delegateLookup.ContainsKey(del))
            {
                return null;
            }

            // The cast succeeds because TriggerEvent selects this chain by the event's exact type,
            // which is T.
            EventDelegate internalDelegate = (IEvent e) => { del((T)e); };
            delegateLookup[del] = internalDelegate;

            EventDelegate tempDel;
            if (delegates.TryGetValue(typeof(T), out tempDel))
            {
                // Combining delegates produces a new delegate, so the result has to be written
                // back into the dictionary.
                delegates[typeof(T)] = tempDel += internalDelegate;
            }
            else
            {
                delegates[typeof(T)] = internalDelegate;
            }

            return internalDelegate;
        }

        public void AddListener<T>(EventDelegate<T> del) where T : IEvent
        {
            AddDelegate(del);
        }

        public void AddListenerOnce<T>(EventDelegate<T> del) where T : IEvent
        {
            EventDelegate result = AddDelegate(del);
            if (result != null)
            {
                // A duplicate add returns null and is not marked as one-shot, so a listener that
                // was already added normally stays permanent.
                onceLookups[result] = del;
            }
        }

        public void RemoveListener<T>(EventDelegate<T> del) where T : IEvent
        {
            EventDelegate internalDelegate;
            if (delegateLookup.TryGetValue(del, out internalDelegate))
            {
                EventDelegate tempDel;
                if (delegates.TryGetValue(typeof(T), out tempDel))
                {
                    // Subtracting the last wrapper yields null, and the type key is then dropped
                    // so that HasListener<T>() reports false.
                    tempDel -= internalDelegate;
                    if (tempDel == null)
                    {
                        delegates.Remove(typeof(T));
                    }
                    else
                    {
                        delegates[typeof(T)] = tempDel;
                    }
                }

                delegateLookup.Remove(del);
            }
        }

        /// <summary>
        /// All three maps are cleared together, so no stale wrapper or one-shot mark survives.
        /// </summary>
        public void RemoveAll()
        {
            delegates.Clear();
            delegateLookup.Clear();
            onceLookups.Clear();
        }

        public bool HasListener<T>(EventDelegate<T> del) where T : IEvent
        {
            return delegateLookup.ContainsKey(del);
        }

        public bool HasListener<T>() where T : IEvent
        {
            return delegates.ContainsKey(typeof(T));
        }

        /// <summary>
        /// The event factory runs only when a listener for T exists, so the event is never built
        /// when nobody is listening.
        /// </summary>
        public bool TriggerEventConditional<T>(Func<IEvent> e) where T : IEvent
        {
            return HasListener<T>() && TriggerEvent(e());
        }

        /// <summary>
        /// Returns false only when no chain exists for the event's exact type. An exception thrown
        /// by a listener is logged and still counts as delivered, and the listeners after it in the
        /// chain are not invoked.
        /// </summary>
        public bool TriggerEvent(IEvent e)
        {
            EventDelegate del;
            if (delegates.TryGetValue(e.GetType(), out del))
            {
                try
                {
                    // Send generic message of type IValidationEvent 
                    if (e.IsA<IValidationEvent>())
                    {
                        // Check for the last validator
                        Delegate[] arrayEvents = del.GetInvocationList();
                        // The invocation list keeps the order in which listeners were added, so
                        // only the most recent one runs. For example, with validators A then B,
                        // only B sees the event.
                        if (arrayEvents != null && arrayEvents.Length > 0)
                        {
                            EventDelegate validator = arrayEvents[arrayEvents.Length - 1] as EventDelegate;
                            validator(e);
                        }
                    }
                    else
                    {
                        del(e);
                    }
                }
                catch (Exception ex)
                {
                    PSLog.F(LogCategory, true, ex).Invoke(PSLog.Format("Failed to trigger event: {0}", e));
                }

                // Remove any invocation that have been registered to execute once automatically
                EventDelegate remaining;
                // The chain is read again because a listener may have added or removed listeners
                // while it handled the event.
                if (delegates.TryGetValue(e.GetType(), out remaining))
                foreach (EventDelegate invoker in remaining.GetInvocationList())
                {
                    if (onceLookups.ContainsKey(invoker))
                    {
                        // Removal works on the stored chain rather than the snapshot list, so the
                        // dictionary stays current while several one-shot wrappers are pruned.
                        delegates[e.GetType()] = (EventDelegate)Delegate.Remove(delegates[e.GetType()], invoker);

                        if (delegates[e.GetType()] == null)
                        {
                            delegates.Remove(e.GetType());
                        }

                        // onceLookups maps each wrapper back to its original listener, and that
                        // listener is the key delegateLookup uses.
                        delegateLookup.Remove(onceLookups[invoker]);
                        onceLookups.Remove(invoker);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
