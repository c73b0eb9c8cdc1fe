/*
 * Checked holds the state, and every change goes through Check or Uncheck, which also swap the
 * sprite.
 */
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Button that flips a checked state on each touch, before the OnTouched handlers run, and
    /// shows SpriteChecked while checked (its normal sprite otherwise).
    /// </summary>
    public class CheckBox : Button
    {
        [Header("CheckBox:")]
        public string SpriteChecked;

        public bool Checked { get; private set; }

        public bool IsChecked()
        {
            return Checked;
        }

        public void SetChecked(bool isChecked, bool bAnimate = true)
        {
            if (isChecked)
            {
                Check(bAnimate);
            }
            else
            {
                Uncheck(bAnimate);
            }
        }

        public virtual void Check(bool bAnimate = true)
        {
            Checked = true;
            // Without a checked sprite, the state becomes true but the current sprite stays on
            // screen.
            if (!string.IsNullOrEmpty(SpriteChecked))
            {
                SetSprite(SpriteChecked);
            }
        }

        public virtual void Uncheck(bool bAnimate = true)
        {
            Checked = false;
            SetSprite(spriteNormal);
        }

        public virtual void ToggleChecked()
        {
            // Going through SetChecked means overrides of Check or Uncheck also run on a touch,
            // always with bAnimate true.
            SetChecked(!Checked);
        }

        protected override void NotifyTouched()
        {
            // The state flips only while TouchPending is set. Because this runs before
            // base.NotifyTouched, the handlers read the new Checked value.
            if (TouchPending)
            {
                ToggleChecked();
            }
            base.NotifyTouched();
        }
    }
}
