/*
 * Node lifecycle events named after Unity's Awake, OnEnable, OnDisable, Start and OnDestroy.
 */
namespace TaldaRio {
	public enum NodeEventType {
		OnAwake,
		OnEnable,
		OnDisable,
		OnStart,
		OnDestroy
	}
}
