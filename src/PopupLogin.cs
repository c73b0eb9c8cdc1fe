/*
 * Lets the player log in with an email address or a phone number. The field is prefilled from
 * PlayerPrefs. Input made only of digits is treated as a phone number and prefixed with the
 * device's country code as "code-number". Otherwise it must match an email pattern. The value is
 * saved, and the connection is retried with the AccountKit login type.
 */
using TaldaRio;

using UnityEngine;

using System;
using System.Linq;
using System.Text.RegularExpressions;

public class PopupLogin : Popup
{
	private bool isPhone = false;

	private string emailOrPhone = string.Empty;

	protected override void OnStart()
	{
		base.OnStart();

		SetInitialFieldValue ();

		// Assigning with = replaces any handlers already on these buttons.
		GetChildButton("ButtonClose").OnTouched = (x) => 
		{
			Close();
		};

		GetChildButton("ButtonLogin").OnTouched = (x) => 
		{
			Login();
		};

		Closable = false;
	}

	private void SetInitialFieldValue(){
		MakeInitialFieldValue ();
		GetChildWidget<TextField> ("TextFieldMail").SetText (emailOrPhone);
	}

	/// <summary>
	/// Saved phone numbers carry a "code-" prefix, which is stripped by keeping the part after the
	/// first '-'; "55-1234" becomes "1234". Values matching the email pattern keep their hyphens.
	/// </summary>
	private void MakeInitialFieldValue(){
		emailOrPhone = PlayerPrefs.GetString ("savedEmailOrPhone", string.Empty);
		if (IsNotEmpty () && emailOrPhone.Contains ("-") && !ValidateMail ()) {
			string[] s = emailOrPhone.Split ('-');
			emailOrPhone = s[1];
		}

	}

	private bool IsNotEmpty(){
		return !string.IsNullOrEmpty (emailOrPhone);
	}
	
	private void Login()
	{
		emailOrPhone = GetChildWidget<TextField>("TextFieldMail").GetText();
		isPhone = false;

		if (LooksLikePhone())
		{
			isPhone = true;
			BeforeLoginPlayer ();
		}
		else if (ValidateMail ()) 
		{
			BeforeLoginPlayer ();
		}
		else
		{
			OpenErrorPopup(Locales.Instance.Get("SignUpErrors.badLogin")); 
		}
	}

	/// <summary>
	/// Only a non-empty, all-digit input counts as a phone, so "+55 1234" fails here and falls
	/// through to the email check.
	/// </summary>
	private bool LooksLikePhone()
	{
		return emailOrPhone.Length > 0 && emailOrPhone.All(c => Char.IsDigit(c));
	}

	private void BeforeLoginPlayer()
	{
		ShowLoading("PopupLoading.connecting", "PopupLoginLoading");

		if (isPhone)
		{
			// Asynchronous: on an error the loading popup closes and an error popup opens; on
			// success the number gets its country prefix before login.
			PhoneUtils.GetUsersCountryCode((error, countryCode)=>{
				if (!String.IsNullOrEmpty(error))
				{
					CloseLoadingPopup();
					OpenErrorPopup(Locales.Instance.Get("PopupLoading.connecting"));
					return;
				}

				emailOrPhone = String.Format("{0}-{1}", countryCode, emailOrPhone);
				LoginPlayer();
			});
		}
		else
		{
			 LoginPlayer();
		}
	}

	private void LoginPlayer()
	{
		// Both the value and the phone flag are saved before the retry, so the next launch can
		// prefill the field.
		PlayerPrefs.SetString ("savedEmailOrPhone", emailOrPhone);
		PlayerPrefs.SetInt ("savedIsPhone", (isPhone? 1 : 0));
		GameController.Instance.Connection.Retry (TalsavikConnection.LoginType.AccountKit);
		CloseLoadingPopup ();
	}

	private bool ValidateMail(){
		// The pattern is not anchored, so input containing a matching address anywhere passes.
		Regex regex = new Regex("[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,4}");
		return regex.IsMatch(emailOrPhone);
	}

	private void CloseLoadingPopup()
	{
		CloseLoading("PopupLoginLoading");
	}

	private void OpenErrorPopup(string errMsg){
		OpenPopup<PopupError>(p => p.SetText(errMsg));
	}

	private void OpenPasswordErrorPopup(string errMsg){
		OpenPopup<PopupPasswordError>(p => p.SetText(errMsg));
	}

}
