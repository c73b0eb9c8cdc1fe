/*
 * Machine that keeps a stack of states for each id. Pushing under an existing id hides the earlier
 * state, and popping uncovers it again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.States
{
    public class PushDownAutomaton : BaseStateMachine
    {
        private Dictionary<string, Stack<IState>> states = new Dictionary<string, Stack<IState>>();

        public override void Push(string id, IState state, string[] constraints)
        {
            // The base call rejects an instance that is already registered, so one object cannot
            // sit in two stacks.
            base.Push(id, state, constraints);
            if (!states.ContainsKey(id))
            {
                states[id] = new Stack<IState>();
            }

            states[id].Push(state);
        }

        public override bool Pop(string id)
        {
            if (states.ContainsKey(id))
            {
                // Removes the id entry only once its stack is empty, exposing any state pushed below
                // the top.
                states[id].Pop();
                // For example, after pushing A and then B under "menu", one Pop leaves A on top
                // and a second Pop removes the "menu" entry.
                if (states[id].Count == 0)
                {
                    states.Remove(id);
                }
                return true;
            }

            return false;
        }

        public override void Clear()
        {
            base.Clear();
            states.Clear();
        }

        public override IState GetState(string id)
        {
            // Returns the top of the stack. An unknown id makes the dictionary lookup throw, which
            // is why GotTo checks HasState first.
            return states[id].Peek();
        }

        public override bool HasState(string id)
        {
            return states.ContainsKey(id) && states[id].Count > 0;
        }
    }
}
