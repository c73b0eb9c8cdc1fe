/*
 * Extends the timer player box with an avatar, a circle avatar, a team icon, a points label and a
 * pot sprite. These are found by child name during Init, after the base class has set up its own
 * parts. A user variable update loads both avatars for the user's id and shows the team icon only
 * in pairs games.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class WidgetSmallPlayerBox : WidgetTimerPlayerBox
{
    protected Avatar avatar;
    protected WidgetUserCircleAvatar circleAvatar;
    protected tk2dSprite teamIcon;
    protected tk2dTextMesh labelPoints;
    protected tk2dSprite spritePot;

    public override void Init(GameScene currentGameScene)
    {
        base.Init(currentGameScene);
        InitComponents();
    }

    /// <summary>
    /// Private and non-virtual, so it does not replace the base class's InitComponents; each
    /// class's Init sets up its own fields.
    /// </summary>
    void InitComponents()
    {
        labelPoints = GetChildLabel("LabelNumPoints");

        avatar = GetChildAvatar("Avatar");
        circleAvatar = GetChildWidget<WidgetUserCircleAvatar>("WidgetUserCircleAvatar");

        teamIcon = GetChildSprite("TeamIcon");
        teamIcon.SetActive(false);

        spritePot = GetChildSprite("SpritePot");
        spritePot.Map((sprite) => sprite.SetActive(false));
    }


    public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        base.UpdateUserVariables(userVariables, pairs, order);

        InitAvatar(userVariables.TalsavikId);

        if (circleAvatar != null)
        {
            circleAvatar.Init(userVariables.TalsavikId);
        }

        if (pairs && teamIcon != null)
        {
            teamIcon.SetActive(true);
        }
    }

    protected virtual void InitAvatar(long talsavikId)
    {
        avatar.InitImage(talsavikId, 0.35f, 1.0f, 0.0f, Vector3.zero, avatar.GetComponent<Renderer>().sortingLayerName, OrderInLayer);
    }

    public void UpdatePoints(int points, int totalPoints)
    {
        // Example: points 3 with total 10 shows 3/10, while a total of 0 shows just 3.
        labelPoints.text = points + (totalPoints == 0 ? string.Empty : "/" + totalPoints);
    }

    public void UpdatePot(bool hasPot)
    {
        spritePot.gameObject.SetActive(hasPot);
    }

    public override void ClearGameState()
    {
        base.ClearGameState();
        if (labelPoints != null)
        {
            // Rounds games reset the label to 0; other games, or a missing client, leave it empty.
            labelPoints.text = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null
                && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsRoundsGame() ? "0" : string.Empty;
        }
    }

}
