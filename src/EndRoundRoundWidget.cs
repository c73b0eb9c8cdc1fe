/*
 * Draws one round in the end-of-round list, tinted and marked by whether that round has been
 * played yet.
 */
using UnityEngine;
using TaldaRio;


public class EndRoundRoundWidget : Node
{
    tk2dTextMesh labelRoundTitle;

    static readonly Color32 COLOR_PLAYED = new Color32(217, 211, 218, 255);
    static readonly Color32 COLOR_NOT_PLAYED = new Color32(217, 211, 218, 178);

    protected override void OnAwake()
    {
        base.OnAwake();

        labelRoundTitle = GetChildLabel("LabelRoundTitle");
    }

    /// <summary>
    /// Rounds at or before numRound count as played; for example numRound 2, pos 3 gets alpha 178
    /// out of 255 and the clock icon.
    /// </summary>
    public void Init(int numRound, int pos)
    {
        labelRoundTitle.text = Locales.Instance.Get("PopupEndRound.NumRound", pos);
        GetComponent<tk2dBaseSprite>().color = (pos > numRound)?COLOR_NOT_PLAYED:COLOR_PLAYED;

        GetChildSprite("SpriteCheck").gameObject.SetActive(pos <= numRound);
        GetChildSprite("SpriteClock").gameObject.SetActive(pos > numRound);
    }
}
