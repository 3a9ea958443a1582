/*
 * Holds serializable display settings for a map object and builds its art. LoadArt picks the
 * normal or destroyed display, parents the art under the given transform, and fits an optional
 * trigger hitbox to it. Model prefabs take a uniform scale and their configured rotation. Every
 * other display type takes the sprite path, which applies its SpriteScale and, for a UISprite, a
 * draw depth and a rotation based on the billboard rotation.
 */
using System;
using UnityEngine;


[Serializable]
public class MapDisplayableStaticProperties
{
    public float destroyedStateDelay;
    public bool hideWhenDestroyed;
    public bool hideFromEnemies;

    public ItemDisplayProperties display;
    public ItemDisplayProperties displayDestroyed;

    /// <summary>
    /// Box used for the hitbox in its own local space: centred on its origin with a 1×1×1 size
    /// unless set otherwise.
    /// </summary>
    public Vector3 hitCenter = Vector3.zero;
    public Vector3 hitSize = Vector3.one;

    public bool syncWithExplosion = true;

    public GameObject LoadArt(Transform parent, BoxCollider hitbox, bool destroyed = false)
    {
        // The destroyed flag only selects which display settings to build; every later step treats
        // the two alike.
        ItemDisplayProperties itemDisplay = destroyed ? this.displayDestroyed : this.display;
        GameObject artObj = itemDisplay.GetArt();
        // If GetArt gives nothing, the hitbox is left as it was and null is returned.
        if (artObj != null)
        {
            artObj.transform.parent = parent;
            artObj.transform.localPosition = itemDisplay.offset;
            artObj.transform.localRotation = (itemDisplay.displayType == ItemDisplayProperties.DisplayType.SpritePrefab) ? Util.billboardRotation : Quaternion.Euler(itemDisplay.rotation);
            

            if (itemDisplay.displayType == ItemDisplayProperties.DisplayType.ModelPrefab)
            {
                artObj.transform.localScale = Vector3.one * itemDisplay.Scale;
                if (hitbox != null)
                {
                    hitbox.transform.localRotation = Quaternion.identity;
                    hitbox.size = hitSize;
                    hitbox.center = hitCenter;
                    // Only model art moves the hitbox onto the art's world position; in the sprite
                    // branch the hitbox keeps its own position.
                    hitbox.transform.position = artObj.transform.position;
                    hitbox.isTrigger = true;
                }
            }
            else
            {
                SpriteScale spriteScale = artObj.GetComponent<SpriteScale>();
                if (spriteScale != null)
                {
                    spriteScale.SetScale(itemDisplay.Scale);
                    SpriteScale.FixScale(spriteScale);
                }

                if (hitbox != null)
                {
                    hitbox.transform.localRotation = Quaternion.identity;
                    hitbox.size = hitSize;
                    hitbox.center = hitCenter;
                    hitbox.isTrigger = true;
                }

                UISprite uiSprite = artObj.GetComponent<UISprite>();
                if (uiSprite != null)
                {
                    uiSprite.panel.SetDirty();
                    Placeable placeable = Util.GetComponentInParent<Placeable>(artObj, false);
                    if (placeable != null)
                    {
                        // Depth is taken from GridSpace for the Placeable found by
                        // Util.GetComponentInParent; sprite art with no Placeable keeps its depth
                        // and only gets the billboard rotation.
                        uiSprite.depth = GridSpace.Instance.GetDepth(placeable);
                        if (itemDisplay.flat)
                        {
                            // Flat sprites are stretched to twice their height and tipped 55
                            // degrees about x on top of the billboard rotation, e.g. a local scale
                            // of (1, 1, 1) becomes (1, 2, 1).
                            Vector3 scale = (uiSprite.transform.localScale);
                            scale.y *= 2.0f;
                            uiSprite.transform.localScale = scale;
                            uiSprite.transform.localRotation = Util.billboardRotation * Quaternion.Euler(55, 0, 0);
                        }
                        else
                        {
                            uiSprite.transform.rotation = Util.billboardRotation;
                        }
                    }
                    else
                    {
                        uiSprite.transform.rotation = Util.billboardRotation;
                    }
                }
            }
        }
        return artObj;
    }
}
