/*
 * Runs the extra-bonus roulette in a free mode or a paid mode, on top of the Minigame base class.
 * Init either looks up the extra-bonus minigame uid through the REST API or takes a given config,
 * optional ticket and optional currency pack, then starts the base initialisation. InitClient and
 * OnClientInitialized fill the UI, load the free or premium artwork and slide the roulette in. A
 * spin is paid with a ticket while uses remain; otherwise it starts a pack purchase, and when that
 * purchase completes a ticket is fetched and the spin runs again. OnDie releases the purchase
 * subscription and the muted purchase feedback.
 */
using System;
using TaldaRio.Minigames;
using TaldaRio;
using static TaldaRio.Utils;
using TaldaRio.Model.Store;
using System.Collections;
using TaldaRio.REST.Minigames;
using TaldaRio.Extensions;
using UnityEngine;
using REST = TaldaRio.REST;

public class ExtraBonusMinigame : Minigame {

    /// <summary>
    /// The {0} placeholder is filled with ProjectSettings.GetGameName(); these free-mode paths are
    /// used only while IsPaymentRoulette is false.
    /// </summary>
    private const string BACKGROUND_PATH = "graphicsResources/mobile/{0}/extraBonus/free/background";
    private const string FOREGROUND_PATH = "graphicsResources/mobile/{0}/extraBonus/free/foreground";

    private const string PREMIUM_BACKGROUND_PATH = "graphicsResources/mobile/{0}/extraBonus/premium/background";
    private const string PREMIUM_FOREGROUND_PATH = "graphicsResources/mobile/{0}/extraBonus/premium/foreground";


    public Popup ParentPopup;

    public GameObject Spinner;

    /// <summary>
    /// When set, InitClient builds the client from this config and reports success at once instead
    /// of fetching it by uid.
    /// </summary>
    private ConfigMinigameResponseWrapper config;
    /// <summary>
    /// Inventory item that pays for spins; null means the player has no ticket yet, which sends a
    /// spin down the purchase branch.
    /// </summary>
    private EquipmentInventoryItem ticket;
    private CurrencyPack pack;

    /// <summary>
    /// Local count of spins left, copied from ticket.RemainingUses and lowered by one on each
    /// ticket spin.
    /// </summary>
    public int SpinAmount;

    public bool IsPaymentRoulette = false;
    /// <summary>
    /// Equipment type looked up after a completed purchase and in ResetUi to find the player's
    /// ticket.
    /// </summary>
    private string ticketEquipmentType = string.Empty;

    public bool UserHasPlayed = false;

    public RemoteSprite BackgroundRemoteSprite;
    public RemoteSprite ForegroundRemoteSprite;

    public GameObject LabelDescriptionFree;
    public GameObject LabelDescriptionVip;

    /// <summary>
    /// Hides both description labels until the foreground sprite has loaded; base.OnAwake is not
    /// called here, and Init calls it instead.
    /// </summary>
    protected override void OnAwake()
    {
        LabelDescriptionFree.Map(l => l.SetActive(false));
        LabelDescriptionVip.Map(l => l.SetActive(false));
    }

    /// <summary>
    /// With no config the client loads it by MinigameMinigameUid and calls OnClientInitialized when
    /// done; with a config the callback runs straight away with true.
    /// </summary>
    protected override void InitClient()
    {
        if (config == null)
        {
            client = new MinigameClient(MinigameUid, OnClientInitialized);
        }
        else
        {
            client = new MinigameClient(config.Uid, config);
            OnClientInitialized(true);
        }
    }

    /// <summary>
    /// With a null config the uid is looked up first and the popup closes if none is found;
    /// otherwise config, ticket, pack and ticket type are stored before base.OnAwake and Init(uid)
    /// run.
    /// </summary>
    public void Init(ConfigMinigameResponseWrapper config, EquipmentInventoryItem ticket, CurrencyPack packToBuy = null, string ticketToRequest = "")
    {

        if (config == null)
        {
            GetExtraBonusMinigameUid(uid =>
            {
                if (uid == null)
                {
                    ParentPopup.Close();
                }
                else
                {
                    base.OnAwake();
                    
                    MinigameUid = uid;

                    Init(MinigameUid);
                }
            });
        }
        else
        {
            this.config = config;

            if (ticket != null)
            {
                this.ticket = ticket;
                SpinAmount = ticket.RemainingUses;
            }
            pack = packToBuy;
            ticketEquipmentType = ticketToRequest;

            if (pack != null)
            {
                // Removing before adding keeps a single PurchaseCheck subscription when Init runs
                // more than once.
                StoreController.OnPurchaseFinishedCallback -= PurchaseCheck;
                StoreController.OnPurchaseFinishedCallback += PurchaseCheck;
            }

            // Both halves require config != null and together cover ticket being null or not, so
            // this is true whenever a config was given.
            IsPaymentRoulette = this.config != null && this.ticket == null || this.config != null && this.ticket != null;


            base.OnAwake();

            MinigameUid = config.Uid;

            Init(MinigameUid);
        }
    }

    private void GetExtraBonusMinigameUid(System.Action<string> Callback)
    {
        REST.Minigames.Api.ListAvailableMinigames((success, minigames) =>
        {
            if (success && minigames != null && minigames.Minigames.Length > 0)
            {
                var extraBonus = GetExtraBonusMinigame(minigames.Minigames);
                if (extraBonus != null)
                {
                    Callback(extraBonus.Uid);
                    return;
                }
            }
            Callback(null);
        });
    }

    public static MinigameWrapper GetExtraBonusMinigame(MinigameWrapper[] minigames)
    {
        foreach (var minigame in minigames)
        {
            if (minigame.Type == MinigameWrapper.MinigameType.EXTRA_BONUS)
            {
                return minigame;
            }
        }
        return null;
    }

    /// <summary>
    /// Three cases: a ticket with at least one spin plays with that ticket; no ticket but a config
    /// starts a pack purchase; anything else uses the base start action.
    /// </summary>
    protected override void OnUserStartAction()
    {
        if (ticket != null && SpinAmount >= 1)
        {
            ui.SetInteractable(false);

            GrabNotificationMutex();

            SpinAmount--;

            // Pack filter, price and currency go to the server as a JSON string; with no pack an
            // empty table is sent.
            Hashtable additionalData = new Hashtable();
            if (pack != null)
            {
                additionalData.Add("idCurrencyPackFilter", pack.IdCurrencyPackFilter);
                additionalData.Add("price", pack.Value);
                additionalData.Add("currency", pack.Currency);
            }
            ((ExtraBonusMinigameUi)ui).SpinButtonParticles.SetActive(true);

            client.PlayWithTicket(ticket.Item.Id, OnPlayWithBetResponse, "", additionalData.ToJSONString());

            ((ExtraBonusMinigameUi)ui).StartSpinning();

            UserHasPlayed = true;
        }
        else if (ticket == null && config != null)
        {
            if (pack != null)
            {
                // Purchase feedback stays muted until OnDie unmutes it.
                GameController.Instance.CurrentScene.MuteFeedbackAfterPurchase();
                PacksManager.Instance.BeginPurchase(pack, null);
            }
        }
        else
        {
            base.OnUserStartAction();
            ((ExtraBonusMinigameUi)ui).SpinButtonParticles.SetActive(true);
            ((ExtraBonusMinigameUi)ui).StartSpinning();
            UserHasPlayed = true;
        }
    }

    /// <summary>
    /// Runs only when the result is "completed": it fetches the ticket inventory, takes its first
    /// item and spins again, and this time the ticket branch applies if uses remain.
    /// </summary>
    private void PurchaseCheck(String result, PaymentReceipt receipt)
    {
        if (result.Equals("completed"))
        {
            StoreManager.Instance.RequestEquipmentTypeSummary(ticketEquipmentType, (summary) =>
            {
                if (summary.PlayerInventory != null && summary.PlayerInventory.Count > 0)
                {
                    ticket = summary.PlayerInventory[0];

                    SpinAmount = ticket.RemainingUses;

                    OnUserStartAction();
                }
               
            },
            (error) =>
            {
                Debug.LogError(error);
            });
        }
    }

    /// <summary>
    /// Places the roulette at the right screen edge, then moves it to the origin over 0.8 seconds
    /// with an elastic ease.
    /// </summary>
    protected override void ShowMinigame()
    {
        base.ShowMinigame();
        Spinner.Map(s => s.SetActive(false));

        transform.position = new Vector2(Node.CurrentScene.MainCamera.ScreenExtents.width, transform.position.y);
        transform.localScale = Vector3.one;

        var flipper = GetChildWidget<CapsuleCollider2D>("RouletteFlipper");
        if (flipper != null)
        {
            // Turning the collider off and on makes Unity register it again before the slide-in.
            flipper.enabled = false;
            flipper.enabled = true;

        }

        NodeActionMoveTo moveAction = NodeActionMoveTo.Create(0.8f, Vector2.zero, false);
        moveAction.Interpolator = Interpolator.Elastic06OutInst;
        RunAction(moveAction);
    }

    /// <summary>
    /// Nothing happens when success is true but ui is null. On failure an error message is shown
    /// and the daily-bonus roulette popup closes.
    /// </summary>
    protected override void OnClientInitialized(bool success)
    {
        if (success && ui != null)
        {
            ui.InitializeAvailableBets(client.DefaultBet, client.GetAvailableBets());
            ui.InitializePaytable(client.Config.PaytableData);
            if (pack != null)
            {
                ui.InitializePaymentMinigame(pack);
            }
            initialized = true;

            if(BackgroundRemoteSprite == null)
            {
                ShowMinigame();
            }
            else
            {

                // Background loads first, then foreground, and each path ends in exactly one
                // ShowMinigame call; a missing RemoteSprite skips its step.
                BackgroundRemoteSprite.SetSprite(string.Format(!IsPaymentRoulette ? BACKGROUND_PATH : PREMIUM_BACKGROUND_PATH, ProjectSettings.GetGameName()), bSprite =>
                {
                    if (ForegroundRemoteSprite == null)
                    {

                        ShowMinigame();
                    }
                    else
                    {


                        ForegroundRemoteSprite.SetSprite(string.Format(!IsPaymentRoulette ? FOREGROUND_PATH : PREMIUM_FOREGROUND_PATH, ProjectSettings.GetGameName()), fSprite =>
                        {
                            // A description label is shown only if the foreground sprite actually
                            // loaded, VIP for paid and Free for free.
                            if (fSprite)
                            {
                                if (IsPaymentRoulette)
                                {
                                    LabelDescriptionVip.Map(l => l.SetActive(true));
                                }
                                else
                                {
                                    LabelDescriptionFree.Map(l => l.SetActive(true));
                                }
                            }

                            ShowMinigame();
                        });
                    }
                });
            }
        }
        else if (!success)
        {
            ShowMessage(Locales.Instance.Get("PopupErrorRoulette.Error"), string.Empty, null, null, true);

            ClosePopup<PopupDailyBonusRoulette>();
        }
    }

    public bool HasTicket()
    {
        return ticket != null;
    }

    /// <summary>
    /// Reloads the ticket from inventory, clearing it when the inventory is empty, and resets the
    /// UI on both success and error.
    /// </summary>
    public void ResetUi()
    {
        StoreManager.Instance.RequestEquipmentTypeSummary(ticketEquipmentType, (summary) =>
        {
            if (summary.PlayerInventory != null && summary.PlayerInventory.Count > 0)
            {
                ticket = summary.PlayerInventory[0];
                SpinAmount = ticket.RemainingUses;
            }
            else
            {
                ticket = null;
            }
            ui.ResetState();
        },
        (error) =>
        {
            ui.ResetState();
            Debug.LogError(error);
        });


    }

    /// <summary>
    /// Unsubscribes the purchase callback, unmutes purchase feedback and stops running actions such
    /// as the slide-in before the base teardown.
    /// </summary>
    protected override void OnDie()
    {
        StoreController.OnPurchaseFinishedCallback -= PurchaseCheck;
        GameController.Instance.CurrentScene.UnmuteFeedbackAfterPurchase();
        StopAllActions();

        base.OnDie();
    }
}
