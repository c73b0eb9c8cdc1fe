/*
 * Non-closable maintenance popup: retry runs the caller's callback and then closes, and exit quits
 * the application.
 */
using TaldaRio;
using UnityEngine;

public class PopupMaintenance : Popup {
	public void Init(System.Action retry)
	{
		Closable = false;
        
		Button bRetry = GetChildButton ("ButtonRetry");
		bRetry.OnTouched = (c) => {
			retry();
			Close ();
		};

		GetChildButton ("ButtonExit").OnTouched = (c) => GameController.AppExit();
	}

}
