/*
 * Hands a turret's swivel and gun transforms and its attack and reload animations to an Attacker
 * found through Util.GetComponentInParent, then turns it to face away from the command center.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
    public Transform swivelTransform;
    public Transform gunTransform;
    public Animation animationParent;
    public AnimationClip attackAnimation;
    public AnimationClip reloadAnimation;
    private Attacker attacker;

    void Start()
    {
        attacker = Util.GetComponentInParent<Attacker>(gameObject, false);
        if (attacker != null)
        {
            attacker.SetPivotTransform(swivelTransform);
            attacker.SetAimTransform(gunTransform);
            attacker.SetAnimations(animationParent, attackAnimation, reloadAnimation);
        }
        LookOutward();
    }

    private void LookOutward()
    {
        if (attacker != null)
        {
            var commandCenterLoc = Vector3.zero;
            foreach (var placeable in GridSpace.Instance.GridObjects)
            {
                if (Util.HasTag(placeable.me.Properties.itemTags, ItemTags.CommandCenter))
                {
                    commandCenterLoc = placeable.me.GetHitboxCenter();
                    break;
                }
            }
            // Points from the command center to the turret, scaled to length 1000 with height
            // fixed at 2; e.g. a turret at (10,0,0) with the center at the origin gives
            // (1000,2,0). With no command center found, the origin is used.
            var searchDirection = (transform.position - commandCenterLoc).normalized * 1000.0f;
            searchDirection.y = 2.0f;
            attacker.LookAtTarget(searchDirection);
        }
    }
}
