/*
 * A billboard loot icon attached to a generating item that shows scrap or oil and plays appear or
 * eject effects. LateUpdate places it relative to the item after the item has moved each frame.
 */
using UnityEngine;

public class CollectIcon : MonoBehaviour {
    public UILabel lootLabel;
    public LootEffect lootEffect;

    private ItemInstance _owner;
    private LootEffect.LootType lootType;
    private void LateUpdate() {
        UpdatePosition();
    }

    private void UpdatePosition() {
        transform.rotation = Util.billboardRotation;
		// Sits at the item's center, pulled 5 units back along its facing and 4 units down.
		transform.localPosition = _owner.GetCenterOffset() + (transform.forward * -5) + (transform.up * -4);
    }

    public void AttachTo(ItemInstance item) {
        _owner = item;
        transform.parent = item.transform;
        UpdatePosition();

        gameObject.SetActive(true);

        lootLabel.text = string.Empty;

        // Scrap wins when the contract produces both.
        if (_owner.EquippedProperties.GeneratorContract.scrap > 0) {
            lootType = LootEffect.LootType.Scrap;
        } else if (_owner.EquippedProperties.GeneratorContract.oil > 0) {
            lootType = LootEffect.LootType.Oil;
        }

        lootEffect.lootSprite.SetSprite(lootType);
    }

    public void Notify() {
        lootEffect.Activate(Vector3.zero, lootType, LootEffect.AnimType.Appear, 0);
    }

    public void Collect() {
        // The eject effect receives the amount stored in the generator.
        lootEffect.Activate(Vector3.zero, lootType, LootEffect.AnimType.Eject, _owner.generator.generationContract.stored);
    }
}
