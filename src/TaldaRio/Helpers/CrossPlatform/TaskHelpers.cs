using System;
using System.Threading;

namespace TaldaRio.Helpers.CrossPlatform
{
	/// <summary> Helper tasks functions. </summary>
	public static class TaskHelpers
	{
		/// <summary> Launch an action on a separate thread. </summary>
		public static void RunAsync(Action a)
		{
			// The delegate is created once and then reused, but every call still starts a new
			// dedicated thread.
			if(threadStart == null)
				threadStart = RunAction;

			var thread = new Thread(threadStart);
			thread.Priority = ThreadPriority.Normal;
			thread.Start(a);
		}

		#region Impl

		private static ParameterizedThreadStart threadStart;

		private static void RunAction(object action)
		{
			((Action) action).Invoke();
		}

		#endregion
	}
}
