// Replacement for the LeanTween plug-in, written from the game's calls: tweens of position, scale,
// Euler rotation and an Image's alpha, and delayed calls. A hidden object advances them every
// frame; each lands exactly on its end value before its completion runs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	/// <summary>
	/// The stub knows only these five ease types; LeanTween's own enum has many more, such as the
	/// quad, sine, elastic and bounce families.
	/// </summary>
	linear,
	easeOutCubic,
	easeInCubic,
	easeOutBack,
	easeInBack,
}

public class LTDescr
{
	public int uniqueId;
	internal GameObject target;
	internal float time, passed;
	internal Func<Action<float>> init;
	internal Action<float> apply;
	internal Action onComplete;
	internal Func<float, float> ease = r => r;

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setEase(AnimationCurve curve)
	{
		ease = curve.Evaluate;
		return this;
	}

	public LTDescr setEase(LeanTweenType type)
	{
		const float s = 1.70158f;
		switch (type) {
		case LeanTweenType.easeOutCubic: ease = r => (r - 1) * (r - 1) * (r - 1) + 1; break;
		case LeanTweenType.easeInCubic: ease = r => r * r * r; break;
		case LeanTweenType.easeOutBack: ease = r => (r - 1) * (r - 1) * ((s + 1) * (r - 1) + s) + 1; break;
		case LeanTweenType.easeInBack: ease = r => r * r * ((s + 1) * r - s); break;
		default: ease = r => r; break;
		}
		return this;
	}
}

public class LeanTween : MonoBehaviour
{
	/// <summary>
	/// LeanTween itself keeps a fixed number of tween slots, set through LeanTween.init, while this
	/// list grows without limit.
	/// </summary>
	static List<LTDescr> tweens = new List<LTDescr>();
	static int lastId;
	static GameObject driver;

	/// <summary>
	/// The tween reads its start value when it first advances, as LeanTween does; init returns how
	/// a ratio of the way is applied.
	/// </summary>
	static LTDescr Add(GameObject target, float time, Func<Action<float>> init)
	{
		if (!driver) {
			driver = new GameObject("~LeanTween");
			driver.AddComponent<LeanTween>();
		}
		LTDescr tween = new LTDescr { uniqueId = ++lastId, target = target, time = time, init = init };
		tweens.Add(tween);
		return tween;
	}

	void Update()
	{
		foreach (LTDescr tween in tweens.ToArray()) {
			if (!tweens.Contains(tween))
				continue;
			if (tween.target == null && !ReferenceEquals(tween.target, null)) {
				tweens.Remove(tween);
				continue;
			}
			if (tween.apply == null)
				tween.apply = tween.init();
			tween.passed += Time.deltaTime;
			float ratio = tween.time > 0f ? Math.Min(1f, tween.passed / tween.time) : 1f;
			if (ratio < 1f) {
				tween.apply(tween.ease(ratio));
				continue;
			}
			tween.apply(1f);
			tweens.Remove(tween);
			if (tween.onComplete != null)
				tween.onComplete();
		}
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { Vector3 from = t.position; return r => t.position = r >= 1f ? to : from + (to - from) * r; });
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { Vector3 from = t.localPosition; return r => t.localPosition = r >= 1f ? to : from + (to - from) * r; });
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { Vector3 from = t.localScale; return r => t.localScale = r >= 1f ? to : from + (to - from) * r; });
	}

	public static LTDescr scaleX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { float from = t.localScale.x; return r => t.localScale = new Vector3(r >= 1f ? to : from + (to - from) * r, t.localScale.y, t.localScale.z); });
	}

	public static LTDescr scaleY(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { float from = t.localScale.y; return r => t.localScale = new Vector3(t.localScale.x, r >= 1f ? to : from + (to - from) * r, t.localScale.z); });
	}

	/// <summary>To the world Euler angles, each the shorter way round.</summary>
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { Action<Vector3> set = e => t.eulerAngles = e; return Turn(t.eulerAngles, to, set); });
	}

	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, time, () => { Action<Vector3> set = e => t.localEulerAngles = e; return Turn(t.localEulerAngles, to, set); });
	}

	static Action<float> Turn(Vector3 from, Vector3 to, Action<Vector3> set)
	{
		Vector3 near = new Vector3(from.x + Closest(from.x, to.x), from.y + Closest(from.y, to.y), from.z + Closest(from.z, to.z));
		return r => set(r >= 1f ? to : from + (near - from) * r);
	}

	static float Closest(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f)
			d -= 360f;
		else if (d < -180f)
			d += 360f;
		return d;
	}

	/// <summary>The alpha of the Image on the object.</summary>
	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		Image image = rectTransform.GetComponent<Image>();
		return Add(rectTransform.gameObject, time, () => {
			float from = image.color.a;
			return r => { Color c = image.color; c.a = r >= 1f ? to : from + (to - from) * r; image.color = c; };
		});
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(null, delayTime, () => r => { }).setOnComplete(callback);
	}

	/// <summary>Stops the tween without its completion.</summary>
	public static void cancel(int uniqueId)
	{
		tweens.RemoveAll(t => t.uniqueId == uniqueId);
	}
}
