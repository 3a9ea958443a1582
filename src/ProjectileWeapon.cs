/*
 * Flies projectiles from the current point of attack to a target over timeToImpact seconds, each
 * in its own coroutine, so several can be in flight at once. Finished projectiles are deactivated
 * and kept in a queue for reuse. Each frame, the position comes from a velocity curve along the
 * straight line, optionally with a height curve for y. The segment moved since the last frame is
 * tested with CheckObstacleImpact, and flight stops early at a hit. At the end, one shared air or
 * ground impact effect plays, but only when the quality check passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileWeapon : Weapon
{
    public GameObject projectilePrefab;
    public GameObject impactPrefab;
    public GameObject airImpactPrefab;
    public AnimationCurve velocityCurve;
    /// <summary>
    /// The pool grows only when every pooled projectile is in flight, so its size equals the most
    /// projectiles ever in flight at once.
    /// </summary>
    private Queue<GameObject> projectileCache = new Queue<GameObject>();

    public bool useHeightCurve;
    public AnimationCurve heightCurve;
    public float heightScale = 1;

    private ParticleSystem impactInstance;
    private ParticleSystem airImpactInstance;

    public override void ConfigureWeapon(ItemInstance itemInstance)
    {
        base.ConfigureWeapon(itemInstance);
    }
    public override void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        if (target != null && projectilePrefab != null)
        {
            StartCoroutine(ProjectileCoroutine(target, timeToImpact, attackTracker));
            NextPointOfAttack();
        }
    }

    private IEnumerator ProjectileCoroutine(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker)
    {
        GameObject projectileInstance;
        if (projectileCache.Count <= 0)
        {
            // New projectiles are parented to the weapon and are never destroyed here. Later they
            // are recycled through the queue.
            projectileInstance = Instantiate(projectilePrefab) as GameObject;
            projectileInstance.transform.parent = this.transform;
        }
        else
        {
            projectileInstance = projectileCache.Dequeue();
            projectileInstance.SetActive(true);
        }
        Transform projectileTransform = projectileInstance.transform;
        // Falls back to the weapon's own position when there is no point of attack.
        projectileTransform.position = currentPointOfAttack != null ? currentPointOfAttack.position : transform.position;

        float timeOfAttack = Time.time;
        Vector3 startPos = projectileTransform.position;
        // The end point is read once, so target movement during the flight is not followed.
        Vector3 endPos = target.GetCenterPosition();
        Vector3 lastPos = startPos;

        projectileTransform.LookAt(endPos);
        // The starting world rotation is saved and restored every frame, so the projectile keeps
        // its initial heading even if its parent turns.
        Quaternion rot = projectileTransform.rotation;
        float t = 0;
        do
        {
            // Yields before moving, so the first position update happens on the next frame.
            yield return 0;
            projectileTransform.rotation = rot;
            // t is elapsed time over flight time. For example, 0.5 s into a 2 s flight gives t =
            // 0.25. Clamping to 1 ends the loop on the frame the flight time is reached.
            t = Mathf.Min((Time.time - timeOfAttack) / timeToImpact, 1f);
            Vector3 pos = startPos + (endPos - startPos) * velocityCurve.Evaluate(t);
            if (useHeightCurve)
            {
                // The y value from the line is replaced by a linear blend of the start and end
                // heights plus the scaled curve. With start y 0, end y 2, t 0.5, curve 1 and scale
                // 3, this gives 3 + 0 + 1 = 4.
                pos.y = heightCurve.Evaluate(t) * heightScale + startPos.y * (-t + 1) + endPos.y * t;
            }
            if (CheckObstacleImpact(lastPos, pos, attackTracker))
            {
                projectileTransform.position = attackTracker.impactPos;
                // endPos moves to the obstacle so the impact effect plays there instead of at the
                // target.
                endPos = attackTracker.impactPos;
                break;
            }

            projectileTransform.position = pos;
            lastPos = pos;

        } while (t < 1);



        //Push impact particle
        if (QualitySettings.maximumLODLevel > 0)//Check for LOW quality setting
        {
            // There is only one instance of each impact kind, created on first use under the
            // effect pool. A later impact moves and restarts that same system.
            if (target.Properties.Mobile.IsFlying && airImpactPrefab != null)
            {
                if (airImpactInstance == null)
                {
                    GameObject impactPrefabInstance = Instantiate(airImpactPrefab) as GameObject;
                    airImpactInstance = impactPrefabInstance.GetComponentInChildren<ParticleSystem>();
                    impactPrefabInstance.transform.parent = Effects.ms_effectPool;
                }
                airImpactInstance.transform.position = endPos;
                airImpactInstance.Play();
            }
            else if (impactPrefab != null)
            {
                if (impactInstance == null)
                {
                    GameObject impactPrefabInstance = Instantiate(impactPrefab) as GameObject;
                    impactInstance = impactPrefabInstance.GetComponentInChildren<ParticleSystem>();
                    impactPrefabInstance.transform.parent = Effects.ms_effectPool;
                }
                impactInstance.transform.position = endPos;
                impactInstance.Play();
            }
        }

        //Return projectile to the pool
        projectileInstance.SetActive(false);
        projectileCache.Enqueue(projectileInstance);
    }

    /// <summary>
    /// The impact effects are parented under Effects.ms_effectPool rather than this object, so they
    /// are destroyed explicitly here.
    /// </summary>
    void OnDestroy()
    {
        projectileCache.Clear();
        if (impactInstance != null)
        {
            Destroy(impactInstance.gameObject);
        }
        if (airImpactInstance != null)
        {
            Destroy(airImpactInstance.gameObject);
        }
    }
}
