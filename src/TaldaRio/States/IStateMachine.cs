/*
 * Declares a state machine of string-keyed states. States are pushed with constraints and driven
 * by UpdateState and HandleInput. On a transition, the old state's Exit receives the next state
 * and the new state's Enter receives the previous one.
 */
namespace TaldaRio.States
{
    public interface IState
    {
        /// <summary>
        /// The constraint ids here match the constraints parameter of IStateMachine.Push.
        /// </summary>
        void SetConstraints(params string[] ids);

        void UpdateState(float deltaTime);

        void HandleInput(params object[] args);

        bool CanTransition(string id);

        void Enter(IState prev, params object[] args);

        void Exit(IState next);
    }

    public interface IStateMachine
    {
        void UpdateState(float deltaTime);

        void HandleInput(params object[] args);

        void Push(string id, IState state, params string[] constraints);

        /// <summary>
        /// Pop returns a bool, so removing a state can report failure.
        /// </summary>
        bool Pop(string id);

        void Clear();

        IState GetCurrent();

        IState GetState(string id);

        bool HasState(string id);

        void GotTo(string id, params object[] args);
    }
}
