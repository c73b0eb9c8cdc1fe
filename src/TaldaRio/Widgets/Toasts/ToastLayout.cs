/*
 * Base for toast layouts, each of which fills one child of the toast. The constructor takes a
 * snapshot of the toast's children once, and OnlyShow activates only the chosen one among them.
 * ShareAchievement posts to the feed after a delay and needs a MonoBehaviour to run it as a
 * coroutine.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Widgets.Toasts
{
    public abstract class ToastLayout
    {
        private readonly Transform[] layouts;
        protected WidgetToast toast;
        public abstract void Init();

        public ToastLayout(WidgetToast toast) {
            this.toast = toast;
            layouts = toast.transform.Children().ToArray();
        }

        protected void OnlyShow(Transform selected) {
            for (int i = 0; i < layouts.Count(); i++)
                layouts[i].SetActive(layouts[i] == selected);
        }

        protected IEnumerator ShareAchievement(string title, string description, float delay = 0.5f) {
            yield return new WaitForSeconds(delay);
            FacebookSDK.FacebookController.PostFeedWithoutCustomPopup(title, description);
        }
    }
}
