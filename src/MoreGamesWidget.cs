using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Another game of the maker in the more-games list: its name and description, drawn with the
/// sorting of the popup sprite it sits on; touching it opens the game's store page.
/// </summary>
public class MoreGamesWidget : Button
{
    [SerializeField] tk2dTextMesh labelName;
    [SerializeField] tk2dTextMesh labelDescription;

    public void Init(string gameName, string gameApk, tk2dBaseSprite parentSprite)
    {
        labelName.text = Locales.Instance.Get("PopupMoreGames." + gameName + ".Name");
        labelDescription.text = Locales.Instance.Get("PopupMoreGames." + gameName);
        gameObject.SetSortingLayerRecursively(parentSprite.GetSortingLayer());
        gameObject.IncSortingOrderRecursively(parentSprite.SortingOrder + 1);

        OnTouched = _ => Application.OpenURL("market://details?id=" + gameApk);
    }
}
