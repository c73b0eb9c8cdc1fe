/*
 * Passes group-level changes to subscribers as old/new pairs. Each notification method calls its
 * delegate with the last value it stored and the new value, then stores the new one. On the first
 * call, subscribers receive the field defaults as the old value.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class WidgetGroup : Node
    {
        /// <summary>
        /// Public delegate fields, so callers may also assign them directly and replace existing
        /// handlers.
        /// </summary>
        public WidgetGroup.OnGroupOrderInLayerChangedDelegate OnGroupOrderInLayerChanged;
        public WidgetGroup.OnGroupRotationChangedDelegate OnGroupRotationChanged;
        public WidgetGroup.OnChildReleasedDelegate OnChildReleased;
        private int oldGroupOrderInLayer;
        private Quaternion oldRotation;
        public GameObject oldFocus;
        #region Delegates

        public delegate void OnChildReleasedDelegate(GameObject old, GameObject current);

        public delegate void OnGroupOrderInLayerChangedDelegate(int old,
            int groupsCurrent, int propagationValue, OrderProgationMode mode);

        public delegate void OnGroupRotationChangedDelegate(Quaternion old, Quaternion current);

        public enum OrderProgationMode
        {
            Increment,
            Set
        }

        #endregion

        public void OnGroupRotationChangedNotification(Quaternion current)
        {
            // The handler gets the previous rotation and the new one. The stored rotation updates
            // even when no handler is attached.
            if (OnGroupRotationChanged != null)
                OnGroupRotationChanged.Invoke(oldRotation, current);

            oldRotation = current;
        }

        public void OnChildReleasedNotification(GameObject current)
        {
            // The first call passes null as the old focus.
            if (OnChildReleased != null)
                OnChildReleased.Invoke(oldFocus, current);

            oldFocus = current;
        }

        /// <summary>
        /// propagationValue and mode are passed through unchanged. By default they are 1 and
        /// Increment, and the group does not interpret them.
        /// </summary>
        public void OnGroupOrderInLayerChangedNotification(
            int groupsCurrent, int propagationValue = 1, OrderProgationMode mode = OrderProgationMode.Increment)
        {
            if (OnGroupOrderInLayerChanged != null)
                OnGroupOrderInLayerChanged.Invoke(oldGroupOrderInLayer, groupsCurrent, propagationValue, mode);

            oldGroupOrderInLayer = groupsCurrent;
        }
        /// <summary>
        /// Removing before adding keeps the same handler from being registered twice.
        /// </summary>
        public void RegisterDelegate(OnChildReleasedDelegate onGroupChildReleased)
        {
            OnChildReleased -= onGroupChildReleased;
            OnChildReleased += onGroupChildReleased;
        }
    }
}
