/*
 * Owns the art object a map item displays: it loads the art from the item's properties, swaps
 * between intact and destroyed versions, applies mirroring to the art and hitbox, and registers
 * shadows. ResetArt is the single rebuild path used by FactoryReset and ShowFixed and, for
 * destroyed art, by ShowDestroyed. Show toggles visibility together with ambient effects.
 */
using UnityEngine;

public class MapDisplayable : ItemInstanceComponent {
    public Transform artParent;
    public BoxCollider hitbox;

    /// <summary>
    /// Set in Bootstrap and refreshed in ResetArt when the item's properties object changes.
    /// </summary>
    private ItemStaticProperties _cachedItemProps;
    private GameObject _artInstance;
    public GameObject ArtInstance {
        get {
            return _artInstance;
        }
    }

    protected override void Bootstrap(SerializedItemInstance serializedItem) {
        _cachedItemProps = me.Properties;
    }

    protected override void FactoryReset(SerializedItemInstance serializedItem) {
        // The saved needsRepair flag takes precedence when a saved item is given, so a broken item
        // is rebuilt with destroyed art.
        ResetArt(serializedItem != null ? serializedItem.needsRepair : me.NeedsRepair);
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem) {
    }

    void Start() {
        // Items flagged hideFromEnemies are hidden while the staging, attack or replay state is
        // active.
        if (me.Properties.MapDisplayable.hideFromEnemies) {
            if (State.stateIsActiveAsLeafOrBranch(StagingState.instance) ||
                State.stateIsActiveAsLeafOrBranch(AttackState.instance) ||
                State.stateIsActiveAsLeafOrBranch(ReplayState.instance)) {
                Show(false);
            }
        }
    }

    public void ShowFixed() {
        ResetArt(false);
    }

    /// <summary>
    /// The ambient effect is toggled even when there is no art to hide.
    /// </summary>
    public void Show(bool show) {
        if (me.effects != null) {
            me.effects.PlayAmbient(show);
        }

        if (_artInstance != null) {
            _artInstance.SetActive(show);
        }
    }

    public bool ShowHalfDestroyed() {
        return ShowDestroyed(halfDestroyed: true);
    }

    /// <summary>
    /// Returns true when a full destroy hides the item entirely; otherwise returns whether any art
    /// remains after the swap.
    /// </summary>
    public bool ShowDestroyed(bool halfDestroyed = false) {
        RemoveShadow();
        if (!halfDestroyed && me.Properties.MapDisplayable.hideWhenDestroyed) {
            if (_artInstance != null) {
                GameObject.DestroyImmediate(_artInstance);
            }
            Show(false);
            return true;
        }

        // Art carrying SpriteLocomotion is left in place instead of being swapped for destroyed
        // art.
        if (_artInstance != null && _artInstance.GetComponent<SpriteLocomotion>() == null) {
            ResetArt(true);
        }

        return (_artInstance != null);
    }

    private void ResetArt(bool destroyed) {
        if (me == null || me.Properties == null) { return; }

        if (_cachedItemProps != me.Properties) {
            _cachedItemProps = me.Properties;
        }

        // The old art is destroyed before the new load so only one art instance exists under the
        // item.
        if (_artInstance != null) {
            DestroyImmediate(_artInstance);
        }

        // Art goes under artParent when set, else this transform; the destroyed flag selects the
        // destroyed variant.
        _artInstance = me.Properties.MapDisplayable.LoadArt((artParent != null) ? artParent : this.transform, hitbox, destroyed);

        if (_artInstance != null) {
            GenerateShadow();

            if (me.Properties.isPlaceable) {
                if (me.Properties.Placeable.mirrorable) {
                    SerializedItemInstance serializedItem = me.getSerializedVersion();
                    if (serializedItem != null) {
                        // The freshly loaded art has the saved mirroring applied again.
                        Mirror(serializedItem.mirrored, destroyed);
                    }
                }

                // reset layer ordering when item is destroyed
                if (destroyed && me.Properties.MapDisplayable.displayDestroyed.flat) {
                    UISprite sprite = _artInstance.GetComponentInChildren<UISprite>();
                    if (sprite != null) {
                        // Lowering the depth by 5000 draws flat destroyed art beneath other
                        // sprites; the panel is refreshed to apply it.
                        sprite.depth -= 5000;
                        sprite.panel.Refresh();
                    }
                }

                // move turret hitbox
                if (hitbox != null && Util.HasTag(me.Properties.itemTags, ItemTags.Turret)) {
                    // Centres the turret hitbox on its footprint; example: a 3 by 2 footprint
                    // gives (1.5, 0, 1).
                    hitbox.transform.localPosition = new Vector3(me.Properties.Placeable.gridWidth * 0.5f, 0f, me.Properties.Placeable.gridLength * 0.5f);
                }
            }
        }

        Show(true);
    }

    public void Mirror(bool m, bool destroyed = false) {
        if (_artInstance == null) {
            return;
        }

        Vector3 scale = _artInstance.transform.localScale;
        // Broken, dead or destroyed items take their offset from the destroyed display settings.
        ItemDisplayProperties display = (me.NeedsRepair || me.IsDead || destroyed) ? me.Properties.MapDisplayable.displayDestroyed : me.Properties.MapDisplayable.display;
        Vector3 pos = display.offset;
        // Taking the absolute value first makes repeated calls set the sign rather than flip it
        // back and forth.
        scale.x = Mathf.Abs(scale.x) * (m ? -1 : 1);

        // Example: width 3 and length 1 give a difference of 2, so the offset becomes (-1, 0, 1).
        Vector3 diffOffset = Vector3.one * (me.Properties.Placeable.gridWidth - me.Properties.Placeable.gridLength);
        diffOffset.x *= -0.5f;
        diffOffset.y = 0;
        diffOffset.z *= 0.5f;

        if (m) {
            pos += diffOffset;
        }

        _artInstance.transform.localScale = scale;
        _artInstance.transform.localPosition = pos;

        UISprite sprite = _artInstance.GetComponentInChildren<UISprite>();
        if (sprite != null) {
            sprite.panel.Refresh();
        }

        if (hitbox != null) {
            Vector3 hitSize = me.Properties.MapDisplayable.hitSize;
            Vector3 hitCenter = me.Properties.MapDisplayable.hitCenter;
            // Mirroring also moves the hitbox centre by the same offset and swaps its x and z
            // sizes to match the flipped footprint.
            if (m) {
                hitCenter += diffOffset;
                float temp = hitSize.x;
                hitSize.x = hitSize.z;
                hitSize.z = temp;
            }
            hitbox.size = hitSize;
            hitbox.center = hitCenter;
        }
    }

    private void GenerateShadow() {
        // Walls never register shadows; RemoveShadow skips them the same way.
        if (!Util.HasTag(me.Properties.itemTags, ItemTags.Wall)) {
            if (_artInstance != null && Shadows.Instance != null) {
                ShadowInstance shadow = _artInstance.GetComponentInChildren<ShadowInstance>();
                if (shadow != null) {
                    Shadows.Instance.AddShadow(shadow);
                    Shadows.Instance.Generate();
                }
            }
        }
    }

    private void RemoveShadow() {
        if (!Util.HasTag(me.Properties.itemTags, ItemTags.Wall)) {
            if (Shadows.Instance != null) {
                Shadows.Instance.DoRemove();
            }
        }
    }
}
