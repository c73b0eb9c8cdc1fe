/*
 * Runs the extra-ball offer after a bingo game. Init moves the card board into the popup, shows
 * the coins and the price, and schedules an automatic close after 15 seconds unless Play is
 * pressed. Each Play press asks the server for an extra ball and disables the button. The
 * "utils.playExtraBall" reply stores the result and starts a coroutine that spins random numbers
 * on the current ball slot for about two seconds, then shows the real ball. After a win it opens
 * the win popup, and after a third losing attempt it opens the losing popup; either way this popup
 * then closes.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupBingoExtraBall : Popup
{
    private BingoGameClient bingoGameClient;

    /// <summary>
    /// Number of balls revealed so far; it is also the index of the next slot in balls, from 0 to
    /// 2.
    /// </summary>
    private int localAttempts;
    private List<BingoBallWidget> balls;

    private Button buttonPlay;

    private bool isWinner;

    /// <summary>
    /// Attempt count reported by the server, used to decide when the player has run out.
    /// </summary>
    private int attempt;

    private int thrownBall = -1;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("utils.playExtraBall", OnUtilsPlayExtraBall);
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        bingoGameClient = gameClient as BingoGameClient;
        balls = new List<BingoBallWidget>();
        // Looks up the three slot widgets named Ball0, Ball1 and Ball2.
        for (int i = 0; i < 3; i++)
        {
            balls.Add(this.GetChildWidget<BingoBallWidget>("Ball" + i));
        }
    }

    public void Init(BingoGameScene.ExtraBall extraBall, GameObject cardBoard)
    {
        // Auto-close timer; the first Play press cancels it.
        Invoke("CloseExtraBall", 15f);
        Button buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched = delegate
        {
            Close();
        };

        buttonPlay = GetChildButton("ButtonPlay");
        buttonPlay.OnTouched = delegate
        {
            CancelInvoke("CloseExtraBall");
            bingoGameClient.RequestPlayExtraBall(true);
            buttonPlay.Disable();
        };

        GetChildLabel("CoinsLabel").text = extraBall.CoinsWon.ToString();
        GetChildLabel("LabelPrice").text = bingoGameClient.GetRoomCardPrize().ToString();

        GameObject extraPosition = GetChildGameObject("CardBoardVP");
        cardBoard.transform.rotation = extraPosition.transform.rotation;
        // The card board is reparented to the popup and aligned with the CardBoardVP marker, so it
        // moves and is destroyed with the popup from then on.
        cardBoard.transform.parent = transform;
        cardBoard.transform.position = extraPosition.transform.position;
        cardBoard.transform.localScale = Vector3.one;
        cardBoard.SetActive(true);
        cardBoard.SetSortingLayerRecursively("Game popups");
        // The board's sorting orders are offset by the popup's order, so it draws at popup depth
        // on the "Game popups" layer.
        cardBoard.IncSortingOrderRecursively(this.GetSortingOrder());
    }

    private void CloseExtraBall()
    {
        Close();
    }

    public void SetBall(int ballNumber)
    {
        // Fills the slot at localAttempts, so it expects localAttempts to be below 3.
        BingoBallWidget ball = balls[localAttempts];
        ball.Init(null, ballNumber, 0f, localAttempts);

        // Pop effect: the ball scales up to 1.25 over 0.25 seconds, then springs back to 1 over
        // 0.4 seconds with an elastic ease.
        NodeActionScaleTo scaleIn = NodeActionScaleTo.Create(0.25f, 1.25f, false);
        NodeActionScaleTo scaleOut = NodeActionScaleTo.Create(0.4f, 1f, false);

        scaleOut.Interpolator = Interpolator.Elastic08OutInst;

        NodeActionSequence sequenceAction =
            NodeActionSequence.Create(new NodeAction[2]
            {
                scaleIn,
                scaleOut
            });

        ball.RunAction(sequenceAction);

        localAttempts++;
        // Play is enabled again only while slots remain and the player has not won; after the
        // third ball, localAttempts is 3 and Play stays disabled.
        if (localAttempts < 3 && !isWinner)
        {
            buttonPlay.Enable();
        }
    }

    private void OnUtilsPlayExtraBall(ISFSObject obj)
    {
        // Values used when a key is missing: false, 1 and 1.
        isWinner = obj.GetBool("isWinner", false);
        thrownBall = obj.GetInt("thrownBall", 1);
        attempt = obj.GetInt("attempts", 1);
        StopCoroutine("PlayExtraBall");
        StartCoroutine(PlayExtraBall());
    }

    private IEnumerator PlayExtraBall()
    {
        float minToWait = 2f;
        float timer = 0f;
        // The slot is captured at the start, so the spin animates the same slot that SetBall fills
        // afterwards.
        int tempAttempt = localAttempts;
        // The timer advances 0.2 seconds per step from 0 while it is at most 2, which gives about
        // ten random numbers before the real ball appears.
        while (timer <= minToWait)
        {
            // The integer upper bound is exclusive, so the shown numbers run from 1 to 90.
            int ballNumber = UnityEngine.Random.Range(1, 91);
            balls[tempAttempt].Init(null, ballNumber, 0f, tempAttempt);
            timer += 0.2f;
            yield return new WaitForSeconds(0.2f);
        }
        SetBall(thrownBall);

        // A win is checked before the attempt count, so a win on the third ball opens the win
        // popup.
        if (isWinner)
        {
            BingoGameScene gameScene = GameController.GetCurrentScene() as BingoGameScene;
            OpenPopup<PopupBingoExtraBallWin>("Bingo/Prefabs/Popups",
                delegate (PopupBingoExtraBallWin p)
                {
                    // The reward shown comes from the scene's ExtraBallInfo, not from the server
                    // reply.
                    p.Init(gameScene.ExtraBallInfo.CoinsWon);
                });
            Close();
        }
        else if (attempt >= 3)
        {
            OpenPopup<PopupBingoExtraBallLoose>("Bingo/Prefabs/Popups");
            Close();
        }
    }

    protected override void OnDie()
    {
        base.OnDie();
        // Stops a running spin so it does not touch the destroyed ball widgets.
        StopAllCoroutines();
    }
}
