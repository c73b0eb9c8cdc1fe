/*
 * Popup for the match list. On awake it wires the close button. Once its intro tween ends, it
 * starts the content widget on the "game" room group.
 */
using UnityEngine;

namespace TaldaRio.MatchListing
{
    public class PopupMatchListing : Popup
    {
        public GameObject WidgetMatchListingTab;
        public GameObject WidgetMatchListingContent;

        protected override void OnAwake()
        {
            base.OnAwake();
            GetChildButton("ButtonClose").OnTouched = _ => Close();
        }

        public void Init()
        {
           
        }

        protected virtual void OnReceivedLobbyPong(ServerCommand command)
        {
			
        }

        protected override void IntroTweenFinished()
        {
            base.IntroTweenFinished();
            var content = GetChildWidget<WidgetMatchListingContent>("WidgetMatchListingContent");
            content.Init("game");
        }
    }
}
