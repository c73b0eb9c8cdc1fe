/*
 * Builds a chat-report popup. Init fills a scrollable transcript from the WidgetChat's queued
 * messages, gathering each distinct sender's id and name, and then sizes the scroll zone to that
 * text. The yes button checks the user's message is non-empty and at most 180 characters. It then
 * appends a separator and a name=id list to the transcript, sends the message and transcript
 * through the game client, and shows a success popup before closing. OnUpdate keeps a character
 * counter in step with the message, and the tweens slide the popup in from y = -1000 and back out,
 * destroying it after the outro.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;




public class PopupReportChat : TaldaRio.Popup
{
	/// <summary>
	/// Transcript label; its text is also the report body sent to the server.
	/// </summary>
	private tk2dTextMesh chatBoxText;
	private tk2dTextMesh userMessage;
	private ScrollZone scrollZone;
	private tk2dTextMesh maxChars;

	public void Init(){
		chatBoxText = GetChildLabel ("LabelMessages");
		userMessage = GetChildLabel ("LabelUserMessage");
		maxChars = GetChildLabel ("LabelMaxCharacters");
		Button closeButton = GetChildButton ("ButtonClose");
		if (closeButton) {
			closeButton.OnTouched = delegate(Button _) {
				this.Close();
			};
		}

		Button backButton = GetChildButton ("ButtonNo");
		if (backButton) {
			backButton.OnTouched = delegate(Button _) {
				this.Close();
			};
		}

		WidgetChat widgetChat = GameObject.FindObjectOfType<WidgetChat>();
		// Parallel lists: index i of names belongs to index i of ids. A name is stored only the
		// first time its id appears, so a later different name for the same id is not recorded.
		List<long> conversationUserIds = new List<long>();
		List<string> conversationUserNames = new List<string>();
		if (widgetChat) {
			foreach(WidgetChat.LoggedChatMessage entry in widgetChat.queuedMessages) {
				chatBoxText.text += entry.SenderName + ":" + entry.Message + "\n";
				if(!conversationUserIds.Contains(entry.SenderID)){
					conversationUserIds.Add(entry.SenderID);
					conversationUserNames.Add(entry.SenderName);
				}
			}
		}
		// Must run after the transcript is filled, since the scroll limits come from the estimated
		// bounds of its text.
		InitScroll();

		Button okButton = GetChildButton ("ButtonYes");
		if (okButton) {
			// Build the message and send back
			okButton.OnTouched = delegate(Button button) {
				if(userMessage.text.Length>0){
					// The same 180 limit is shown by the OnUpdate counter; for example, 181
					// characters opens the too-large notice and nothing is sent.
					if(userMessage.text.Length>180){
						OpenPopup<PopupError>(p =>{
							p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get ("PopupReportChat.messageTooLarge"));
							p.SetFeedback(PopupError.FeedbackType.Neutral);
						});
					} else {
						// Appending to the label's own text means the separator and name=id list
						// become part of both the displayed transcript and the sent body.
						chatBoxText.text+="\n----------------------------\n\n";
						for(int jl=0;jl<conversationUserIds.Count;jl++){
							chatBoxText.text+= conversationUserNames[jl] + "=" + conversationUserIds[jl]+"\n";
						}
						this.gameClient.SendLobbyReport(userMessage.text,chatBoxText.text);
						OpenPopup<PopupError>(p =>{
							p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get ("PopupReportChat.success"));
							p.SetFeedback(PopupError.FeedbackType.Ok);
						});
						this.Close ();
					}
				} else {
					OpenPopup<PopupError>(p =>{
						p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get ("PopupReportChat.messageEmpty"));
						p.SetFeedback(PopupError.FeedbackType.Neutral);
					});
				}
			};
		}
	}	

	public override void IntroTween ()
	{
		transform.position = new Vector3 (0, -1000, 0);
		
		NodeActionMoveTo node = NodeActionMoveTo.Create (1.0f, Vector2.zero, false, Interpolator.Elastic06OutInst);	
		
		RunAction (node);
	}
	
	public override void OutroTween ()
	{
		NodeActionMoveTo node = NodeActionMoveTo.Create (0.5f, new Vector2 (0, -1000), false, Interpolator.Elastic06InInst);
		
		NodeActionInvoke deleteGameObject = NodeActionInvoke.Create (delegate() {
			Destroy (this.gameObject);
		});
		
		NodeActionSequence seqNode = NodeActionSequence.Create (node, deleteGameObject);
		
		RunAction(seqNode);
	}	


	/// <summary>
	/// Scroll range runs from 0 to how far the text overflows the ChatBox. For example, text 300
	/// tall in a box 200 tall gives 0..100 with a spring distance of 5. Text shorter than the box
	/// gives 0..0 with no spring, so it cannot scroll.
	/// </summary>
	private void InitScroll (){
		this.scrollZone = this.GetChildWidget<ScrollZone>("ScrollZone");
		this.scrollZone.OnScrolled += this.OnScrollVertical;

		var estimatedBounds = this.chatBoxText.GetEstimatedMeshBoundsForString(this.chatBoxText.text);

		float scrollMaxBounds = estimatedBounds.size.y;
		float coinSupplyContentBoundsHeight = GetChildGameObject("ChatBox").GetBounds().size.y;

		this.scrollZone.UseMaxBounds = true;

		this.scrollZone.ScrollLimitsY.x = 0;
		this.scrollZone.ScrollLimitsY.y = scrollMaxBounds;

		this.scrollZone.ScrollLimitsSpringDistance = new Vector2(0, 5);

		if (scrollMaxBounds < coinSupplyContentBoundsHeight)
		{
			this.scrollZone.ScrollLimitsY.x = 0;
			this.scrollZone.ScrollLimitsY.y = 0;
			this.scrollZone.ScrollLimitsSpringDistance = Vector2.zero;
		}
		else
		{
			this.scrollZone.ScrollLimitsY.x = 0;
			this.scrollZone.ScrollLimitsY.y = scrollMaxBounds - coinSupplyContentBoundsHeight;
			this.scrollZone.ScrollLimitsSpringDistance = new Vector2(0, 5);
		}
		
		this.scrollZone.ScrollPosition = this.scrollZone.InitialPosition;
	}

	/// <summary>
	/// Moves the scroll zone's own transform to follow the scroll position on y, keeping x and z.
	/// </summary>
	private void OnScrollVertical(ScrollZone scroll)
	{
		Vector3 currentPosition = this.scrollZone.transform.localPosition;

		currentPosition.y = scroll.ScrollPosition.y;

		this.scrollZone.transform.localPosition = currentPosition;
	}

	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		// Recomputed every frame, so the count follows typing, e.g. "42/180".
		maxChars.text = userMessage.text.Length + "/180";
	}
}
