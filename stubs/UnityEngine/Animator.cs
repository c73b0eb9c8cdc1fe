// Stands in for Unity's Animator family (Animator, AnimatorStateInfo, StateMachineBehaviour) and AnimationCurve: parameters are kept, nothing moves;
// a prefab file may list states whose clips call animation events and StateMachineBehaviours.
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

	// no transitions here: GetCurrentAnimatorStateInfo answers the state entered when the animator was added, one second long; the
	// states a prefab file lists (states) are entered by their parameters and play their clips' events
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		readonly AnimatorStateInfo m_State = new AnimatorStateInfo { m_Start = Time.time };
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) => Set(name, value);
		public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
		public void SetInteger(string name, int value) => Set(name, value);
		public void SetTrigger(string name) => Set(name, true);
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;

		// a state of the prefab file, entered when its parameter (on) is set to its value (any value where none is given; a trigger is
		// "true"); its clip, one second long (divided by speed, while the object is active), calls its animation events (functions of the
		// object's behaviours, with the int of args where given) at even steps, the last at its end; then it starts over (loop) or ends,
		// and its StateMachineBehaviours (type names) get OnStateExit, as they got OnStateEnter on entering
		[System.Serializable]
		public class State { public string on, value; public string[] events, behaviours; public int[] args; public bool loop; }
		[SerializeField] State[] states;
		State m_Current;
		StateMachineBehaviour[] m_Behaviours;
		float m_Time;
		int m_Step;
		static readonly List<Animator> s_Playing = new List<Animator>();

		void Set(string name, object value)
		{
			m_Params[name] = value;
			foreach (State s in states ?? new State[0])
				if (s.on == name && (string.IsNullOrEmpty(s.value) || string.Equals(s.value, value.ToString(), System.StringComparison.OrdinalIgnoreCase)))
				{
					Leave();
					m_Current = s; m_Time = 0; m_Step = 0;
					m_Behaviours = System.Array.ConvertAll(s.behaviours, n => (StateMachineBehaviour)ScriptableObject.CreateInstance(Engine.FindType(n)));
					foreach (StateMachineBehaviour b in m_Behaviours) b.OnStateEnter(this, m_State, 0);
					if (!s_Playing.Contains(this)) s_Playing.Add(this);
					return;
				}
		}
		void Leave()
		{
			if (m_Current == null) return;
			m_Current = null;
			foreach (StateMachineBehaviour b in m_Behaviours) b.OnStateExit(this, m_State, 0);
		}
		internal static void StepAll(float deltaTime) { foreach (Animator a in s_Playing.ToArray()) a.Step(deltaTime); }
		void Step(float deltaTime)
		{
			State s = m_Current;
			if (!this || s == null) { s_Playing.Remove(this); return; }
			if (!isActiveAndEnabled) return;
			m_Time += deltaTime * speed;
			int steps = System.Math.Max(s.events.Length, 1);
			while (m_Current == s && m_Time >= (m_Step + 1f) / steps)
			{
				if (m_Step < s.events.Length)
					foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) Engine.Invoke(b, s.events[m_Step], m_Step < s.args.Length ? (object)s.args[m_Step] : null);
				if (m_Current != s || ++m_Step < steps) continue;
				m_Step = 0; m_Time -= 1;
				if (!s.loop) Leave();
			}
		}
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
