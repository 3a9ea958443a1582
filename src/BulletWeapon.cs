using UnityEngine;

/// <summary>
/// Fires instant bullets from the current point of attack; the Attacker applies the damage when
/// they land. A wall in the line of fire takes the hit instead (recorded in the attack tracker).
/// </summary>
public class BulletWeapon : Weapon
{
    public ParticleSystem muzzleFlash;

    public override void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        if (target == null)
        {
            return;
        }

        Vector3 startPos = currentPointOfAttack.position;
        CheckObstacleImpact(startPos, target.GetHitboxCenter(), attackTracker);
        if (muzzleFlash != null)
        {
            muzzleFlash.transform.position = startPos;
            muzzleFlash.Play();
        }
        NextPointOfAttack();
    }
}
