/*
 * Shows the end-of-tournament result for one bingo tournament player and picks one of three
 * layouts from win status and position. For winners it fetches the player's gifts from the server
 * and builds one widget for each tournament-winner gift into a queue. It then hooks ShowGift to
 * OnBenefitCollected, so each invocation reveals the next gift and the popup closes once the queue
 * is empty. A winner's first touch fires the "Start" animation and, 0.7 seconds later, "Open".
 * Non-winners, and winners whose gift request fails, get an accept button that closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

public class PopupBingoEndTournament : Popup
{
    /// <summary>
    /// Signature of the OnBenefitCollected callback; ShowGift matches it and is the handler
    /// subscribed here.
    /// </summary>
    public delegate void OnBenefitCollectedDelegate();

    [SerializeField] private Button acceptButton;
    [SerializeField] private BingoTournamentEndWidget winTopLayout;
    [SerializeField] private BingoTournamentEndWidget winLayout;
    [SerializeField] private BingoTournamentEndWidget endLayout;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject giftBox;

    /// <summary>
    /// Gift widgets waiting to be revealed, in the order the server returned them; the queue is
    /// created only in the winner branch of Init.
    /// </summary>
    private Queue<WidgetBingoEndTournament> giftsToShow;

    /// <summary>
    /// Set on the first qualifying touch, so the box-opening animation runs only once per popup.
    /// </summary>
    private bool collect;

    private bool isWinner;
    public PopupBingoEndTournament.OnBenefitCollectedDelegate OnBenefitCollected;

    public GameObject WidgetBingoEndTournamentPrefab;

    public void Init(BingoTournamentPlayer player, bool _isWinner)
    {
        isWinner = _isWinner;

        if (isWinner) {
            // Positions up to 3 use the top layout; for example, position 4 gets winLayout
            // instead.
            if (player.Position <= 3) {
                winTopLayout.gameObject.SetActive(true);
                winLayout.gameObject.SetActive(false);
                winTopLayout.Init(player);
            } else {
                winTopLayout.gameObject.SetActive(false);
                winLayout.gameObject.SetActive(true);
                winLayout.Init(player);
            }

            endLayout.gameObject.SetActive(false);
            // Winners get no button here; they leave through ShowGift once the gift queue is
            // empty, or through the button that the error callback shows again.
            acceptButton.gameObject.SetActive(false);

            giftsToShow = new Queue<WidgetBingoEndTournament>();
            GiftApiRequests.GetGifts(delegate (List<GiftModel> gifts) {
                for (int i = 0; i < gifts.Count; i++) {
                    GiftModel gift = gifts[i];
                    // Only gifts granted for winning a bingo tournament get a widget; any other
                    // gift in the list is skipped.
                    if (GiftModel.ReasonEnum.GIVE_BINGOTOURNAMENT_WINNER == gift.Reason) {
                        GameObject widgetGift = InstantiateObject(WidgetBingoEndTournamentPrefab, transform, Vector3.zero);
                        WidgetBingoEndTournament endTournamentUI = widgetGift.GetComponent<WidgetBingoEndTournament>();
                        endTournamentUI.Init(gift, this);
                        // Scale is forced to 1 after the widget is parented under the popup, so it
                        // appears at its prefab size.
                        endTournamentUI.transform.localScale = Vector3.one;
                        giftsToShow.Enqueue(endTournamentUI);
                    }
                }
                // Removing the handler before adding it keeps ShowGift subscribed exactly once if
                // this callback runs more than once, so one invocation never dequeues two gifts.
                OnBenefitCollected -= ShowGift;
                OnBenefitCollected += ShowGift;
            }, delegate (string error) {
                // No gifts were queued on failure, so the accept button is the only way out.
                acceptButton.gameObject.SetActive(true);
                acceptButton.OnTouched += delegate (Button _) {
                    Close();
                };
                PSLog.E(CommonLogCategories.HTTP, true)(PSLog.Format("Error receiving gifts: {0}", error));
            });
        } else {
            winTopLayout.gameObject.SetActive(false);
            winLayout.gameObject.SetActive(false);
            endLayout.gameObject.SetActive(true);
            giftBox.SetActive(false);
            endLayout.Init(player);
            acceptButton.gameObject.SetActive(true);
            acceptButton.OnTouched += delegate (Button _) {
                Close();
            };
        }

        // The opening sound is registered for winners and losers alike.
        OnOpen += delegate {
            TaldaRio.PersistentSingleton<GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_010);
        };
        // Animator parameter that selects the winner or loser animation path.
        animator.SetBool("IsWinner", isWinner);
    }

    public void PlayPositionSound()
    {
        TaldaRio.PersistentSingleton<GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_009);
    }

    /// <summary>
    /// Each call reveals one gift, and a call made after the last gift closes the popup. For
    /// example, with two gifts, calls 1 and 2 show them and call 3 closes.
    /// </summary>
    public void ShowGift()
    {
        if (giftsToShow.Count > 0)
        {
            WidgetBingoEndTournament giftToShow = giftsToShow.Dequeue();
            giftToShow.ShowItem();
        }
        else
        {
            Close();
        }
    }

    protected override void OnTouchEnded(TaldaRio.UI.UITypes.InputData input)
    {
        base.OnTouchEnded(input);
        // Losers ignore touches here, and winners react only to the first one.
        if (!collect && isWinner)
        {
            animator.SetTrigger("Start");
            StartCoroutine(OpenBox());
            collect = true;
        }
    }

    private IEnumerator OpenBox()
    {
        // Delay between the "Start" and "Open" triggers, so "Open" fires 0.7 seconds after the
        // touch.
        yield return new WaitForSeconds(0.7f);
        animator.SetTrigger("Open");
    }
}
