/*
 * Admin panel that clears stored tutorial-shown flags so those tutorials appear again. Each button
 * clears its group of BingoUserSettings flags, disables itself, shows a wait message and saves the
 * settings through GameClient. The save callback turns the label green and shows instructions. A
 * static IsOpen flag, raised in OnAwake and lowered in OnDie, lets the admin menu avoid opening a
 * second panel.
 */
using TaldaRio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Bingo.Settings;
using TaldaRio.Extensions;

namespace Bingo
{
	public class BingoTutorialsPanel : Node
	{
		public const string MENU_PATH = "Bingo/Prefabs/BingoAdminMenu/BingoTutorialsPanel";

		public Button ResetBuyCardsButton;
		public Text ResetBuyCardsText;
		public Button ResetLobbyTutorialButton;
		public Text ResetLobbyTutorialText;

		/// <summary>
		/// Static, so it tells whether any panel instance is alive, not just this one.
		/// </summary>
		public static bool IsOpen;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			IsOpen = true;
			ResetBuyCardsButton.onClick.AddListener (ResetBetsTutorial);
			ResetLobbyTutorialButton.onClick.AddListener (ResetLobbyTutorial);
		}

		private void ResetBetsTutorial()
		{
			BingoUserSettings.BetsTutorialShown = false;
			ResetBuyCardsButton.interactable = false;
            ResetBuyCardsText.text = "Please wait...";
            GameClient.SaveUserSettings (success => 
            {
                ResetBuyCardsText.color = Color.green;
                ResetBuyCardsText.text = "Done. Enter a room and exit to popup the tutorial.";
            });
        }

		private void ResetLobbyTutorial()
		{
			BingoUserSettings.LobbyTutorialShown = false;
			BingoUserSettings.LuckBallTutorialShown = false;
			BingoUserSettings.ExitGameTutorialShown = false;
			BingoUserSettings.GiftCardsTutorialShown = false;
			BingoUserSettings.DailyBonusTutorialShown = false;
			BingoUserSettings.ExtraBonusTutorialShown = false;
			BingoUserSettings.SuperBingoTutorialShown = false;
			// The button stays disabled after the save completes, so each reset runs at most once
			// per panel instance.
			ResetLobbyTutorialButton.interactable = false;
            ResetLobbyTutorialText.text = "Please wait...";
            GameClient.SaveUserSettings (success => 
            {
                ResetLobbyTutorialText.color = Color.green;
                ResetLobbyTutorialText.text = "Done. Kill the app and enter again.";
            });
        }

        protected override void OnDie()
        {
            IsOpen = false;
            base.OnDie();
        }
    }
}
