/*
 * Rules popup whose Init wires close and report buttons. Report opens PopupReportChat, calls its
 * Init and closes itself only when a WidgetChat with queued messages exists; otherwise it shows an
 * empty-chat notice.
 */
using TaldaRio;
using UnityEngine;




public class PopupRules : Popup
{
	public void Init(){
		Button closeButton = GetChildButton ("ButtonClose");
		if (closeButton) {
			closeButton.OnTouched = delegate(Button _) {
				this.Close();
			};
		}
		Button reportButton = GetChildButton ("ButtonReport");
		// Looked up once in Init and captured by the handler.
		WidgetChat widgetChat = GameObject.FindObjectOfType<WidgetChat>();
		if (reportButton) {
			reportButton.OnTouched = delegate(Button _) {
				if(widgetChat && widgetChat.queuedMessages.Count > 0){
					OpenPopup<PopupReportChat>(p => 
					{ 
						p.Init();
					});	
					Close();
				} else {
					OpenPopup<PopupError>(p =>{
						p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get ("PopupRules.emptyChat"));
						p.SetFeedback(PopupError.FeedbackType.Neutral);
					});
				}
			};
		}
	}
}
