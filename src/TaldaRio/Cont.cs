/*
 * Continuation-passing helpers: a ContT<T> is a function that is handed a callback k and later
 * calls it with a T. Map and Bind chain steps so each runs inside the previous step's callback,
 * and loops are built by recursion through While. Nothing runs until the final ContT is invoked,
 * for example by Run.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio {
	public static class Cont {
		public delegate void ContT<T>(Action<T> k);

		public static ContT<Unit> From(Action<Action> withCallback) {
			return k => withCallback(() => k(Unit.U));
		}

		public static void Run(this ContT<Unit> cont) {
			cont(_ => { });
		}

		public static ContT<U> MapCont<T, U>(this ContT<T> cont, Func<T, U> f) {
			return k => cont(t => k(f(t)));
		}

		public static ContT<Unit> MapCont<T>(this ContT<T> cont, Action<T> f) {
			return MapCont(cont, t => {
				f(t);
				return Unit.U;
			});
		}

		public static ContT<T> Pure<T>(T t) {
			return k => k(t);
		}

		public static ContT<U> BindCont<T, U>(this ContT<T> cont, Func<T, ContT<U>> f) {
			return k => cont(t => {
				var newCont = f(t);
				newCont(k);
			});
		}

		public static ContT<Unit> For(int begin, int end, Func<int, ContT<bool>> iter) {
			return ForEach(EnumerableUtils.Range(begin, end), iter);
		}

		public static ContT<Unit> ForEach<T>(IEnumerable<T> xs, Func<T, ContT<bool>> iter) {
			return ForEach(xs, (_, t) => iter(t));
		}

		/// <summary>
		/// The enumerator and counter i are captured and shared, so the returned ContT should be
		/// run only once. The loop continues only when iter yields true and MoveNext finds another
		/// item; indices run 0, 1, 2 and so on. If iter completes synchronously, each iteration
		/// nests one level deeper in the call stack.
		/// </summary>
		public static ContT<Unit> ForEach<T>(IEnumerable<T> xs, Func<int, T, ContT<bool>> iter) {
			var e = xs.GetEnumerator();
			if(!e.MoveNext())
				return Pure(Unit.U);

			var i = 0;
			return While(() => iter(i++, e.Current).MapCont(next => next && e.MoveNext()));
		}

		public static ContT<Unit> While(Func<ContT<bool>> iter) {
			return iter().BindCont(next => !next ? Pure(Unit.U) : While(iter));
		}
	}
}
