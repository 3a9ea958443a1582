/*
 * Loot popup: Go activates it, picks the sprite and text for the item, and registers OnClose as
 * the back-button action. The close button and the back button both close through OnClose, which
 * unregisters that action again.
 */
using UnityEngine;

public class UI_LootPreviewPopup : MonoBehaviour
{
    public UILabel title;
    public UILabel text;
    public UIBasicButton closeButton;
    public UISprite lootSprite;
    public UILabel lootName;
    public UI_RarityIcon rarityIcon;
    
    public void Go(ItemStaticProperties props)
    {
        gameObject.SetActive(true);
        closeButton.Clicked = OnCloseButton;
        
        bool isSuperPype = false;
        // If the reward's first involved contract item is equipment, its sprite is shown instead
        // of the item's own, and the item gets the equipment text and rarity icon even when it
        // isn't equipment itself.
        if (props.Reward.involvedInContract != null 
            && props.Reward.involvedInContract.Count > 0 
            && props.Reward.involvedInContract[0] != null
            && props.Reward.involvedInContract[0].Equipment.isEquipment)
        {
            lootSprite.spriteName = props.Reward.involvedInContract[0].Shoppable.display.spriteName;
            lootSprite.transform.localPosition = props.Reward.involvedInContract[0].Shoppable.display.offset;
            isSuperPype = true;
        }
        else
        {
            lootSprite.spriteName = props.Shoppable.display.spriteName;
            lootSprite.transform.localPosition = props.Shoppable.display.offset;
        }

        if (props.Equipment.isEquipment || isSuperPype)
        {
            text.text = "You got new loot!\n\nEquip it before heading into battle!";
            rarityIcon.gameObject.SetActive(true);
            rarityIcon.SetRarity(props.itemId.rarity);
        }
        else
        {
            text.text = props.itemId.Description;
            rarityIcon.gameObject.SetActive(false);
        }
        
        
        // Runs after the sprite name is set, so the sizing follows the chosen sprite.
        lootSprite.MakePixelPerfect();
        lootName.text = props.itemId.Name;
        
        InputManager.Instance.PushBackButtonAction(OnClose);
    }

    void OnClose()
    {
        InputManager.Instance.PopBackButtonAction(OnClose);
        gameObject.SetActive(false);
    }
    
    void OnCloseButton(UIBasicButton obj)
    {
        OnClose();
    }
}
