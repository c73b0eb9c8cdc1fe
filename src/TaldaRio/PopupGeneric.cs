using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Title, message and up to three buttons (accept, cancel, close); the dialog that
    /// Node.ShowDialog opens. Every button closes it until a caller sets its own OnTouched.
    /// </summary>
    public class PopupGeneric : Popup
    {
        public enum Type
        {
            Ok = 1,
            ACCEPT_CANCEL = 2,
            OkCancel = ACCEPT_CANCEL
        }

        /// <summary>
        /// The accept (left) button answers Accept under each of its names.
        /// </summary>
        public enum ResultCode
        {
            Accept,
            Cancel,
            Close,
            Ok = Accept,
            RESULT_OK = Accept,
            LeftButton = Accept,
            Right = Accept
        }

        public Button buttonAccept;
        public Button buttonCancel;
        public Button buttonClose;

        [SerializeField] tk2dTextMesh labelTitle;
        [SerializeField] tk2dTextMesh labelText;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonAccept.OnTouched = _ => Close();
            buttonCancel.OnTouched = _ => Close();
            buttonClose.OnTouched = _ => Close();
        }

        public void Init(string title, string text, int type = (int)Type.ACCEPT_CANCEL, string acceptText = null, string cancelText = null)
        {
            labelTitle.text = title;
            labelText.text = text;
            if (acceptText != null)
            {
                buttonAccept.SetLabel(acceptText);
            }
            if (cancelText != null)
            {
                buttonCancel.SetLabel(cancelText);
            }

            // A single button sits in the middle, at the height it has in the prefab.
            bool hasCancel = type == (int)Type.ACCEPT_CANCEL;
            buttonCancel.gameObject.SetActive(hasCancel);
            if (!hasCancel)
            {
                buttonAccept.transform.localPosition = new Vector2(0, buttonAccept.transform.localPosition.y);
            }
        }

        public void Init(string title, string text, Type type)
        {
            Init(title, text, (int)type);
        }
    }
}
