/*
 * Toast payload for a yes/no question: the message plus optional accept and reject callbacks, on
 * top of the delay and manual-dismiss callback.
 */
using UnityEngine;
using System;

namespace TaldaRio.Widgets.Toasts
{
    public class DecisionToastData : ToastData
    {
        public string Message;
        public System.Action OnAccepted;
        public System.Action OnRejected;

        public DecisionToastData(string message, float delay = 3f, System.Action onAccepted = null, System.Action onRejected = null, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
        {
            this.Message = message;
            this.OnManualDismiss = onManualDismiss;
            this.OnAccepted = onAccepted;
            this.OnRejected = onRejected;
        }
    }
}
