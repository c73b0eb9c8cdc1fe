// Stands in for Unity's UnityEngine.Events (UnityAction delegates and UnityEvent listener lists).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Only listeners added in code are kept and invoked; Unity also calls the persistent
		/// listeners set up in the Inspector, which this stub never holds.
		/// </summary>
		[NonSerialized] internal readonly List<Delegate> m_Calls = new List<Delegate>();
		internal void Each<T>(Action<T> call) where T : Delegate { foreach (Delegate d in m_Calls.ToArray()) call((T)d); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
		public void Invoke() => Each<UnityAction>(c => c());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
		public void Invoke(T0 arg0) => Each<UnityAction<T0>>(c => c(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => m_Calls.Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => Each<UnityAction<T0, T1>>(c => c(arg0, arg1));
	}
}
