// Stands in for Unity's Animator family (Animator, AnimatorStateInfo, StateMachineBehaviour) and AnimationCurve: parameters are kept, nothing moves;
// a prefab file may name the end-of-clip animation event (endEvent).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_Hash;
		internal float m_Start;
		public int shortNameHash => m_Hash;
		public float normalizedTime => Time.time - m_Start;
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	// no state machine here: the state stays the one entered when the animator was added, one second long
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		readonly AnimatorStateInfo m_State = new AnimatorStateInfo { m_Start = Time.time };
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) => m_Params[name] = value;
		public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
		// the clip's animation event at its end: the prefab file names its function, sent to the object's behaviours once the state's
		// second (divided by speed) has passed after an integer parameter changes the state
		[SerializeField] string endEvent;
		public void SetInteger(string name, int value)
		{
			m_Params[name] = value;
			if (!string.IsNullOrEmpty(endEvent)) foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) b.Invoke(endEvent, 1f / speed);
		}
		public void SetTrigger(string name) => m_Params[name] = true;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;
	}

	[System.Serializable]
	public class AnimationCurve
	{
		[SerializeField, Newtonsoft.Json.JsonProperty("keys")] Keyframe[] m_Keys = new Keyframe[0];
		// linear between keys, clamped at the ends
		public float Evaluate(float time)
		{
			Keyframe[] keys = m_Keys;
			if (keys.Length == 0) return 0;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
				}
			return keys[keys.Length - 1].value;
		}
	}

	[System.Serializable]
	public struct Keyframe
	{
		public float time, value;
	}
}
