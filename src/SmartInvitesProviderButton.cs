/*
 * Shows one invite provider as a touchable button and reports which one was picked. OnAwake finds
 * the icon, the name label and the ButtonScrollBar and hooks its touch event. Init must follow,
 * because the same provider id names the sprite, the locale key and the value sent to OnTouched.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;

public class SmartInvitesProviderButton : Node
{
    public event Action<string> OnTouched;

    tk2dSprite providerIconSprite;
    LocalizedLabel providerNameLabel;
    ButtonScrollBar buttonScrollbar;

    public string ProviderId { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();

        this.providerIconSprite = this.GetChildSprite("ProviderIconSprite");
        this.providerNameLabel = this.GetChildWidget<LocalizedLabel>("ProviderNameLabel");
        this.buttonScrollbar = this.GetComponent<ButtonScrollBar>();
        this.buttonScrollbar.OnTouched += this.OnTouchedInternal;
    }

    public void Init(string providerId)
    {
        this.ProviderId = providerId;
        this.providerIconSprite.SetSprite(providerId);
        this.providerNameLabel.LocaleKey = providerId;
        this.providerNameLabel.SetLabelText(providerId);
    }

    /// <summary>
    /// Until Init runs, ProviderId is null and subscribers receive null.
    /// </summary>
    void OnTouchedInternal(Button button)
    {
        if (this.OnTouched != null)
            this.OnTouched(this.ProviderId);
    }
}
