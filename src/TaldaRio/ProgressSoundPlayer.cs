/*
 * Plays a sound for each step of a progress value from 0 to maxValue through the game's shouter.
 * OnAwake counts the clips in the bank for progressShouterKey. SetProgress plays the clip matching
 * the step when there is one clip per value, and otherwise plays the key's generic shout, either
 * one optionally after progressSoundDelay. A completion shout is added when maxValue is reached.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class ProgressSoundPlayer : Node
    {
        public ProgressSFXKeys progressShouterKey;
        public ProgressSFXKeys progressCompletionShouterKey;
        public int maxValue;
        public bool playSoundOnProgress0;
        public bool playSoundOnCompletion;
        public float progressSoundDelay;

        protected IShouter shouter;
        protected int numProgressSounds;

        protected override void OnAwake()
        {
            this.shouter = GameClient.Instance.Shouter;
            // If there is no shouter or bank, numProgressSounds stays 0 and every SetProgress call
            // uses the generic shout once a shouter is available.
            ShouterBank shouterBank = this.shouter != null ? this.shouter.GetShouterBank(this.progressShouterKey.Name()) : null;

            if (this.shouter == null || shouterBank == null)
            {
                return;
            }

            this.numProgressSounds = shouterBank.GetNumClipsForShout(this.progressShouterKey.Name());
        }
        /// <summary>
        /// Fetches the shouter lazily when OnAwake found none; without one the call is ignored.
        /// </summary>
        public void SetProgress(int progress)
        {
            if (this.shouter == null)
            {
                this.shouter = GameClient.Instance.Shouter;
                if (this.shouter == null)
                {
                    return;
                }
            }
            // Progress 0 with the flag set plays clip 0 immediately, without delay, and returns
            // before the completion check.
            if (progress == 0 && playSoundOnProgress0)
            {
                this.shouter.Shout(this.progressShouterKey, 0, null);
                return;
            }

            // Indexed playback needs exactly one clip per value from 0 to maxValue. Example:
            // maxValue 4 with 5 clips makes SetProgress(3) play clip 3; with 3 clips it plays the
            // generic shout instead.
            if (this.numProgressSounds == this.maxValue + 1)
            {
                if (this.progressSoundDelay > 0)
                {
                    this.WaitForSecondsAndExec(this.progressSoundDelay, () => {
                        this.shouter.Shout(this.progressShouterKey, progress, null);
                    });
                }
                else
                {
                    this.shouter.Shout(this.progressShouterKey, progress, null);
                }
            }
            else
            {
                if(this.progressSoundDelay > 0)
                {
                    this.WaitForSecondsAndExec(this.progressSoundDelay, () =>
                    {
                        this.shouter.Shout(this.progressShouterKey, null);
                    });
                }
                else
                {
                    this.shouter.Shout(this.progressShouterKey, null);
                }
            }

            // The completion shout is not delayed, so with progressSoundDelay set it sounds before
            // the delayed progress sound from the same call.
            if (progress == this.maxValue && this.playSoundOnCompletion)
            {
                this.shouter.Shout(this.progressCompletionShouterKey, null);
            }
        }
    }
}
