/*
 * Shows a ground marker as either an attack or a move indicator, can keep it pinned to a moving
 * transform, and fades in a vision area. ShowAttack and ShowMove activate the object, switch
 * between the two child markers and reset the fade timer t. RevealTarget enables the vision
 * renderer. From then on Update raises t toward 1 each frame and writes it into the alpha of a
 * material copy, which Awake creates and OnDestroy destroys. HideAll deactivates everything and
 * drops the follow target.
 */
using UnityEngine;

public class GroundClickTarget : MonoBehaviour {

	public GameObject AttackTarget;
	public GameObject MoveTarget;
	public GameObject AttackProjected;

	public Renderer VisionArea;
	public UISprite AttackOverlay;
	public UISprite MoveOverlay;
	public UISprite AttackColorOverlay;

	public Color AttackingColor;
	public Color SelectionColor;

	private Vector3 followOffset = Vector3.zero;

	/// <summary>
	/// Taken from Renderer.material, which gives this renderer its own material instance, so fading
	/// its alpha leaves the shared asset unchanged.
	/// </summary>
	private Material revealMat;
	private Transform isFollowing;
	/// <summary>
	/// Fade progress from 0 to 1. Show and hide calls reset it, and Update advances it only while
	/// VisionArea is enabled.
	/// </summary>
	private float t;
	
	public void ShowAttack(bool attacking)
	{
		gameObject.SetActive (true);
		MoveTarget.SetActive (false);
		AttackTarget.SetActive (true);

		if(attacking)
		{
			AttackColorOverlay.color = AttackingColor;
			// Tweens are restarted only outside replay playback, so a replay shows the colour
			// change without the animation.
			if (!ReplayPlayer.instance.isPlaying)
			{
				foreach (UITweener tween in AttackTarget.GetComponentsInChildren<UITweener>())
				{
					tween.Reset();
					tween.Play (true);
				}
			}
		}
		else
		{
			AttackColorOverlay.color = SelectionColor;
		}

		// The vision area stays hidden until RevealTarget is called, and because t is zeroed the
		// fade then starts again from fully transparent.
		VisionArea.enabled = false;
		t = 0;
	}

	public void ShowMove()
	{
		gameObject.SetActive (true);

		AttackTarget.SetActive (false);
		MoveTarget.SetActive (true);

		foreach (UITweener tween in MoveTarget.GetComponentsInChildren<UITweener>())
		{
			tween.Reset();
			tween.Play (true);
		}

		t = 0;
	}

	public void RevealTarget()
	{
		VisionArea.enabled = true;
		if (revealMat != null)
		{
			// Writes the current t at once so the material matches the fade state before the next
			// Update runs.
			revealMat.color = new Color (0, 0, 0, t);
		}
	}

	void OnTweenDone(UITweener obj)
	{
		// Deactivates only the object that carries the finished tween, not the whole marker.
		obj.gameObject.SetActive (false);
	}

	public void HideAll()
	{
		gameObject.SetActive (false);
		VisionArea.enabled = false;
		t = 0;
		isFollowing = null;
	}

	void Awake ()
	{
		revealMat = VisionArea.material;
		revealMat.color = Color.clear;
	}

	public void SetAttackScale(float s)
	{
		AttackProjected.transform.localScale = Vector3.one * s;
	}

	public void FollowTarget(Transform followParent, Vector3 offset)
	{
		isFollowing = followParent;
		followOffset = offset;
	}

	void OnDestroy()
	{
		Destroy(revealMat);
	}

	void Update()
	{
		// Spins the projected attack marker at 10 degrees per second around its local Z axis,
		// independent of frame rate.
		AttackProjected.transform.localRotation *= Quaternion.Euler(0, 0, Time.deltaTime * 10f);

		if (VisionArea.enabled)
		{
			// Example: half a second after RevealTarget the alpha is 0.5, and the clamp holds it
			// at 1 after a full second.
			t += Time.deltaTime;
			t = Mathf.Clamp01(t);
			revealMat.color = new Color(0, 0, 0, t);
		}

		if (isFollowing != null)
		{
			transform.position = isFollowing.position + followOffset;
		}
	}
}
