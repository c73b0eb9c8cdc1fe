namespace TaldaRio.Jobs
{
    using TaldaRio.Extensions;
    using System;
    using UnityEngine;

    public class MultiGate
    {
        private Action onOpen;
        private Action onClose;

        /// <summary>
        /// Multikey lock. Most useful with Coroutines.
        /// Builds up a lock count to a target value before it will open.
        /// When it is open the lock status is true and no futhor lock attempts
        /// will increment the count or change the status.
        /// </summary>
        /// <param name="requiresKnocks">Number of knocks before the gate opens.</param>
        /// <param name="onOpen">A method to Invoke when the gate opens.</param>
        /// <param name="onClose">A Method to Invoke when the gate closes.</param>
        public MultiGate(int requiresKnocks = 1, Action onOpen = null, Action onClose = null)
        {
            
            // Fewer than 1 becomes 1, so the gate never starts open.
            RequiresKnocks = Math.Max(1, requiresKnocks);
            this.onOpen = onOpen;
            this.onClose = onClose;

            Knocks = 0;
        }
        /// <summary>
        /// The RequiresKnocks lock count that is required to open the gate.
        /// </summary>
        public int RequiresKnocks { get; private set; }

        /// <summary>
        /// The current number of knocks that have been recieved. 
        /// If this number is lower than the RequiresKnocks value then the gate is closed.
        /// Once this numbers raises to the RequiresKnocks value then the gate is open.
        /// Once the gate is open the count remains the same forever. 
        /// This is guaranteed because once the gate opens the knock function is ignored.
        /// </summary>
        public int Knocks { get; private set; }

        /// <summary>
        /// The locked status of the gate.
        /// If this property is true the gate remains open and no longer accepts 
        /// knocks untill Open() or Close() is invoked
        /// </summary>
        public bool IsOpen { get { return Knocks == RequiresKnocks;  } }

        /// <summary>
        /// Check on the state of the lock after some period has passed.
        /// This funciton avoids race conditions by performing two extremely 
        /// close events on the main thread. The main thread has the potential to suspend and
        /// Resume. The potential difference in these these events is the the delta time between
        /// the main thread removal and exicution.
        /// </summary>
        /// <param name="result">The method that will be called with the result. If called then it is garanteed to have passed waitTime.</param>
        /// <param name="waitTime">time to wait before checking the results; nothing is checked unless it is above 0</param>
        public void CheckIfOpen(Action<bool> result, float waitTime)
        {
            // With a wait of 0 or less, or no callback, nothing happens and the result callback
            // never runs.
            if(waitTime > 0 && result != null)
                TaskRunner.QueueOnMainThread(() => result.SafeInvoke(IsOpen), waitTime);
        }

        /// <summary>
        /// Called by whoever wants to lock the gate. Each time it is called the Knock count is incremented
        /// by one, untill it reaches the RequiresKnocks number. 
        /// The gate is unlocked(open) once the count reaches the cap and no lockstate changes can be performed 
        /// subsequently sense it will just return true.
        /// </summary>
        /// <returns></returns>
        public bool Knock()
        {
            if(!IsOpen)
            {
                // Each knock adds one until RequiresKnocks is reached. onOpen fires only on the
                // knock that reaches it.
                Knocks = Mathf.Clamp(Knocks + 1, 0, RequiresKnocks);

                if (onOpen != null && IsOpen)
                    onOpen.SafeInvoke();
            }

            return IsOpen;
        }

        public void Close()
        {
            // onClose fires even when the gate was already closed.
            Knocks = 0;
            if(onClose != null)
                onClose.SafeInvoke();
        }

        public void Open()
        {
            // Opening a gate that is already open does nothing and does not fire onOpen.
            if(!IsOpen)
            {
                Knocks = RequiresKnocks;
                if(onOpen != null)
                    onOpen.SafeInvoke();
            }
        }
    }
}
