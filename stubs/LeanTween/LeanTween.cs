// Replacement for LeanTween (the tweening library, not on NuGet): the members the game calls, doing
// the real work. Tweens advance every frame in scaled time through a hidden updater object, apply
// their final value and call their completion once.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tween: its unique id, timing, easing and completion.
/// </summary>
public class LTDescr
{
	public int id;
	internal GameObject target;
	internal float time, passed;
	internal bool paused, easeInOutSine;
	internal Action<float> apply;
	internal Action onComplete;

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setEaseInOutSine()
	{
		easeInOutSine = true;
		return this;
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	/// <summary>
	/// Ids are never reused, so a stale id cancels nothing.
	/// </summary>
	static int lastId;
	static LeanTweenUpdater updater;

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(gameObject, time, t => callOnUpdate(from + (to - from) * t));
	}

	/// <summary>
	/// Tweens localScale from its current value.
	/// </summary>
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform tr = gameObject.transform;
		Vector3 from = tr.localScale;
		return Add(gameObject, time, t => tr.localScale = from + (to - from) * t);
	}

	/// <summary>
	/// Tweens eulerAngles from their current value, each axis the short way round.
	/// </summary>
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		Transform tr = gameObject.transform;
		Vector3 from = tr.eulerAngles;
		Vector3 turn = new Vector3(Turn(from.x, to.x), Turn(from.y, to.y), Turn(from.z, to.z));
		return Add(gameObject, time, t => tr.eulerAngles = from + turn * t);
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		float from = canvasGroup.alpha;
		return Add(canvasGroup.gameObject, time, t => canvasGroup.alpha = from + (to - from) * t);
	}

	/// <summary>
	/// Stops every tween on the object, without completion.
	/// </summary>
	public static void cancel(GameObject gameObject)
	{
		tweens.RemoveAll(d => d.target == gameObject);
	}

	public static void cancel(int uniqueId, bool callOnComplete = false)
	{
		LTDescr d = tweens.Find(x => x.id == uniqueId);
		if (d == null)
			return;
		tweens.Remove(d);
		if (callOnComplete && d.onComplete != null)
			d.onComplete();
	}

	public static void pause(int uniqueId)
	{
		LTDescr d = tweens.Find(x => x.id == uniqueId);
		if (d != null) d.paused = true;
	}

	public static void resume(int uniqueId)
	{
		LTDescr d = tweens.Find(x => x.id == uniqueId);
		if (d != null) d.paused = false;
	}

	static float Turn(float from, float to)
	{
		return ((to - from) % 360 + 540) % 360 - 180;
	}

	static LTDescr Add(GameObject target, float time, Action<float> apply)
	{
		if (updater == null)
		{
			GameObject go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			updater = go.AddComponent<LeanTweenUpdater>();
		}
		LTDescr d = new LTDescr { id = ++lastId, target = target, time = time, apply = apply };
		tweens.Add(d);
		return d;
	}

	/// <summary>
	/// One frame: every running tween moves on by Time.deltaTime; a tween whose object was
	/// destroyed is dropped; a finished one is removed, takes its final value and completes.
	/// </summary>
	internal static void update()
	{
		foreach (LTDescr d in tweens.ToArray())
		{
			if (d.paused || !tweens.Contains(d))
				continue;
			if (d.target == null)
			{
				tweens.Remove(d);
				continue;
			}
			d.passed += Time.deltaTime;
			float t = d.time > 0 ? Math.Min(d.passed / d.time, 1f) : 1f;
			if (t >= 1)
				tweens.Remove(d);
			d.apply(d.easeInOutSine ? -0.5f * (MathF.Cos(MathF.PI * t) - 1) : t);
			if (t >= 1 && d.onComplete != null)
				d.onComplete();
		}
	}
}

/// <summary>
/// The hidden object whose Update advances the tweens.
/// </summary>
public class LeanTweenUpdater : MonoBehaviour
{
	void Update()
	{
		LeanTween.update();
	}
}
