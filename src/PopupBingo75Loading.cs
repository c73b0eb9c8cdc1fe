/*
 * Loading popup that the user cannot close; it marks the current scene as showing a loading popup
 * while alive and, on death, resets that flag from IsLoadingShown().
 */
using UnityEngine;
using TaldaRio;
using Bingo.SFX;

public class PopupBingo75Loading : PopupLoading
{
    protected override void OnAwake()
    {
        base.OnAwake();
        Closable = false;
        if (Node.CurrentScene != null)
            Node.CurrentScene.IsLoadingPopupOpen = true;
    }

    protected override void OnDie()
    {
        base.OnDie();

        if (Node.CurrentScene != null)
            Node.CurrentScene.IsLoadingPopupOpen = IsLoadingShown();
    }
}
