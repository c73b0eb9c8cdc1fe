/*
 * Configures a reusable message popup: title, body text, an optional remember check box, and which
 * of the buy, Facebook and close buttons appear. Init's type picks the behavior. The two currency
 * shortage codes make the buy button request currency packs, CustomType values select custom
 * layouts, and any other value gets a plain accept button. Each action reports to onAccept whether
 * it was accepted and whether remember is checked; the close button reports false, false. Closable
 * is turned off in OnAwake.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupSystem : Popup
{
    public enum AdviceType
    {
        Warning,
        Error,
        Info
    }

    /// <summary>
    /// Negative values, passed through Init's int type parameter.
    /// </summary>
    public enum CustomType
    {
        // Custom Advices
        FacebookLoginReminer = -100,
        SimpleMessage = -99,
        GrantPromo = -98,
        LobbyCoins = -97,
        LobbyCredits = -96,
        LobbyDestroyCoins = -95,
        GuestLoginAdvice = -94
    }

    private PopupLoading popupLoading;
    private CheckBox checkBoxRemember;
    private Button buttonClose;
    /// <summary>
    /// The first argument tells whether the user accepted, the second whether the remember box was
    /// checked. Null means no callback.
    /// </summary>
    private Action<bool, bool> onAcceptAction;

    protected override void OnAwake()
    {
        base.OnAwake();

        Closable = false;
        checkBoxRemember = GetChildCheckBox("CheckBoxRemember");
        buttonClose = GetChildButton("ButtonClose");

        // Declining reports (false, false), whatever the state of the remember box.
        buttonClose.OnTouched += delegate
        {
            if (onAcceptAction != null)
            {
                onAcceptAction(false, false);
            }

            Close();
        };
    }

    public void Init(string text, int type = -1, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false, bool hasCloseButton = true, AdviceType adviceType = AdviceType.Warning)
    {
        // GENERIC is handled exactly like NOT_ENOUGH_COINS.
        if (type == DefaultClientMessageCodes.GENERIC.ToInt())
        {
            type = DefaultClientMessageCodes.NOT_ENOUGH_COINS.ToInt();
        }

        CloseLoading(null);

        onAcceptAction = onAccept;

        buttonClose.SetActive(hasCloseButton);

        tk2dTextMesh labelTitle = GetChildLabel("LabelTitle");
        // A null or empty title falls back to the localized default.
        labelTitle.text = !string.IsNullOrEmpty(title) ? title : Locales.Instance.Get("PopupSystem.Title");
        
        if (checkBoxRemember != null)
        {
            checkBoxRemember.SetActive(remember);
            // The remember box is shown only when requested and starts in that same checked state.
            checkBoxRemember.SetChecked(remember, false);
        }

        tk2dTextMesh labelText = GetChildLabel("LabelText");

        var isLabelVisible = true;
        var isButtonVisible = true;
        var isFacebookButtonVisible = false;

        Button buttonBuy = GetChildButton("ButtonBuy");

        if (!hasButton)
        {
            isButtonVisible = false;
            // Without the action button, the text moves to the fixed local position (0, -14, 0).
            labelText.transform.localPosition = new Vector3(0f, -14f, 0f);
        }

        labelText.text = text;

        bool isCustomType;
        if (type == DefaultClientMessageCodes.NOT_ENOUGH_COINS.ToInt())
        {
            // Handlers are added with +=, so each Init call on the same popup adds another.
            // Accepting passes true and the box's checked state, or false when there is no
            // remember box.
            buttonBuy.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(CurrencyType.Coins);

                if (onAcceptAction != null)
                {
                    onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                }
                Close();
            };
            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS);
            GetChildLabel("ButtonBuyText").text = Locales.Instance.Get("PopupSystem.ButtonBuy.Coins");
        }
        else if (type == DefaultClientMessageCodes.NOT_ENOUGH_CREDITS.ToInt())
        {
            buttonBuy.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(CurrencyType.Credits);

                if (onAcceptAction != null)
                {
                    onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                }
                Close();
            };
            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_CREDITS);
            GetChildLabel("ButtonBuyText").text = Locales.Instance.Get("PopupSystem.ButtonBuy.Credits");
        }
        else
        {
            isCustomType = false;

            switch ((CustomType)type)
            {
                // Both login reminders hide the buy button and show the Facebook button, whose
                // touch reports acceptance and closes the popup.
                case CustomType.FacebookLoginReminer:
                case CustomType.GuestLoginAdvice:
                    isFacebookButtonVisible = true;
                    isButtonVisible = false;

                    GetChildButton("ButtonFacebook").OnTouched += _ =>
                    {
                        if (onAcceptAction != null)
                        {
                            onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                        }
                        Close();
                    };
                    GetChildLabel("ButtonBuyText").text = string.Empty;

                    break;
                case CustomType.GrantPromo:
                    // Replaces any title passed in.
                    GetChildLabel("LabelTitle").text = Locales.Instance.Get("PopupSystem.PSPromoTitle");
                    isCustomType = true;
                    break;
                case CustomType.SimpleMessage:
                case CustomType.LobbyCoins:
                case CustomType.LobbyCredits:
                case CustomType.LobbyDestroyCoins:
                    // These types show the title label only when a title was passed, so the
                    // default title stays hidden.
                    isLabelVisible = !string.IsNullOrEmpty(title);
                    isCustomType = true;
                    break;
                default:
                    // Any other value ends here and gets the accept button.
                    isCustomType = true;
                    break;
            }

            if (isCustomType)
            {
                buttonBuy.OnTouched += _ =>
                {
                    if (onAcceptAction != null)
                    {
                        onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                    }
                    Close();
                };
                GetChildLabel("ButtonBuyText").text = Locales.Instance.Get("Generic.Accept");
            }
        }

        labelTitle.gameObject.SetActive(isLabelVisible);
        // hasButton false stays in force, because no branch sets isButtonVisible back to true.
        buttonBuy.gameObject.SetActive(isButtonVisible);

        Button fb = GetChildButton("ButtonFacebook");
        fb.gameObject.SetActive(isFacebookButtonVisible);

        if (autoClose)
        {
            // Invoke calls the method named Close on this component after 5 seconds.
            Invoke("Close", 5f);
        }
    }

    public void Init(string text, CustomType customType, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false, bool hasCloseButton = true, AdviceType adviceType = AdviceType.Warning)
    {
        // Casts the enum to int and forwards every argument to the other overload.
        Init(text, (int)customType, title, remember, onAccept, hasButton, buttonPreset, autoClose, hasCloseButton, adviceType);
    }
}
