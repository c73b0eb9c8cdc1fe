/*
 * Shared state machine logic: subclasses store and look up states by id, while this class keeps
 * the current state, a set of registered instances and the transition sequence. GotTo checks that
 * the target exists and that the current state allows it. It then calls Exit on the old state,
 * switches, and calls Enter on the new one. Update and input calls go to the current state and do
 * nothing when there is none.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio.States
{
    // a base implementation for the IStateMachine interface.
    public abstract class BaseStateMachine : IStateMachine
    {
        protected IState currentState;
        protected HashSet<IState> stateRegister = new HashSet<IState>();

        public abstract IState GetState(string id);
        public abstract bool HasState(string id);
        public abstract bool Pop(string id);

        public virtual void Clear()
        {
            stateRegister.Clear();
            // Only the register and current state are reset here; the subclasses shown also clear
            // their id maps in their overrides.
            currentState = null;
        }

        public virtual IState GetCurrent()
        {
            return currentState;
        }

        /// <summary>
        /// The first transition skips the constraint check because there is no previous state, and
        /// Enter then receives null as prev.
        /// </summary>
        public void GotTo(string id, params object[] args)
        {
            if (!HasState(id))
            {
                throw new StateNotFoundException(id);
            }

            IState next = GetState(id);
            IState prev = currentState;
            if (prev != null)
            {
                if (!prev.CanTransition(id))
                {
                    throw new InvalidTransitionException(id);
                }

                prev.Exit(next);
            }

            // currentState is assigned before Enter, so GetCurrent already returns the entering
            // state while Enter runs.
            currentState = next;
            next.Enter(prev, args);
        }

        public void UpdateState(float deltaTime)
        {
            if (currentState != null)
            {
                currentState.UpdateState(deltaTime);
            }
        }

        public void HandleInput(params object[] args)
        {
            if (currentState != null)
            {
                currentState.HandleInput(args);
            }
        }

        public virtual void Push(string id, IState state, params string[] constraints)
        {
            // the same state instance may only be registered once
            if (stateRegister.Contains(state))
            {
                throw new DuplicatedStateException(state);
            }

            // Constraints are applied per instance, so one object cannot be registered under two
            // ids with different constraints.
            stateRegister.Add(state);
            state.SetConstraints(constraints);
        }
    }
}
