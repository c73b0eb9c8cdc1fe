// Stands in for Unity's Animator family (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController): keeps parameters and the state played.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal float m_Start, m_Length;
		public bool IsName(string name) => m_Name == name || (m_Name != null && m_Name.EndsWith("." + name));
		public int fullPathHash => Animator.StringToHash(m_Name ?? "");
		public int shortNameHash => Animator.StringToHash(m_Name ?? "");
		public int nameHash => fullPathHash;
		public float length => m_Length;
		public float normalizedTime => m_Length > 0 ? (Time.time - m_Start) / m_Length : 1f;
		public float speed => 1f;
		public bool loop => false;
		public bool IsTag(string tag) => false;
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		AnimatorStateInfo m_State;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public bool isInitialized => true;
		public int layerCount => 1;
		public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; } }
		T Get<T>(int id) => m_Params.TryGetValue(id, out object v) && v is T t ? t : default(T);
		public void SetBool(string name, bool value) => m_Params[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => m_Params[id] = value;
		public bool GetBool(string name) => Get<bool>(StringToHash(name));
		public bool GetBool(int id) => Get<bool>(id);
		public void SetInteger(string name, int value) => m_Params[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => m_Params[id] = value;
		public int GetInteger(string name) => Get<int>(StringToHash(name));
		public int GetInteger(int id) => Get<int>(id);
		public void SetFloat(string name, float value) => m_Params[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => m_Params[id] = value;
		public float GetFloat(string name) => Get<float>(StringToHash(name));
		public float GetFloat(int id) => Get<float>(id);
		public void SetTrigger(string name) => m_Params[StringToHash(name)] = true;
		public void SetTrigger(int id) => m_Params[id] = true;
		public void ResetTrigger(string name) => m_Params.Remove(StringToHash(name));
		public void ResetTrigger(int id) => m_Params.Remove(id);
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => m_State = new AnimatorStateInfo { m_Name = stateName, m_Start = Time.time, m_Length = 1f };
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => Play(stateNameHash.ToString(), layer, normalizedTime);
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
		public bool IsInTransition(int layerIndex) => false;
		public bool HasState(int layerIndex, int stateID) => false;
		public void Rebind() { m_Params.Clear(); m_State = default(AnimatorStateInfo); }
		public void Update(float deltaTime) { }
	}

	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

	[System.Serializable]
	public class AnimationCurve
	{
		[SerializeField, Newtonsoft.Json.JsonProperty("keys")] Keyframe[] m_Keys;
		public Keyframe[] keys { get { return m_Keys; } set { m_Keys = value; } }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public AnimationCurve() : this(new Keyframe[0]) { }
		public int length => keys.Length;
		public Keyframe this[int index] => keys[index];
		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }
		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key)
		{
			List<Keyframe> l = new List<Keyframe>(keys) { key };
			l.Sort((a, b) => a.time.CompareTo(b.time));
			keys = l.ToArray();
			return l.IndexOf(key);
		}
		// linear between keys, clamped at the ends
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
				}
			return keys[keys.Length - 1].value;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => Linear(timeStart, valueStart, timeEnd, valueEnd);
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
	}

	[System.Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}
}
