/*
 * Fills the toast's achievement layout from an AchievementToastData and hides the toast's other
 * layouts. Init reads the title, points, coin benefits and image from the achievement, and wires
 * the share button to a feed post. When the achievement asks for direct sharing, it also posts
 * automatically after one second.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Widgets.Toasts
{
    public class AchievementLayout : ToastLayout
    {
        private const string AchievementLayoutRoot = "LayoutAchievement";

        public AchievementLayout(WidgetToast toast) : base(toast) { }

        public override void Init() {

            Node layoutAchievement = toast.transform.Find(AchievementLayoutRoot).GetOrAddComponent<Node>();

            OnlyShow(layoutAchievement.transform);

            RemoteSprite spriteAchievement = layoutAchievement.GetChildGameObject("SpriteAchievement").GetComponent<RemoteSprite>();
            tk2dTextMesh labelAchievementName = layoutAchievement.GetChildLabel("LabelAchievementName");
            tk2dTextMesh labelPoints = layoutAchievement.GetChildLabel("LeftPoints/LabelPoints");
            tk2dTextMesh labelCoins = layoutAchievement.GetChildLabel("RightCoins/LabelCoins");
            // The coins start hidden and empty; they show only if a coin benefit is found below.
            labelCoins.text = string.Empty; 
            Button buttonShare = layoutAchievement.GetChildButton("ButtonShare");
            Transform rightCoins = layoutAchievement.GetChildTransform("RightCoins");
            rightCoins.SetActive(false);

            // Init requires the toast's data to be an AchievementToastData; the as cast yields
            // null for any other type.
            var data = toast.Data as AchievementToastData;
            var achievement = data.Achievement;

            if (buttonShare) {
                buttonShare.OnTouched = (_) =>
                {
                    FacebookSDK.FacebookController.PostFeedWithoutCustomPopup(
                        achievement.Title,
                        achievement.Description
                    );
                };
            }

            labelAchievementName.text = achievement.Title;
            // Zero points hides the label instead of showing 0.
            if (achievement.Points == 0) {
                labelPoints.gameObject.SetActive(false);
            }
            else {
                labelPoints.gameObject.SetActive(true);
                labelPoints.text = achievement.Points + string.Empty;
            }

            // If several benefits are coins, the label shows the value of the last one.
            for (int i = 0; i < achievement.benefits.Count; i++)
            {
                if (achievement.benefits[i].IsCoins())
                {
                    rightCoins.SetActive(true);
                    labelCoins.text = achievement.benefits[i].GetValue().ToString();
                }
            }

            spriteAchievement.SetSprite(achievement.ImageUrl);

            //share if DirectShare is enabled
            if (achievement.DirectShare)
            {
                // ToastLayout is a plain class, so the coroutine is hosted on GameController; the
                // post happens one second later.
                GameController.Instance.StartCoroutine(ShareAchievement(achievement.Title, achievement.Description, 1f));
            }
        }
    }
}
