using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.States
{
    public sealed class MissingStateMachineException : StateException
    {
        public MissingStateMachineException(DataDrivenStateMachine.StateMachineImpl atom) : base(atom.ToString()) { }
    }

    public sealed class MissingStateIdException : StateException
    {
        public MissingStateIdException(DataDrivenState state) : base(state.ToString()) { }
    }

    /// <summary>
    /// Asset-backed state machine that forwards every IStateMachine call to an implementation
    /// chosen by the Machine enum.
    /// </summary>
    public class DataDrivenStateMachine : ScrtiptableAsset<DataDrivenStateMachine>, IStateMachine
    {
        public enum StateMachineImpl
        {
            FSM = 0,
            PDA
        }

        public StateMachineImpl Machine;

        // holds the implementation that is specified by the enum
        private IStateMachine impl;

        public DataDrivenState InitialState;

        /// <summary>
        /// Creates the implementation lazily on first use and caches it, so changing Machine
        /// afterwards has no effect on an existing instance.
        /// </summary>
        public IStateMachine GetMachine()
        {
            if (impl == null)
            {
                switch (Machine)
                {
                    case StateMachineImpl.FSM:
                        impl = new StateMachine();
                        break;
                    case StateMachineImpl.PDA:
                        impl = new PushDownAutomaton();
                        break;
                    default:
                        // Only reached if Machine holds a value outside the declared enum members.
                        throw new MissingStateMachineException(Machine);
                }
            }

            return impl;
        }

        /// <summary>
        /// Registers and enters InitialState on awake; with no InitialState the machine starts with
        /// no current state and updates do nothing.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            if (InitialState != null)
            {
                // An invalid id would make the state unreachable by GotTo, so it is rejected
                // before being pushed.
                if (StringUtils.IsNotValid(InitialState.StateId))
                {
                    throw new MissingStateIdException(InitialState);
                }
                // Push must come before GotTo, because GotTo throws StateNotFoundException for an
                // id that isn't registered.
                this.Push(InitialState.StateId, InitialState);
                // Since there is no previous state yet, no transition constraint is checked here.
                this.GotTo(InitialState.StateId);
            }
        }

        #region IStateMachine

        /// <summary>
        /// This function should be called once per game frame.
        /// </summary>
        /// <param name="deltaTime"></param>
        public void UpdateState(float deltaTime)
        {
            this.GetMachine().UpdateState(deltaTime);
        }

        /// <summary>
        /// This function will allow the state machine to manage input
        /// handling.
        /// </summary>
        /// <param name="args"></param>
        public void HandleInput(params object[] args)
        {
            this.GetMachine().HandleInput(args);
        }

        /// <summary>
        /// Adds a state to the machine.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="state"></param>
        /// <param name="constraints"></param>
        public void Push(string id, IState state, params string[] constraints)
        {
            this.GetMachine().Push(id, state, constraints);
        }

        /// <summary>
        /// Removes a state from the machine
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Pop(string id)
        {
            return this.GetMachine().Pop(id);
        }

        /// <summary>
        /// Clears all state from the machine.
        /// </summary>
        public void Clear()
        {
            this.GetMachine().Clear();
        }

        /// <summary>
        /// Returns the current state the machine is in
        /// </summary>
        /// <returns></returns>
        public IState GetCurrent()
        {
            return this.GetMachine().GetCurrent();
        }

        /// <summary>
        /// Returns the state based off of the uid given
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IState GetState(string id)
        {
            return this.GetMachine().GetState(id);
        }

        /// <summary>
        /// Check to see if the supplied state id exists in the machine
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasState(string id)
        {
            return this.GetMachine().HasState(id);
        }

        /// <summary>
        /// Goes to the supplied state
        /// </summary>
        /// <param name="id"></param>
        /// <param name="args"></param>
        public void GotTo(string id, params object[] args)
        {
            this.GetMachine().GotTo(id, args);
        }
     
        #endregion
    }
}
