/*
 * Warning popup that offers to buy one card through the given BingoBuyWidget. Any "store.buy"
 * reply closes it, and a successful purchase first requests fresh lucky ball info.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using Bingo;

public class PopupBingoWarningLuckyBall : Popup
{
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("store.buy", OnStoreBuy);
    }

    public void Init(BingoBuyWidget buyWidget)
    {
        Button buyButton = GetChildButton("ButtonBuy");
        if (buyButton)
        {
            buyButton.OnTouched = (_) => {
                // Asks the widget for one card, passing false as the second argument.
                buyWidget.BuyCards(1, false);
            };
        }

        Button closeButton = GetChildButton("ButtonClose");
        if (closeButton)
        {
            closeButton.OnTouched = (_) => {
                Close();
            };
        }
    }

    void OnStoreBuy(ISFSObject obj)
    {
        // A reply without "purchased" counts as not purchased; the popup closes either way.
        bool purchased = obj.GetBool("purchased", false);
        if (purchased)
        {
            BingoGameClient btClient = gameClient as BingoGameClient;
            btClient.RequestLuckyBallInfo();
        }
        Close();
    }
}
