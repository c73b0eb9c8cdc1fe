/*
 * Base class for pooled, time-driven actions that change a GameObject over a duration. Init reads
 * positional settings, and Cleanup resets the settings and callbacks for reuse. Builder methods
 * such as OnEnd and SetPingPong chain before Run, which starts the action and fetches target data
 * once. Each Update advances the clock, turns it into Percent and lets the subclass apply
 * PerformActionLogic. At the end it either restarts for a repeat or stops, firing callbacks and,
 * when AutoReturn allows, handing the instance back to NodeActionFactory.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public abstract class NodeAction : INodeAction
    {
        public const int ARGS_INDEX_DURATION = 0;
        public const int ARGS_INDEX_INTERPOLATOR = 1;
        private NodeActionHandler onEnd;
        private NodeActionHandler onFinished;
        private NodeActionHandler onUpdate;

        public GameObject GameObject;
        public float AccTime { get; protected set; }
        public float Duration;
        public Interpolator Interpolator;
        public bool HasStarted;
        public bool HasFinished;
        public float Percent;
        public bool RepeatAgain;
        /// <summary>
        /// -1 means no limit while RepeatAgain is set; a positive count is decremented on each
        /// repeat.
        /// </summary>
        public int NumRepeats = -1;
        public bool PingPong;
        public bool Reverse;
        public bool PauseOnFreeze;
        public bool ShouldAutoReturn;
        public string Tag { get; private set; }
        /// <summary>
        /// True from Init until Cleanup.
        /// </summary>
        public bool IsInPool { get; private set; }
        /// <summary>
        /// Set by the first Run so that FetchNodeProperties is called once per use of the instance;
        /// Cleanup clears it.
        /// </summary>
        protected bool propsFetched;


        public NodeAction()
        {
        }

        protected abstract void PerformActionLogic();

        public virtual void Init(params object[] args)
        {
            IsInPool = true;
            ShouldAutoReturn = true;

            // A missing duration leaves Duration at 0, and a missing or null interpolator becomes
            // Linear.
            Duration = args.GetOrDefault(ARGS_INDEX_DURATION, 0f);
            Interpolator = args.GetOrDefault<Interpolator>(ARGS_INDEX_INTERPOLATOR) ?? (Interpolator.LinearInst);
            DebugUtils.Assert(Duration >= 0, "Duration {0} is invalid for {1}", Duration, this);
        }

        public virtual void Cleanup()
        {
            // HasStarted and HasFinished are not touched here; Run sets both when the instance is
            // used again.
            IsInPool = false;
            Duration = 0f;
            AccTime = 0f;
            Percent = 0f;
            GameObject = null;
            Interpolator = null;
            onEnd = null;
            onFinished = null;
            onUpdate = null;
            propsFetched = false;
            RepeatAgain = false;
            NumRepeats = -1;
            PingPong = false;
            Reverse = false;
            PauseOnFreeze = false;
            ShouldAutoReturn = false;
            Tag = string.Empty;
        }

        public virtual bool AutoReturn()
        {
            return ShouldAutoReturn;
        }

        public virtual void Update(float dt)
        {
            // Nothing advances before Run, after Stop, or while PauseOnFreeze is set and the
            // camera freeze mutex is closed.
            if (!HasStarted || HasFinished || (PauseOnFreeze && !SceneMutexes.CameraFreezeMutexStatic.IsOpen))
            {
                return;
            }

            UpdateActionTime(dt);
            // Logic runs before the end check, so the last frame still applies the final clamped
            // Percent.
            PerformActionLogic();

            if (onUpdate != null)
            {
                onUpdate(this);
            }

            if (ActionHasEnded())
            {
                // AccTime is zeroed before the repeat or stop; Run zeroes it as well.
                AccTime = 0f;
                if (CheckForRepeat())
                {
                    Run();
                }
                else
                {
                    End();
                }
            }
        }

        protected virtual void UpdateActionTime(float dt)
        {
            AccTime += dt;
            // Normally this is AccTime / Duration. PingPong maps time to a triangle: with Duration
            // 2, AccTime 0.5, 1 and 2 give 0.5, 1 and 0. Duration 0 makes AccTime / 0 positive
            // infinity, which is clamped to 1, and the action ends on its first update.
            Percent = Mathf.Clamp01(PingPong ? 1f - Mathf.Abs((Duration - AccTime * 2) / Duration) : AccTime / Duration);
            if (Reverse)
            {
                Percent = 1f - Percent;
            }
        }

        protected virtual bool ActionHasEnded()
        {
            return AccTime >= Duration;
        }

        public bool CheckForRepeat()
        {
            try
            {
                // The return value is taken before the finally block decrements. NumRepeats 2
                // therefore yields true, true, false: three runs in all.
                return RepeatAgain && NumRepeats != 0;
            }
            finally
            {
                if (RepeatAgain && NumRepeats > 0)
                {
                    NumRepeats--;
                }
            }
        }

        public virtual void Run()
        {
            if (!propsFetched)
            {
                propsFetched = true;
                // Repeats call Run again but do not refetch, because propsFetched stays true until
                // Cleanup.
                FetchNodeProperties();
            }

            HasStarted = true;
            HasFinished = false;
            AccTime = 0f;
        }

        protected virtual void End()
        {
            Stop();
        }

        public void Stop(bool force = false)
        {
            HasFinished = true;
            HasStarted = false;

            // force skips onFinished, but onEnd still fires.
            if (onFinished != null && !force)
            {
                onFinished(this);
            }

            if (onEnd != null)
            {
                onEnd(this);
            }

            if (AutoReturn())
            {
                // Init sets ShouldAutoReturn, so by default a stop hands the instance back to the
                // factory.
                NodeActionFactory.ReleaseNodeAction(this);
            }
        }

        protected virtual void FetchNodeProperties()
        {
        }

        protected virtual float PostProcessPercent(float percent)
        {
            return percent;
        }

        public NodeAction OnEnd(Action<NodeAction> onEnd)
        {
            // Handlers add up with +=, and all of them run until Cleanup clears them.
            this.onEnd += new NodeActionHandler(onEnd);
            return this;
        }

        public NodeAction OnFinish(Action<NodeAction> onFinished)
        {
            this.onFinished += new NodeActionHandler(onFinished);
            return this;
        }

        public NodeAction OnUpdate(Action<NodeAction> onUpdate)
        {
            this.onUpdate += new NodeActionHandler(onUpdate);
            return this;
        }

        public NodeAction Repeat(bool repeat = false)
        {
            RepeatAgain = repeat;
            return this;
        }

        public NodeAction SetNumRepeats(int repeats = -1)
        {
            NumRepeats = repeats;
            return this;
        }

        public NodeAction SetTag(string tag)
        {
            Tag = tag;
            return this;
        }

        public NodeAction SetPingPong(bool pingPong = false)
        {
            PingPong = pingPong;
            return this;
        }

        public NodeAction SetReverse(bool reverse = false)
        {
            Reverse = reverse;
            return this;
        }

        public virtual NodeAction SetPauseOnFreeze(bool pauseOnFreeze = false)
        {
            PauseOnFreeze = pauseOnFreeze;
            return this;
        }

        public virtual NodeAction SetAutoReturn(bool shouldAutoReturn = true)
        {
            ShouldAutoReturn = shouldAutoReturn;
            return this;
        }

        public virtual NodeAction SetInterpolator(Interpolator interpolator)
        {
            Interpolator = interpolator;
            return this;
        }

        public virtual NodeAction SetTargetObject(Component comp)
        {
            GameObject = comp.GetGameObjectSafe();
            return this;
        }

        public virtual NodeAction SetTargetObject(GameObject gameObject)
        {
            // An invalid object is stored as null rather than kept.
            GameObject = gameObject.ValidGameObject() ? gameObject : null;
            return this;
        }


        public delegate void NodeActionHandler(NodeAction nodeAction);
    }
}
