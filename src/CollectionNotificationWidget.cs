using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using UnityEngine;

/// <summary>
/// Slides down from above the screen, shows the collection and animates its item count from the
/// old to the new one, waits, slides back up and destroys itself; a tap launches what the
/// notification asks (CallOnLaunch, with the collection uid).
/// </summary>
[UIWidget("Templates", "Collections", false, false)]
public class CollectionNotificationWidget : Button
{
    [SerializeField] tk2dTextMesh labelCollectionTitle;
    [SerializeField] ProgressBarMask progressBar;

    Vector2 posTop;
    Vector2 posBottom;

    public void Init(CollectionNotificationData data)
    {
        labelCollectionTitle.text = data.Collection.Translated.ShortDescription;
        progressBar.Init(data.Collection.CollectiblesAmount, data.NumItemsBefore);

        posBottom = new Vector2(0, CurrentScene.MainCamera.ScreenExtents.yMax);
        posTop = new Vector2(0, posBottom.y + gameObject.GetMaxBounds().extents.y * 2);
        transform.position = posTop;

        OnTouched = delegate
        {
            data.CallOnLaunch.SafeInvoke(data.Collection.Uid);
        };

        RunAction(
            NodeActionSequence.Create(
                NodeActionMoveTo.Create(0.2f, posBottom),
                NodeActionDelay.Create(0.5f),
                NodeActionInvoke.Create(() => progressBar.UpdateProgress(data.NumItemsAfter, true)),
                NodeActionDelay.Create(3F),
                NodeActionMoveTo.Create(0.2f, posTop),
                NodeActionDelay.Create(0.2f),
                NodeActionInvoke.Create(() => Destroy(gameObject))
            )
        );
    }
}
