// Replacement for RSG promises (C-Sharp-Promise, not on NuGet): the members the game calls,
// resolving and chaining for real. Handlers added after settlement run at once; a rejection skips
// resolve handlers and reaches the next Catch or onRejected; an exception in a handler rejects
// the promise that Then or Catch returned.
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

	public interface IPromise
	{
		IPromise Then(Action onResolved, Action<Exception> onRejected = null);
		IPromise Then(Func<IPromise> onResolved);
		IPromise<T> Then<T>(Func<IPromise<T>> onResolved);
		IPromise Catch(Action<Exception> onRejected);
		void Done(Action onResolved, Action<Exception> onRejected = null);
	}

	public interface IPromise<T>
	{
		IPromise Then(Action<T> onResolved, Action<Exception> onRejected = null);
		IPromise Then(Func<T, IPromise> onResolved);
		IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
		IPromise<T> Catch(Action<Exception> onRejected);
		void Done(Action<T> onResolved, Action<Exception> onRejected = null);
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

		/// <summary>
		/// A rejection reaching a Then: handled by onRejected (the result then resolves), else
		/// passed on.
		/// </summary>
		protected static Action<Exception> PassOn(Promise result, Action<Exception> onRejected)
		{
			return e =>
			{
				if (onRejected == null) result.Reject(e);
				else if (Try(result.Reject, () => onRejected(e))) result.Resolve();
			};
		}
	}

	public class Promise : PromiseCore<object>, IPromise
	{
		public void Resolve()
		{
			Settle(PromiseState.Resolved, null, null);
		}

		public IPromise Then(Action onResolved, Action<Exception> onRejected = null)
		{
			Promise p = new Promise();
			On(v => { if (Try(p.Reject, onResolved)) p.Resolve(); }, PassOn(p, onRejected));
			return p;
		}

		public IPromise Then(Func<IPromise> onResolved)
		{
			Promise p = new Promise();
			On(v => Try(p.Reject, () => onResolved().Then(p.Resolve, p.Reject)), p.Reject);
			return p;
		}

		public IPromise<T> Then<T>(Func<IPromise<T>> onResolved)
		{
			Promise<T> p = new Promise<T>();
			On(v => Try(p.Reject, () => onResolved().Then(p.Resolve, p.Reject)), p.Reject);
			return p;
		}

		public IPromise Catch(Action<Exception> onRejected)
		{
			Promise p = new Promise();
			On(v => p.Resolve(), PassOn(p, onRejected));
			return p;
		}

		public void Done(Action onResolved, Action<Exception> onRejected = null)
		{
			On(v => onResolved(), onRejected ?? (e => { }));
		}
	}

	public class Promise<T> : PromiseCore<T>, IPromise<T>
	{
		public void Resolve(T value)
		{
			Settle(PromiseState.Resolved, value, null);
		}

		public IPromise Then(Action<T> onResolved, Action<Exception> onRejected = null)
		{
			Promise p = new Promise();
			On(v => { if (Try(p.Reject, () => onResolved(v))) p.Resolve(); }, PassOn(p, onRejected));
			return p;
		}

		public IPromise Then(Func<T, IPromise> onResolved)
		{
			Promise p = new Promise();
			On(v => Try(p.Reject, () => onResolved(v).Then(p.Resolve, p.Reject)), p.Reject);
			return p;
		}

		public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
		{
			Promise<U> p = new Promise<U>();
			On(v => Try(p.Reject, () => onResolved(v).Then(p.Resolve, p.Reject)), p.Reject);
			return p;
		}

		/// <summary>
		/// A handled rejection resolves the returned promise with the default value.
		/// </summary>
		public IPromise<T> Catch(Action<Exception> onRejected)
		{
			Promise<T> p = new Promise<T>();
			On(p.Resolve, e => { if (Try(p.Reject, () => onRejected(e))) p.Resolve(default(T)); });
			return p;
		}

		public void Done(Action<T> onResolved, Action<Exception> onRejected = null)
		{
			On(onResolved, onRejected ?? (e => { }));
		}
	}
}
