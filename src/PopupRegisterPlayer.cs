/*
 * Popup whose only behavior, set up in OnStart, is closing when its "buttonClose" child is
 * touched.
 */
using UnityEngine;
using TaldaRio;

public class PopupRegisterPlayer: Popup {

	protected override void OnStart(){
		base.OnStart ();
		GameObject g = transform.Find ("buttonClose").gameObject;
		if (g != null) {
			Button b;
			b = g.GetComponent<Button> ();
			b.OnTouched += (x) => {
				Close();
			};
		}
	}


}
