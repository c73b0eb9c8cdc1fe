/*
 * Fetches the lobby button layout from ButtonsPreferencesManager and builds the lobby buttons from
 * it. For each configured component that has a matching slot in VirtualPositions, it instantiates
 * the prefab chosen by the component's type under that slot and initialises the button with the
 * component data. On square devices each used slot is first nudged and scaled down. The buttons in
 * slots 0 and 5 are then pinned to the lower screen corners with a PSAnchor. Whether the request
 * succeeds or fails, the lobby theme is then refreshed and room modes are requested from the game
 * client.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace Bingo
{	
	public class BingoLobbyButtonsConfiguration : Node
	{
		public GameObject DailyBonusTemplate;
		public GameObject ExtraBonusTemplate;
		public GameObject TournamentsTemplate;
		public GameObject DailyOffersTemplate;
		public GameObject ExtraButtonTemplate;
		public GameObject MenuMetroTemplate;
		public GameObject SpecialOfferTemplate;
		public List<Transform> VirtualPositions;
		public BingoLobbyScene LobbyScene;
		public GameObject DevelopmentLabel;
		public BingoRoomCoverHolder CoverHolder;

		private bool specialOfferConfigured = false;

		protected override void OnAwake ()
		{
			base.OnAwake ();

			// The callbacks run when the configuration request completes. Both branches end with
			// the same theme update and room-mode request, so the lobby still finishes its setup
			// when no button configuration arrives.
			ButtonsPreferencesManager.GetButtonsConfiguration (config => {

				// In a test environment a label showing the preferences UID is instantiated, with
				// no parent slot given.
				if (config.Preferences.TestEnvironment){
					var label = InstantiateObject(DevelopmentLabel);					
					label.GetComponent<tk2dTextMesh> ().text = string.Format ("Development configuration (UID: {0})", config.Preferences.UId);
				}	

				int i=0;
				for (i=0; i<config.Components.Count; i++) {
					// Components beyond the number of slots are skipped: with 8 components and 6
					// positions, at most 6 buttons are created.
					if (i<VirtualPositions.Count) {
						
						// The square-device tweak moves every used slot up 15 units. Slots 1 and 2
						// shift right by 70 and 50, slots 3 and 4 shift left by 50 and 70, and
						// slots 0 and 5 only move up. The offset is added to the slot's current
						// localPosition, so each run shifts it again.
						if (ScreenUtils.IsSquareDevice()) {
							float offsetX = 0;
							float offsetY = 15;
							switch (i) {
							case 0:
								break;
							case 1:
								offsetX = 70f; 
								break;
							case 2:
								offsetX = 50f;
								break;
							case 3:
								offsetX = -50f;
								break;
							case 4:
								offsetX = -70f;
								break;
							case 5:
								break;
							}
							VirtualPositions [i].localPosition = new Vector3(VirtualPositions [i].localPosition.x + offsetX, 
							                                                 VirtualPositions [i].localPosition.y + offsetY, 0);
							VirtualPositions [i].localScale = Vector3.one * 0.94f; // A 94% of the original scale
						}		
						GameObject instantiatedObject = null;
						// A component type not listed here leaves instantiatedObject null, so that
						// slot stays empty and gets no anchor.
						switch (config.Components [i].GameUIComponentType.UId) {			
						case GameUIComponentType.TypeEnum.BINGO_BUTTON_DAILY_BONUS:
							instantiatedObject = InstantiateObject(DailyBonusTemplate, VirtualPositions[i]); 
							instantiatedObject.GetComponent<BingoDailyBonusButton>().Init(config.Components[i]);
							break;
						
						case GameUIComponentType.TypeEnum.BINGO_BUTTON_DAILY_OFFER:
							instantiatedObject = InstantiateObject(DailyOffersTemplate, VirtualPositions[i]); 
							instantiatedObject.GetComponent<BingoDailyOfferButton>().Init(config.Components[i]);
							break;

						case GameUIComponentType.TypeEnum.BINGO_BUTTON_EXTRA_BONUS:
							instantiatedObject = InstantiateObject (ExtraBonusTemplate, VirtualPositions [i]); 
							instantiatedObject.GetComponent<BingoExtraBonusButton> ().Init (config.Components [i]);
							break;

						case GameUIComponentType.TypeEnum.BINGO_BUTTON_METRO:
							instantiatedObject = InstantiateObject (MenuMetroTemplate, VirtualPositions [i]); 
							instantiatedObject.GetComponent<BingoMenuMetroButton> ().Init (config.Components [i]);
							break;
						
						case GameUIComponentType.TypeEnum.BINGO_BUTTON_PACK:
							instantiatedObject = InstantiateObject(SpecialOfferTemplate, VirtualPositions[i]); 
							instantiatedObject.GetComponent<BingoSpecialOfferButton>().Init(config.Components[i]);
							break;
						
						case GameUIComponentType.TypeEnum.BINGO_BUTTON_MISCELLANEOUS:
							instantiatedObject = InstantiateObject (ExtraButtonTemplate, VirtualPositions [i]); 
							instantiatedObject.GetComponent<BingoLobbyExtraButton> ().Init (config.Components [i]);
							break;

						case GameUIComponentType.TypeEnum.BINGO_BUTTON_TOURNAMENTS:
							instantiatedObject = InstantiateObject (TournamentsTemplate, VirtualPositions [i]);
							instantiatedObject.GetComponent<BingoLastTournamentsButton> ().Init (config.Components [i]);
							break;

						default:
							break;
						}

						// Slots 5 and 0 are anchored to the lower-right and lower-left corners.
						// They are offset inward by 80 pixels on square devices and by 90
						// otherwise. For example, a non-square slot 5 sits at (-90, 90) from the
						// lower-right corner: 90 pixels left and 90 pixels up.
						if (i == 5 && instantiatedObject != null) {
							var anchor = instantiatedObject.GetOrAddComponent<PSAnchor>();
							anchor.AnchorPoint = tk2dBaseSprite.Anchor.LowerRight;

							anchor.AnchorOffsetPixels = ScreenUtils.IsSquareDevice () ? new Vector2 (-80, 80) : new Vector2 (-90, 90);

						} else if (i == 0 && instantiatedObject != null) {
							var anchor = instantiatedObject.GetOrAddComponent<PSAnchor>();
							anchor.AnchorPoint = tk2dBaseSprite.Anchor.LowerLeft;

							anchor.AnchorOffsetPixels = ScreenUtils.IsSquareDevice () ? new Vector2 (80, 80) :  new Vector2 (90, 90);
						}
					}
				}

				ThemeManager.Instance.UpdateLobbyTheme(GameController.Instance.CurrentScene);
				// gameClient must be a BingoGameClient here; with any other type the as-cast gives
				// null before RequestRoomModes is called.
				var client = gameClient as BingoGameClient;
				client.RequestRoomModes();

			}, error => {
				// A failed request creates no buttons, but the lobby setup below still runs.
				PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving LobbyButtonsConfiguration: {0}", error));
				ThemeManager.Instance.UpdateLobbyTheme(GameController.Instance.CurrentScene);
				var client = gameClient as BingoGameClient;
				client.RequestRoomModes();
			});
		}
	}
}
