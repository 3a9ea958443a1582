// Stands in for NGUI 2.x UITweener and TweenScale (the game's modified copy, whose TweenScale has a finish callback).
// Tweens run on the frame loop's Update with the engine's Time.deltaTime.
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

	public Method method;
	public float duration = 1f;
	float mFactor;
	float mDirection = 1f;

	public void Reset()
	{
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	protected void Update()
	{
		mFactor += duration > 0f ? mDirection * Time.deltaTime / duration : mDirection;
		bool done = mFactor >= 1f || mFactor <= 0f;
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor, done);
		// The tween always stops at either end; NGUI's tweener also has Loop and PingPong styles,
		// which this one lacks.
		if (done)
		{
			enabled = false;
			OnFinished();
		}
	}

	void Sample(float factor, bool finished)
	{
		float f = factor;
		if (method == Method.EaseIn) f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
		else if (method == Method.EaseOut) f = Mathf.Sin(0.5f * Mathf.PI * f);
		else if (method == Method.EaseInOut) f = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
		OnUpdate(f, finished);
	}

	protected abstract void OnUpdate(float factor, bool finished);

	protected virtual void OnFinished() { }

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.duration = duration;
		tween.mDirection = 1f;
		tween.mFactor = 0f;
		tween.enabled = true;
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public Action<GameObject> callback;

	protected override void OnUpdate(float factor, bool finished)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}

	protected override void OnFinished()
	{
		if (callback != null) callback(gameObject);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Begin<TweenScale>(go, duration);
		tween.from = go.transform.localScale;
		tween.to = scale;
		if (duration <= 0f)
		{
			tween.OnUpdate(1f, true);
			tween.enabled = false;
		}
		return tween;
	}
}
