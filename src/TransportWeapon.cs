/*
 * Lets a mobile unit carry ground troops of its own army on top of its bullet attack. After
 * configuration, a coroutine polls every 0.18 s. While collecting is on, each poll picks up at
 * most one nearby idle troop, pausing its behaviour and hiding it. Carried troops are released
 * around the transport when it attacks, or dropped with random damage when it is killed. troopList
 * is a snapshot of the army's ground troops, pruned as invaders die. troopQueue holds the troops
 * on board. isCollecting is shared between the coroutine and UnloadTroops.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TransportWeapon : BulletWeapon
{
    public int troopCapacity = 5;
    public float collectRadius = 3;
    public float dropRadius = 2;
    private Mobile mobile;
    private Mortal mortal;
    /// <summary>
    /// Carried troops in pickup order. The unload sound comes from the first one.
    /// </summary>
    private Queue<GameObject> troopQueue = new Queue<GameObject>();
    private List<GameObject> troopList = new List<GameObject>();
    private bool isCollecting;

    public override void ConfigureWeapon(ItemInstance itemInstance)
    {
        base.ConfigureWeapon(itemInstance);

        // Without a Mobile parent there is no collecting, no invader-death subscription and so no
        // unload on death. Only the warning is logged.
        mobile = Util.GetComponentInParent<Mobile>(gameObject, false);
        if (mobile != null)
        {
            UpdateTroopList();
            // StartCoroutine runs CollectTroops up to its first yield right away, before mortal is
            // assigned below. That first pass therefore treats the transport as alive.
            StartCoroutine(CollectTroops());
            // This handler receives every invader death, not only this unit's.
            Combat.Invaders.ItemKilled += OnInvaderDestroyed;
        }
        else
        {
            Warning.Log("TransportWeapon is attached to a non-mobile unit, troop transport will not function properly.");
        }

        mortal = Util.GetComponentInParent<Mortal>(gameObject, false);
    }

    public override void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        // Troops are dropped before the base bullet attack fires. inReplay is passed on as false
        // regardless of the caller's value.
        if (troopQueue.Count > 0)
        {
            UnloadTroops();
        }

        base.Attack(target, timeToImpact, attackTracker, false);
    }

    void UpdateTroopList()
    {
        // The list is rebuilt from scratch. It is called only from ConfigureWeapon, so ground
        // troops added to the army later are never picked up.
        troopList.Clear();
        if (mobile != null && mobile.me.Army != null)
        {
            foreach (ItemInstance itemInst in mobile.me.Army.Items)
            {
                if (itemInst != null && Util.HasTag(itemInst.Properties.itemTags, ItemTags.GroundTroop))
                {
                    troopList.Add(itemInst.gameObject);
                }
            }
        }
    }

    void UnloadTroops(bool kill = false)
    {
        if (troopQueue.Count > 0)
        {
            Effects notification = troopQueue.Peek().GetComponent<Effects>();
            if (notification != null)
            {
                notification.PlayNotificationSound(gameObject.transform.position);
            }
        }
        while (troopQueue.Count > 0)
        {
            GameObject unitObj = troopQueue.Dequeue();
            if (unitObj != null)
            {
                Mobile mob = unitObj.GetComponent<Mobile>();
                if (mob != null)
                {
                    // Each troop lands at its own random point within dropRadius. Hide(false,
                    // true) reverses the Hide(true, true) done at pickup.
                    mob.SetPosition(Util.RandomPositionWithinCircle(transform.position, dropRadius));
                    mob.Hide(false, true);
                }
                else
                {
                    unitObj.transform.position = Util.RandomPositionWithinCircle(transform.position, dropRadius);
                }
                if (kill)
                {
                    Mortal mort = unitObj.GetComponent<Mortal>();
                    if (mort != null)
                    {
                        // Integer Random.Range excludes its upper bound, so each dropped troop
                        // takes 5 to 19 damage. On this path its behaviour tree is not unpaused.
                        mort.TakeDamage(UnityEngine.Random.Range(5, 20), mort.transform.position, null, false);
                    }
                }
                else
                {
                    Autonomous autonomous = unitObj.GetComponent<Autonomous>();
                    if (autonomous != null)
                    {
                        autonomous.Pause(false);
                    }
                }

            }
        }
        // Collecting stops, so pickups resume only after the coroutine next sees the transport
        // with a path.
        isCollecting = false;
    }

    private IEnumerator CollectTroops()
    {
        while (true)
        {
            // Once the transport is dead, polling stops for good. Any troops still on board are
            // left to OnInvaderDestroyed.
            if (mortal != null && mortal.IsDead)
                break;

            // Collecting switches on when mobile.HasPath() is true and stays on until UnloadTroops
            // clears it.
            if (!isCollecting && mobile.HasPath()) //Only begin collecting when our transport is not currently moving
            {
                isCollecting = true;
            }
            if (troopQueue.Count < troopCapacity && isCollecting)
            {
                foreach (GameObject unitObj in troopList)
                {
                    if (unitObj != null && !troopQueue.Contains(unitObj))
                    {
                        // Compares squared distances to avoid a square root. A radius of 3 accepts
                        // squared distances up to 9.
                        if ((unitObj.transform.position - transform.position).sqrMagnitude <= collectRadius * collectRadius)
                        {
                            Attacker attacker = unitObj.GetComponent<Attacker>();
                            if (attacker == null || !attacker.IsAttacking) //Only grab idle units
                            {
                                if (mortal == null || !mortal.IsDead)
                                {
                                    troopQueue.Enqueue(unitObj);
                                    Autonomous btree = unitObj.GetComponent<Autonomous>();
                                    if (btree != null)
                                    {
                                        btree.Pause(true);
                                    }

                                    Mobile mob = unitObj.GetComponent<Mobile>();
                                    if (mob != null)
                                    {
                                        mob.Hide(true, true);
                                    }
                                }

                                // The loop ends at the first idle troop in range, even when a dead
                                // transport skipped the pickup. Filling five seats therefore takes
                                // at least five polls, about 0.9 s.
                                break;
                            }
                        }
                    }
                }

            }
            yield return new WaitForSeconds(0.18f);
        }
    }

    private void OnInvaderDestroyed(ItemInstance invader)
    {
        // The transport's own death unloads everything with damage. Any other invader's death only
        // drops its object from troopList.
        if (invader == mobile.me)
        {
            UnloadTroops(true);
        }
        else if (troopList.Contains(invader.gameObject))
        {
            troopList.Remove(invader.gameObject);
        }
    }
}
