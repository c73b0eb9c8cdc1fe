/*
 * Abstract component that runs ExecuteEvent when its sibling Node reaches the lifecycle stage
 * chosen in EventType. Awake subscribes four handlers to the Node's post-awake, start, activate
 * and die callbacks. Each handler fires only for its own stage, and the activate handler picks
 * enable or disable by the active flag.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    /// <summary>
    /// Ensures that the Node which Awake looks up is present.
    /// </summary>
    [RequireComponent(typeof(Node))]
    public abstract class NodeEvent : MonoBehaviour
    {
        public NodeEventType EventType;
        private Node owner;

        protected NodeEvent() { }

        protected void Awake()
        {
            owner = GetComponent<Node>();
            owner.OnPostAwake += OnNodeAwake;
            owner.OnPostStart += OnNodeStart;
            owner.OnPostActivate += OnNodeActivate;
            owner.OnPostDie += OnNodeDestroy;
        }

        protected void OnNodeAwake(Node node)
        {
            if (EventType == NodeEventType.OnAwake)
            {
                ExecuteEvent();
            }
        }

        protected void OnNodeStart(Node node)
        {
            if (EventType == NodeEventType.OnStart)
            {
                ExecuteEvent();
            }
        }

        protected void OnNodeActivate(Node node, bool active)
        {
            if (EventType == NodeEventType.OnEnable && active == true)
            {
                ExecuteEvent();
            }
            else if (EventType == NodeEventType.OnDisable && active == false)
            {
                ExecuteEvent();
            }
        }

        protected void OnNodeDestroy(Node node)
        {
            if (EventType == NodeEventType.OnDestroy)
            {
                ExecuteEvent();
            }
        }

        protected abstract void ExecuteEvent();
    }
}
