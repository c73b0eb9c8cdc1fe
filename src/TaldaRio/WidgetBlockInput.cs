/*
 * A widget that sets MoveEventInside and UseMaxBounds after base setup, so it blocks input over
 * its area.
 */
using TaldaRio.Extensions;
using static TaldaRio.Utils;

namespace TaldaRio
{
    public class WidgetBlockInput : Widget
    {
        public WidgetBlockInput() : base() { }

        protected override void OnAwake()
        {
            base.OnAwake();
            MoveEventInside = true;
            UseMaxBounds = true;
        }
    }
}
