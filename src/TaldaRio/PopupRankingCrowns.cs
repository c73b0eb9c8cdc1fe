/*
 * Crown ranking popup that receives all its data through Init. Init starts the league-end
 * countdown, shows the prize by benefit type and builds one WidgetRankingCrownsContent for this
 * week and one for last week.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;
using TaldaRio.UI.Behaviours;
using TaldaRio.Model.Ranking;
using TaldaRio.REST.Minigames;



namespace TaldaRio
{
	public class PopupRankingCrowns : TaldaRio.PopupTabs
	{
		/// <summary>
		/// Bundles both ranking lists, the prize and the league end timestamp for Init. It is a
		/// struct, but the lists inside are still references.
		/// </summary>
		public struct PopupRankingCrownsData{
			public List<UserRank> Ranking;
			public List<UserRank> RankingLastWeek;
			public BenefitWrapper Benefit;
			/// <summary>
			/// Shifted by the client's TimeOffset before the countdown is computed.
			/// </summary>
			public long EndOfLeaguesTimeStamp;

			public PopupRankingCrownsData(List<UserRank> ranking, List<UserRank> rankingLastWeek, BenefitWrapper benefit, long endOfLeaguesTimeStamp){

				this.Ranking = ranking;
				this.RankingLastWeek = rankingLastWeek;
				this.Benefit = benefit;
				this.EndOfLeaguesTimeStamp = endOfLeaguesTimeStamp;
			}
		}
		public GameObject WidgetRankingContent;
		public List<TaldaRio.Button> tabButtons;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			var close = GetChildButton("ButtonClose");
			close.OnTouched += (Button) => 
			{
				Close ();
			};

		}


		/// <summary>
		/// Order is timer, prize, this week's list, then last week's list.
		/// </summary>
		public virtual void Init( PopupRankingCrownsData data ){
			var timerNextReward = GetChildWidget<TimerWidget> ("LabelTitleNextReward");
			timerNextReward.Init (TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), gameClient.GetOffsetedTimeSpanInMiliSeconds(data.EndOfLeaguesTimeStamp + gameClient.TimeOffset), TimerWidget.ProgressDirection.Right);
			timerNextReward.Running = true;

			tk2dTextMesh prizeLabel = GetChildLabel ("LabelPrize");
			tk2dSprite prizeIcon = GetChildSprite ("SpritePrize");

			switch (data.Benefit.BenefitType) {
			case TaldaRio.REST.Minigames.BenefitWrapper.BenefitTypes.ITEM:

				var itemPrize = data.Benefit.Item;

				prizeLabel.text = itemPrize.Title;
				DownloadImage(itemPrize.StoreGraphic, prizeIcon.gameObject, DownloadController.CacheType.ExpireTime, null, default(UnityEngine.Vector2), delegate(bool result, UnityEngine.GameObject go)
					{
					});

				break;
			case TaldaRio.REST.Minigames.BenefitWrapper.BenefitTypes.COINS:
				prizeLabel.text = data.Benefit.Value.ToString();
				prizeIcon.SetSprite ("coin");
				break;
			case TaldaRio.REST.Minigames.BenefitWrapper.BenefitTypes.CREDITS:
				prizeLabel.text = data.Benefit.Value.ToString();
				prizeIcon.SetSprite ("credits");
				break;
			// Other benefit types leave the label and icon unchanged.
			default:
				break;
			}

			InitContent (data.Ranking,false);
			InitContent (data.RankingLastWeek,true);
		}

		/// <summary>
		/// lastWeek picks the parent: true gives LastWeekContentPosition, false gives
		/// ThisWeekContentPosition. Each call instantiates a new widget, so repeated calls add more
		/// widgets under the same parent.
		/// </summary>
		protected void InitContent(List<UserRank> ranking, bool lastWeek){
			Transform content = GetChildGameObject(lastWeek ? "LastWeekContentPosition" : "ThisWeekContentPosition").transform;	
			var rankingContent = InstantiateObject(WidgetRankingContent, content);
			rankingContent.GetComponent<WidgetRankingCrownsContent>().Init(ranking, defaultZ);
		}

	}
}
