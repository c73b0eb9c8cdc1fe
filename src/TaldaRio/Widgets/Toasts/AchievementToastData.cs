using UnityEngine;

namespace TaldaRio.Widgets.Toasts
{
    public class AchievementToastData : ToastData
    {
        public AchievementSimple Achievement;

        /// <summary>
        /// Holds the achievement the layout reads for its title, points, benefits, image and
        /// sharing.
        /// </summary>
        public AchievementToastData(AchievementSimple achievement, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
        {
            this.Achievement = achievement;
        }
    }
}
