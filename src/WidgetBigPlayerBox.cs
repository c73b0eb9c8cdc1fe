/*
 * Fills a large player panel from a UserVariables snapshot. Init locates the name, level,
 * achievement and coin labels, the avatar and an optional default-avatar sprite.
 * UpdateUserVariables writes the values and places the avatar image. Init has to run first,
 * because UpdateUserVariables uses the components it finds.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using UnityEngine;

public class WidgetBigPlayerBox : WidgetTimerPlayerBox
{
    protected tk2dTextMesh labelName;
    protected tk2dTextMesh labelLevel;
    protected tk2dTextMesh labelAchievements;
    protected tk2dTextMesh labelCoins;
    protected Avatar avatar;
    protected tk2dSprite defaultAvatar;

    public override void Init(TaldaRio.GameScene currentGameScene)
    {
        base.Init(currentGameScene);
        InitComponents();
    }

    void InitComponents()
    {
        labelName = GetChildLabel("LabelName");
        labelLevel = GetChildLabel("LabelLevel");
        labelAchievements = GetChildLabel("LabelAchievements");
        labelCoins = GetChildLabel("LabelCoins");
        // Looks for the avatar on a child first and falls back to GetAvatar under the same name.
        avatar = GetChildAvatar("SpriteBox");
        if (avatar == null)
        {
            avatar = GetAvatar("SpriteBox");
        }
        // Either of two sprite names is accepted for the default avatar.
        defaultAvatar = GetChildSprite("DefaultAvatar") ?? GetChildSprite("Avatar_default");
    }

    public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        base.UpdateUserVariables(userVariables, pairs, order);
        
        // The name and level labels are written without a presence check, while the achievements
        // and coins labels are optional.
        labelName.text = gameClient.GetNickname(userVariables.PlayerId);
        labelLevel.text = userVariables.Level.ToStringLocale();

        if (labelAchievements)
        {
            labelAchievements.text = userVariables.AchievementsWon.ToStringLocale();
        }

        if (labelCoins)
        {
            labelCoins.text = userVariables.Coins.ToStringLocale();
        }

        if (avatar != null)
        {
            if (defaultAvatar != null)
            {
                // Sizes the avatar to 0.89 of the default sprite's scale and places it at that
                // sprite's local position.
                avatar.InitImage(userVariables.TalsavikId, defaultAvatar.scale.x * 0.89f, defaultAvatar.scale.y * 0.89f, 0f, defaultAvatar.transform.localPosition);
            }
            else
            {
                // Without a default sprite, fixed scale and offset values are used.
                avatar.InitImage(userVariables.TalsavikId, 0.72f, 1f, 0f, new Vector3(2f, 5f));
            }
        }
    }
}
