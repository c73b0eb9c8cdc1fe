/*
 * Shows one purchased benefit with an icon, particle effect, decoration and localized description,
 * and tells the parent popup when it has been collected. OnAwake turns all effects off, and Init
 * turns on the set that matches the benefit. Init then hides the widget until ShowItem is called.
 * Pressing collect fires the Exit animation trigger and disables the button; BenefitCollectedEvent
 * then reports to the parent popup.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetPurchaseFeedback : Node
{
    #region Editor variables

    public tk2dSprite       Sprite;
    public RemoteSprite     RemoteSprite;
    public Button           ButtonCollect;
    public Animator         WidgetAC;
    public tk2dTextMesh     LabelDescription;
            
    public GameObject       CoinsParticle;
    public GameObject       CreditsParticle;
    public GameObject       GenericParticle;
    
    public GameObject       CoinsDecoration;
    public GameObject       CreditsDecoration;
    public GameObject       GenericDecoration;

    #endregion

    #region Private variables

    /// <summary>
    /// Set by Init, so Init must run before BenefitCollectedEvent.
    /// </summary>
    private PopupPurchaseFeedback parentReference;

    #endregion

    #region Private methods
    
    protected override void OnAwake()
    {
        base.OnAwake();
        
        // Desactivamos las decoraciones y las particulas
        CoinsDecoration.SetActive(false);
        CreditsDecoration.SetActive(false);
        GenericDecoration.SetActive(false);
        
        GenericParticle.SetActive(false);
        CoinsParticle.SetActive(false);
        CreditsParticle.SetActive(false);

    }
    
    #endregion
    
    #region Public methods

    public void Init( Benefit _benefit, float multiplier, PopupPurchaseFeedback _parentReference)
    {
        // Non-item benefits use the local sprite and are split into coins, credits, or a fallback
        // that uses the experience icon and text.
        if (!_benefit.IsItem())
        {
            this.Sprite.gameObject.SetActive(true);
            
            this.RemoteSprite.gameObject.SetActive(false);
            
            if (_benefit.IsCoins())
            {
                this.Sprite.SetSprite("IconBenefit_Coin_1");
                this.CoinsParticle.SetActive(true);
                
                CoinsDecoration.SetActive(true);
                // The amount is the benefit's int value times the float multiplier, formatted with
                // no decimals; for example, 500 × 1.5 gives 750.
                var nCoins = _benefit.GetInt("int") * multiplier;
                this.LabelDescription.text = string.Format(Singleton<Locales>.Instance.Get("PopupPurchaseFeedback.Coins"), nCoins.ToStringLocale(0));
            }
            else if (_benefit.IsCredits())
            {
                this.Sprite.SetSprite("IconBenefit_Credit_0");
                this.CreditsParticle.SetActive(true);

                CreditsDecoration.SetActive(true);
                var nCredits =  _benefit.GetInt("int") * multiplier;
                this.LabelDescription.text = string.Format(Singleton<Locales>.Instance.Get("PopupPurchaseFeedback.Credits"), nCredits.ToStringLocale(0));
            }
            else
            {
                this.Sprite.SetSprite("IconBenefit_Exp_0");
                this.GenericParticle.SetActive(true);

                GenericDecoration.SetActive(true);
                var nExp = _benefit.GetInt("int") * multiplier;
                this.LabelDescription.text = string.Format(Singleton<Locales>.Instance.Get("PopupPurchaseFeedback.Exp"), nExp.ToStringLocale(0));
            }
        }
        else
        {
            // Items show their store graphic through the remote sprite and take their description
            // directly from the benefit's tr string.
            this.Sprite.gameObject.SetActive(false);
            this.RemoteSprite.gameObject.SetActive(true);

            this.RemoteSprite.SetSprite(_benefit.ItemValue.StoreGraphic, null);
            
            this.GenericParticle.SetActive(true);
            
            GenericDecoration.SetActive(true);

            this.LabelDescription.text = _benefit.GetString("tr");
        }

        this.parentReference = _parentReference;

        this.ButtonCollect.OnTouched = b =>
        {
            this.WidgetAC.SetTrigger("Exit");
            // Disabling the button keeps further taps from firing the Exit trigger again.
            this.ButtonCollect.Disable();
        };


        // The widget stays hidden until ShowItem activates it.
        this.gameObject.SetActive(false);

    }
    
    // Funcion que se llama cuando la animación del Benefit termina.
    public void BenefitCollectedEvent()
    {
        this.parentReference.OnBenefitCollected();

    }

    public void ShowItem()
    {
        this.gameObject.SetActive(true);
    }

    #endregion
    
}
