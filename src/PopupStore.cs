/*
 * Shows the coins or credits store as a popup of pack bands drawn from server parameters. Init
 * knocks a campaign decision point for opening and hooks another for closing. Refresh then
 * destroys any bands from an earlier call, and DrawBands instantiates one StoreBandWidget per pack
 * into the slots under VirtualBandsList. DrawBands also sets storeType from the packs' currency
 * type. OnUserVariablesUpdated uses storeType to pick the title, balance value and icon, and
 * reruns whenever the player's variables change. The static CurrentStore points at the live
 * instance and is cleared on close and on destruction.
 */
using System.Collections;
using System.Collections.Generic;
using Fortumo;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;
using PaymentZone = TaldaRio.PaymentZone;

public class PopupStore : Popup
{
    /// <summary>
    /// Prefab instantiated once per drawn pack in DrawBands.
    /// </summary>
    public GameObject StoreBandWidget;

    public Button ButtonBuyFortumo;

    /// <summary>
    /// 0 selects the coins layout and 1 the credits layout. It stays 0 until DrawBands reads a
    /// pack's currencyType.
    /// </summary>
    private int storeType;
    private tk2dTextMesh labelCode;
    private GameObject promotionalLayer;

    public static PopupStore CurrentStore;

    /// <summary>
    /// Bands created by the last DrawBands call; the next Refresh destroys them.
    /// </summary>
    private readonly List<GameObject> bands = new List<GameObject>();

    protected override void OnAwake()
    {
        base.OnAwake();

        CurrentStore = this;

        Button back = GetChildButton("ButtonClose");

        if (back)
        {
            back.OnTouched = x => Close();
        }

        ButtonBuyFortumo = GetChildButton("ButtonBuyFortumo");
        promotionalLayer = GetChildGameObject("PromotionalLayer");

        // The Fortumo button is shown and wired only when it exists and the plugin reports itself
        // initialized.
        var initialized = ButtonBuyFortumo != null && FortumoPlugin.Initialized;

        if (ButtonBuyFortumo)
        {
            ButtonBuyFortumo.gameObject.SetActive(initialized);
        }

        if (initialized)
        {
            ButtonBuyFortumo.OnTouched = _ =>
            {
                PaymentZone zone = storeType == 0 ? PaymentZone.COINS_STORE : PaymentZone.CREDITS_STORE;

                PersistentSingleton<FortumoPayments, HideInHierarchy>.Instance.BeginPurchase(
                    new FortumoPayments.Coins(), zone, (res, receipt) =>
                    {
                        // The popup closes only when the purchase result is "completed"; any other
                        // result leaves it open.
                        if (res.Equals("completed"))
                        {
                            Close();
                        }
                    });
            };

            var virtualPositionFortumo = GetChildTransform("VirtualPositionFortumo");

            if (virtualPositionFortumo)
            {
                // Moves the button onto the marker's local position and resets it to unit scale.
                ButtonBuyFortumo.transform.localPosition = virtualPositionFortumo.localPosition;
                ButtonBuyFortumo.transform.localScale = Vector3.one;
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Removing before adding keeps at most one subscription from this instance, even if
        // OnStart runs again.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
        OnUserVariablesUpdated(false);

        if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.ShowPubli)
            GetChildLabel("LabelAds").Map(label => label.gameObject.SetActive(false));

        LabelAnimatedNumber actualBalanceText = GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");

        // Sets the shown balance directly, without animation, for the current storeType.
        actualBalanceText.Map(
            obj => obj.ForceValue(storeType == 0 ? gameClient.Player.UserVariables.Coins : (long)gameClient.Player.UserVariables.Credits));

        if (TaldaRio.Settings.DefaultGameServerSettings.Options.EnablePromotionalCode)
        {
            labelCode = GetChildLabel("PromotionalCodeLabel");
            Button buttonCode = GetChildButton("ButtonApplyCode");

            if (buttonCode)
            {
                buttonCode.OnTouched = _ =>
                {
                    string storeName = storeType == 0 ? "coins" : "credits";
                    Hashtable parameters = new Hashtable();

                    // Sends the typed code together with "coins" or "credits" to the discount-code
                    // decision point.
                    parameters.Add("code", labelCode.text);
                    parameters.Add("storeType", storeName);

                    CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.DISCOUNT_CODE, parameters);
                };
            }
        }
        else if (promotionalLayer != null)
        {
            // Without promo codes, the ads label moves to the promo layer's height and the layer
            // is hidden.
            GetChildLabel("LabelAds").transform.localPosition =
                new Vector3(0, promotionalLayer.transform.localPosition.y, 0);

            promotionalLayer.SetActive(false);
        }

        ClosePopup<PopupMenuOptions>();
    }

    public override void Close()
    {
        // Only the first Close call clears CurrentStore; base.Close still runs every time.
        if (!IsClosing)
        {
            CurrentStore = null;
        }

        base.Close();
    }

    protected override void OnDie()
    {
        CurrentStore = null;
        // Unsubscribing here stops the player event from calling into a destroyed popup.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;

        base.OnDie();
    }

    private void OnUserVariablesUpdated(bool animate)
    {
        LabelAnimatedNumber actualBalanceText = GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");

        // Coins layout: title1, the coins balance, and the credits icon hidden. storeType values
        // other than 0 and 1 change nothing here.
        if (storeType == 0)
        {
            tk2dTextMesh labelTitle = GetChildLabel("LabelTitle");

            if (labelTitle)
            {
                labelTitle.text = Locales.Instance.Get("PopupStore.title1");
            }

            if (actualBalanceText)
            {
                actualBalanceText.SetNextValue(gameClient.Player.UserVariables.Coins);
            }

            tk2dSprite spriteCredits = GetChildSprite("SpriteActualBalanceIconCredits");

            if (spriteCredits)
            {
                spriteCredits.gameObject.SetActive(false);
            }
        }
        else if (storeType == 1)
        {
            // The credits layout also hides the Fortumo button, even if OnAwake showed it.
            if (ButtonBuyFortumo)
            {
                ButtonBuyFortumo.gameObject.SetActive(false);
            }
            GetChildLabel("LabelTitle").text = Locales.Instance.Get("PopupStore.title2");

            if (actualBalanceText)
            {
                actualBalanceText.SetNextValue(gameClient.Player.UserVariables.Credits);
            }

            tk2dSprite spriteCredits = GetChildSprite("SpriteActualBalanceIconCoins");

            if (spriteCredits)
            {
                spriteCredits.gameObject.SetActive(false);
            }
        }
    }

    #region entry points

    /// <summary>
    /// CampaignsLogic runs before Refresh, so its open decision point reads storeType before
    /// DrawBands sets it; on a fresh popup that value is 0. The close hook reads storeType only
    /// when the popup actually closes.
    /// </summary>
    public virtual void Init(ISFSObject parameters)
    {
        CampaignsLogic();

        Refresh(parameters);
    }

    public virtual void Refresh(ISFSObject parameters)
    {
        var paymentMethod = parameters.GetString("pm", null);
        // Missing "pcmp" or "cp" entries default to empty arrays; with no packs, no bands are
        // drawn.
        var paymentMethods = parameters.GetArray("pcmp", new SFSArray());
        var packs = parameters.GetArray("cp", new SFSArray());

        if (bands.Count > 0)
        {
            foreach (var band in bands)
            {
                // Destroyed with zero delay. The list is cleared so later refreshes do not try to
                // destroy them again.
                Utils.Destroy(band, 0f);
            }
            bands.Clear();
        }

        DrawBands(paymentMethod, paymentMethods, packs);
    }

    #endregion

    #region logic

    protected void CampaignsLogic()
    {
        CampaignManager.KnockDecisionPoint(storeType == 0 ? CampaignManager.DecisionPoint.OPEN_COINS_STORE : CampaignManager.DecisionPoint.OPEN_CREDITS_STORE);

        OnClosed += _ => CampaignManager.KnockDecisionPoint(storeType == 0 ? CampaignManager.DecisionPoint.CLOSE_COINS_STORE : CampaignManager.DecisionPoint.CLOSE_CREDITS_STORE);
    }

    private void DrawBands(string paymentMethod, ISFSArray paymentMethods, ISFSArray packs)
    {
        storeType = 0;
        var packIndex = 0;
        // Enumerating a Transform walks its direct children, so each slot gets at most one band.
        // Slots beyond the pack count stay empty.
        foreach (Transform band in transform.Find("VirtualBandsList"))
        {
            if (packs.Size() > packIndex)
            {
                GameObject newBandGO = InstantiateObject(StoreBandWidget, band.transform);
                bands.Add(newBandGO);
                newBandGO.transform.localPosition = Vector3.zero;
                StoreBandWidget newBandScript = newBandGO.GetComponent<StoreBandWidget>();

                // Packs are drawn in reverse. With 3 packs, the first three slots get pack indices
                // 2, 1, 0 and band numbers 1, 2, 3.
                int index = packs.Size() - packIndex - 1;
                var packParams = packs.GetSFSObject(index);
                newBandScript.Init(paymentMethod, paymentMethods, packParams, packIndex + 1);

                packIndex++;

                // Overwritten for each band, so storeType ends as the currencyType of pack 0, the
                // last one drawn.
                storeType = packParams.GetByte("currencyType");
            }
        }
        // Applies the layout for the storeType just derived.
        OnUserVariablesUpdated(false);
    }

    #endregion
}
