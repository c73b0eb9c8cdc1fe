/*
 * Popup shown for a win in a room. It shows the room cover, the coins won and a localized prize
 * name. Init starts the cover download, wires the claim button to close, and fills the labels; the
 * download callback centres the cover inside its parent sprite. GetPrice works out the current
 * player's coins from the winners data.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using Bingo;

public class PopupBingoWinOtherRoom : Popup
{
    private GameObject coverImageHolder;

    /// <summary>
    /// Filled with the project's parent name and the room name.
    /// </summary>
    private const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";

    protected override void OnAwake()
    {
        base.OnAwake();
        GetChildButton("ButtonClose").OnTouched += (_) => Close();
    }

    void OnCoverImageDownloadCompleted(bool successful, GameObject image)
    {
        // Skips all work if the holder object is no longer valid when the download finishes.
        if (image.ValidGameObject())
        {
            if (successful)
            {
                float parentWidth = image.transform.parent.GetComponent<tk2dBaseSprite>().GetBounds().size.x;
                var remoteSprite = image.GetComponent<RemoteSprite>();
                var remoteTexture = remoteSprite.RemoteTexture;
                var remoteRenderer = remoteSprite.RemoteRenderer;

                float scaleX = remoteRenderer.transform.localScale.x;
                // Width is the texture's pixel width times the renderer's x scale, or 0 if the
                // texture is invalid. The x offset (parentWidth - width) / 2 centres it: a parent
                // of 400 and width of 300 give 50.
                float width = remoteTexture.IsValid() ? remoteTexture.Pointee.Data.width * scaleX : 0;

                remoteRenderer.transform.localPosition = new Vector2((parentWidth - width) / 2, 0);
            }
            else
            {
                Debug.LogWarning("Download error with " + name, image);
            }
        }
    }

    public void Init(BingoWinners winners, byte prizeType, string roomName, BingoGameClient.BingoGameMode roomType)
    {
        GetChildLabel("LabelCardPrice").gameObject.SetActive(false);

        coverImageHolder = GetChildGameObject("SpriteRoom");

        string url = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), roomName);
        coverImageHolder.GetComponent<RemoteSprite>().SetSprite(url, (success) => OnCoverImageDownloadCompleted(success, coverImageHolder));

        Button claimButton = GetChildButton("ButtonClaim");

        if (claimButton)
        {
            claimButton.OnTouched = (Button _) => Close();
        }

        if (winners != null)
        {
            GetChildLabel("LabelCoins").text = GetPrice(winners).ToStringLocale();
        }

        // A super bingo win sets its own text and returns before the prize switch.
        if (winners != null && winners.SuperBingoCoins > 0)
        {
            GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("BingoGameScene.SuperBingo");
            return;
        }

        // Tombola rooms shift prizeType by 3, so bingo prizes 0–2 map to cases 0–2 and tombola
        // prizes 0–5 map to cases 3–8; tombola prizeType 2 becomes case 5. Any other sum leaves
        // LabelInfo unchanged.
        switch (prizeType + (roomType == BingoGameClient.BingoGameMode.TOMBOLA ? 3 : 0))
        {
            case 0:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Line");
                break;
            case 1:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.TwoLines");
                break;
            case 2:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Bingo");
                break;
            case 3:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Duplo");
                break;
            case 4:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Terna");
                break;
            case 5:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Cuarta");
                break;
            case 6:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Quinta");
                break;
            case 7:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Tombola");
                break;
            case 8:
                GetChildLabel("LabelInfo").text = Locales.GetInstance().Get("PopupBingoGameEnd.Tombolino");
                // Only case 8 swaps the coin label for the card price label that Init hid at the
                // start.
                GetChildLabel("LabelCoins").gameObject.SetActive(false);
                GetChildLabel("LabelCardPrice").gameObject.SetActive(true);
                break;
        }
        
    }

    /// <summary>
    /// Finds the current player's index in IdWinners and returns that player's card count times
    /// CoinsPerCard: 3 cards at 50 give 150. Returns 0 if the player is absent or NumCardsWinners
    /// has no entry at that index. winners must not be null.
    /// </summary>
    public long GetPrice(BingoWinners winners)
    {
        for (int i = 0; i < winners.IdWinners.Length; i++)
        {
            long playerId = winners.IdWinners[i];

            // This player is the winner
            if (playerId == gameClient.Player.UserVariables.TalsavikId)
            {
                if (winners.NumCardsWinners.Length > i)
                {
                    return (int)winners.NumCardsWinners[i] * winners.CoinsPerCard;
                }

                break;
            }
        }

        return 0;
    }

    void OnCompleted(bool successful, GameObject image)
    {
        if (successful)
        {
            Debug.Log("Image download success!");
            coverImageHolder.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Download error with " + name, image);
        }
    }
}
