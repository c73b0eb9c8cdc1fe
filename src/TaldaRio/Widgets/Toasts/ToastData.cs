/*
 * Base payload for every toast: a Delay value, 3 by default, and an optional manual-dismiss
 * callback. Subclasses extend it with their content.
 */
using UnityEngine;

namespace TaldaRio.Widgets.Toasts
{
    public class ToastData
    {
        public float Delay = 3;
        public WidgetToast.OnManualDismissDelegate OnManualDismiss;

        public ToastData(float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null)
        {
            this.Delay = delay;
            this.OnManualDismiss = onManualDismiss;
        }
    }
}
