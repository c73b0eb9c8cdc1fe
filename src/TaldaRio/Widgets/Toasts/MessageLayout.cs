/*
 * Shows an icon, a title and a message from MessageToastData in the toast's message layout and
 * hides its other layouts. The icon name comes from the data, whose constructor builds it from the
 * message type.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Widgets.Toasts
{
    public class MessageLayout : ToastLayout
    {
        private const string MessageLayoutRoot = "LayoutMessage";

        public MessageLayout(WidgetToast toast) : base(toast) { }

        public override void Init()
        {
            Node layoutMessage = toast.transform.Find(MessageLayoutRoot).GetOrAddComponent<Node>();

            OnlyShow(layoutMessage.transform);

            tk2dSprite spriteIcon = layoutMessage.GetChildSprite("SpriteIcon");
            tk2dTextMesh labelTitle = layoutMessage.GetChildLabel("LabelTitle");
            tk2dTextMesh labelMessage = layoutMessage.GetChildLabel("LabelMessage");

            var data = toast.Data as MessageToastData;

            spriteIcon.SetSprite(data.IconName);
            labelTitle.text = data.Title;
            labelMessage.text = data.Message;
        }
    }
}
