/*
 * Ranking popup with tabs. On awake it wires close and requests rankings 0 and 1 from the game
 * client. Each "ranking.ranking" event with an "rt" array builds a WidgetRankingContent under this
 * week's or last week's position, chosen by whether an "rtp" array is present. Init, called
 * separately, starts a countdown to the next reward, shows the prize by benefit type and binds
 * each tab button to a ScrollSnap page.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;

namespace TaldaRio
{
	public class PopupRanking : TaldaRio.PopupTabs
	{
		
		public GameObject WidgetRankingContent;

		public List<TaldaRio.Button> tabButtons;

		protected override void OnAwake ()
		{
			base.OnAwake ();	
			
			var close = GetChildButton("ButtonClose");

			close.OnTouched += (Button) => 
			{
				this.Close ();
			};

			// Two requests are sent, so each reply carrying an rt array adds its own content
			// widget.
			this.gameClient.RequestRankingRanking (0);
			this.gameClient.RequestRankingRanking (1);
		}

		protected override void RegisterServerCommands ()
		{
			base.RegisterServerCommands ();
			this.SubscribeToServerEvent("ranking.ranking", this.OnReceivedRanking);
		}

		public void Init( long nextRanking , Benefit benefit ){
			var timerNextReward = this.GetChildWidget<TimerWidget> ("LabelTitleNextReward");
			// Countdown runs from now to nextRanking shifted by the client's TimeOffset, converted
			// through GetOffsetedTimeSpanInMiliSeconds.
			timerNextReward.Init (TimerWidget.TimerMode.CountDown,TimeUtils.CurrentTimeMillis(), this.gameClient.GetOffsetedTimeSpanInMiliSeconds(nextRanking + this.gameClient.TimeOffset), TimerWidget.ProgressDirection.Right);
			timerNextReward.Running = true;

			var prizeLabel = this.GetChildLabel ("LabelPrize");
			var prizeIcon = this.GetChildSprite ("SpritePrize");
			switch (benefit.Description) {
			case Benefit.BenefitDesc.LobbyItem:

				// Items show their title, and the icon image is downloaded with an empty
				// completion callback.
				var itensPrize = benefit.GetValue() as Item;

				prizeLabel.text = itensPrize.Title;
				this.DownloadImage(itensPrize.StoreGraphic, prizeIcon.gameObject, DownloadController.CacheType.ExpireTime, null, default(UnityEngine.Vector2), delegate(bool result, UnityEngine.GameObject go)
				{
				});

				break;
			case Benefit.BenefitDesc.LobbyCoins:
				prizeLabel.text = benefit.GetValue().ToString();
				prizeIcon.SetSprite ("coin");
				break;
			case Benefit.BenefitDesc.LobbyCredits:
				prizeLabel.text = benefit.GetValue().ToString();
				prizeIcon.SetSprite ("credits");
				break;
			// Other benefit types leave the label and icon unchanged.
			default:
				break;
			}

			if (tabButtons != null)
			{
				var scrollSnap = this.GetChildWidget<TaldaRio.UI.Behaviours.ScrollSnap> ("Body");
				// Removing the handler first keeps OnTabsChanged registered once if Init runs
				// again.
				scrollSnap.OnTabChanged -= this.OnTabsChanged;
				scrollSnap.OnTabChanged += this.OnTabsChanged;

				for(int i = 0 ; i < tabButtons.Count ; i++)
				{
					// Per-iteration copy captured by the closure, so tab i moves to page i instead
					// of every tab using the loop's final value.
					int screen = i;

					tabButtons[i].OnTouched = (_) => 
					{
						scrollSnap.MoveTo(screen);
					};
				}


			}
							
		}


		private void OnReceivedRanking (ServerCommand command)
		{
			Sfs2X.Core.BaseEvent e = command.SmartFoxEvent;
			Sfs2X.Entities.Data.SFSObject data;
			data = (Sfs2X.Entities.Data.SFSObject)e.Params["params"];
			
			Sfs2X.Entities.Data.ISFSArray rt = data.GetSFSArray("rt");
			if (rt == null) {
				if (rt == null) {
					ShowErrorMessage("There is not enough data to show the ranking", PopupError.FeedbackType.Neutral);
					return;
				}
			}

			Sfs2X.Entities.Data.ISFSArray rtp = data.GetSFSArray("rtp");

			GameObject content;
			// Without an rtp array the data goes under last week's position; with it, under this
			// week's. Only rt is passed to the widget.
			if (rtp == null) 
				content = GetChildGameObject("LastWeekContentPosition");
			else 
				content = GetChildGameObject("ThisWeekContentPosition");

			Transform temp = content.transform;
			var rankingContent = InstantiateObject(WidgetRankingContent, temp);
			rankingContent.GetComponent<WidgetRankingContent>().Init(rt, defaultZ);

		}
	}
}
