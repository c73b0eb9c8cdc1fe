// Stands in for Unity's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent, WrapMode): clips "play" for their length and move nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		public bool empty => length <= 0;
		public Bounds localBounds { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
		public void AddEvent(AnimationEvent evt) { events = events.Concat(new[] { evt }).ToArray(); }
		public void SampleAnimation(GameObject go, float time) { }
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
	}

	public sealed class AnimationState
	{
		internal float m_Start = -1;
		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; } = 1f;
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
		public float length => clip != null ? clip.length : 0;
		public float time { get { return m_Start < 0 ? 0 : (Time.time - m_Start) * speed; } set { m_Start = Time.time - (speed != 0 ? value / speed : 0); } }
		public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
		internal bool Playing => m_Start >= 0 && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || (clip != null && clip.wrapMode == WrapMode.Loop) || time < length);
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }
		public AnimationState this[string name] => m_States.FirstOrDefault(s => s.name == name);
		public int GetClipCount() => m_States.Count;
		public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_States.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
			if (this.clip == null) this.clip = clip;
		}
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame = false) => AddClip(clip, newName);
		public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
		public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.clip == clip);
		public AnimationClip GetClip(string name) => this[name]?.clip;
		public bool isPlaying => m_States.Any(s => s.Playing);
		public bool IsPlaying(string name) => this[name]?.Playing ?? false;
		public bool Play() => clip != null && Play(m_States.FirstOrDefault(s => s.clip == clip)?.name ?? clip.name);
		public bool Play(PlayMode mode) => Play();
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			if (s == null) { if (clip != null && clip.name == animation) { AddClip(clip, animation); s = this[animation]; } else return false; }
			foreach (AnimationState o in m_States) o.m_Start = -1;
			s.m_Start = Time.time; s.enabled = true;
			return true;
		}
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); return this[animation]; }
		public void Stop() { foreach (AnimationState s in m_States) { s.m_Start = -1; s.enabled = false; } }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.m_Start = -1; s.enabled = false; } }
		public void Rewind() { foreach (AnimationState s in m_States) if (s.m_Start >= 0) s.m_Start = Time.time; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null && s.m_Start >= 0) s.m_Start = Time.time; }
		public void Sample() { }
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
}
