
/*
 * State whose methods all do nothing and which allows a transition to any id. It can be used
 * wherever an IState is required but no behaviour is wanted.
 */
namespace TaldaRio.States
{
    public class NullState : IState
    {
        public void SetConstraints(params string[] ids)
        {
        }

        public void HandleInput(params object[] args)
        {
        }

        public void UpdateState(float deltaTime)
        {
        }

        public void Enter(IState prev, params object[] args)
        {
        }

        public void Exit(IState next)
        {
        }

        public bool CanTransition(string id)
        {
            return true;
        }
    }
}
