using UnityEngine;
using TaldaRio;

/// <summary>
/// Popup para beneficios de VIP al comprar.
/// </summary>
public class PopupBingoBuyVIP : Popup
{
    /// <summary>
    /// Cliente de bingo.
    /// </summary>
    private BingoGameClient bingoGameClient;

    /// <summary>
    /// Custom awake.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        bingoGameClient = gameClient as BingoGameClient;
        // The close handler is assigned rather than added, so it replaces any handler already on
        // the button.
        Button button = GetChildButton("ButtonClose");
        if (button)
        {
            button.OnTouched = delegate (Button _)
            {
                Close();
            };
        }
    }
    /// <summary>
    /// Init de datos
    /// </summary>
    /// <param name="credits">Cantidad de créditos</param>
    /// <param name="coins">Cantidad de monedas</param>
    /// <param name="itemId">Item Id de consumible con el que beneficiarse.</param>
    /// <param name="minLevel">Nivel mínimo para poder comprar.</param>
    public void Init(int credits, int coins, int itemId, int minLevel)
	{
		UserVariables info = bingoGameClient.Player.UserVariables;
		GetChildLabel("LabelCredits").text = credits.ToString();
		GetChildLabel("LabelCoins").text = coins.ToString();
		Button ButtonBuyCredits = GetChildButton("ButtonBuyCredits");
		Button ButtonBuyCoins = GetChildButton("ButtonBuyCoins");
		tk2dTextMesh LabelMinLevel = GetChildLabel("LabelMinLevel");
		// Below the minimum level, both buy buttons are hidden and the level label stays visible.
		// Otherwise the label is hidden and the buttons are wired.
		if (info.Level < minLevel)
		{
			ButtonBuyCoins.gameObject.SetActive(false);
			ButtonBuyCredits.gameObject.SetActive(false);
		}
        else
        {
            LabelMinLevel.gameObject.SetActive(false);
            ButtonBuyCredits.OnTouched = delegate (Button _)
            {
                // The second argument picks the currency: 1 for the credits button and 0 for the
                // coins button.
                bingoGameClient.RequestStoreBuy(itemId, 1);
                Close();
            };
            ButtonBuyCoins.OnTouched = delegate (Button _)
            {
                bingoGameClient.RequestStoreBuy(itemId, 0);
                Close();
            };
        }
    }
}
