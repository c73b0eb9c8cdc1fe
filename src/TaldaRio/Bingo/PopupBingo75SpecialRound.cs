/*
 * Special-round announcement popup. Init shows the round's patterns, plays the new-mission sound,
 * queues two voice lines, shows or hides the special-ball value and schedules a close after 10
 * seconds. Any call to Close first launches the pattern widget's animation.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using Bingo.SFX;
using UnityEngine;

namespace TaldaRio.Bingo
{
    public class PopupBingo75SpecialRound : Popup
    {
        Bingo75GamePatternsWidget pattern;
        GameObject spriteSpecialBall = null;

        protected override void OnAwake()
        {
            base.OnAwake();
            
            pattern = this.GetChildWidget<Bingo75GamePatternsWidget>("WidgetPatterns");
            spriteSpecialBall = GetChildGameObject("SpriteSpecialBall");
        }

        public void Init(List<Bingo75Pattern> patterns, int maxBallToSpecialPrize)
        {
            pattern.UpdatePatterns(patterns, true);

            Bingo75SFX.PlayNewMission();
            GameClient.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.End);
            GameClient.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.SpecialRound);

            if (spriteSpecialBall != null)
            {
                // A limit of zero or less hides the ball sprite; otherwise the label shows the
                // number, e.g. 30 gives "30". Nothing is set when the ball sprite is absent.
                if (maxBallToSpecialPrize <= 0)
                    spriteSpecialBall.SetActive(false);
                else
                    GetChildLabel("LabelSpecialBallValue").text = maxBallToSpecialPrize.ToString();
            }

            Invoke("CloseInvoked", 10);
        }

        public void PlayAnim()
        {
            pattern.LaunchAnimation();
        }

        private void CloseInvoked()
        {
            if (this.ValidGameObject())
                Close();
        }

        /// <summary>
        /// The animation is started before the base close, so the timed CloseInvoked path plays it
        /// too.
        /// </summary>
        public override void Close()
        {
            PlayAnim ();
            base.Close ();
        }
    }
}
