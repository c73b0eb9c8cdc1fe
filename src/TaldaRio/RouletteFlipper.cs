/*
 * Animates the roulette flipper that swings when hit, and plays its impact particles and sound.
 * OnAwake turns its collisions off, loads the impact sound and registers for per-frame callbacks.
 * Init then supplies the owning Roulette, whose direction, velocity, limit and drag settings every
 * later step reads. A trigger hit or Animate sets a forward velocity, and OnLateUpdate rotates the
 * flipper until the limit is crossed. It then snaps to the limit, switches velocity to
 * FlipperDrag, and ends the swing at rest once velocity is negative and the return test passes.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Script to control roulette's flipper movevement.
    /// </summary>
    public class RouletteFlipper : Node
    {
        private Roulette roulette;

        // Used to know if the flipper should be animated
        private bool animate;
        // Used for flipper animation
        private float velocity;
        // Used for flipper animation
        private float prevRotation;
        private ParticleSystem impactFX;
        private AudioSource impactSource;
        public string ImpactSound = "roulette-flipper-impact";
        public bool ImpactSoundCommon = true;

        public int MinBurst = 10;
        public int MaxBurst = 20;

        /// <summary>
        /// Minimum seconds between impact sounds; particle bursts are not limited by it.
        /// </summary>
        public float EffectsTimeThreshold;
        private float lastEffectsTime = 0f;

        protected override void OnAwake()
        {
            base.OnAwake();
            SetCollisions(false);
            // This AudioSource belongs to the flipper and is destroyed in OnDie.
            impactSource = PersistentSingleton<AudioManager>.GetInstance().LoadSound(ImpactSound, ImpactSoundCommon);
            GameController.RegisterUpdateCallback(this);
        }

        protected override void OnDie()
        {
            base.OnDie();

            // Destroy AudioSource
            if (impactSource) Utils.Destroy(impactSource);
        }

        public void Init(Roulette roulette)
        {
            this.roulette = roulette;
            // FlipperFX is optional; every later use checks impactFX for null.
            impactFX = GetChildWidget<ParticleSystem>("FlipperFX");

            if (impactFX != null) {
                impactFX.Stop(true);
                // Draws the particles on the flipper's sorting layer, one order above it so they
                // appear in front.
                impactFX.gameObject.SetSortingLayer(this.GetSortingLayer());
                impactFX.gameObject.SetSortingOrder(this.GetSortingOrder() + 1);
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // OnAwake turns collisions off, so hits only start a swing after collisions are
            // enabled elsewhere.
            if (HasCollisions())
            {
                // The swing starts at three times the roulette's velocity; Animate uses the same
                // factor.
                velocity = roulette.Velocity * 3;
                animate = true;
                PlayFlipperFX();
            }
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            PlayFlipperFX();
        }

        // Update is called once per frame
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            if (animate)
            {
                // Stores the angle from before this frame's step so that IsNotInBounds can detect
                // a crossing of the limit.
                prevRotation = transform.localRotation.eulerAngles.z;
                // CWRotation picks the sign of the turn. Example: a velocity of 90 at 60 fps turns
                // about 1.5 degrees this frame.
                transform.Rotate(Vector3.forward, (roulette.CWRotation?1:-1) * velocity * Time.deltaTime, Space.Self);

                if (velocity > 0 && IsNotInBounds())
                {//Flipper final position
                    // Snaps exactly to the limit, mirrored to 360 minus the limit for the other
                    // direction, then uses FlipperDrag for the return leg.
                    transform.localRotation = Quaternion.Euler(0, 0, roulette.CWRotation? roulette.FlipperLimit : 360-roulette.FlipperLimit);
                    velocity = roulette.FlipperDrag;
                }
                else
                { //Back to initial position
                    // The swing can only end while velocity is negative, so this stop check
                    // applies to the return leg.
                    if (velocity < 0 && IsAroundInitialPosition())
                    {
                        animate = false;
                        transform.localRotation = Quaternion.identity;
                        velocity = 0;
                    }
                }

                if (impactFX != null)
                {
                    impactFX.transform.localRotation = Quaternion.Euler(roulette.CWRotation? 215 : 325, 90, 0);
                }
            }

            // Runs every frame, animated or not: it keeps only the z angle and resets the position
            // to InitialPosition, discarding any other drift.
            transform.localRotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z);
            transform.localPosition = InitialPosition;
        }

    private bool IsNotInBounds()
    {
        // True when this step carried the angle across the limit. Clockwise, that means from
        // 0..limit into limit..360; otherwise from 360-limit..360 into 0..360-limit. Example:
        // clockwise with a limit of 30, going from 28 to 31 is a crossing.
        return (roulette.CWRotation && (prevRotation.InRange(0, roulette.FlipperLimit) && transform.localRotation.eulerAngles.z.InRange(roulette.FlipperLimit, 360))) 
            || (!roulette.CWRotation && (prevRotation.InRange(360-roulette.FlipperLimit, 360) && transform.localRotation.eulerAngles.z.InRange(0, 360 - roulette.FlipperLimit)));
    }

        private bool IsAroundInitialPosition()
        {
            // Rest test for the return leg, checked each frame while velocity is negative;
            // clockwise, it needs the angle at or above FlipperLimit.
            return (roulette.CWRotation && transform.localRotation.eulerAngles.z >= roulette.FlipperLimit)
                || (!roulette.CWRotation && transform.localRotation.eulerAngles.z >= 0);
        }

        private void PlayFlipperFX()
        {
            // Particles burst only on high-power spins. The count runs from MinBurst to MaxBurst
            // inclusive, because the integer Random.Range excludes its upper bound.
            if (roulette.IsHighPowerSpin && impactFX != null)
            {
                impactFX.transform.rotation = Quaternion.Euler(!roulette.CWRotation ? 155 : -155, 90, -90);     
                impactFX.Emit(UnityEngine.Random.Range(MinBurst, MaxBurst + 1));
            }

            // Audio
            float currentTime = Time.time;
            // Throttles the sound. With a threshold of 0.2, hits at 1.0 and 1.1 s play once, and
            // the next one plays only after 1.2 s.
            if (currentTime - lastEffectsTime > EffectsTimeThreshold)
            {
                lastEffectsTime = currentTime;
                if (impactSource != null)
                    PersistentSingleton<AudioManager>.GetInstance().PlaySound(impactSource);
            }
        }

        public void Animate()
        {
            // Starts the same swing as a trigger hit but plays no particles or sound.
            velocity = roulette.Velocity * 3;
            animate = true;
        }
    }
}
