using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Feedback notice: a message, an icon for its kind (ok, neutral, error, currency) and an accept
    /// button that closes it.
    /// </summary>
    public class PopupError : Popup
    {
        public enum FeedbackType
        {
            Ok,
            Neutral,
            Error,
            CURRENCY,
            ERROR = Error
        }

        [SerializeField] tk2dTextMesh labelText;
        [SerializeField] Button buttonAccept;
        [SerializeField] ProgressBar progressBar;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonAccept.OnTouched = _ => Close();
            SetFeedback(FeedbackType.Error);
        }

        /// <summary>
        /// A modal notice can't be closed by the player: its accept button is hidden.
        /// </summary>
        public void SetModal(bool modal)
        {
            Closable = !modal;
            buttonAccept.gameObject.SetActive(!modal);
        }

        /// <summary>
        /// Shows the progress bar filled to progress (0..1).
        /// </summary>
        public void SetProgress(float progress)
        {
            progressBar.gameObject.SetActive(true);
            progressBar.SetProgress(Mathf.Clamp01(progress));
        }

        public void SetText(string text)
        {
            labelText.text = text;
        }

        /// <summary>
        /// Shows the icon named Icon&lt;Type&gt; and hides the others.
        /// </summary>
        public void SetFeedback(FeedbackType type)
        {
            foreach (FeedbackType t in new[] { FeedbackType.Ok, FeedbackType.Neutral, FeedbackType.Error, FeedbackType.CURRENCY })
            {
                GetChildGameObject("Icon" + t).SetActive(t == type);
            }
        }
    }
}
