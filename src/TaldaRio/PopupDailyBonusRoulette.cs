/*
 * Wraps the DailyBonusRoulettePrefab on the same object in a popup that slides in from the right
 * screen edge and slides back out. Init forwards the config, ticket, pack and ticket name to the
 * prefab. For a payment roulette it makes the popup non-closable and, on close, knocks one of two
 * campaign decision points depending on whether the user played. Close also asks the lobby widget,
 * when one was given, to check for a daily gift.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Minigame;
using TaldaRio.Model.Store;
using TaldaRio.REST.Minigames;
using UnityEngine;

namespace TaldaRio
{
    public class PopupDailyBonusRoulette : Popup
    {

        public DailyBonusRoulettePrefab RoulettePrefab { get; private set; }

        private Vector2 defaultPosition;
        private NewLobbyWidget lobbyWidget;

        protected override void OnAwake()
        {
            base.OnAwake();
            RoulettePrefab = GetComponent<DailyBonusRoulettePrefab>();

            InitButtons();
        }

        public void Init(NewLobbyWidget lobbyWidget)
        {
            this.lobbyWidget = lobbyWidget;
            // The null is cast to the wrapper type so the call binds to the four-parameter
            // overload and not to this one.
            this.Init((ConfigMinigameResponseWrapper)null);
        }

        public void Init(ConfigMinigameResponseWrapper config, EquipmentInventoryItem ticket = null, CurrencyPack pack = null, string ticketToRequest = "")
        {
            RoulettePrefab.Init(config, ticket, pack, ticketToRequest);

            if(RoulettePrefab.Minigame.IsPaymentRoulette){
                this.Closable = false;
            }

            // The handler is added with +=, so each Init call adds one more handler to OnClosed.
            this.OnClosed += (_) =>
            {
                if (RoulettePrefab.Minigame.IsPaymentRoulette)
                {
                    if (RoulettePrefab.Minigame.UserHasPlayed)
                    {
                        CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.CLOSE_EXTRA_BONUS_PAYMENT);
                    }
                    else
                    {
                        CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.CLOSE_EXTRA_BONUS);
                    }
                }
            };
        }
        protected override NodeAction GetIntoTween()
        {
            // Moves the popup to an x equal to the camera's screen width, keeping its y, so the
            // tween slides it back to defaultPosition.
            transform.position = new Vector2(Node.CurrentScene.MainCamera.ScreenExtents.width, transform.position.y);
            NodeActionMoveTo move = NodeActionMoveTo.Create(0.8f, defaultPosition);
            move.Interpolator = Interpolator.Elastic06OutInst;
            return move;
        }

        protected override NodeAction GetOutroTween()
        {
            NodeActionMoveTo move = NodeActionMoveTo.Create(outroAnimation.Duration, new Vector2(Node.CurrentScene.MainCamera.ScreenExtents.width, transform.position.y));
            move.Interpolator = Interpolator.Elastic06InInst;
            return move;
        }

        public override void PreInit()
        {
            base.PreInit();
            // GetIntoTween moves to this value, so PreInit has to run before the intro tween is
            // built.
            this.defaultPosition = this.gameObject.transform.position;
        }

        /// <summary>
        /// Button helper method
        /// </summary> 
        private void InitButtons()
        {
            GetChildButton("ButtonClose").Map(button =>
            {
                button.OnTouched = delegate
                {
                    Close();
                };
            });
        }

        public override void Close()
        {
            base.Close();
            if (lobbyWidget != null) lobbyWidget.CheckForDailyGift();
        }

        public void ResetMinigame()
        {
            RoulettePrefab.ResetMinigame();
        }
    }
}
