using TaldaRio.Events;
using static TaldaRio.UI.UITypes;
using UnityEngine;

namespace TaldaRio.UI
{
    /// <summary>
    /// Event to be fired when the size of the screen changes
    /// </summary>
    public class OnScreenSizeChangedEvent : IEvent
    {
        /// <summary>
        /// Size of the screen before the changed was triggered
        /// </summary>
        public readonly Vector2 OldScreenSize;

        public OnScreenSizeChangedEvent(Vector2 OldScreenSize)
        {
            this.OldScreenSize = OldScreenSize;
        }
    }
}
