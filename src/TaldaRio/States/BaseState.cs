/*
 * Abstract state that leaves input, update, enter and exit to subclasses and answers transition
 * checks by looking up the target id in its Contraints list.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.States
{
    // a base implementation for the IState interface.
    public abstract class BaseState : IState
    {
        public List<string> Contraints { get; private set; }
        public abstract void HandleInput(params object[] args);
        public abstract void UpdateState(float deltaTime);
        public abstract void Enter(IState prev, params object[] args);
        public abstract void Exit(IState next);

        public virtual bool CanTransition(string id)
        {
            // The id is lowercased with ToLowerInvariant before the lookup, so stored constraints
            // must be lowercase to match. SetConstraints must have run first, since Contraints
            // stays null until then.
            return Contraints.Contains(id.ToLowerInvariant());
        }

        public virtual void SetConstraints(params string[] ids)
        {
            // The list is created only once, so repeated calls add to the same list instead of
            // replacing it.
            if (Contraints == null)
            {
                Contraints = new List<string>();
            }

            Contraints.AddUniqueRange(ids);
            Contraints.ToLower();
        }
    }
}
