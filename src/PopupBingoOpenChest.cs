/*
 * Chest-opening popup. Init stores the benefit and schedules OpenChest, which plays the chest
 * animation and sound. OpenChest then shows the particle effect matching the benefit above the
 * chest and schedules the close 2.3 seconds later.
 */
using Bingo.SFX;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupBingoOpenChest : Popup {
    tk2dSpriteAnimator animator;

    Benefit.BenefitDesc benefit;

    public ParticleSystem exp;
    public ParticleSystem coins;
    public ParticleSystem credits;

    protected override void OnAwake() {
        base.OnAwake();

        this.EatInput = false;
        this.animator = this.GetChildSprite("SpriteChest").GetComponent<tk2dSpriteAnimator>();
        // All three effects start hidden; OpenChest enables at most one of them.
        this.exp.gameObject.SetActive(false);
        this.coins.gameObject.SetActive(false);
        this.credits.gameObject.SetActive(false);
    }

    public void Init(Benefit.BenefitDesc _benefit, float _delayToOpen = 1f) {
        this.benefit = _benefit;
        // Invoke calls by method name, so OpenChest must keep this name. With the default delay
        // the popup closes 1 + 2.3 = 3.3 seconds after Init.
        Invoke("OpenChest", _delayToOpen);
    }

    void OpenChest() {
        this.animator.Play();

        BingoSFX.PlayLuckyBallWinOpen();

        switch (benefit) {
            case Benefit.BenefitDesc.LobbyCoins:
                this.coins.gameObject.SetActive(true);
                this.coins.GetComponent<Renderer>().sortingLayerName = "Game popups";
                // The sorting order is one above the chest sprite so the particles draw over it.
                this.coins.GetComponent<Renderer>().sortingOrder = this.GetChildSprite("SpriteChest").SortingOrder + 1;
                break;
            case Benefit.BenefitDesc.LobbyPoints:
                this.exp.gameObject.SetActive(true);
                this.exp.GetComponent<Renderer>().sortingLayerName = "Game popups";
                this.exp.GetComponent<Renderer>().sortingOrder = this.GetChildSprite("SpriteChest").SortingOrder + 1;
                break;
            case Benefit.BenefitDesc.LobbyCredits:
                this.credits.gameObject.SetActive(true);
                this.credits.GetComponent<Renderer>().sortingLayerName = "Game popups";
                this.credits.GetComponent<Renderer>().sortingOrder = this.GetChildSprite("SpriteChest").SortingOrder + 1;
                break;
            // Other benefits still animate and play the sound, but show no particles.
            default:
                break;
        }

        Invoke("ClosePopup", 2.3f);
    }

    void ClosePopup() {
        this.Close();
    }

    /// <summary>
    /// Empty override, so the base dim is never added behind this popup.
    /// </summary>
    protected override void AddDim() {
    }
}
