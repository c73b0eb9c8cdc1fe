using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// The lobby scene: BaseLobbyScene plus what popups and campaign commands ask of it (create or
	/// challenge a game, collect the daily bonus, the special-offer sticker, which lobby buttons
	/// show).
	/// </summary>
	public class LobbyScene : BaseLobbyScene
	{
		/// <summary>
		/// Sets up the lobby widget's buttons; the create-game button is locked for a rookie.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			GetComponentInChildren<NewLobbyWidget>().Map(w => w.InitButtons(gameClient.Player.IsRookie));
		}

		/// <summary>
		/// Opens the create-game popup with every option on and the game's minimum bet; a friend id
		/// makes it a challenge to that player.
		/// </summary>
		public void OpenPopupCreateGame(long challengedFriendId = -1, string nickname = "", bool invite = false)
		{
			OpenPopupUnique<PopupCreateGame>(p => p.Init(true, true, true, true, BaseSettings<ProjectSettings>.GetInstance().GameSettings.MinCoinsGame, 0, challengedFriendId, nickname, invite));
		}

		public void CollectDailyBonus()
		{
			gameClient.CollectDailyBonus();
		}

		/// <summary>
		/// Places the special-offer sticker over the named lobby button, styled as the campaign
		/// says.
		/// </summary>
		public virtual void ConfigureSpecialOffer(Hashtable content)
		{
			if (specialOffer == null)
			{
				specialOffer = GetChildWidget<WidgetSpecialOffer>("WidgetSpecialOffer");
			}
			specialOffer.Init(GetChildGameObject(content.GetString("button", string.Empty)),
				content.GetInt("offsetX"), content.GetInt("offsetY"), content.GetInt("scale", 1),
				content.GetString("coinsColor"), content.GetString("priceColor"), content.GetString("titleColor"),
				content.GetString("graphicUrl"), content.GetString("pack", "PACK-ITEMPACK-GENERIC-LABEL"));
		}

		/// <summary>
		/// Shows the lobby buttons named in content's "buttons" list and hides the "hidden" ones.
		/// </summary>
		public void ConfigureLobbyButtons(Hashtable content)
		{
			foreach (object name in content.GetList("buttons", new ArrayList()))
			{
				GetChildGameObject(name.ToString()).SetActive(true);
			}
			foreach (object name in content.GetList("hidden", new ArrayList()))
			{
				GetChildGameObject(name.ToString()).SetActive(false);
			}
		}
	}
}
