namespace TaldaRio.Jobs
{
    using System.Collections.Generic;

    using static TaldaRio.PSLog;
    using System;
 
    /// <summary>
    /// Opens when every required action has been performed exactly its required number of times.
    /// Listeners hear only changes of state.
    /// </summary>
    public class ConditionalGate
    {
        public delegate void GateStateHandler(bool gateOpen);
        private bool isGateOpen = false;

        /// <summary>
        /// Event to handle gate state changes
        /// </summary>
        public event GateStateHandler OnGateStateChanged = (state) => { };
  
        /// <summary>
        /// Dictionary of required action counts thash has been added to the gate.
        /// </summary>        
        private Dictionary<string, int> requiredActions = new Dictionary<string, int>();

        /// <summary>
        /// Add an action to the required action need to reach.
        /// </summary>
        /// <param name="action">The required action to reach the goal.</param>
        /// <returns>Self reference for fluent method chaining.</returns>
        public ConditionalGate AddRequiredAction(string action)
        {
            return AddRequiredAction(action, 1);
        }

        /// <summary>
        /// Add an action to the required action need to reach.
        /// </summary>
        /// <param name="action">The required action to reach the goal.</param>
        /// <param name="count">The number of occurrences to raise the latchState to true</param>
        /// <returns>Self reference for fluent method chaining.</returns>
        public ConditionalGate AddRequiredAction(string action, int count)
        {
            if (requiredActions.ContainsKey(action))
            {
                // Repeated calls add up. Requiring "a" twice with count 1 needs two performances.
                requiredActions[action] += count;
            }
            else
            {
                requiredActions.Add(action, count);
            }
            // Adding a requirement can close a gate that was open.
            CheckGateState();
            return this;
        }

        /// <summary>
        /// Notifies the required actions that are being performed.
        /// </summary>
        /// <param name="action">The performed action</param>
        public void NotifyActionPerformed(string action)
        {
            L(CommonLogCategories.CoreTrackMutex) (Format(":ConditionalGate: Action performed: {0}", action));
            if (perfomedActions.ContainsKey(action))
            {
                perfomedActions[action]++;
            }
            else
            {
                perfomedActions.Add(action, 1);
            }
            CheckGateState();
        }

        /// <summary>
        /// Dictionary of perfomed actions
        /// </summary>
        private Dictionary<string, int> perfomedActions = new Dictionary<string, int>();

        /// <summary>
        /// Checks the current perfomedActions against the required action dictionary and opens the gate when the value is true.
        /// </summary>
        public void CheckGateState()
        {
            bool previousState = isGateOpen;

            // Checks exact equality, not at least. Performing an action once more than required
            // closes the gate again. Actions that are performed but not required are ignored.
            isGateOpen = this.CompareDictionaries(requiredActions, perfomedActions);

            if(previousState != isGateOpen)
            {
                L(CommonLogCategories.CoreTrackMutex) (Format(":ConditionalGate: Gate is now: {0}", isGateOpen ? "OPEN" : "CLOSED"));
                try
                {
                    // A listener that throws is logged, and the new state still stands.
                    this.OnGateStateChanged(isGateOpen);
                }
                catch (Exception e)
                {
                    F(CommonLogCategories.Core, true, e) (Format("Exception caught executing 'ConditionalGate' 'OnStateChanged' event"));
                }

            }
        }

        /// <summary>
        /// Helper method to compare the ballance of the two dictionaries. 
        ///     If required contains all the required action with counts equels to the actions, then the diconaries are balanced return true.
        ///     Otherwise we have unballanced dictionaries and return false.
        /// </summary>
        /// <param name="a">Required Dictionary</param>
        /// <param name="b">Performed Dictionary</param>
        /// <returns>True when balnaced otherwise false.</returns>
        private bool CompareDictionaries(Dictionary<string, int> a, Dictionary<string, int> b)
        {
            foreach (KeyValuePair<string, int> item in a)
            {
                if (b.ContainsKey(item.Key))
                {
                    if (item.Value != b[item.Key])
                    {
                        return false;
                    }        
                }
                else
                {
                    // A required action that has not been performed yet keeps the gate closed.
                    return false;
                }
            }

            // With no requirements at all, the gate counts as open.
            return true;
        }

        /// <summary>
        /// Clears the performed actions dictionary and resets its' state.
        /// </summary>
        public void ClearPerformedActions()
        {
            // The keys are copied first because setting values while enumerating the dictionary
            // would throw. Counts go to 0 and stay present, which still fails any requirement
            // above 0.
            List<string> keys = new List<string>(perfomedActions.Keys);
            foreach (string key in keys)
            {
                perfomedActions[key] = 0;
            }
            this.CheckGateState();
        }
    }
}
