/*
 * Shows the player's coin and credit balances with animated counters, floating "+N" labels and a
 * gain popup, plus buttons for currency packs, the item shop and a coin-cap lock. OnStart wires
 * the buttons, subscribes OnUserVariablesUpdated to the player's update event, and seeds the
 * counters and the last-seen amounts. Each notified update compares the new balances with those
 * amounts to choose between animating, forcing the value and opening a popup, then refreshes the
 * lock button; OnDie unsubscribes.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Scripts.Popups;
using static TaldaRio.UI.UITypes;
using UnityEngine;
using GridLayout = TaldaRio.GridLayout;

/// <summary>
/// Show the economy info of the user: coins, credits
/// </summary>
public class UserEconomyInfoWidget : WidgetContainer
{
    /// <summary>
    /// Applied to the counters in UpdatePlayerAttribute; it is 0 until OnStart sets it to 4.
    /// </summary>
    private float duration;
    
    private tk2dTextMesh coinsAddedLabel;
    private tk2dTextMesh creditsAddedLabel;

    private LabelAnimatedNumber labelCoins;
    private LabelAnimatedNumber labelCredits;

    private tk2dSprite levelPowerUp;
    
    /// <summary>
    /// Baselines for the next update's difference. A baseline of 0 counts as having no prior
    /// amount, so no popup opens and the counter jumps instead of animating.
    /// </summary>
    private long lastCoinAmount;
    private long lastCreditAmount;

    #region Life Cycle

    protected override void OnAwake()
    {
        base.OnAwake();
        coinsAddedLabel = GetChildLabel("LabelCoinsAdded");
        creditsAddedLabel = GetChildLabel("LabelCreditsAdded");
        
        labelCoins = this.GetChildWidget<LabelAnimatedNumber>("LabelNumCoins");
        labelCredits = this.GetChildWidget<LabelAnimatedNumber>("LabelNumCredits");
        
        levelPowerUp = GetChildSprite("CoinsLevelUpRay");
        // The added labels stay hidden until a balance change restarts their animation.
        if (coinsAddedLabel) coinsAddedLabel.SetActive(false);
        if (creditsAddedLabel) creditsAddedLabel.SetActive(false);
    }

    protected override void OnStart()
    {
        base.OnStart();
        
        Button buttonCoins = GetChildButton("ButtonCoins");
        Button buttonCredits = GetChildButton("ButtonCredits");
        Button buttonItemShop = GetChildButton("ButtonItemShop");

        if (buttonCoins)
        {
            buttonCoins.OnTouched += _ => gameClient.RequestCurrencyPacks(CurrencyType.Coins);
        }

        if (buttonCredits)
        {
            buttonCredits.OnTouched += _ => gameClient.RequestCurrencyPacks(CurrencyType.Credits);
        }

        if (buttonItemShop)
        {
            buttonItemShop.OnTouched += _ => PopupWebview.OpenWebview<PopupStoreWebview>(p => p.Init());
        }
        
        // Removing before adding keeps a repeated OnStart from subscribing the handler twice.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;

        // Seeding from current balances means the first update reacts only to an actual change.
        lastCoinAmount = gameClient.Player.UserVariables.Coins;
        lastCreditAmount = gameClient.Player.UserVariables.Credits;

        if (labelCoins)
        {
            labelCoins.ForceValue(lastCoinAmount);
        }

        if (labelCredits)
        {
            labelCredits.ForceValue(lastCreditAmount);
        }

        if (levelPowerUp)
        {
            levelPowerUp.gameObject.SetActive(false);
        }

        duration = 4;

        Button buttonLockCoins = GetChildButton("ButtonLockCoins");

        if (buttonLockCoins)
        {
            // A positive MaxCoins means a cap applies: the button shows info_ico while below it,
            // e.g. 900 of 1000 coins, and locker at or above it; with MaxCoins 0 the button is
            // hidden.
            if (gameClient.Player.UserVariables.MaxCoins > 0)
            {
                if (gameClient.Player.UserVariables.Coins < gameClient.Player.UserVariables.MaxCoins)
                {
                    buttonLockCoins.GetComponent<tk2dSprite>().SetSprite("info_ico");
                }
                else
                {
                    buttonLockCoins.GetComponent<tk2dSprite>().SetSprite("locker");
                }

                // This local shadows the labelCoins field and is the counter under GridCoins;
                // after each of its animated values finishes, UpdateGridCoins lays the grid out
                // again.
                var labelCoins = this.GetChildWidget<LabelAnimatedNumber>("GridCoins/LabelNumCoins");
                if(labelCoins)
                {
                    labelCoins.OnNextValueFinished -= UpdateGridCoins;
                    labelCoins.OnNextValueFinished += UpdateGridCoins;
                }

                // Assignment replaces any earlier touch handler rather than adding to it.
                buttonLockCoins.OnTouched = button =>
                {
                    ShowMessage(Locales.Instance.Get("LockLimit.Message"),
                                Locales.Instance.Get("LockLimit.Title"),
                                accept => gameClient.RequestCurrencyPacks(CurrencyType.Coins),
                                null, true, null, false, true);
                };

                var gridCoins = this.GetChildWidget<GridLayout>("GridCoins");
                if (gridCoins)
                {
                    gridCoins.LayoutLater();
                }
            }
            else
                buttonLockCoins.SetActive(false);
        }
    }
    
    protected override void OnDie()
    {
        if (gameClient != null && gameClient.Player != null)
        {
            gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        }

        base.OnDie();
    }

    #endregion

    #region Events

    public void OnUserVariablesUpdated(bool animate)
    {
        // Nothing happens unless the player's variables exist and NotifyVariablesUpdated is set.
        if (gameClient.Player.UserVariables != null && gameClient.Player.NotifyVariablesUpdated)
        {
            if (animate)
            {
                if (lastCoinAmount != gameClient.Player.UserVariables.Coins)
                {
                    // Example: lastCoinAmount 500 and Coins 750 give +250; with a non-zero
                    // baseline a popup for 250 opens, unless the widget is active and a coin
                    // explosion animation object is found. A drop from 500 to 400 shows "-100" and
                    // opens no popup.
                    var differenceAmount = gameClient.Player.UserVariables.Coins - lastCoinAmount;
                    var isPositiveDifference = differenceAmount >= 0;
                    if (isPositiveDifference && lastCoinAmount != 0)
                    {
                        if (IsActive)
                        {
                            //if there is an animation, we assume that the currency will be shown there, otherwise we open a popup
                            var winParticle = GameObject.Find("AnimationCoinsExplosion(Clone)");
                            if (winParticle == null)
                            {
                                gameClient.OpenPopupCurrencyAdded(CurrencyType.Coins, (int)differenceAmount);
                            }
                        }
                        else
                        {
                            gameClient.OpenPopupCurrencyAdded(CurrencyType.Coins, (int)differenceAmount);
                        }
                    }
                    
                    if (coinsAddedLabel)
                    {
                        // Deactivating the label and restarting its Animation lets a new change
                        // replace one still playing.
                        coinsAddedLabel.SetActive(false);
                        coinsAddedLabel.text = isPositiveDifference ? "+" + differenceAmount.ToStringLocale() : differenceAmount.ToStringLocale();

                        var anim = coinsAddedLabel.GetComponent<Animation>();
                        anim.Stop();
                        anim.Play();
                    }
                    
                    // The counter animates only for gains from a non-zero baseline; drops and a
                    // zero baseline force the value.
                    UpdatePlayerAttribute(TaldaRio.CurrencyType.Coins, (lastCoinAmount == 0 || !isPositiveDifference));
                    // The baseline is updated only after the popup, label and counter have used
                    // the old value.
                    lastCoinAmount = gameClient.Player.UserVariables.Coins;
                }
                
                // Credits follow the same rules as coins, with their own baseline and label.
                if (lastCreditAmount != gameClient.Player.UserVariables.Credits)
                {
                    var differenceAmount = gameClient.Player.UserVariables.Credits - lastCreditAmount;
                    var isPositiveDifference = differenceAmount >= 0;
                    if (isPositiveDifference && lastCreditAmount != 0)
                    {
                        if (IsActive)
                        {
                            //if there is an animation, we assume that the currency will be shown there, otherwise we open a popup
                            var winParticle = GameObject.Find("AnimationCoinsExplosion(Clone)");
                            if (winParticle == null)
                            {
                                gameClient.OpenPopupCurrencyAdded(CurrencyType.Credits, (int)differenceAmount);
                            }
                        }
                        else
                        {
                            gameClient.OpenPopupCurrencyAdded(CurrencyType.Credits, (int)differenceAmount);
                        }
                    }
                    
                    if (creditsAddedLabel)
                    {
                        creditsAddedLabel.SetActive(false);
                        creditsAddedLabel.text = isPositiveDifference ? "+" + differenceAmount.ToStringLocale() : differenceAmount.ToStringLocale();

                        var anim = creditsAddedLabel.GetComponent<Animation>();
                        anim.Stop();
                        anim.Play();
                    }
                    
                    UpdatePlayerAttribute(TaldaRio.CurrencyType.Credits, (lastCreditAmount == 0 || !isPositiveDifference));
                    lastCreditAmount = gameClient.Player.UserVariables.Credits;
                }
            }
            else
            {
                // Without animation both baselines and counters snap to the current balances, with
                // no label or popup.
                lastCoinAmount = gameClient.Player.UserVariables.Coins;
                lastCreditAmount = gameClient.Player.UserVariables.Credits;
                
                if (labelCoins)
                {
                    labelCoins.ForceValue(lastCoinAmount);
                }

                if (labelCredits)
                {
                    labelCredits.ForceValue(lastCreditAmount);
                }
                
                
            }

            if (levelPowerUp)
            {
                levelPowerUp.gameObject.SetActive(false);
            }
                        

            Button buttonLockCoins = GetChildButton("ButtonLockCoins");

            if (buttonLockCoins)
            {
                // With no cap the lock button is hidden and the grid laid out once, only if the
                // button was still visible; with a cap the icon is refreshed and the grid laid out
                // on every update.
                if (gameClient.Player.UserVariables.MaxCoins == 0)
                {
                    if (buttonLockCoins.IsActive())
                    {
                        buttonLockCoins.SetActive(false);
                        var gridCoins = this.GetChildWidget<GridLayout>("GridCoins");
                        if (gridCoins)
                        {
                            gridCoins.LayoutLater();
                        }
                    }
                }
                else
                {
                    if (gameClient.Player.UserVariables.Coins < gameClient.Player.UserVariables.MaxCoins && buttonLockCoins)
                    {
                        buttonLockCoins.GetComponent<tk2dSprite>().SetSprite("info_ico");
                    }
                    else
                    {
                        buttonLockCoins.GetComponent<tk2dSprite>().SetSprite("locker");
                    }
                    
                    var gridCoins = this.GetChildWidget<GridLayout>("GridCoins");
                    if (gridCoins)
                    {
                        gridCoins.LayoutLater();
                    }
                }
            }
        }
    }
    #endregion

    #region Utils
    
    public void UpdatePlayerAttribute(CurrencyType type, bool forceValue = false)
    {
        // Only coins and credits have counters; any other type does nothing.
        LabelAnimatedNumber labelCurrency = type == CurrencyType.Coins ? labelCoins : type == CurrencyType.Credits ? labelCredits : null;
        
        if (labelCurrency != null)
        {
            labelCurrency.Duration = duration;

            if (forceValue)
            {
                // ForceValue jumps straight to the balance, while SetNextValue animates toward it
                // over Duration.
                labelCurrency.ForceValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);
            }
            else
            {
                labelCurrency.SetNextValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);
            }
        }
    }
    
    private void UpdateGridCoins()
    {
        Button buttonLockCoins = GetChildButton("ButtonLockCoins");
        // The grid is laid out again only while the lock button is visible.
        if (buttonLockCoins && buttonLockCoins.IsActive())
        {
            var gridCoins = this.GetChildWidget<GridLayout>("GridCoins");
            gridCoins.LayoutLater();
        }
    }
    #endregion
}
