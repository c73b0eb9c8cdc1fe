/*
 * Lucky ball picker. Init fills a grid with balls 1 to 90, and touching a ball copies it into the
 * selected-ball placeholder. The choose button plays the selected number or, for a paid play the
 * player can't afford, opens the credit packs, and closes either way.
 */
using Bingo;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupBingoLuckyBall : Popup {
    public UnityEngine.GameObject BingoBall;

    private const int BALLS_AMOUNT = 90;

    private BingoGameClient bingoGameClient;

    private BingoBallWidget selectedBall;
    private BingoBuyWidget buyWidget;

    protected override void OnAwake() {
        base.OnAwake();
        this.bingoGameClient = this.gameClient as BingoGameClient;
        this.buyWidget = this.GetWidget<BingoBuyWidget>("BuyWidget");
    }

    public void Init(int price, CurrencyType currency, bool isFree) {
        this.selectedBall = this.GetChildWidget<BingoBallWidget>("SelectedBallPlaceHolder/LuckyBallWidget");
        // The placeholder starts as ball 1, so choosing without touching any ball plays number 1.
        this.selectedBall.Init(null, 1, 0f, 1);

        var content = this.GetChildTransform("Content");

        for (int i = 1; i <= BALLS_AMOUNT; ++i) {
            BingoBallWidget ball = this.InstantiateObject(this.BingoBall, content).GetComponent<BingoBallWidget>();
            ball.transform.localScale = new UnityEngine.Vector3(0.3f, 0.3f, 0.3f);
            ball.Init(null, i, 0f, i);

            // The ball's own renderer and every child renderer go on the Game popups layer so the
            // whole ball draws with the popup.
            ball.GetComponent<UnityEngine.Renderer>().sortingLayerName = "Game popups";
            UnityEngine.Renderer[] childRenderers = ball.GetComponentsInChildren<UnityEngine.Renderer>();

            foreach (UnityEngine.Renderer child in childRenderers) {
                child.sortingLayerName = "Game popups";
            }

            // ball is declared inside the loop, so each handler captures its own ball.
            ball.GetOrAddComponent<Button>().OnTouched = (_) => { this.selectedBall.Init(null, ball.Number, 0f, ball.Index); };
        }
        content.GetComponent<GridLayout>().Map((grid) => { grid.Layout(); });

        this.buyWidget.SetLuckyBallInfo(price, currency);

        var buttonChoose = this.GetChildButton("ButtonChoose");
        // A null price is passed for a free play.
        buttonChoose.SetPrice(currency, isFree ? null : (int?)price);
        buttonChoose.OnTouched = (_) => {
            // Credits are compared to price only when the play is not free; short players get the credit
            // packs offer instead of a play request.
            if (!isFree && this.gameClient.Player.UserVariables.Credits < price) {
                this.gameClient.RequestCurrencyPacks(CurrencyType.Credits);
            } else {
                this.bingoGameClient.RequestPlayLuckyBall(this.selectedBall.Number);
            }

            Close();
        };
        this.GetChildButton("ButtonClose").OnTouched = (_) => { Close(); };
    }
}
