/*
 * An info button that, on touch, reads the room's fast, pairs, special and bag-coin settings and
 * opens a single game-info popup with them. It hides itself in rookie rooms when configured to.
 */
using TaldaRio;
using TaldaRio.Extensions;

using Object = UnityEngine.Object;
using Settings = TaldaRio.Settings;

public class WidgetButtonInfo : Button
{
	/// <summary>
	/// Static, so one value is shared by every instance.
	/// </summary>
	public static int NumRound = 0;
    
	protected override void OnAwake()
	{
		base.OnAwake();
		
		// Each instance's awake resets the shared counter to 1.
		NumRound = 1;
	}

	protected override void OnStart()
	{
		base.OnStart();

		OnTouched = delegate (Button button)
		{
			bool fast = gameClient.GetRoomFast();
			bool pairs = gameClient.GetRoomPairs();
			long bag = gameClient.GetRoomBagCoins();
			bool special = gameClient.GetRoomSpecial();

			OpenPopupUnique<PopupGameInfo>(
				popup => {
							popup.Init(fast, pairs, special, bag);
				}
			);

		};

		bool rookieHide = Settings.DefaultGameServerSettings.Options.RookieHideButtons;
		if(rookieHide) {
			var room = gameClient.GetRoomVariables("r");
			bool IsInRookie = room != null && room.GetBool("rookie", false);

			this.SetActive(!IsInRookie);
		}
	}
}
