/*
 * A floating loot marker that shows a loot sprite and a "+count" label at a world position, then
 * hides itself when its animation clip ends. Activate stops any running clip, resets state, places
 * the object, fills the label and sprite, starts one of three clips and only then enables the
 * object. While a Bounce is active, Update drifts the marker along a direction taken in turn from
 * a static list, and every frame it turns the marker to the shared billboard rotation. An
 * animation event calls DoneAnimating, and the resulting disable fires the caller's callback.
 */
using UnityEngine;
using System;

public class LootEffect : MonoBehaviour
{
	public enum LootType
	{
		Scrap,
		Oil,
		CashMoney,
		XP,
		EquipmentCommon,
		EquipmentUncommon,
		EquipmentRare
	}
	
	public enum AnimType
	{
		Bounce,
		Eject,
		Appear
	}
	
	public LootEffectSprite lootSprite;
	public UILabel label;
	public AnimationClip bounceAnim;
	public AnimationClip ejectAnim;
    public AnimationClip appearAnim;
	
	/// <summary>
	/// Four directions on the XZ plane, normalized at use, that successive Bounce activations take
	/// in turn so markers spawned together spread apart.
	/// </summary>
	private static Vector3[] ms_bounceVectors = new Vector3[] { new Vector3(1,0,0.5f), new Vector3(1,0,-0.5f), new Vector3(0.5f,0,-1), new Vector3(-0.5f,0,-1) };
	private static Vector3 ms_ejectVector = new Vector3(1,0,-1);
	
	/// <summary>
	/// Shared by all instances; any active effect's LateUpdate sets it back to 0, so the fan-out
	/// starts again from the first direction each frame.
	/// </summary>
	private static int ms_bounceIndex = 0;
	
	private System.Action<LootEffect> OnDeactivate;
	private bool isBouncing = false;
	private Vector3 bounceVector = Vector3.zero;
	
	private void Awake()
	{
		AddClip(bounceAnim, 1.2f);
		AddClip(ejectAnim, 1);
        AddClip(appearAnim, 1);
	}
	private void AddClip(AnimationClip clip, float speed)
	{
		if (clip != null)
		{
			animation.AddClip(clip, clip.name);
			animation[clip.name].speed = speed;
		}
	}
	
	public void Activate(Vector3 pos, LootType lootType, AnimType animType, int lootCount, Action<LootEffect> onDeactivateCallback = null)
	{
		OnDeactivate = onDeactivateCallback;
		// Cleared before the branch so a reused marker from an earlier Bounce does not keep
		// drifting under another clip.
		isBouncing = false;
		
		animation.Stop();
		
		if (animType == AnimType.Bounce)
		{
			isBouncing = true;
			
			bounceVector = ms_bounceVectors[ms_bounceIndex].normalized;
			ms_bounceIndex++;
			
			// Wraps after the last entry, so a fifth bounce in the same frame reuses the first
			// direction.
			if (ms_bounceIndex >= ms_bounceVectors.Length)
			{
				ms_bounceIndex = 0;	
			}
			
			animation.Play(bounceAnim.name);
		}
		else if (animType == AnimType.Eject)
		{
			bounceVector = ms_ejectVector.normalized;
			
			animation.Play(ejectAnim.name);
		}
		else if (animType == AnimType.Appear)
		{
			animation.Play(appearAnim.name);
		}
		
		transform.position = pos;
		// A count of 5 gives "+5"; zero or a negative count leaves the label empty.
		label.text = (lootCount>0) ? "+" + lootCount.ToString() : string.Empty;
		lootSprite.SetSprite(lootType);
		
		gameObject.SetActive(true);
	}
	
	private void OnDisable()
	{
		// Runs on any disable, not only the one from DoneAnimating, and does nothing if Activate
		// got no callback.
		if (OnDeactivate != null)
		{
			OnDeactivate(this);
		}
	}
	
	private void Update()
	{
		if (isBouncing)
		{
			// A unit vector times 2, so the marker drifts two local units per second, scaled by
			// frame time.
			transform.localPosition += bounceVector * 2f * Time.deltaTime;
		}
		
		transform.rotation = Util.billboardRotation;
	}
	
	private void LateUpdate()
	{
		ms_bounceIndex = 0;
	}
	
	public void StopBouncing()
	{
		isBouncing = false;
	}
	
	//animation events:
	public void DoneAnimating()
	{
		// Hiding the object triggers OnDisable, which passes this effect to the callback given to
		// Activate.
		gameObject.SetActive(false);
	}
}
