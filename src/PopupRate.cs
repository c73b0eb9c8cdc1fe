/*
 * Sets up a rating prompt by wiring four child buttons in OnAwake. Rate and don't-show-again both
 * save the client's game version to PlayerPrefs before acting. Close and later simply close the
 * popup.
 */
using UnityEngine;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio;

public class PopupRate : Popup {

	public const string SHOW_RATE_POPUP_PREFS_KEY = "show_rate_popup";

	protected override void OnAwake ()
	{
		base.OnAwake ();

		var close = GetChildButton("ButtonClose");

		close.OnTouched += (Button) => { Close(); }; 

		var rateButton = GetChildButton ("ButtonRate");
		rateButton.OnTouched += (Button) => 
		{
			// The saved value is the current game version rather than a flag, so it records which
			// version the prompt was answered in.
			PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion );
			NativeDialogHelper.ShowRateUI();
			Close();
		};

		var butRateShowAgain = GetChildButton("ButtonDontShowAgain");

		butRateShowAgain.OnTouched += (Button) => 
		{
			PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion );

			this.OpenPopup<PopupError>(p =>
				{
					p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupRate.feedback"));
					p.SetFeedback(PopupError.FeedbackType.Ok);
				});
			Close();

		};

		var later = GetChildButton("ButtonLater");
		later.OnTouched += Button => {Close();};
	}
}
