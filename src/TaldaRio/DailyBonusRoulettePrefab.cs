/*
 * Holds an ExtraBonusMinigame and wires the roulette's collect and invite buttons. On awake it
 * hides the ExtrabonusMinigame child by scaling it to zero, then sets up the buttons. Both Init
 * overloads pass their configuration to the minigame; the parameterless one sends nulls and an
 * empty ticket name.
 */
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class DailyBonusRoulettePrefab : Node {
        private Button shareBut;
        public ExtraBonusMinigame Minigame;

        protected override void OnAwake()
		{
			base.OnAwake();
            // Scaling to zero hides the child but leaves it active.
            GetChildGameObject("ExtrabonusMinigame").Map(o => o.transform.localScale = UnityEngine.Vector3.zero);
			InitButtons();
		}

        public void Init()
        {
            Init(null, null, null, string.Empty);
        }

		public void Init(REST.Minigames.ConfigMinigameResponseWrapper config, Model.Store.EquipmentInventoryItem ticket, Model.Store.CurrencyPack pack = null, string ticketToRequest = "")
		{
            Minigame.Init(config, ticket, pack, ticketToRequest);
		}

		private void InitButtons()
		{
			var eventsWidget  = this.GetChildWidget<RouletteEventsWidget>("PrizeDescription");
			// Collect hands the touch to the PrizeDescription events widget.
			GetChildButton("ButtonCollect").Map(button => { button.OnTouched = _ => eventsWidget.OnPrizeCollected(); });
			this.shareBut = GetChildButton("ButtonShare");
            // Adds a handler that requires a Facebook login before opening PopupInviteFriends in
            // any scene, with all-null init arguments.
            GetChildButton("ButtonInvite").Map(button => { button.OnTouched += (Button) => { 
					FacebookSDK.FacebookController.EnsureLoggedIn(() =>{ this.WithAnyScene(scene=>{scene.OpenPopup<PopupInviteFriends>(p => p.Init(null, null, null, null));}); }, "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", false);
				};
            });
		}

		public void ResetMinigame()
		{
			Minigame.ResetUi();
		}
	}
}
