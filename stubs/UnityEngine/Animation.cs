// Stands in for Unity's legacy animation (Animation, AnimationState, AnimationClip, PlayMode): a clip "plays" for its length and moves nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AnimationState
	{
		public string name;
		public float speed = 1f;
		public float normalizedTime;
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		// One state per clip, as Unity enumerates them.
		public IEnumerator GetEnumerator() => m_Clips.Keys.Select(n => m_States.TryGetValue(n, out AnimationState s) ? s : m_States[n] = new AnimationState { name = n }).ToList().GetEnumerator();
		readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
		string m_Playing;
		float m_Start;
		readonly Queue<string> m_Queued = new Queue<string>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; if (this.clip == null) this.clip = clip; }
		public bool isPlaying
		{
			get
			{
				while (m_Playing != null && Time.time - m_Start >= (m_Clips.TryGetValue(m_Playing, out AnimationClip c) && c != null ? c.length : 0))
				{
					m_Playing = null;
					if (m_Queued.Count > 0) { m_Playing = m_Queued.Dequeue(); m_Start = Time.time; }
				}
				return m_Playing != null;
			}
		}
		public bool Play() => clip != null && Play(m_Clips.FirstOrDefault(kv => kv.Value == clip).Key ?? AddDefault());
		string AddDefault() { AddClip(clip, clip.name); return clip.name; }
		/// <summary>
		/// mode is ignored here, whereas in Unity StopAll stops every clip and StopSameLayer stops
		/// only the clips on the played clip's layer.
		/// </summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			if (!m_Clips.ContainsKey(animation)) return false;
			m_Queued.Clear(); m_Playing = animation; m_Start = Time.time;
			return true;
		}
		public void PlayQueued(string animation) { if (isPlaying) m_Queued.Enqueue(animation); else Play(animation); }
		public void Stop() { m_Playing = null; m_Queued.Clear(); }
		public void Rewind() { if (m_Playing != null) m_Start = Time.time; }
		/// <summary>
		/// Sample poses nothing here, unlike Unity, which applies the current state of the playing
		/// clips to the object.
		/// </summary>
		public void Sample() { }
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
