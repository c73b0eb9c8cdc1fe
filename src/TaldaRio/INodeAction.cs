using UnityEngine;

namespace TaldaRio {
	/// <summary>
	/// On base class the actions are initialized with the Init method, so this method
	/// will allow use different types of parameters in different implementations.
	/// </summary>
	public interface INodeAction {
	    /// <summary>
	    /// Property to know when the element has been pushed to the pool so its volume
	    /// is muted and robot calls wont notify events and when a duplicated value is
	    /// requested action will be cloned and not taken from the pool.
	    /// </summary>
	    /// <value>True if the INodeAction is in pool.</value>
	    bool IsInPool { get; }

	    /// <summary>
	    /// Virtual method to allow different parameters on different implementations.
	    /// On base class will be implemented as abstract and received parameters are
	    /// AnimationBundle and Animation name to init.
	    /// </summary>
	    void Init(params object[] args);

	    /// <summary>
	    /// Called when INodeActions are pushed to the action object pool.
	    /// </summary>
	    void Cleanup();
	}
}
