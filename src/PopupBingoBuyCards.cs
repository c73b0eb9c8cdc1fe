using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Sfs2X.Core;
using Bingo;

/// <summary>
/// Popup desde el que se puede realizar directamente una compra de cartones en una sala. Incluye una pantalla preview de la sala.
/// </summary>
public class PopupBingoBuyCards : Popup
{
    /// <summary>
    /// Temporizador popup 
    /// </summary>
    public TimerWidget Timer;
    /// <summary>
    /// Botón para cerrar el popup
    /// </summary>
    public Button CloseButton;
    /// <summary>
    /// Botón para unirse a la sala
    /// </summary>
    public Button JoinRoomButton;
    /// <summary>
    /// Botón de comprar un cartón
    /// </summary>
    public Button BuyOneCardButton;
    /// <summary>
    /// Botón de comprar hasta completar máximo de cartones.
    /// </summary>
    public Button BuyMaxCardsButton;
    /// <summary>
    /// Label indicando que se comprará un cartón habilitado
    /// </summary>
    public tk2dTextMesh LabelBuyOneCardEnabled;
    /// <summary>
    /// Label con precio total de cartón 
    /// </summary>
    public tk2dTextMesh LabelBuyOneCardPriceEnabled;
    /// <summary>
    /// Label que indica que no se comprará ningún cartón deshabilitado
    /// </summary>
    public tk2dTextMesh LabelBuyOneCardDisabled;
    /// <summary>
    /// Label con precio total de 0 cartones.
    /// </summary>
    public tk2dTextMesh LabelBuyOneCardPriceDisabled;
    /// <summary>
    /// Label habilitado indicando que se promede a completar un máximo de cartones.
    /// </summary>
    public tk2dTextMesh LabelBuyMaxCardsEnabled;
    /// <summary>
    /// Label con precio habilitado de máximo de cartones.
    /// </summary>
    public tk2dTextMesh LabelBuyMaxCardsPriceEnabled;
    /// <summary>
    /// Label deshabilitado con precio 0 de máximo de cartones.
    /// </summary>
    public tk2dTextMesh LabelBuyMaxCardsDisabled;

    /// <summary>
    /// Label deshabilitado de máximos de cartones.
    /// </summary>
    public tk2dTextMesh LabelBuyMaxCardsPriceDisabled;
    /// <summary>
    /// Layer habilitada de comprar un cartón.
    /// </summary>
    public GameObject EnabledLayerOneCard;
    /// <summary>
    /// Layer habilitada de comprar máximos
    /// </summary>
    public GameObject EnabledLayerMaxCards;
    /// <summary>
    /// Layer deshabilitada de comprar un cartón
    /// </summary>
    public GameObject DisabledLayerOneCard;
    /// <summary>
    /// Layer deshabilitada de comprar máximos cartones
    /// </summary>
    public GameObject DisabledLayerMaxCards;
    /// <summary>
    /// Layer de descuento de máximo de cartones
    /// </summary>
    public GameObject DiscountLayer;
    /// <summary>
    /// Label con cartones comprados en la sala
    /// </summary>
    public tk2dTextMesh LabelBoughtCards;
    /// <summary>
    /// Label de porcentaje de descuento
    /// </summary>
    public tk2dTextMesh LabelPercentageDiscount;
    /// <summary>
    /// Imagen con enlace remoto del preview de la sala
    /// </summary>
    public RemoteSprite CoverImageHolder;
    /// <summary>
    /// Banda que indica que se está jugando en la sala.
    /// </summary>
    public GameObject PlayingBand;
    /// <summary>
    /// Enlace remoto preview del cover.
    /// {0}: ParentName
    /// {1}: RoomName
    /// </summary>
    private const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";
    /// <summary>
    /// Cliente del juego
    /// </summary>
    private BingoGameClient client;
    /// <summary>
    /// Sala en la que se comprarán cartones.
    /// </summary>
    private BingoRoom room;
    /// <summary>
    /// RoomCover preview de la sala.
    /// </summary>
    private RoomCoverWidget roomCover;
    /// <summary>
    /// Esperando a entrar en la sala
    /// </summary>
    private bool waitingForRoomJoin;
    /// <summary>
    /// Cartones comprados.
    /// </summary>
    private int cacheCardsBought;
    /// <summary>
    /// Máximo de cartones por comprar.
    /// </summary>
    private int maxCardsToBuy;
    /// <summary>
    /// Precio del máximo de cartones.
    /// </summary>
    private int maxCardsPrice;
    /// <summary>
    /// Registro de comandos de servidor.
    /// </summary>
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        // Both the join error and the generic error clear the waiting flag so the join button
        // works again.
        SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnAbortJoin);
        SubscribeToServerEvent("error", OnAbortJoin);

        SubscribeToServerExtension("room.list", OnReceivedRoomList);
        SubscribeToServerExtension("room.buyCards", OnBuyCards);
    }

    /// <summary>
    /// Actualizamos con la información de la sala que estamos consultando porque es el resultado del servidor de la consulta específica
    /// de esta sala. Actualizamos timer y carttones comprados.
    /// </summary>
    /// <param name="obj">SFSObject recibido por el servidor</param>
    private void OnReceivedRoomList(ISFSObject obj)
    {
        ISFSArray rooms = obj.GetArray("rooms", null);
        if (rooms != null)
        {
            var result = SFSObjectWrapper<BingoRoom>.CreateFromArray(rooms);
            for (int i = 0; i < result.Count; i++)
            {
                // The list can hold many rooms, and only the entry whose RoomName matches replaces
                // the cached room. Other entries are ignored.
                if (result[i].RoomName.Equals(room.RoomName))
                {
                    // The room is replaced before UpdateButtons, which reads max cards, price and
                    // discount from it.
                    room = result[i];
                    UpdateTimer(result[i]);
                    UpdateInfo(result[i]);
                    UpdateButtons(result[i].BoughtCards);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Custom awake
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        client = gameClient as BingoGameClient;
    }
    /// <summary>
    /// Inicialización del popup de compra de cartones.
    /// </summary>
    /// <param name="_room">Sala en la que comprar cartones.</param>
    /// <param name="_roomCover">Cover preview de la sala.</param>
    public void Init(BingoRoom _room, RoomCoverWidget _roomCover)
    {
        // Cierre de pantalla
        CloseButton.OnTouched += delegate (Button b)
        {
            Close();
        };
        // Inicialización de room info
        room = _room;
        roomCover = _roomCover;
        DownloadCover(room);
        UpdateTimer(room);
        UpdateInfo(room);

        // De inicio la actualización de botones se realiza con la información recibida en el juego sobre la sala. 
        // Máximo puede que no esté actualizada, pero si ha comprado antes y entra aquí no se le ofrece que compre más, 
        // en caso contrario de soltar ofrecería más hasta golpear contra el límite
        UpdateButtons(room.BoughtCards);

        // Si en las pantallas secundarias se está a la espera de que el timer acabe, al acabar el contador volvemos a 
        // aplicar el botón fake para que tenga el mismo comportamiento que en la lobby si se hubiese saltado aquí (que no puede)
        Timer.OnUpdateSec += delegate (long secs)
        {
            // This fires only once the countdown reaches zero after at least one card is bought.
            // It forces the playing state because this screen gets no round-start event.
            if (secs <= 0 && cacheCardsBought != 0)
            {
                // Actualizar a false porque es falso (estamos en una pantalla secundaria)
                // El estado anterior puede ser que se haya quedado congelado por no estar en la lobby y no haber enterado que el "juego".
                // acabó. Con esto forzamos a la vista (recordar que estamos en una pantalla secundaria) a mostrar el timer.
                UpdateButtons(cacheCardsBought, true);
            }
        };
    }

    private void UpdateInfo(BingoRoom _room)
    {
        LabelBoughtCards.text = _room.BoughtCards.ToString();
        cacheCardsBought = _room.BoughtCards;
    }

    /// <summary>
    /// Descarga de cover preview de la sala con url remota
    /// </summary>
    /// <param name="_room">Sala en la que comprar cartones.</param>
    private void DownloadCover(BingoRoom _room)
    {
        string coverReplaceUrl = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), _room.RoomName);
        CoverImageHolder.SetSprite(coverReplaceUrl, delegate (bool success)
        {
            OnCoverImageDownloadCompleted(success);
        });
    }

    /// <summary>
    /// Actualización del timer de cuenta
    /// </summary>
    /// <param name="_room">Sala en la que comprar cartones.</param>
    private void UpdateTimer(BingoRoom _room)
    {
        // The countdown starts from the current time, so every call restarts it with the room's
        // remaining time.
        Timer.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), _room.GetRoomTimeLeftToStart(), TimerWidget.ProgressDirection.Right);
    }

    /// <summary>
    /// Cuando se descarga la imagen del cover preview.
    /// </summary>
    /// <param name="successful">Si resultó en éxito la descarga de la imagen.</param>
    private void OnCoverImageDownloadCompleted(bool successful)
    {
    }
    /// <summary>
    /// Recepción de carga al haber comprado cartón.
    /// </summary>
    /// <param name="obj">Respuesta de servidor del cartón</param>
    private void OnBuyCards(ISFSObject obj)
    {
        int boughtCards = obj.GetInt("boughtCards", 0);
        UpdateButtons(boughtCards);
        LabelBoughtCards.text = boughtCards.ToString();
        cacheCardsBought = boughtCards;
        // This assumes the room cover has a child named LabelPlaying.
        roomCover.GetChildGameObject("LabelPlaying").SetActive(true);
        // Cuando se compra añadimos al player a la sala, si ya estaba actualiza al estado y si no la añade. Actualizar.
        client.RequestRoomList();
    }

    /// <summary>
    /// Actualizar los botones de comprar cartón y máximo de cartones
    /// </summary>
    /// <param name="cardsBought">Cartones comprados.</param>
    /// <param name="forceFakePlaying">Si en caso de que no se esté jugando sobre la sala en este momento forzamos el estado falso para poder navegar con el popup en la sala de pantallas secundarias.</param>
    public void UpdateButtons(int cardsBought, bool forceFakePlaying = false)
    {
        // Cuando superó el máximo de cartones o jugando desactivar botones.
        if (cardsBought >= room.GetMaxCards() || room.PlayingOnActiveRound || forceFakePlaying)
        {
            BuyOneCardButton.Disable();
            BuyMaxCardsButton.Disable();
            EnabledLayerOneCard.SetActive(false);
            EnabledLayerMaxCards.SetActive(false);
            DisabledLayerOneCard.SetActive(true);
            DisabledLayerMaxCards.SetActive(true);
            DiscountLayer.SetActive(false);
            // When forced, the band is always shown and the timer always hidden. Otherwise both
            // follow PlayingOnActiveRound.
            PlayingBand.SetActive(!forceFakePlaying ? room.PlayingOnActiveRound : true);
            Timer.SetActive(!forceFakePlaying ? !room.PlayingOnActiveRound : false);
            LabelBuyMaxCardsDisabled.Map((l) => l.text = "+0");
            LabelBuyMaxCardsPriceDisabled.Map((l) => l.text = "0");
            LabelBuyOneCardDisabled.Map((l) => l.text = "+0");
            LabelBuyOneCardPriceDisabled.text = "0";
        }
        else
        {
            // Se puede seguir comprando actualizando los contadores de cuánto queda por comprar.
            BuyOneCardButton.Enable();
            BuyMaxCardsButton.Enable();
            EnabledLayerOneCard.SetActive(true);
            EnabledLayerMaxCards.SetActive(true);
            DisabledLayerOneCard.SetActive(false);
            DisabledLayerMaxCards.SetActive(false);
            Timer.SetActive(true);
            PlayingBand.SetActive(false);
            LabelBuyOneCardEnabled.Map((l) => l.text = "+1"); // siempre se compran 1 a 1
            LabelBuyOneCardPriceEnabled.Map((l) => l.text = room.GetPriceCards().ToStringLocale());
            // Preparar variables de máximo de cartones siempre que se llegue aquí, puede que el botón no se pinche pero si la compra falla
            // al realizar la compra se llamará a refrescar los datos de la ronda y se actualizarán estos datoss de nuevo.
            maxCardsToBuy = room.GetMaxCards() - cardsBought;
            maxCardsPrice = room.GetPriceCards() * maxCardsToBuy;
            // Listeners qué comprar actualizados
            BuyOneCardButton.OnTouched -= BuyOneCard;
            BuyOneCardButton.OnTouched += BuyOneCard;
            LabelBuyMaxCardsEnabled.text = string.Format("+{0}", maxCardsToBuy);
            LabelBuyMaxCardsPriceEnabled.text = maxCardsPrice.ToStringLocale();
            BuyMaxCardsButton.OnTouched -= BuyMaxCards;
            BuyMaxCardsButton.OnTouched += BuyMaxCards;
            if (room.MaxCardsDiscount > 0)
            {
                DiscountLayer.SetActive(true);
                LabelPercentageDiscount.text = string.Format("{0}%", room.MaxCardsDiscount);
                // The discount uses integer division, which rounds it down. Example: 15% of 200 is
                // 30, for a final price of 170; 15% of 70 gives 10, not 10.5.
                var discount = room.MaxCardsDiscount * maxCardsPrice / 100;
                var finalPrice = maxCardsPrice - discount;
                // The displayed price includes the discount, and BuyMaxCards checks coins against
                // the same discounted maxCardsPrice.
                maxCardsPrice = Mathf.CeilToInt(finalPrice);
                LabelBuyMaxCardsPriceEnabled.text = finalPrice.ToStringLocale();
            }
            else
            {
                DiscountLayer.SetActive(false);
            }
        }
        // Botón de join.
        JoinRoomButton.OnTouched += delegate (Button b)
        {
            RoomJoinLogic();
        };
    }
    /// <summary>
    /// Comprar máximo de cartones.
    /// </summary>
    /// <param name="b">Botón al compra cartones máximos</param>
    private void BuyMaxCards(Button b)
    {
        // This uses maxCardsPrice from the last UpdateButtons call, so it needs at least one
        // refresh in the enabled branch.
        if (client.Player.UserVariables.Coins >= maxCardsPrice)
        {
            client.BuyCardsOtherRoom(room.RoomName, room.NameDynRoom, maxCardsToBuy);
            // No cerramos popup para no desestabilizar la validación del update buttons que nos manda el server al comprar.
        }
        else
        {
            // Not having enough coins sends the player to the campaign decision point instead of
            // the server.
            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS);
        }
    }
    /// <summary>
    /// Comprar un cartón
    /// </summary>
    /// <param name="b">Botón al compra un cartón</param>
    private void BuyOneCard(Button b)
    {
        if (gameClient.Player.UserVariables.Coins >= room.GetPriceCards())
        {
            client.BuyCardsOtherRoom(room.RoomName, room.NameDynRoom, 1);
        }
        else
        {
            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS);
        }
    }
    /// <summary>
    /// Entrar a la sala de bingo y que comiencen las compras de cartones.
    /// </summary>
    private void RoomJoinLogic()
    {
        // This blocks repeated join requests until OnAbortJoin clears the flag.
        if (waitingForRoomJoin)
        {
            return;
        }
        waitingForRoomJoin = true;
        client.RoomNameToJoin = room.RoomName;
        client.SetBingoMode(room.GetRoomType());
        Traveler.TravelStyle travelStyle = new Traveler.TravelStyle(1, Color.black, true);
        // The join request is sent only after the transition intro finishes covering the screen.
        Traveler.Instance.PerformIntro(travelStyle, delegate
        {
            client.RequestRoomJoin(room);
        });
    }
    /// <summary>
    /// Cuando recibimos evento de que no vamos a poder acceder a la sala.
    /// </summary>
    /// <param name="command">Comando entrar sala error.</param>
    protected void OnAbortJoin(ServerCommand command)
    {
        if (waitingForRoomJoin)
        {
            waitingForRoomJoin = false;
        }
    }
}
