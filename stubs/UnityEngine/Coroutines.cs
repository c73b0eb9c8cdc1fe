// Stands in for Unity's coroutine types: YieldInstruction, WaitForSeconds..., Coroutine, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Until;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = -1; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until < 0) m_Until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_Until) return true;
				m_Until = -1; return false;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Method;
		internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal Func<bool> m_Ready;
		internal Coroutine m_WaitingOn;
		internal int m_Phase, m_LastFrame = -1;
		internal bool m_Done;
		internal void Stop() { m_Done = true; Engine.s_Coroutines.Remove(this); }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		public bool isDone => m_Done;
		/// <summary>
		/// Fixed at 0.9 until done here; Unity's progress climbs from 0 as the operation works.
		/// </summary>
		public float progress => m_Done ? 1f : 0.9f;
		internal void Finish() { m_Done = true; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}
}
