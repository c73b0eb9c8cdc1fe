// Stands in for Unity's UnityEngine.MonoBehaviour (script component: messages, coroutines, Invoke).
using System.Collections;
using System.Linq;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_OnEnableCalled;
		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Engine.Invoke(this, methodName, value);
			return r is IEnumerator e ? Engine.StartCoroutine(this, e, methodName) : null;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Mine()) if (c.m_Routine == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in Mine()) if (c.m_Method == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in Mine()) c.Stop(); }
		Coroutine[] Mine() => Engine.s_Coroutines.Where(c => c.m_Owner == this).ToArray();

		public void Invoke(string methodName, float time) => Engine.s_Invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = -1 });
		/// <summary>
		/// repeatRate is stored unchecked, so zero or a negative rate is kept; Unity throws for a
		/// repeat rate at or below 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.s_Invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
		public void CancelInvoke() => Engine.s_Invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => Engine.s_Invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}
}
