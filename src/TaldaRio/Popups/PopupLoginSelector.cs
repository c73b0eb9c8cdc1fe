/*
 * Login selector offering Facebook, guest and account-kit login by email or phone; the Google Play
 * button is hidden, and Closable is off, so closing relies on the close button. OnAwake finds the
 * email and phone group transforms first, because the account-kit buttons, the field lookups and
 * the prefill from saved data all search under them. Facebook and guest logins go through the
 * login scene, while account-kit input is checked and then handed to LoginWithAccountKit.
 */
using Newtonsoft.Json.Linq;
using TaldaRio.Extensions;
using System;
using UnityEngine;

namespace TaldaRio.Popups
{
    /// <summary>
    /// PopupLoginSelector class.
    /// </summary>
    public class PopupLoginSelector : Popup
    {
        GridLayout buttonPanel;
        private Transform accountKitMailParent;
        private Transform accountKitPhoneParent;

        //------------------------------------

        protected override void OnAwake()
        {
            base.OnAwake();
            gameObject.SetSortingLayerRecursively("UI");

            Closable = false;

            accountKitMailParent = GetAccountKitParent(false);
            accountKitPhoneParent = GetAccountKitParent(true);

            //Buttons
            this.GetChildButton("ButtonClose").Map(b => b.OnTouched = (x) => Close());

            this.GetChildWidget<Button>("ButtonLogin", accountKitMailParent).Map(b => b.OnTouched = (x) => AccountKitLogin(accountKitMailParent));
            this.GetChildWidget<Button>("ButtonLogin", accountKitPhoneParent).Map(b => b.OnTouched = (x) => AccountKitLogin(accountKitPhoneParent));

            FillAccountKitSavedData();

            GetChildButton("ButtonFbLogin").Map(b => b.OnTouched = _ => Login(TalsavikConnection.LoginType.Facebook));
            GetChildButton("ButtonGuestLogin").Map(b => b.OnTouched = _ => Login(TalsavikConnection.LoginType.Guest));
            GetChildButton("ButtonGPlayLogin").SetActive(false);
                    
        }

        private void FillAccountKitSavedData()
        {
            string savedAKdata = GetSavedAccountKitData();

            if (savedAKdata.IsValid())
            {
                // A saved phone number fills the field in the phone group and anything else fills
                // the email group's field; both groups use a field named TextFieldMail.
                var tf = GetAccountKitTextField(StringUtils.IsPhoneNumber(savedAKdata));
                tf.SetText(savedAKdata);
            }
        }

        private TextField GetAccountKitTextField(bool isPhone)
        {
            var parent = isPhone ? accountKitPhoneParent : accountKitMailParent;
            return this.GetChildWidget<TextField>("TextFieldMail", parent);
        }

        private Transform GetAccountKitParent(bool isPhone)
        {
            if (isPhone)
                return GetChildTransform("SpriteBackgroundAccountkitGroupPhone");

            return GetChildTransform("SpriteBackgroundAccountkitGroupEmail");
        }

        private void Login(TalsavikConnection.LoginType provider)
        {
            this.WithLoginScene(s => s.Login(provider));
        }

        private void AccountKitLogin(Transform parent)
        {
            var field = this.GetChildWidget<TextField>("TextFieldMail", parent);
            var text = field.GetText();
            // Empty input and input that is neither a phone number nor an email both show the same
            // badLogin error.
            if (!text.IsValid())
            {
                ShowErrorMessage("SignUpErrors.badLogin");
                return;
            }

            var isPhone = StringUtils.IsPhoneNumber(text);
            var isMail = StringUtils.IsEmail(text);

            if (isPhone || isMail)
            {
                // isPhone tells LoginWithAccountKit which kind of identifier the text holds.
                new LoginWithAccountKit(text, isPhone).Execute();
            }
            else
            {
                ShowErrorMessage("SignUpErrors.badLogin");
            }
        }

        /// <summary>
        /// Reads the savedEmailOrPhone preference. A value that is not an email but contains '-' is
        /// split on dashes, and only the text between the first and second dash is returned; for
        /// example, "12-345" yields "345".
        /// </summary>
        string GetSavedAccountKitData()
        {
            var emailOrPhone = PlayerPrefs.GetString("savedEmailOrPhone", string.Empty);
            if (emailOrPhone.IsValid()
                && emailOrPhone.Contains("-")
                && !StringUtils.IsEmail(emailOrPhone))
            {
                char[] delimiterChars = { '-' };
                string[] split = emailOrPhone.Split(delimiterChars);
                emailOrPhone = split[1];
            }

            return emailOrPhone;
        }
    }
}
