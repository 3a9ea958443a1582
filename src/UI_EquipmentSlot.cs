using System;
using UnityEngine;

/// <summary>
/// One equipment slot of a building: locked until a level, empty, or showing the equipped item.
/// </summary>
public class UI_EquipmentSlot : MonoBehaviour {
	public UISprite itemIcon;
	public GameObject lockedParent;
	public UILabel lockedLabel;

	public Action<UI_EquipmentSlot> Clicked;

	public int Slot { get; private set; }
	public ItemStaticProperties Properties { get; private set; }
	public bool Locked { get; private set; }

	public void Init(int slot) {
		Slot = slot;
	}

	public void Lock(bool locked, string message) {
		Locked = locked;
		lockedParent.SetActive(locked);
		lockedLabel.text = message;
	}

	public void Equip(ItemStaticProperties equipment) {
		Properties = equipment;
		itemIcon.gameObject.SetActive(equipment != null);
		if (equipment != null) {
			itemIcon.spriteName = equipment.Shoppable.display.spriteName;
		}
	}

	void OnClick() {
		if (Clicked != null) {
			Clicked(this);
		}
	}
}
