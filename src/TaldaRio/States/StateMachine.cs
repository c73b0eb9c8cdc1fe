/*
 * Defines the state exception types and a finite state machine that maps each id to exactly one
 * state. Push refuses a second state under an id already in use and, through the base, the same
 * instance twice. Pop removes both the id mapping and the register entry, so the instance can be
 * pushed again later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.States
{
    /// <summary>
    /// Each derived exception passes the offending id, or the state's ToString, as its message.
    /// </summary>
    public abstract class StateException : Exception
    {
        public StateException() : base() { }
        public StateException(string msg) : base(msg) { }
    }

    public sealed class DuplicatedStateException : StateException
    {
        public DuplicatedStateException(IState state) : base(state.ToString()) { }
    }
    public sealed class DuplicatedStateIdException : StateException
    {
        public DuplicatedStateIdException(string id) : base(id) { }
    }
    public sealed class StateNotFoundException : StateException
    {
        public StateNotFoundException(string id) : base(id) { }
    }
    public sealed class InvalidTransitionException : StateException
    {
        public InvalidTransitionException(string id) : base(id) { }
    }

    public class StateMachine : BaseStateMachine
    {
        private Dictionary<string, IState> states = new Dictionary<string, IState>();

        public override void Push(string id, IState state, string[] constraints)
        {
            // a state mustn't already have the specified id and must not have
            // been added to the machine before
            if (states.ContainsKey(id))
            {
                // This check runs before base.Push, so a rejected id leaves the register and the
                // state's constraints untouched.
                throw new DuplicatedStateIdException(id);
            }

            base.Push(id, state, constraints);
            states[id] = state;
        }

        public override bool Pop(string id)
        {
            if (states.ContainsKey(id))
            {
                // The current state is not changed here, so popping the active state leaves it
                // running until the next GotTo.
                stateRegister.Remove(states[id]);
                states.Remove(id);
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
            // An unknown id makes the dictionary lookup throw; GotTo guards against this with
            // HasState.
            return states[id];
        }

        public override bool HasState(string id)
        {
            return states.ContainsKey(id);
        }
    }
}
