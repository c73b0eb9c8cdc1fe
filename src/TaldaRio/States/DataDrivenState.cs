/*
 * A state asset that consumes a list of input atoms by following its transitions. HandleInput
 * checks and collects the atoms, then RunState walks them recursively. Each transition can hand
 * the walk to another state at a new index, and the final state reports how the run ended in
 * Result.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.States
{
    public class DataDrivenState : ScrtiptableAsset<DataDrivenState>, IState
    {

        [Tooltip("String ID used to push the state onto a state machine")]
        public string StateId;

        public enum DDState
        {
            NotAccepted,
            Accepted,
            Rejected,
            OuOfSteps,
        }

        public DataDrivenState.DDState Completion;
        public List<DataDrivenStateTransition> Transitions;
        public bool ForceTerminate = false;
        public bool Loop = true;

        /// <summary>
        /// Result holds the outcome of the latest HandleInput call; a null argument array leaves it
        /// unchanged.
        /// </summary>
        [HideInInspector]
        public DDStateResult Result { get; private set; }

        public struct DDStateResult
        {
            public readonly DataDrivenState.DDState Completion;
            public readonly DataDrivenState State;
            public readonly int Index;

            public DDStateResult(DataDrivenState.DDState completion, DataDrivenState state, int index)
            {
                Completion = completion;
                State = state;
                Index = index;
            }
        }

        private int remainingSteps = -1;

        #region IState implementation

        public void SetConstraints(params string[] ids)
        {
        }

        public void UpdateState(float deltaTime)
        {
        }

        public void HandleInput(params object[] args)
        {
            if(args != null)
            {
                List<DataDrivenStateAtom> inputArray = new List<DataDrivenStateAtom>();
                for(int i = 0; i < args.Length; ++i)
                {
                    if(!(args[i] is DataDrivenStateAtom))
                    {
                        // One argument that is not an atom aborts the whole call, and Result keeps
                        // its old value.
                        throw new InvalidStateAtomException(args[i]);
                    }

                    inputArray.Add(args[i] as DataDrivenStateAtom);
                }

                Result = RunState(inputArray);
            }
        }



        public bool CanTransition(string id)
        {
            return true;
        }

        public void Enter(IState prev, params object[] args)
        {
        }

        public void Exit(IState next)
        {
        }

        #endregion

        /// <summary>
        /// A steps value of -1 means no limit, because decrementing it never reaches 0. The first
        /// transition whose Eval returns a state passes the run to that state at the index Eval
        /// reports.
        /// </summary>
        public DataDrivenState.DDStateResult RunState(
            List<DataDrivenStateAtom> input,
            int index = 0,
            int steps = -1,
            object payLoad = null)
        {
            bool reachEnd = ForceTerminate || !input.InRange(index);
            if(steps != 0 && !reachEnd)
            {
                DataDrivenState ddstateAux = null;
                int nextIndex = index;
                for(int i = 0; i < Transitions.Count; ++i)
                {
                    ddstateAux = Transitions[i] != null ? Transitions[i].Eval(input, index, out nextIndex) : null;
                    if(ddstateAux)
                    {
                        return ddstateAux.RunState(input, nextIndex, steps - 1, payLoad);
                    }
                }

                // When no transition matches, a looping state skips one atom and stays in this
                // state.
                if(Loop)
                {
                    return RunState(input, index + 1, steps - 1, payLoad);
                }
            }

            // For example, with two atoms, no matching transition, Loop on and steps -1, the
            // indexes go 0, 1, 2; at 2 the index is out of range, so the result is Completion at
            // index 2. Starting the same run with steps 1 instead stops at index 1 with OuOfSteps.
            // A non-looping state with no match also returns OuOfSteps.
            return new DDStateResult(!reachEnd ? DDState.OuOfSteps : Completion, this, index);
        }
    }

    public sealed class InvalidStateAtomException : StateException
    {
        public InvalidStateAtomException(object atom)
            : base(atom.ToSafeString())
        {
        }
    }
}
