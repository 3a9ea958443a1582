/*
 * Plays a particle system as the visible part of an attack, in one of two modes. ConfigureWeapon
 * must run first, because it creates the effect once under the weapon and sizes it from the item's
 * equipped properties. In oneShot mode, each Attack moves the effect to the current point of
 * attack, aims it at the target and plays one burst, then advances the point of attack. Otherwise
 * BeginAttack and EndAttack start and stop a continuous stream fixed to the point of attack chosen
 * at configuration.
 */
using UnityEngine;

public class ParticleWeapon : Weapon
{
    public GameObject attackParticlePrefab;
    public bool oneShot = false;
    public bool stretches = false;
    private ParticleSystem shotParticle;

    public override void ConfigureWeapon(ItemInstance itemInstance)
    {
        base.ConfigureWeapon(itemInstance);

        if (attackParticlePrefab != null)
        {
            GameObject particleInstance = Instantiate(attackParticlePrefab) as GameObject;
            Util.Parent(particleInstance.transform, transform);
            shotParticle = particleInstance.GetComponentInChildren<ParticleSystem>();
            if (shotParticle != null)
            {
                // Particle speed comes from the item's weapon speed. The lifetimes below are
                // derived from this speed.
                shotParticle.startSpeed = itemInstance.EquippedProperties.WeaponSpeed;
                if (!oneShot)
                {
                    // The continuous stream is re-parented onto the point of attack, so it follows
                    // that transform. Aiming one unit along its forward direction points the
                    // stream the same way the point faces.
                    Util.Parent(shotParticle.transform, currentPointOfAttack);
                    shotParticle.transform.localPosition = Vector3.zero;
                    shotParticle.transform.LookAt(currentPointOfAttack.position + currentPointOfAttack.forward);
                    // Lifetime is range divided by speed, so particles fade at attack range. For
                    // example, range 12 and speed 4 give a lifetime of 3 s.
                    shotParticle.startLifetime = itemInstance.EquippedProperties.AttackRange / shotParticle.startSpeed;
                }
                if (stretches)
                {
                    // When both flags allow it, this overrides the zero local position set above.
                    // The emitter moves forward by an eighth of the speed, so speed 8 puts it 1
                    // unit ahead.
                    shotParticle.transform.localPosition = Vector3.forward * (0.125f * shotParticle.startSpeed);
                }
            }
        }
    }

    public override void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        if (oneShot && target != null && shotParticle != null)
        {
            Vector3 targetPos = target.GetHitboxCenter();
            shotParticle.transform.position = currentPointOfAttack.position;
            shotParticle.transform.LookAt(targetPos);
            // Lifetime equals the time to impact, so the burst reaches the target as it expires.
            shotParticle.startLifetime = timeToImpact;
            shotParticle.Play();
            NextPointOfAttack();
        }
    }

    public override void BeginAttack(ItemInstance target)
    {
        if (!oneShot && shotParticle != null)
        {
            shotParticle.Play();
        }
    }

    public override void EndAttack()
    {
        if (!oneShot && shotParticle != null)
        {
            shotParticle.Stop();
        }
    }
}
