/*
 * Shows a special offer sticker that stays scaled to zero until a currency pack has been fetched
 * with a price. Init stores the sticker config, colors the labels, places the widget over an
 * optional game object and waits for the store to be ready. SetButton then loads the button
 * graphic and requests the pack by UID only if that load succeeds. OnReceivedCurrencyPack builds
 * the purchasable product, fills the labels and scales the widget in. Showing the offer, pressing
 * it and completed purchases are reported to analytics.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Events;
using TaldaRio.Model.Store;
using UnityEngine;
using Button = TaldaRio.Button;

public class WidgetSpecialOffer : Widget
{
    #region Private properties
    
    // Graphic url para personalizar el botón dependiendo del juego.
    private string graphicResourceUrl;

    //Referencia al producto que creará para comprar
    private PlatformPayments.GenericProduct product;

    // Referencia al boton comprar.
    private Button buttonOffer;
    
    /// <summary>
    /// Becomes true when the store is ready, and SetButton is called at that same point.
    /// </summary>
    private bool isStoreInitialized;

    /// <summary>
    /// Placement and final scale of the sticker, built in Init and read when the pack arrives.
    /// </summary>
    private StickerConfig config;

    /// <summary>
    /// Pack UID that is requested after the button graphic loads.
    /// </summary>
    private string packToRequest;

    /// <summary>
    /// Scale is given as a percentage: 80 becomes 0.8, the size the widget grows to when shown.
    /// </summary>
    internal class StickerConfig
    {
        public StickerConfig(GameObject _objToOverlap, int offsetX, int offsetY, int _scale)
        {
            objToOverlap = _objToOverlap;
            offset = new Vector2(offsetX, offsetY);
            scale = _scale / 100f;
        }

        public GameObject objToOverlap { get; private set; }
        public Vector2 offset { get; private set; }
        public float scale { get; private set; }
    }
    
    public enum EventType
    {
        Show, Hide, Press, Buy
    }
    
    #endregion

    #region Private methods
    
    private void OnReceivedCurrencyPack(List<CurrencyPack> pack)
    {
        // Only the first pack is used. It must have a payment UID and at least one filtered
        // benefit; otherwise the widget stays at scale 0.
        if (pack == null || pack.Count < 1 || StringUtils.IsNotValid(pack[0].PaymentUID) || pack[0].FilterBenefits.Count < 1)
        {
            return;
        }

        product = new PlatformPayments.GenericProduct(pack[0].PaymentUID);

        var label = GetChildLabel("WidgetRewardLabel");
        // The first filtered benefit's int value is shown as the reward amount.
        var coinsReward = pack[0].FilterBenefits[0].Benefit.IntValue;
        label.text = coinsReward.ToString();

        GetChildLabel("WidgetCostLabel").text = pack[0].FormatPrice;

        // Mostramos la promocion con la animacion.
        var showIndicator = NodeActionScaleTo.Create(0.5f, config.scale)
                                             .SetInterpolator(Interpolator.BounceOutInst);

        // Without a formatted price, the product is still created but the sticker is not shown and
        // no Show event is sent.
        if (StringUtils.IsValid(pack[0].FormatPrice))
        {
            // Lo desactivamos del juego si existe.
            if(config.objToOverlap) config.objToOverlap.SetActive(false);
                
            RunAction(
                NodeActionSequence.Create(
                    showIndicator
                )
            );

            SendAnalyticsEvent(EventType.Show);
        }
    }
    
   
    protected override void OnStart()
    {
        base.OnStart();

        // Shrinks to scale 0 at start, so nothing is visible before a pack is received.
        var hideIndicator = NodeActionScaleTo.Create(0.2f, 0)
                                             .SetInterpolator(Interpolator.BounceInInst);
            
        RunAction(hideIndicator);
        
    }
    

    // Genera los eventos para el analytics
    void SendAnalyticsEvent(EventType eventType)
    {
        SpecialOfferEvent evt;

        switch (eventType)
        {
            case EventType.Buy:
                evt = new SpecialOfferEvent(SpecialOfferInteraction.BUY);
                break;
            case EventType.Hide:
                evt = new SpecialOfferEvent(SpecialOfferInteraction.HIDE);
                break;
            case EventType.Press:
                evt = new SpecialOfferEvent(SpecialOfferInteraction.PRESS);
                break;
            default:
                // Show is also used for any value not matched above.
                evt = new SpecialOfferEvent(SpecialOfferInteraction.SHOW);
                break;
        }

        TalsavikAnalytics.Instance.RegisterSpecialOfferEvent(evt);
    }

    private void SetButton()
    {
        // The graphic URL is a format string whose {0} is replaced by the game name. The pack is
        // requested only after the graphic loads successfully.
        buttonOffer.GetComponent<RemoteSprite>().SetSprite(string.Format(graphicResourceUrl, ProjectSettings.GetGameName()), success =>
        {
            
            if (success) {
                
            
                PacksManager.Instance.RequestPackByUId(packToRequest, OnReceivedCurrencyPack);
                
            }
        });
    }
    
    private void OnPurchaseCompleted(string result, PaymentReceipt receipt)
    {
        PSLog.L(CommonLogCategories.UI, true).Invoke(PSLog.Format(":PURCHASE: specialOffer => {0}", result));
                    
        // Si la compra es correcta, evento analytics
        if (result == "completed")
        {
            SendAnalyticsEvent(EventType.Buy);
        }
    }
    
    #endregion
    
    #region Public methods

    public void Init(GameObject objToOverlap, int offsetX, int offsetY, int scale, string coinsColor, string priceColor, string titleColor, string graphicUrl, string _packToRequest = "PACK-ITEMPACK-GENERIC-LABEL")
    {
        
        config = new StickerConfig(objToOverlap, offsetX,offsetY,scale);

        packToRequest = _packToRequest;
        
        // Url de la foto del botón
        graphicResourceUrl = graphicUrl;
        
        // Configuramos los colores del label con los colores que nos vienen del server
        var coinsLabel = GetChildLabel("WidgetRewardLabel");
        var priceLabel = GetChildLabel("WidgetCostLabel");
        var titleLabel =  GetChildLabel("WidgetHeaderLabel");
        Color auxColor;
        // A color string that fails to parse leaves that label's color unchanged.
        if (ColorUtility.TryParseHtmlString(coinsColor, out auxColor)) {
            coinsLabel.color = auxColor;
        }
        
        if (ColorUtility.TryParseHtmlString(priceColor, out auxColor)) {
            priceLabel.color = auxColor;
        }
        
        if (ColorUtility.TryParseHtmlString(titleColor, out auxColor)) {
            titleLabel.color = auxColor;
        }

        // Si juego asociado, ponemos el widget encima del boton del juego.
        if (config.objToOverlap != null)
        {
            // The position is the overlapped object's position plus the offset; for example, (100,
            // 50) with an offset of (-20, 30) gives (80, 80).
            transform.position = new Vector2(config.objToOverlap.transform.position.x + config.offset.x, 
                config.objToOverlap.transform.position.y + config.offset.y);
        }
        
        // Listener del boton.
        buttonOffer = GetChildButton("ButtonOffer");
        // The handler is added with +=, so each Init call adds one more handler, and a single tap
        // then sends that many Press events and purchases.
        buttonOffer.OnTouched += button =>
        {
            SendAnalyticsEvent(EventType.Press);
            PlatformPayments.Instance.BeginPurchase(product,
                PaymentZone.SUPER_OFFER, OnPurchaseCompleted);
        };

        isStoreInitialized = StoreController.IsInitialized;

        if (!isStoreInitialized)
        {
            // If the store is not ready, SetButton waits for a single
            // StoreControllerInitializedEvent; otherwise it runs immediately.
            PersistentEventManager<GlobalEventManager>.AddListenerOnce((StoreControllerInitializedEvent e) =>
            {
                isStoreInitialized = true;
                SetButton();
            });
        }
        else
        {
            SetButton();
        }
    }

    #endregion
}
