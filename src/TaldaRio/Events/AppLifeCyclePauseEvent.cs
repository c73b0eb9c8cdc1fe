/*
 * This lifecycle event stores a pause flag in its Hashtable under one key, and PauseState reads it
 * back with false as the default.
 */
using System.Collections;

namespace TaldaRio.Events
{
    public class AppLifeCyclePauseEvent : AppLifeCycleEvent
    {
        private const string PAUSE_STATE_KEY = "pauseState";

        public AppLifeCyclePauseEvent(bool pauseState) : base(new Hashtable(){{ PAUSE_STATE_KEY, pauseState }}) { }

        public bool PauseState { get { return Get(PAUSE_STATE_KEY, false); } }
    }
}
