/*
 * Holds the screen-wide effects singleton, a pool of loot pop-ups, and a set of static tweens that
 * move, rotate and scale any GameObject relative to its resting transform. The first time a tween
 * or ResetObject sees an object, GetRest records its local position, rotation and scale, and every
 * later tween on that object is measured from that record. Each tween bumps a per-object version
 * number and then runs as a coroutine that stops quietly once a newer tween or ResetObject has
 * changed the version. Both dictionaries are static and keyed by GameObject, so they are shared by
 * every caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screen-wide effects layer: the tutorial finder arrow and loot pop-ups, plus the slide, stamp and
/// rotate tweens the other screens use to bring their widgets in and out.
/// </summary>
public class EffectsUIController : GUIController {
	/// <summary>
	/// Selects which tween Animate runs; slides move along the local x axis and StampIn shrinks the
	/// object onto its rest scale.
	/// </summary>
	public enum EffectType {
		SlideInFromRight,
		SlideOutToRight,
		SlideInFromLeft,
		SlideOutToLeft,
		StampIn,
	}

	/// <summary>
	/// Horizontal slide offset in local units: positive for right, negative for left.
	/// </summary>
	private const float SLIDE_DISTANCE = 400f;
	/// <summary>
	/// Factor applied to the rest scale to get StampIn's starting scale.
	/// </summary>
	private const float STAMP_SCALE = 3f;

	public GameObject finder;
	public LootEffect lootEffectPrefab;

	private static EffectsUIController instance;
	public static EffectsUIController Instance {
		// Falls back to a GUIControllers lookup when Awake has not yet set the field, then caches
		// the result.
		get { return instance ?? (instance = GUIControllers.GetController<EffectsUIController>()); }
	}

	/// <summary>
	/// The local transform recorded by GetRest the first time it sees an object; tweens and
	/// ResetObject return objects to it.
	/// </summary>
	private struct Rest {
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
	}

	private static readonly Dictionary<GameObject, Rest> restStates = new Dictionary<GameObject, Rest>();
	/// <summary>
	/// Latest tween number per object; a running RunTween stops once the stored number differs from
	/// the one it started with.
	/// </summary>
	private static readonly Dictionary<GameObject, int> tweenVersions = new Dictionary<GameObject, int>();
	/// <summary>
	/// Finished loot effects that are waiting to be reused.
	/// </summary>
	private readonly Stack<LootEffect> idleLootEffects = new Stack<LootEffect>();

	private void Awake() {
		instance = this;
	}

	public void ShowFinder(bool show) {
		if (finder != null) {
			finder.SetActive(show);
		}
	}

	public void SpawnLootEffect(Vector3 position, int amount, LootEffect.LootType lootType, LootEffect.AnimType animType) {
		if (lootEffectPrefab == null) {
			return;
		}
		// Reuses a pooled effect when one is idle and otherwise instantiates the prefab; the
		// callback passed to Activate pushes the finished effect back onto the stack for the next
		// spawn.
		LootEffect effect = idleLootEffects.Count > 0 ? idleLootEffects.Pop() : (LootEffect)Instantiate(lootEffectPrefab);
		effect.Activate(position, lootType, animType, amount, done => idleLootEffects.Push(done));
	}

	/// <summary>
	/// time defaults to 0.3 seconds; slides use an x offset of plus or minus SLIDE_DISTANCE, and
	/// StampIn keeps the rest position and rotation.
	/// </summary>
	public static void Animate(GameObject go, EffectType effectType, float time = 0.3f, Action<GameObject> onDone = null) {
		switch (effectType) {
		case EffectType.SlideInFromRight:
			SlideInFrom(go, time, new Vector3(SLIDE_DISTANCE, 0f, 0f), onDone);
			break;
		case EffectType.SlideOutToRight:
			SlideOutTo(go, time, new Vector3(SLIDE_DISTANCE, 0f, 0f), onDone);
			break;
		case EffectType.SlideInFromLeft:
			SlideInFrom(go, time, new Vector3(-SLIDE_DISTANCE, 0f, 0f), onDone);
			break;
		case EffectType.SlideOutToLeft:
			SlideOutTo(go, time, new Vector3(-SLIDE_DISTANCE, 0f, 0f), onDone);
			break;
		case EffectType.StampIn:
			Rest rest = GetRest(go);
			go.SetActive(true);
			// Scale runs from the rest scale times STAMP_SCALE down to the rest scale, so a rest
			// scale of (1,1,1) starts at (3,3,3).
			Tween(go, time, rest.position, rest.position, rest.rotation, Vector3.zero, Vector3.zero, rest.scale * STAMP_SCALE, rest.scale, onDone);
			break;
		}
	}

	/// <summary>
	/// Shows the object and slides it from its resting place plus the offset back to its resting place.
	/// </summary>
	public static void SlideInFrom(GameObject go, float time, Vector3 offset, Action<GameObject> onDone = null) {
		Rest rest = GetRest(go);
		go.SetActive(true);
		// Because Tween applies t = 0 right away, the object appears at the offset position in the
		// same frame it is activated. For example, with rest x = 0, SlideInFromRight starts at x =
		// 400 and eases to 0.
		Tween(go, time, rest.position + offset, rest.position, rest.rotation, Vector3.zero, Vector3.zero, rest.scale, rest.scale, onDone);
	}

	/// <summary>
	/// Slides the object from where it is to its resting place plus the offset; hiding it is left to onDone.
	/// </summary>
	public static void SlideOutTo(GameObject go, float time, Vector3 offset, Action<GameObject> onDone = null) {
		Rest rest = GetRest(go);
		Transform t = go.transform;
		// Starts from the current local transform rather than the rest state, so a slide-out that
		// interrupts a slide-in continues from wherever the object stands. Scale and rotation stay
		// as they are.
		Tween(go, time, t.localPosition, rest.position + offset, t.localRotation, Vector3.zero, Vector3.zero, t.localScale, t.localScale, onDone);
	}

	public static void RotateIn(GameObject go, float time, Vector3 fromEuler) {
		Rest rest = GetRest(go);
		go.SetActive(true);
		// Rotation eases from rest rotation times fromEuler back to the rest rotation while
		// position and scale stay at rest; no completion callback is taken.
		Tween(go, time, rest.position, rest.position, rest.rotation, fromEuler, Vector3.zero, rest.scale, rest.scale, null);
	}

	public static void RotateOut(GameObject go, float time, Vector3 toEuler, Action<GameObject> onDone) {
		Rest rest = GetRest(go);
		Transform t = go.transform;
		// Position and scale stay where they are, but rotation starts from the rest rotation, not
		// the current one, and eases to rest times toEuler.
		Tween(go, time, t.localPosition, t.localPosition, rest.rotation, Vector3.zero, toEuler, t.localScale, t.localScale, onDone);
	}

	/// <summary>
	/// Stops any tween on the object and puts it back at its resting place.
	/// </summary>
	public static void ResetObject(GameObject go) {
		Rest rest = GetRest(go);
		// Bumping the version makes any running tween on this object stop on its next frame
		// without calling its onDone.
		NextVersion(go);
		go.transform.localPosition = rest.position;
		go.transform.localRotation = rest.rotation;
		go.transform.localScale = rest.scale;
	}

	private static Rest GetRest(GameObject go) {
		Rest rest;
		// Only the first call records the transform; later calls return that same record even if
		// the object has since moved.
		if (!restStates.TryGetValue(go, out rest)) {
			rest = new Rest { position = go.transform.localPosition, rotation = go.transform.localRotation, scale = go.transform.localScale };
			restStates[go] = rest;
		}
		return rest;
	}

	private static int NextVersion(GameObject go) {
		int version;
		// A missing key leaves version at 0, so an object's first tween gets version 1.
		tweenVersions.TryGetValue(go, out version);
		tweenVersions[go] = ++version;
		return version;
	}

	private static void Tween(GameObject go, float time, Vector3 fromPos, Vector3 toPos, Quaternion baseRot, Vector3 fromEuler, Vector3 toEuler, Vector3 fromScale, Vector3 toScale, Action<GameObject> onDone) {
		int version = NextVersion(go);
		// The start pose is applied immediately, so the object never shows its old pose for a
		// frame after a tween begins.
		Apply(go, 0f, fromPos, toPos, baseRot, fromEuler, toEuler, fromScale, toScale);
		// A zero or negative duration jumps straight to the end pose and calls onDone
		// synchronously, without starting a coroutine.
		if (time <= 0f) {
			Apply(go, 1f, fromPos, toPos, baseRot, fromEuler, toEuler, fromScale, toScale);
			if (onDone != null) {
				onDone(go);
			}
			return;
		}
		// The coroutine runs on SimpleWaitAFrameThenCallback.instance, so these static methods
		// need no controller instance.
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(RunTween(go, version, time, fromPos, toPos, baseRot, fromEuler, toEuler, fromScale, toScale, onDone));
	}

	private static IEnumerator RunTween(GameObject go, int version, float time, Vector3 fromPos, Vector3 toPos, Quaternion baseRot, Vector3 fromEuler, Vector3 toEuler, Vector3 fromScale, Vector3 toScale, Action<GameObject> onDone) {
		float elapsed = 0f;
		while (elapsed < time) {
			// Waits one frame before each step, because Tween has already applied the t = 0 pose.
			yield return null;
			// Stops without calling onDone if the object has been destroyed or if a newer tween or
			// ResetObject has taken it over.
			if (go == null || tweenVersions[go] != version) {
				yield break;
			}
			elapsed += Time.deltaTime;
			// Clamping makes the last step land exactly on the end pose. For example, with time
			// 0.3 and elapsed 0.32, t becomes 1.
			Apply(go, Mathf.Clamp01(elapsed / time), fromPos, toPos, baseRot, fromEuler, toEuler, fromScale, toScale);
		}
		// onDone runs only when the tween completes without being taken over.
		if (onDone != null) {
			onDone(go);
		}
	}

	private static void Apply(GameObject go, float t, Vector3 fromPos, Vector3 toPos, Quaternion baseRot, Vector3 fromEuler, Vector3 toEuler, Vector3 fromScale, Vector3 toScale) {
		// Quadratic ease-out: t = 0.5 gives 0.75, so movement starts fast and slows toward the
		// end.
		float eased = 1f - (1f - t) * (1f - t);
		go.transform.localPosition = Vector3.Lerp(fromPos, toPos, eased);
		// The interpolated Euler offset is multiplied on the right of the base rotation, so it
		// turns about the axes of the base orientation.
		go.transform.localRotation = baseRot * Quaternion.Euler(Vector3.Lerp(fromEuler, toEuler, eased));
		go.transform.localScale = Vector3.Lerp(fromScale, toScale, eased);
	}
}
