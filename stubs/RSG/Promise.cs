// Replacement for RSG promises (C-Sharp-Promise, not on NuGet): the members the game calls,
// resolving and chaining for real. Handlers added after settlement run at once; a rejection skips
// resolve handlers and passes to the promise Then returned; an exception in a Then handler rejects
// that promise.
using System;
using System.Collections.Generic;

namespace RSG
{
	public enum PromiseState
	{
		Pending,
		Rejected,
		Resolved
	}

	public interface IPromise { }

	public interface IPromise<T>
	{
		IPromise Then(Action<T> onResolved);
		void Done(Action<T> onResolved);
	}

	/// <summary>
	/// The settle-and-notify part that Promise and Promise&lt;T&gt; share.
	/// </summary>
	public abstract class PromiseCore<T>
	{
		public PromiseState CurState { get; private set; }
		T value;
		Exception error;
		List<Action> waiting = new List<Action>();

		protected void Settle(PromiseState state, T v, Exception e)
		{
			if (CurState != PromiseState.Pending)
				throw new InvalidOperationException("The promise is already " + CurState);
			CurState = state;
			value = v;
			error = e;
			List<Action> handlers = waiting;
			waiting = null;
			foreach (Action h in handlers)
				h();
		}

		public void Reject(Exception ex)
		{
			Settle(PromiseState.Rejected, default(T), ex);
		}

		/// <summary>
		/// Calls onResolved or onRejected once settled, at once when it already is.
		/// </summary>
		protected void On(Action<T> onResolved, Action<Exception> onRejected)
		{
			Action h = () => { if (CurState == PromiseState.Resolved) onResolved(value); else onRejected(error); };
			if (CurState == PromiseState.Pending)
				waiting.Add(h);
			else
				h();
		}

		/// <summary>
		/// Runs a handler; an exception from it rejects the given promise instead.
		/// </summary>
		protected static bool Try(Action<Exception> reject, Action handler)
		{
			try
			{
				handler();
				return true;
			}
			catch (Exception ex)
			{
				reject(ex);
				return false;
			}
		}
	}

	public class Promise : PromiseCore<object>, IPromise
	{
		public void Resolve()
		{
			Settle(PromiseState.Resolved, null, null);
		}
	}

	public class Promise<T> : PromiseCore<T>, IPromise<T>
	{
		public void Resolve(T value)
		{
			Settle(PromiseState.Resolved, value, null);
		}

		public IPromise Then(Action<T> onResolved)
		{
			Promise p = new Promise();
			On(v => { if (Try(p.Reject, () => onResolved(v))) p.Resolve(); }, p.Reject);
			return p;
		}

		public void Done(Action<T> onResolved)
		{
			On(onResolved, e => { });
		}
	}
}
