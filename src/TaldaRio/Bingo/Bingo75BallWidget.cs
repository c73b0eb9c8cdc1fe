/*
 * A single drawn ball in the 75-ball game: it shows the number, its BINGO column letter with a
 * matching shader preset, and an optional halo. It drives an Animator through an integer "state"
 * parameter. The manager advances that state one step per new ball with PlayAnimBall, or jumps it
 * with MoveAnimToPosition when balls are placed without animation. Playing stays true until
 * StopAnimBall or HideBall clears it, and HideBall also reports to OnFinished so the owner can
 * remove the ball.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Bingo.SFX;

namespace TaldaRio.Bingo
{
    internal class Bingo75BallWidget : BingoBallBase
    {
        #region Fields

        private Animator animator;
        private int state;
        /// <summary>
        /// Indexed by GetPresetIndex, so each block of fifteen numbers picks one of the five
        /// letters.
        /// </summary>
        private char[] letters = new char[] { 'B', 'I', 'N', 'G', 'O' };

        private tk2dSprite spriteHaloBingo;
        /// <summary>
        /// One preset per letter column, indexed the same way as the letters array.
        /// </summary>
        public ShaderPreset[] LabelLetterPresets = new ShaderPreset[5];
        private tk2dTextMesh labelLetter;

        #endregion

        #region Properties

        public bool Playing { get; private set; }

        #endregion

        #region Methods

        #region Unity

        protected override void OnAwake()
        {
            base.OnAwake();

            animator = GetComponent<Animator>();
            spriteHaloBingo = GetChildSprite("SpriteHaloBingo");
            ShowHaloBall(false);
            labelLetter = GetChildLabel("LabelLetter");
        }

        protected override void InitSpriteBall()
        {
            spriteBall = GetChildSprite("SpriteBallBg");
        }

        public override void SetBallNumber(int ballNumber)
        {
            base.SetBallNumber(ballNumber);
            // Example: ball 31 gives (31 - 1) / 15 = 2, so the label shows 'N' and the third
            // preset is applied.
            labelLetter.text = letters[GetPresetIndex(ballNumber)].ToSafeString();

            var customShader = labelLetter.GetComponent<CustomShader>();
            var preset = LabelLetterPresets[GetPresetIndex(ballNumber)];

            customShader.SetPreset(preset);
            
            BingoVoices.PlayBallNumber(ballNumber);
        }

        protected override int GetPresetIndex(int number)
        {
            // Integer division splits 1 to 75 into five blocks of fifteen: 1 to 15 give 0, 16 to
            // 30 give 1, and so on up to 61 to 75 giving 4.
            return (number - 1) / 15;
        }
        
        #endregion
        
        #region Move Animator

        public void PlayAnimBall()
        {
            // Each call moves one animator state further along, so a ball's state counts how many
            // balls have arrived since it appeared.
            state++;
            animator.SetInteger("state", state);
            Playing = true;

            // The halo is hidden once the ball has moved past its first state, which happens when
            // a newer ball pushes it along.
            if (state > 1)
            {
                ShowHaloBall(false);
            }
        }

        public void MoveAnimForward(int numPos)
        {
            state += numPos;
            animator.SetInteger("state", state);
            Playing = true;
        }

        public void MoveAnimToPosition(int pos)
        {
            state = pos;
            animator.SetInteger("state", state);
            Playing = true;
        }

        public void StopAnimBall()
        {
            Playing = false;
        }

        #endregion

        #region Hide

        public void HideBall()
        {
            // -1 marks the ball as hidden in the field only; the Animator parameter is not set
            // here.
            state = -1;
            Playing = false;

            if (OnFinished != null)
            {
                OnFinished(this);
            }
        }

        #endregion

        #region Speed

        public void UpdateSpeed(float speedBall)
        {
            animator.speed = speedBall;
        }

        #endregion

        #region HaloBingo

        public void ShowHaloBall(bool show)
        {
            // Acts only on a real change of visibility, so the halo sound plays once when the halo
            // turns on, not on every repeated call.
            if (spriteHaloBingo != null && spriteHaloBingo.IsActive() != show)
            {
                spriteHaloBingo.SetActive(show);

                if (show)
                {
                    Bingo75SFX.PlayBingoBallHalo();
                }
            }
        }
        #endregion
        #endregion
    }
}
