/*
 * Shows a message with accept and cancel buttons in the toast's decision layout and hides its
 * other layouts. Init reads a DecisionToastData and routes each button to the matching callback,
 * which may be null. Assigning with = replaces any handler already on the buttons.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Widgets.Toasts
{
    public class DecisionLayout : ToastLayout
    {
        private const string DecisionLayoutRoot = "LayoutDecision";

        public DecisionLayout(WidgetToast toast) : base(toast) { }

        public override void Init() {
            Node layoutDecision = toast.transform.Find(DecisionLayoutRoot).GetOrAddComponent<Node>();

            OnlyShow(layoutDecision.transform);

            var labelMessage = layoutDecision.GetChildLabel("LabelMessage");
            var buttonAccept = layoutDecision.GetChildButton("ButtonAccept");
            var buttonCancel = layoutDecision.GetChildButton("ButtonCancel");

            var data = toast.Data as DecisionToastData;

            labelMessage.text = data.Message;
            buttonAccept.OnTouched = (_) =>
            {
                if (data.OnAccepted != null)
                    data.OnAccepted();
            };
            buttonCancel.OnTouched = (_) =>
            {
                if (data.OnRejected != null)
                    data.OnRejected();
            };
        }
    }

}
