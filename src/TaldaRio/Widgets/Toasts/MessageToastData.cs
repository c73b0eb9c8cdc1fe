/*
 * Toast payload for a typed message. The constructor turns the type into a sprite name by
 * appending a suffix to the icon prefix, and doubles the icon scale for warnings and errors.
 */
using UnityEngine;
using System;

namespace TaldaRio.Widgets.Toasts
{
    public class MessageToastData : ToastData
    {
        public enum MessageType { Chat, Info, Warning, Error, Gift }
        public MessageType Type;
        /// <summary>
        /// Starts as a prefix that the constructor extends; for example, Info gives "ico-info".
        /// </summary>
        public string IconName = "ico-";
        public string Title;
        public string Message;
        public Vector2 IconScale = Vector2.one;

        public MessageToastData(MessageType messageType, string title, string message, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
        {
            this.Type = messageType;
            this.Title = title;
            this.Message = message;

            // A type not listed here leaves the bare prefix and a scale of one.
            switch (Type)
            {
                case MessageToastData.MessageType.Chat:
                    IconName += "chat";
                    break;

                case MessageToastData.MessageType.Info:
                    IconName += "info";
                    break;

                case MessageToastData.MessageType.Warning:
                    IconName += "cuidado";
                    IconScale = new Vector2(2, 2);
                    break;

                case MessageToastData.MessageType.Error:
                    IconName += "peligro";
                    IconScale = new Vector2(2, 2);
                    break;

                case MessageToastData.MessageType.Gift:
                    IconName += "regalo";
                    break;
            }
        }
    }
}
