using TaldaRio;
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

/// <summary>
/// Popup en caso de que tengamos luckyball pendiente por recoger en bingo.
/// </summary>
public class PopupBingoClaimLuckyBall : Popup
{
    /// <summary>
    /// Registro de comandos de servidor.
    /// </summary>
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerExtension("store.gifts", OnReceivedGifts);
    }
    
    /// <summary>
    /// Inicialización del popup necesitando el regalo.
    /// </summary>
    public void Init(Gift gift)
    {
        // The gift argument is not used. The popup asks the server for the gift list and waits for
        // the reply.
        gameClient.RequestStoreGifts();
        // The popup is parked off screen until the image arrives and LateIntoTween brings it back
        // to the origin.
        transform.position = new Vector3(0, 3000);
    }

    /// <summary>
    /// Parsear resultados de regalo luckyBall e información del servidor.
    /// </summary>
    /// <param name="obj">Lista de gifts de servidor</param>
    private void OnReceivedGifts(ISFSObject obj)
    {
        // A missing array is treated as empty, so no gift matches and the popup stays off screen.
        ISFSArray source = obj.GetArray("gifts", null) ?? new SFSArray();
        var result = SFSObjectWrapper<Gift>.CreateFromArray(source);
        foreach (Gift Gift in result)
        {
            string rewarderKey = Gift.GetString("r", string.Empty);
            // Only the first gift with the lucky ball rewarder is shown, because of the break
            // below.
            if (rewarderKey.Equals("give.luckyBall"))
            {
                GameObject itemPlaceholderObject = GetChildGameObject("ItemPlaceHolder");
                Item item = Gift.GetBenefit().ItemValue;
                tk2dTextMesh nameLabel = GetChildLabel("ItemNameLabel");
                nameLabel.text = item.Title;
                DownloadImage(item.StoreGraphic, itemPlaceholderObject, DownloadController.CacheType.ExpireTime, null, default(Vector2), delegate (bool success, GameObject go)
                {
                    // Colocar la imagen sobre el popup y reproducir la animación de entrada
                    go.SetSortingLayer("Game popups");
                    // The image is placed one sorting order above the popup so it draws on top of
                    // the popup background.
                    go.SetSortingOrder(this.GetSortingOrder() + 1);
                    RunAction(LateIntoTween().OnFinish(delegate
                    {
                        IntroTweenFinished();
                    }));
                    Button button = GetChildButton("ButtonClaim");
                    button.OnTouched = delegate
                    {
                        // The gift is accepted only when the claim button is pressed. That button
                        // is wired only after the image download calls back.
                        Gift.Accept();
                        Close();
                    };
                });
                break;
            }
        }
    }
    /// <summary>
    /// La entrada se realiza al descargar la imagen del regalo.
    /// </summary>
    public override void IntroTween() { }

    /// <summary>
    /// Entrada del popup con escalado.
    /// </summary>
    /// <returns>Action para realizar en pop up.</returns>
    private NodeAction LateIntoTween()
    {
        transform.localScale = Vector3.zero;
        transform.position = Vector3.zero;
        NodeActionScaleTo action = NodeActionScaleTo.Create(.8f, 1f);
        action.Interpolator = Interpolator.Elastic06OutInst;
        return action;
    }
}
