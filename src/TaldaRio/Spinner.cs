/*
 * Rotates its transform about Axis while playing, driven by GameController update callbacks rather
 * than Unity's Update. Play and Stop register and unregister the callback and set IsPlaying, which
 * CanUpdate also checks.
 */
using UnityEngine;

using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class Spinner : MonoBehaviour, IUpdateHandler
    {
        public bool PlayOnAwake = true;
        public Vector3 Axis = new Vector3(0, 0, 1);
        
        public float StepAngle = 30;
        public float TimeStep = 0.1f;

        public bool IsPlaying { get; private set; }

        public bool StartWithRandomAngle;

        private float time;

        private void Awake()
        {
            if (StartWithRandomAngle)
            {
                transform.Rotate(Axis, UnityEngine.Random.Range(0f, 360f), Space.Self);
            }

            if (PlayOnAwake)
            {
                Play();
            }
        }

        private void OnDestroy()
        {
            // Removes the callback on destroy, whether or not the spinner is playing.
            GameController.UnregisterUpdateCallback(this);
        }

        public void HandleUpdate()
        {
            // With TimeStep 0 or less it spins smoothly at StepAngle degrees per second; otherwise
            // it turns by StepAngle once every TimeStep seconds, for example 30 degrees every 0.1
            // s.
            if (TimeStep <= 0)
            {
                transform.Rotate(Axis, StepAngle * Time.deltaTime, Space.Self);
            }
            else
            {
                time += Time.deltaTime;
                if (time >= TimeStep)
                {
                    transform.Rotate(Axis, StepAngle, Space.Self);
                    // Reset to 0 rather than reduced by TimeStep, so leftover time is dropped and
                    // at most one step happens per frame.
                    time = 0;
                }
            }
        }

        public void HandleLateUpdate()
        {
            // do nothing
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return IsPlaying && this.ValidGameObject() && isActiveAndEnabled;
        }

		public void Play()
		{
            IsPlaying = true;
            enabled = true;
            GameController.RegisterUpdateCallback(this);
		}
		
		public void Stop()
		{
            IsPlaying = false;
            enabled = false;
            GameController.UnregisterUpdateCallback(this);
		}
	}
}
