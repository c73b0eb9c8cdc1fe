/*
 * Moves this transform along a BSpline, advancing a normalized Progress each update and treating
 * joints between curves and chunk boundaries within a curve as steps. A GameController update
 * callback drives HandleUpdate, which reads the playing, paused and sleeping state set by Play,
 * Stop, Pause and Resume. At each step the follower sleeps for StepSleepTime when AutoStep is set,
 * or otherwise pauses until Resume, and the delegates report playback changes, steps and reaching
 * an end.
 */
using UnityEngine;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class BSplineStepFollow : MonoBehaviour,IUpdateHandler {
		public enum FollowMode { Once, Loop, PingPong }
		
		public delegate void OnPlayDelegate(BSplineStepFollow follower);
		public delegate void OnStopDelegate(BSplineStepFollow follower);
		public delegate void OnFinishedDelegate(BSplineStepFollow follower);
		public delegate void OnPauseDelegate(BSplineStepFollow follower);
		public delegate void OnResumeDelegate(BSplineStepFollow follower);
		public delegate void OnStepDelegate(BSplineStepFollow followert);
		
		public BSpline Spline;
		public float Duration = 1.0f;
		public bool ForwardDirection = true;
		public bool UseRealTime = true;
		public bool LookForward;
		public bool StopOnFinish = true;
		public bool AutoStep;
		public float StepSleepTime;
		public bool IsCardinal;
		public bool IsStopped {get;private set;}
		public bool IsPlaying {get;private set;}
		public bool IsPaused {get;private set;}
		private float chunkCounter;
		private float sleepEndTime;
		public bool IsSleeping {get;private set;}
		/// <summary>
		/// True at either end of the whole spline, not at inner joints.
		/// </summary>
		public bool IsAtJoint { get { return Progress <= 0.0f || Progress >= 1.0f;}}
		public bool IsAtStep {get;private set;}
		public float Progress {get;private set;}
		public int Joint {get;private set;}
		/// <summary>
		/// Number of upcoming manual steps that pass without pausing; see ConsumeIgnorePause.
		/// </summary>
		public int ignorePauseSteps = 0;
		public int Curve {get;private set;}
		public FollowMode Mode;
		public OnPlayDelegate OnPlay;
		public OnStopDelegate OnStop;
		public OnFinishedDelegate OnFinished;
		public OnPauseDelegate OnPause;
		public OnResumeDelegate OnResume;
		public OnStepDelegate OnStep;
		public bool PlayOnAwake;

		private int previousJoint;
		private int previousChunk;
		public int Chunk;

		/// <summary>
		/// HandleUpdate is called through this GameController registration, not by a Unity Update
		/// method.
		/// </summary>
		private void Awake() {
			if(PlayOnAwake) {
				Play();
			}
			
			//Game controller custom update
			GameController.RegisterUpdateCallback(this,false,false);
		}
		private void OnDestroy() {
			GameController.UnregisterUpdateCallback(this);
		}
		private float GetDeltaTime() {
			return UseRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
		}
		private float GetTime() {
			return UseRealTime ? Time.realtimeSinceStartup : Time.time;
		}
		public void HandleUpdate() {
			if(Spline == null ||
				Spline.CurveCount == 0 ||
				Duration <= 0) {
				return;
			}
			IsSleeping = GetTime() < sleepEndTime;
			if(IsPlaying && !IsSleeping) {
				bool stepFlag = false,
					finishFlag = false;
				// Duration is the time per curve: with 4 curves and Duration 1, each second adds
				// 0.25 to Progress.
				Progress += (GetDeltaTime()/Duration)*(ForwardDirection ? 1 : -1)/Spline.CurveCount;
				if(ForwardDirection) {
					if(Progress > 1f) {
						finishFlag = stepFlag = true;
						if(Mode == FollowMode.Once) {
							Progress = 1;
						}
						else if(Mode == FollowMode.Loop) {
							// Snapping modes restart exactly at 0; free-running AutoStep keeps the
							// overshoot, so 1.03 becomes 0.03.
							if(!AutoStep || StepSleepTime > 0) {
								Progress = 0;
							} else {
								Progress -= 1;
							}
						}
						else {
							if(!AutoStep || StepSleepTime > 0) {
								Progress = 1;
							} else {
								// Reflects the overshoot, so 1.03 becomes 0.97, and travels
								// backward from there.
								Progress = 2-Progress;	
							}
							ForwardDirection = false;
						}
					}
				}
				else if(Progress < 0) {
					if(!AutoStep || StepSleepTime > 0) {
						Progress = 0;
					} else {
						Progress = -Progress;
					}
					ForwardDirection = true;
					stepFlag = finishFlag = true;
				}
				
				//Find nearest joint
				bool introFlag = false;
				float jointDist = 1.0f/Spline.CurveCount;
				float curveProgress = Progress*Spline.CurveCount;
				// With 4 curves and Progress 0.6, curveProgress is 2.4, giving Joint 2 forward or
				// 3 backward; Curve below becomes 2 in both cases.
				Joint = Mathf.Clamp((!ForwardDirection ? Mathf.CeilToInt(curveProgress) : Mathf.FloorToInt(curveProgress)),0,Spline.CurveCount);
				
				if(Joint != previousJoint) {
					// previousJoint is -1 only right after Play, so the first joint found is an
					// intro and raises no step.
					if(previousJoint == -1) {
						introFlag = true;
					}
					previousJoint = Joint;
					stepFlag = true;
					Curve = Mathf.Clamp((!ForwardDirection ? Joint-1 : Joint),0,Spline.CurveCount);
					if(!AutoStep || StepSleepTime > 0) {
						Progress = Joint/(float)Spline.CurveCount;
					}
				}
				
				//Find nearest chunks
				int chunks = Spline.GetChunks(Curve);
				if(chunks > 0) {
					// Fraction of the way through the current curve: Progress 0.6 on curve 2 of 4
					// gives 0.4, and with 4 chunks the arc 1.6 gives Chunk 1 forward.
					float chunkProgress = ((Progress - Curve/(float)Spline.CurveCount)/jointDist);
					float chunkArc = chunkProgress*chunks;
					Chunk = Mathf.Clamp((!ForwardDirection ? Mathf.CeilToInt(chunkArc) : Mathf.FloorToInt(chunkArc)),0,chunks);
					if(Chunk != previousChunk) {
						previousChunk = Chunk;
						// Skips the chunk snap when a joint already snapped Progress this frame.
						if(!stepFlag && (!AutoStep || StepSleepTime > 0)) {
							Progress = Curve/(float)Spline.CurveCount + (Chunk/(float)chunks)*jointDist;
						}
						stepFlag = true;
					}
				}

				
				SetToTime(Progress);
				if(stepFlag && !introFlag) {
					if(AutoStep) {
						ConditionalSleep();
					} else if(ConsumeIgnorePause()) {
						Pause();
					}
					if(OnStep != null) {
						OnStep(this);
					}
				}
				if(finishFlag) {
					// Only Once mode with StopOnFinish stops; other modes keep playing after
					// OnFinished.
					if(Mode == FollowMode.Once && StopOnFinish) {
						Stop();
					}
					if(OnFinished != null) {
						OnFinished(this);
					}
				}
			}
		}

		public void HandleLateUpdate() {
			
		}

		public virtual int GetUpdateOrder() {
			return 0;
		}

		public virtual bool CanUpdate() {
			return isActiveAndEnabled;
		}

		private bool ConsumeIgnorePause() {
			// After two AddIgnorePauseStep calls, the next two steps pass and the third pauses.
			bool pause = ignorePauseSteps <= 0;
			ignorePauseSteps = Mathf.Max(ignorePauseSteps-1,0);
			return pause;
		}

		public void AddIgnorePauseStep() {
			ignorePauseSteps += 1;
		}

		private void ConditionalSleep() {
			if(AutoStep && StepSleepTime > 0) {
				sleepEndTime = GetTime() + StepSleepTime;
			}
		}
		public void SnapToInit() {
			SnapTo(0);
		}
		public void SnapTo(int curve) {
			// Moves the transform to the start of the curve without changing Progress or step
			// state.
			SetToTime(Spline.GetCurveTime(curve).First);
		}
		public void SetToTime(float time) {
			Vector3 position = Spline.GetPoint(time);
			transform.localPosition = position;
			if(LookForward) {
				transform.LookAt2D(position + Spline.GetDirection(time));
			}
		}
		public void Pause() {
			// Pausing a stopped follower does nothing.
			if(!IsStopped) {
				IsPaused = true;
				IsPlaying = false;
				if(OnPause != null)
					OnPause(this);
			}
		}
		public void Resume() {
			if(!IsStopped && IsPaused) {
				IsPlaying = true;
				IsSleeping = false;
				if(OnResume != null)
					OnResume(this);
			}
		}
		public void Play() {
			// Stop runs first, so OnStop fires before OnPlay and Progress restarts at 0. The -1
			// markers make the first update treat its joint and chunk as new.
			Stop();
			previousJoint = -1;
			previousChunk = -1;
			IsStopped = false;
			IsPlaying = true;
			if(OnPlay != null)
				OnPlay(this);
		}
		public void Stop() {
			IsStopped = true;
			IsPlaying = false;
			IsPaused = false;
			IsSleeping = false;
			previousJoint = 0;
			Joint = 0;
			Progress = 0;
			if(OnStop != null)
				OnStop(this);
		}
	}
}
