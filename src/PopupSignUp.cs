/*
 * Runs the sign-up form. It reads an email or digits-only phone number, a username and a gender
 * choice, checks them, and saves them in PlayerPrefs before asking the game connection to retry
 * its login. Validate sets isPhone. BeforeRegisterPlayer then either registers at once or first
 * fetches a country code asynchronously, so the fields must keep the form values until that
 * callback runs. A loading popup opened before registration is closed on success and also when the
 * country code lookup fails.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupSignUp : Popup
{
    /// <summary>
    /// Filled by SignUp. For phone input it is rewritten with a country code prefix before it is
    /// saved.
    /// </summary>
    private string emailOrPhone = string.Empty;
    private string username = string.Empty;
    private bool male;
    /// <summary>
    /// Set by Validate and saved as savedIsPhone. It also selects the country code branch in
    /// BeforeRegisterPlayer.
    /// </summary>
    private bool isPhone;

    protected override void OnStart()
    {
        base.OnStart();

        GetChildButton("ButtonClose").OnTouched = x => Close();
        GetChildButton("ButtonCreate").OnTouched = x => SignUp();
        GetChildButton("ButtonEula").OnTouched = x =>
        {
            Application.OpenURL(Locales.Instance.Get("PopupSignUp.legalUrl"));
        };
        // When mail entry is done, the name field is overwritten with the part before '@', or
        // emptied if the text has no '@'.
        GetChildWidget<TextField>("TextFieldMail").OnDoneDelegate = x =>
        {
            string mail = GetChildWidget<TextField>("TextFieldMail").GetText();
            GetChildWidget<TextField>("TextFieldName").SetText(ParseNameFromMail(mail));
        };

        CheckBox CBoxFemale = GetChildWidget<CheckBox>("CheckBoxFemale");
        // Female starts checked. Each touch handler below unchecks the other box and checks its
        // own, so after any touch exactly one of the pair is checked.
        CBoxFemale.SetChecked(true, true);

        CheckBox CBoxMale = GetChildWidget<CheckBox>("CheckBoxMale");

        CBoxFemale.OnTouched = x =>
        {
            CBoxMale.SetChecked(false, true);
            CBoxFemale.SetChecked(true, true);
        };

        CBoxMale.OnTouched = x =>
        {
            CBoxFemale.SetChecked(false, true);
            CBoxMale.SetChecked(true, true);
        };

        // ShouldShowGender returns true, so this branch does not run and both boxes stay visible.
        if (!ShouldShowGender())
        {
            CBoxFemale.SetActive(false);
            CBoxMale.SetActive(false);
        }
    }

    private bool ShouldShowGender()
    {
        return true;
    }

    private void SignUp()
    {
        emailOrPhone = GetChildWidget<TextField>("TextFieldMail").GetText();
        username = GetChildWidget<TextField>("TextFieldName").GetText();
        // Gender is read only from the male box; unchecked means female.
        male = GetChildWidget<CheckBox>("CheckBoxMale").IsChecked();

        if (Validate())
        {
            BeforeRegisterPlayer();
        }
    }

    private bool Validate()
    {
        isPhone = false;

        // The phone test comes first, so digits-only input skips the mail pattern entirely. Empty
        // input fails LooksLikePhone and then fails ValidateMail.
        if (LooksLikePhone())
        {
            isPhone = true;
        }

        else if (!ValidateMail())
        {
            OpenErrorPopup(Locales.Instance.Get("SignUpErrors.mail"));
            return false;
        }

        if (!ValidateUsername())
        {
            OpenErrorPopup(Locales.Instance.Get("SignUpErrors.name"));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Input made only of digits counts as a phone number.
    /// </summary>
    private bool LooksLikePhone()
    {
        // Char.IsDigit accepts any Unicode decimal digit. Spaces, '+' or '-' make the input fall
        // back to the email path.
        return emailOrPhone.Length > 0 && emailOrPhone.All(c => Char.IsDigit(c));
    }

    /// <summary>
    /// The loading popup stays open until RegisterPlayer closes it. If the country code lookup
    /// fails, it is closed and the error popup opens.
    /// </summary>
    private void BeforeRegisterPlayer()
    {
        ShowLoading("PopupSignUp.feedback", "PopupSignupLoading");

        if (isPhone)
        {
            PSLog.L(CommonLogCategories.AccountKitAuth, true)(PSLog.Format("################## isPhone!"));
            PhoneUtils.GetUsersCountryCode((error, countryCode) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    CloseLoadingPopup();
                    OpenErrorPopup(Locales.Instance.Get("PopupLoading.connecting"));
                    return;
                }

                PSLog.L(CommonLogCategories.AccountKitAuth, true)(PSLog.Format("################## emailOrPhone: " + emailOrPhone));
                // Example: country code 44 and input 7000123 give "44-7000123".
                emailOrPhone = string.Format("{0}-{1}", countryCode, emailOrPhone);
                PSLog.L(CommonLogCategories.AccountKitAuth, true)(PSLog.Format("################## emailOrPhone: " + emailOrPhone));

                RegisterPlayer();
            });
        }
        else
        {
            RegisterPlayer();
        }
    }

    private void RegisterPlayer()
    {
        // All four values are written before Retry is called, and the loading popup is closed only
        // after Retry returns.
        PlayerPrefs.SetString("savedEmailOrPhone", emailOrPhone);
        PSLog.L(CommonLogCategories.AccountKitAuth, true)(PSLog.Format("################## saved emailOrPhone: " + emailOrPhone));
        PlayerPrefs.SetInt("savedMale", (male) ? 1 : 0);
        PlayerPrefs.SetInt("savedIsPhone", (isPhone) ? 1 : 0);
        PlayerPrefs.SetString("savedUsername", username);
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TalsavikConnection.LoginType.AccountKit);

        CloseLoadingPopup();
    }

    private void CloseLoadingPopup()
    {
        CloseLoading("PopupSignupLoading");
    }

    private bool ValidateMail()
    {
        const string matchEmailPattern =
            @"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}";

        var emailRegEx = new Regex(matchEmailPattern);
        return emailRegEx.IsMatch(emailOrPhone);
    }

    private bool ValidateUsername()
    {
        // At least two characters are required: "a" fails and "ab" passes.
        return username.Length > 1;
    }

    private static string ParseNameFromMail(string email)
    {
        return !email.Contains('@') ? string.Empty : email.Substring(0, email.IndexOf('@'));
    }

    private static void ClearFields(params TextField[] fields)
    {
        foreach (var field in fields)
        {
            field.Clear();
        }
    }

    private void OpenErrorPopup(string errMsg)
    {
        // The message is applied in the callback that receives the PopupError instance.
        OpenPopup<PopupError>(p =>
        {
            p.SetText(errMsg);
        });
    }
}
