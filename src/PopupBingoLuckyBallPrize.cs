/*
 * Lucky ball prize popup. Init asks the server for store gifts and shows the benefit and ball
 * number. OnReceivedGifts handles the store.gifts reply and keeps the gifts given for the lucky
 * ball in giftsToBeClaimed. The collect button accepts those gifts and closes.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections.Generic;
using Bingo;

public class PopupBingoLuckyBallPrize : Popup {
    private UnityEngine.GameObject itemPlaceHolder;
    private tk2dSprite spriteItem;
    private tk2dTextMesh labelCurrency;

    ISFSObject obj;

    /// <summary>
    /// Null until the first store.gifts reply; each reply replaces it.
    /// </summary>
    Gift[] giftsToBeClaimed;

    protected override void RegisterServerCommands() {
        base.RegisterServerCommands();
        this.SubscribeToServerExtension("store.gifts", this.OnReceivedGifts);
    }

    protected override void OnAwake() {
        base.OnAwake();
        this.spriteItem = this.GetChildSprite("SpriteItem");
        this.labelCurrency = this.GetChildLabel("LabelCurrency");
        this.itemPlaceHolder = this.GetChildGameObject("ItemPlaceHolder");
    }

    public void Init(ISFSObject _benefit, int ballNumber) {
        // Only the request is sent here. The gifts arrive later through OnReceivedGifts, so a
        // collect touch before the reply accepts nothing.
        this.gameClient.RequestStoreGifts();

        this.obj = _benefit;

        Benefit benefit = new Benefit(this.obj);

        if (benefit.IsCoins() || benefit.IsCredits()) {

            var amountWon = benefit.IntValue;

            this.spriteItem.gameObject.SetActive(true);

            // Coins show doubleCoin and credits show iconCredits, with the integer amount in the
            // label.
            this.spriteItem.SetSprite(benefit.IsCoins() ? "doubleCoin" : "iconCredits");
            this.itemPlaceHolder.SetActive(false);

            this.labelCurrency.text = amountWon.ToString();
        } else if (benefit.IsItem()) {
            this.labelCurrency.text = benefit.ItemValue.Title;

            // Items keep spriteItem but load the store graphic remotely with the original sprite
            // hidden. Benefits of none of these types leave the sprite and label untouched.
            RemoteSprite remoteSprite = this.spriteItem.GetOrAddComponent<RemoteSprite>();
            remoteSprite.HideOriginalSprite = true;
            remoteSprite.SetSprite(benefit.ItemValue.StoreGraphic);
        }

        var ballChildObj = GetChildTransform("BingoBallWidget");
        // The ball widget is optional in the prefab.
        if (ballChildObj != null) {
            var ball = ballChildObj.GetComponent<BingoBallWidget>();
            ball.SetBallNumber(ballNumber);
        }

        this.GetChildButton("ButtonCollectBallPrize").OnTouched = (_) => {
            GetComponent<UnityEngine.Animation>().Stop();
            if (this.giftsToBeClaimed != null && this.giftsToBeClaimed.Length > 0) {
                for (int i = 0; i < this.giftsToBeClaimed.Length; i++) {
                    this.giftsToBeClaimed[i].Accept();
                }
            }

            this.Close();
        };

        var luckyBallCheck = GetSprite("LuckyBallCheck");
        if ((bool)luckyBallCheck) {
            luckyBallCheck.SetVisible(true);
        }
    }

    void OnReceivedGifts(ISFSObject obj) {
        // A reply without gifts counts as empty, which yields an empty array rather than null.
        ISFSArray gifts = obj.GetArray("gifts", null) ?? new SFSArray();

        ISFSArray giftsArray = gifts;
        List<Gift> giftsObject = SFSObjectWrapper<Gift>.CreateFromArray(giftsArray);
        List<Gift> giftsBallsClaim = new List<Gift>();
        foreach (Gift gift in giftsObject) {

            string reason = gift.GetString("r", string.Empty);

            // Gifts without an r value default to empty and are skipped.
            if (reason.Equals("give.luckyBall")) {
                giftsBallsClaim.Add(gift);
            }
        }
        this.giftsToBeClaimed = giftsBallsClaim.ToArray();
    }
}
