/*
 * A countdown timer. Init records the start and end times in milliseconds. Each OnUpdate computes
 * the whole seconds left and pushes any change to the label and to OnUpdateSec subscribers. It can
 * also drive a shader _Alpha progress value, and it fires OnEnd once the end time is reached.
 * RunOnAwake starts the timer with DefaultTime in OnStart, and IsLooping restarts it through
 * ResetTimer whenever it is not running.
 */
namespace TaldaRio
{
	using UnityEngine;
	using TaldaRio.Extensions;

	public class TimerWidget : Widget 
	{
		public enum TimerMode
		{
			CountDown
		}

		public enum ProgressDirection
		{
			Left,
			Right
		}

	    /// <summary>
	    /// Found in OnAwake as a child label named LabelTimer, either in the current scene or under
	    /// this widget, depending on LabelIsOnScenes at that moment.
	    /// </summary>
	    public tk2dTextMesh LabelTimer { get; private set; }
	    public long StartTime { get; private set; }
	    public long EndTime { get; private set; }
	    public long Duration { get; private set; }
	    /// <summary>
	    /// Whole seconds left, rounded down: 2999 ms left gives 2.
	    /// </summary>
	    public long Seconds { get; private set; }

        public double SecondsFloat { get; private set; }

        public delegate void OnEndDelegate();
		public OnEndDelegate OnEnd;

        public delegate void OnUpdateSecDelegate(long secs);

        private OnUpdateSecDelegate cbk;
		public event OnUpdateSecDelegate OnUpdateSec
		{
			add { lock(this) cbk += value; }
			remove { lock(this) cbk -= value; }
		}

		public bool Running;

        public bool RunOnAwake;
        public bool IsLooping;

        public bool UseProgressShader;

		public TimerMode Mode;

		/// <summary>
		/// Milliseconds, since it is added directly to the current time in milliseconds.
		/// </summary>
		public long DefaultTime;

		public TimeUtils.DisplayType DisplayMode = TimeUtils.DisplayType.MinutesSeconds;

		public ProgressDirection Direction;

		private CustomShader customShader;
		private CustomShader.CustomParam alphaParam;

		protected override void OnAwake()
		{
			base.OnAwake();

			if (this.UseProgressShader && this.Mode == TimerMode.CountDown)
			{
				this.customShader = this.GetOrAddComponent<CustomShader>();
				this.alphaParam = this.customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0.0f));
			}

			// LabelIsOnScenes must already be set when OnAwake runs, because it is read only here.
			LabelTimer = LabelIsOnScenes ? CurrentScene.GetChildLabel ("LabelTimer") : this.GetChildLabel("LabelTimer");

            GameController.RegisterUpdateCallback(this, false, false);
		}
		
		protected override void OnStart() {
			base.OnStart();

            if (this.RunOnAwake)
            {
                var now = TimeUtils.CurrentTimeMillis();
                Init(this.Mode, now, now + this.DefaultTime, this.Direction);
            }
		}

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (!this.Running)
            {
                // A looping timer restarts on the first update after it stops. A looping timer
                // that was never started also starts here.
                if (this.IsLooping)
                {
                    this.ResetTimer();
                }
                return;
            }

            var now = TimeUtils.CurrentTimeMillis();

            bool timeOver = now >= EndTime;
            var left = timeOver ? 0 : EndTime - now;
            var currentTime = left / 1000;

            // Subscribers and the label are updated only when the whole-second value changes, not
            // on every frame.
            if (Seconds != currentTime)
            {
                if (cbk != null)
                    cbk(currentTime);

				if (this.LabelTimer != null)
                    LabelTimer.text = TimeUtils.ParseTime(currentTime, DisplayMode);

                Seconds = currentTime;
            }

            if (this.UseProgressShader && this.Mode == TimerMode.CountDown && this.alphaParam != null && this.Duration > 0)
            {
                // Example: with a Duration of 10000 and 2500 ms left, Right gives 0.25 and Left
                // gives 0.75. Once time is over, Right gives 0 and Left gives 1.
                var progress = timeOver ? ((this.Direction == ProgressDirection.Right) ? 0.0f : 1.0f) : (this.Direction == ProgressDirection.Right) ? ((float)left / this.Duration) : 1.0f - ((float)left / this.Duration);
                this.alphaParam.FloatVal = Mathf.Clamp01(progress);
            }

            // OnEnd fires once, because Running is cleared right after and later updates return
            // early.
            if (timeOver)
            {
                if (OnEnd != null)
                {
                    OnEnd();
                }

                Running = false;
            }
        }
        public bool LabelIsOnScenes = false;
		/// <summary>
		/// Seconds and the label are set here, so the display is correct before the first update.
		/// An end time already in the past shows 0, and OnEnd fires on the next update.
		/// </summary>
		public void Init(TimerMode mode, long startTime, long endTime, ProgressDirection dir = ProgressDirection.Right)
		{
			this.Mode = mode;
			this.StartTime = startTime;
			this.EndTime = endTime;
			this.Duration = EndTime - StartTime;
            this.Direction = dir;

			var now = TimeUtils.CurrentTimeMillis();
			bool timeOver = now >= EndTime;
			var left = timeOver ? 0 : EndTime - now;
			this.Seconds = left / 1000;

			if (this.LabelTimer != null)
				LabelTimer.text = TimeUtils.ParseTime(this.Seconds, DisplayMode);

			this.Running = true;
		}

        /// <summary>
        /// Restarts from the current time for DefaultTime milliseconds, keeping the current mode
        /// and direction.
        /// </summary>
        public void ResetTimer()
        {
            var now = TimeUtils.CurrentTimeMillis();
            Init(this.Mode, now, now + this.DefaultTime, this.Direction);
        }
    }
}
