/*
 * Holds an item's balanced attack stats and drives its attacks against `me.CurrentTarget`.
 * `Attack` is called repeatedly. It checks the target, the priority list and weapon readiness,
 * then turns to face the target and waits out the cooldown and the range check. Then it fires: it
 * counts down the clip, schedules the next shot or a reload, and starts a coroutine that applies
 * direct or splash damage after the projectile's travel time. `BeginAttack` and `EndAttack`
 * bracket a run of attacks on one `Mortal`, calling its `BeginDamage`/`EndDamage` and starting or
 * stopping the weapon. Outside replay mode these calls are recorded, and the `_Replay` methods
 * re-run them from recorded item IDs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



[System.Serializable]
public class AttackerStaticProperties
{
    [BalancedCondition]
    public bool IsAttacker;

    [Balanced("Type")]
    public WeaponType Type;
    [Balanced("Damage")]
    public int AttackDamage;
    [Balanced("Range")]
    public float AttackRange;
    [Balanced("Cooldown")]
    public float AttackCooldown;

    [Balanced("ReloadTime")]
    public float ReloadTime;
    [Balanced("ClipSize")]
    public int AttacksBetweenReloads; //if 0, no reload

    [Balanced("ImpactRadius")]
    public float ImpactRadius;
    [Balanced("SplashRadius")]
    public float SplashRadius;
    [Balanced("SplashMinDamage")]
    public int SplashMinDamage;

    [Balanced("TurnSpeed")]
    public int TurnSpeed;
    [Balanced("WeaponSpeed")]
    public int WeaponSpeed;

    public Weapon WeaponPrefab;

    [Balanced("OverWalls")]
    public bool CanAttackOverWalls;

    /// <summary>
    /// `Attack` rejects any target whose `Army.GetItemType` is not in this array; a null or empty
    /// array makes every target restricted.
    /// </summary>
    public Army.ItemType[] TargetPriority = null;

    public enum WeaponType
    {
        Generic,
        Bullet,
        Blast,
        Flame,
        Piercing,
        DoNotUse
    }

    // Attacker.DamageType is the WeaponType's number: a Blast kill explodes, a Flame kill burns.
    public enum DamageTypes { Generic, Bullet, Explode, Burn, Piercing }
}

[RequireComponent (typeof(ItemInstance))]
public class Attacker : ItemInstanceComponent
{
    // ---- Private members ----

	private Transform pivotTransform;
	private Transform aimTransform;
    private Weapon weapon;

	/// <summary>
	/// Shots left before a reload. `FactoryReset` fills it, and it is refilled when a reload
	/// starts.
	/// </summary>
	private int attacksUntilReload = 0;
    /// <summary>
    /// `Time.time` before which `Attack` answers `Cooldown`; set after each shot to either the
    /// cooldown end or the reload end.
    /// </summary>
    private float nextAttackTime = 0;
    /// <summary>
    /// Squared radii, filled in `Start`, compared against `sqrMagnitude` values in
    /// `AttackCoroutine`; for example, an `ImpactRadius` of 2 gives 4.
    /// </summary>
    private float sqrImpactRadius = 0;
    private float sqrSplashRadius = 0;
    /// <summary>
    /// The `Mortal` that last got `BeginDamage` from this attacker; `EndAttack` sends it
    /// `EndDamage` and clears it.
    /// </summary>
    private Mortal lastTarget = null;
    private bool isAttacking = false;
    /// <summary>
    /// Set when a shot empties the clip; the next shot clears it and restarts the attack, and
    /// `AttackCoroutine` ends the attack while it is still set.
    /// </summary>
    private bool isReloading = false;
    /// <summary>
    /// Makes `Attack` call `BeginAttack` once per stretch of facing the target; `EndAttack` clears
    /// it.
    /// </summary>
    private bool isLookingAtTarget = false;

    SpriteLocomotion sprite;
    ModelLocomotion model;

	private Animation animationParent;
	private AnimationClip attackClip;
	private AnimationClip reloadClip;

    /// <summary>
    /// Layer bitmasks for the splash overlap query: invaders hit buildings and units, defenders hit
    /// units only.
    /// </summary>
    private int invaderMask;
    private int defenderMask;

    /// <summary>
    /// Set by `OnApplicationQuit` so `OnDestroy` skips `EndAttack` during shutdown.
    /// </summary>
    private bool isQuitting = false;


    // ---- Public members ----


	public Transform PivotTransform
	{
		get { return pivotTransform; }
	}

	public bool IsAttacking
	{
		get { return isAttacking; }
	}

	public int DamageType
	{
		// The numeric value of the configured `WeaponType`.
		get { return (int) me.Properties.Attacker.Type; }
	}



    // ---- Helper data structures ----

    public enum AttackStatus 
    {
        CanAttack,
        Cooldown,
        NoTarget,
        TargetNotInRange,
        TargetNotInView,
        WeaponNotReady,
		RestrictedTarget
    }

    /// <summary>
    /// Passed to `weapon.Attack`. If the weapon fills `impactTarget` with a different item,
    /// `AttackCoroutine` redirects the damage to that item and to `impactPos`.
    /// </summary>
    public class AttackStruct
    {
        public Vector3 impactPos = new Vector3();
        public Placeable impactTarget = null;

    }

    /// <summary>
    /// Kill counts keyed by the victim's `DefinitionID`; defender units credit their kills to a
    /// turret's dictionary instead.
    /// </summary>
    public Dictionary<string, int> howManyOfTypesKilled = new Dictionary<string, int>();

    // ---- ItemInstanceComponent methods ----

    protected override void Bootstrap(SerializedItemInstance serializedItem)
    {
        me.OnDeath += OnDeath;
        me.OnRepaired += OnRepaired;
    }

    protected override void FactoryReset(SerializedItemInstance serializedItem)
    {
        // Starts with a full clip.
        attacksUntilReload = me.EquippedProperties.AttacksBetweenReloads;
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem)
    {
    }
    // ---- Monobehaviour methods ----

    public override void Awake()
    {
        base.Awake();
        // Bit masks built from layer indices; for example, layer 8 gives 256.
        invaderMask = 1 << LayerMask.NameToLayer("Units");
        defenderMask = (1 << LayerMask.NameToLayer("Buildings")) | (1<< LayerMask.NameToLayer("Units"));
    }
    void Start ()
    {
        sprite = gameObject.GetComponentInChildren<SpriteLocomotion>();
        model = gameObject.GetComponentInChildren<ModelLocomotion>();

        // spawn the weapon prefab if there is one
        if (me.Properties.Attacker.WeaponPrefab != null)
        {
            weapon = Instantiate(me.Properties.Attacker.WeaponPrefab) as Weapon;
            if (weapon != null)
            {
                Util.Parent(weapon.transform, transform);
                weapon.ConfigureWeapon(me);
            }
            else
            {
                Error.Log("Attacker has a weapon without a Weapon component");
                Destroy(weapon.gameObject);
                weapon = null;
            }
        }

        // Uses `ImpactRadius` from `Properties` but `SplashRadius` from `EquippedProperties`.
        sqrImpactRadius = (me.Properties.Attacker.ImpactRadius) * (me.Properties.Attacker.ImpactRadius);
        sqrSplashRadius = (me.EquippedProperties.SplashRadius) * (me.EquippedProperties.SplashRadius);
    }

    void OnRepaired(ItemInstance itemInstance)
    {
        if ( weapon != null )
        {
            weapon.ConfigureWeapon ( me );
        }
    }

    //---- Public methods ----

    public void BeginAttack_Replay(int targetReplayID)
    {
        ItemInstance target = null;
        // -1 marks a recorded attack with no target, which does nothing here.
        if (targetReplayID != -1)
        {
            target = ReplayPlayer.instance.GetItemByReplayID(targetReplayID);

            if (target != null)
            {
                me.SetTarget(target);

                if (me.CurrentTarget != null)
                {
                    BeginAttack();
                    if (target.Army.Name == ArmyName.Defenders)
                    {
                        // Only defender targets are reported to the grid as attack targets.
                        GridSpace.Instance.SetAttackTarget(target, true);
                    }
                }
            }
        }
         //note it's possible that the target is null.  This is legit though because some attacks have a null target.
    }
    public void BeginAttack(bool calledForReloading = false)
    {
        if (me.CurrentTarget == null) {
			return;
		}
	
		// Calls made for reloading are not recorded, so replays see one begin per real attack
		// start.
		if(!me.replayMode && !calledForReloading){
			ItemInstance target = me.CurrentTarget;
			ReplayRecorder.instance.RecordNewEvent(new Attacker_BeginAttack_Callback(target == null ? -1 : target.itemReplayID), GetReplayID());
		}

        if (me.CurrentTarget != null)
        {
            Mortal target = me.CurrentTarget.GetComponent<Mortal>();

            if (target != null && !target.IsDead)
            {
                //if we were attacking a different target, we need to "end the attack"
                if (lastTarget != target)
                {
                    EndAttack();

                    target.BeginDamage(this);
                }
                //remember who this attack was on
                lastTarget = target;

                //start the attack...
                if (weapon != null)
                {
                    weapon.BeginAttack(me.CurrentTarget);
                }
            }
        }

        isAttacking = true;
    }

    public void EndAttack_Replay()
    {
        EndAttack();
    }
    public void EndAttack(bool calledForReloading = false)
	{
		if(!me.replayMode && !calledForReloading){
			ReplayRecorder.instance.RecordNewEvent(new Attacker_EndAttack_Callback(), GetReplayID());
		}

        // Skipped in replay mode and for dead targets.
        if (lastTarget != null && !lastTarget.IsDead && !me.replayMode){
            lastTarget.EndDamage(this);
		}

        if (weapon != null) {
			weapon.EndAttack();
        }

        if (me.effects != null)
        {
            me.effects.PlayAttackSound(false);
        }

        lastTarget = null;
        isAttacking = false;
        isLookingAtTarget = false;
    }

    public void Attack_Replay(int targetReplayID)
    {
        ItemInstance target = ReplayPlayer.instance.GetItemByReplayID(targetReplayID);

        if (target != null)
        {
            me.SetTarget(target);

            // Replays step the turn and the cooldown with the current frame's `deltaTime`, not the
            // recorded one.
            Attack(Time.deltaTime);
        }
    }

	public void SpawnUnit_Replay(int newUnitReplayID, double x, double y, double z){
		if (weapon is SpawnerWeapon) {
			Debug.Log("Attacker.SpawnUnit_Replay() - newUnitReplayID:"+newUnitReplayID);

			((SpawnerWeapon) weapon).SpawnUnit_Replay(newUnitReplayID, x, y, z);
		}else{
			Debug.Log("ERROR: Attacker.SpawnUnit_Replay() called on an attacker without a SpawnerWeapon.  newUnitReplayID:"+newUnitReplayID);
		}
	}

    /// <summary>
    /// Checks run in a fixed order: target, priority, weapon, facing, cooldown, range. Because
    /// facing comes before the cooldown, the attacker keeps turning toward its target while cooling
    /// down. Only the final firing path returns `CanAttack`.
    /// </summary>
    public AttackStatus Attack(float deltaTime)
    {
        ItemInstance target = me.CurrentTarget;

		if (!me.replayMode && target != null) {
			ReplayRecorder.instance.RecordNewEvent(new Attacker_Attack_Callback(target.itemReplayID), GetReplayID());
		}

        // A target below y = -1 is treated as gone.
        if (target == null || target.Properties == null || !target.Properties.Mortal.IsMortal || target.IsDead || target.transform.position.y < -1f) {
            return AttackStatus.NoTarget;
        }

		Army.ItemType[] priority = me.Properties.Attacker.TargetPriority;
		if(priority == null || priority.Length <= 0){
			return AttackStatus.RestrictedTarget;
		}

		bool canAttackThis = false;
		for(int i=0;i<priority.Length;i++){
			if(priority[i] == Army.GetItemType(target)){
				canAttackThis = true;
				break;
			}
		}
		if(!canAttackThis){
			return AttackStatus.RestrictedTarget;
		}
		
		if (weapon != null && !weapon.CanAttack(target))
		{
			return AttackStatus.WeaponNotReady;
		}

        // True once the remaining yaw is under 3 degrees, or at once when `TurnSpeed` is 0 or
        // less.
        if (TurnAndLookAtTarget(target.GetHitboxCenter(), deltaTime))
        {
            if(!isLookingAtTarget)
            {
                isLookingAtTarget = true;

                //attack can begin the instant we're looking at the target
                BeginAttack();
            }
        }
        else
        {
            // Losing view ends the run, so `BeginAttack` runs again on the next frame that faces
            // the target.
            EndAttack();
            return AttackStatus.TargetNotInView;
        }

		//is the attack ready yet?
		if (Time.time < nextAttackTime)
		{
			return AttackStatus.Cooldown;
		}

        if (!IsInAttackRange(target))
        {
            return AttackStatus.TargetNotInRange;
        }

        //Attack!!!
        attacksUntilReload--;

        if (me.effects != null)
        {
            me.effects.PlayAttackSound(true);
        }

        PlayAttackClip();

        //if we are told always attack...
        if (isReloading)
        {
            isReloading = false;
			if(!me.replayMode){
				BeginAttack();
			}
        }

		//check if the weapon should reload
		if (me.EquippedProperties.AttacksBetweenReloads > 0 && attacksUntilReload <= 0)
		{ 
            isReloading = true;
            attacksUntilReload = me.EquippedProperties.AttacksBetweenReloads;
            nextAttackTime = Time.time + me.EquippedProperties.ReloadTime;
            PlayReloadClip(me.EquippedProperties.ReloadTime);
		}
		else
		{
			//set when the weapon is ready to attack again
			nextAttackTime = Time.time + me.EquippedProperties.AttackCooldown;
		}

        // Distance is measured from the attacker's bounding surface. For example, centers 10
        // apart, radius 1 and `WeaponSpeed` 30 give a 0.3 s flight.
        float dist = (target.GetHitboxCenter() - (me.GetCenterPosition())).magnitude - me.GetBoundingRadius();
        float timeToImpact = dist / me.EquippedProperties.WeaponSpeed;

        AttackStruct attackTracker = new AttackStruct();
        if (weapon != null)
        {
            weapon.Attack(target, timeToImpact, attackTracker, me.replayMode );
        }

        if (sprite != null)
        {
            sprite.Attack();
        }
        if (model != null)
        {
            model.Attack();
        }

        // Target-only weapons get no damage coroutine from here.
        if (weapon != null && weapon.TargetOnly)
        {
            return AttackStatus.CanAttack;
        }
        StartCoroutine(AttackCoroutine(target, timeToImpact, attackTracker));
        return AttackStatus.CanAttack;
		
	}

    /// <summary>
    /// Yields at least one frame, then waits for the flight time. It stops early when the weapon
    /// reports an impact on a different item, taking that item and impact point. Otherwise the
    /// impact point stays where the target's hitbox was when fired.
    /// </summary>
    IEnumerator AttackCoroutine(ItemInstance target, float timeToImpact, AttackStruct attackTracker)
    {
        Vector3 impactPos = target.GetHitboxCenter();
		float startTime = Time.time;
		do {
            yield return 0;
            if (attackTracker.impactTarget != null && attackTracker.impactTarget.me != target)
            {
                target = attackTracker.impactTarget.me;
                impactPos = attackTracker.impactPos;
                break;
            }
        } while (Time.time - startTime < timeToImpact);

        if (target != null)
        {
            //for splash or projectile guided attacks, impacting an empty location generally misses
            if ((sqrSplashRadius > 0) )
            {		
                // In splash mode the main target takes direct damage only if it is immobile;
                // mobile targets are hit only through the overlap query, which excludes only an
                // immobile main target.
                if (!target.Properties.isMobile)
                {
                    //hit the actual target
                    DamageTarget(target, me.EquippedProperties.AttackDamage, target.transform.position);
                }

                //hit splash target
                Collider[] hits = Physics.OverlapSphere(impactPos, me.EquippedProperties.SplashRadius, (me.Army.Name == ArmyName.Invaders) ? defenderMask : invaderMask);
                // Only enemy-army `Mortal`s inside the splash sphere are hit. An immobile main
                // target is skipped because it was already hit directly above.
                foreach (Collider hit in hits)
                {
                    Mortal hitItem = Util.GetComponentInParent<Mortal>(hit.gameObject, true);
                    if (hitItem != null && (target.Properties.isMobile || hitItem.me != target) && hitItem.me.Army == me.EnemyArmy)
                    {
                        //calculate splash damage based on distance from impact target
                        Vector3 hitCenter = hitItem.me.GetHitboxCenter();
                        // Uses the point on the hit item's bounding sphere nearest the impact, so
                        // large items take damage as if hit at their edge.
                        Vector3 hitEdge = hitCenter + (impactPos-hitCenter).normalized * hitItem.me.GetBoundingRadius();
                        float sqrDist = (hitEdge - impactPos).sqrMagnitude;
                        float damage = (me.EquippedProperties.AttackDamage);
                        // Inside the impact radius, the item takes full damage. Beyond it, damage
                        // scales linearly in squared distance. For example, damage 100, min 20,
                        // splash radius 4 (16 squared) and sqrDist 8 give pct 0.5, so 20 + 0.5 ×
                        // 80 = 60. A negative pct is clamped up to 1.
                        if (sqrDist > sqrImpactRadius)
                        {
                            float pct = (sqrSplashRadius - sqrDist) / sqrSplashRadius; 
                            damage = me.Properties.Attacker.SplashMinDamage + (pct * ((me.EquippedProperties.AttackDamage) - me.Properties.Attacker.SplashMinDamage));
                            damage = Mathf.Clamp(damage, 1, (me.EquippedProperties.AttackDamage));
                        }
                        // Fractions are dropped; 59.9 becomes 59.
                        DamageTarget(hitItem.me, Mathf.FloorToInt(damage), impactPos);
                    }
                }
            }
            else
            {
                //otherwise, it's always a single target hit...
                DamageTarget(target, me.EquippedProperties.AttackDamage, target.transform.position);
            }

        }
        // The shot that started a reload ends the attack run once its damage is dealt.
        if (isReloading && !me.replayMode)
        {

            EndAttack();
        }
    }



    /// <summary>
    /// Deals damage only to a living `Mortal` and records a kill when that hit leaves it dead.
    /// Spies are not counted.
    /// </summary>
    void DamageTarget(ItemInstance target, int damage, Vector3 hitPos)
    {
        Mortal mortal = target.mortal;


        if (mortal!=null &&  !mortal.IsDead)
        {
            mortal.TakeDamage(damage, hitPos, this);

            if (mortal.IsDead && target.Properties.itemId.type != ItemType.Spy)
            {
                string targetType = target.Properties.itemId.DefinitionID;
                Attacker attacker = this;
                // Kills by defender units go to the first turret's `Attacker`, if there is one;
                // otherwise they stay with this one.
                if (me.Army.Name == ArmyName.Defenders && Util.HasTag(me.Properties.itemTags, ItemTags.Unit))
                {
                   // For defenders, we assign the kills to the turret
                    List<ItemInstance> items = Combat.Defenders.GetItemsOfType(Army.ItemType.Turret);
                    if (items != null && items.Count > 0 && items[0] != null)
                    {
                        Attacker turretAttacker = items[0].attacker;
                        if (turretAttacker != null)
                        {
                            attacker = turretAttacker;
                        }
                    }
                }
                // Adds one to the type's count, starting at 1 when the type is new.
                if (attacker.howManyOfTypesKilled.ContainsKey(targetType))
                {
                    attacker.howManyOfTypesKilled[targetType]++;

                }
                else
                {
                    attacker.howManyOfTypesKilled[targetType] = 1;
                }
            }
        }
    }

    /// <summary>
    /// Adds only the target's radius, while `IsInRange` also adds the attacker's own radius.
    /// </summary>
    public float GetAttackRange(ItemInstance target)
    {
        if (target != null)
        {
            return me.EquippedProperties.AttackRange + target.GetBoundingRadius();
        }
        else
        {
            return 0;
        }
    }

    public bool IsInAttackRange(ItemInstance target)
    {
        return IsInRange(target, me.EquippedProperties.AttackRange);
    }

    /// <summary>
    /// Compares horizontal distance only, with 10% slack on the squared reach. For example, range 5
    /// plus radii 1 and 1 gives r = 7, so the limit is 53.9, which is about 7.34 units.
    /// </summary>
    public bool IsInRange(ItemInstance target, float range)
    {
        if (target != null)
        {
            Vector3 tgt = target.GetHitboxCenter();
            tgt.y = 0;
            Vector3 bld = me.GetCenterPosition();
            bld.y = 0;
            float r = range + target.GetBoundingRadius() + me.GetBoundingRadius();
            if ((tgt - bld).sqrMagnitude <= r * r * 1.1f)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsInAttackView(ItemInstance target)
    {
        return true;
    }
	public void LookAtTarget_Replay(double x, double y, double z){
		Vector3 targetPos = new Vector3((float)x,(float)y,(float)z);

		this.LookAtTarget(targetPos);
	}

	/// <summary>
	/// While false, look-at calls are never recorded.
	/// </summary>
	static bool recordLookAt = false;
	
    public void LookAtTarget(Vector3 target)
    {
		if(!me.replayMode && recordLookAt)
		{
			ReplayRecorder.instance.RecordNewEvent(new Attacker_LookAtTarget_Callback(target.x, target.y, target.z), GetReplayID());
		}

		// Without a pivot set through `SetPivotTransform`, the whole object turns.
		if (pivotTransform == null) 
		{
			pivotTransform = transform;
		}
        float yaw = Util.GetYawAngle(pivotTransform.position, target);
		pivotTransform.localRotation = Quaternion.Euler(0, yaw, 0);	

        if (aimTransform != null)
        {
            aimTransform.LookAt(target);
        }
    }

	public void TurnAndLookAtTarget_Replay(double x, double y, double z){
		Vector3 targetPos = new Vector3((float)x,(float)y,(float)z);
		this.TurnAndLookAtTarget(targetPos, Time.deltaTime);
	}
	
	/// <summary>
	/// Returns false when `deltaTime` is zero or less, so nothing turns on a paused frame.
	/// </summary>
	public bool TurnAndLookAtTarget(Vector3 target, float deltaTime)
	{
		if(!me.replayMode && recordLookAt)
		{
			ReplayRecorder.instance.RecordNewEvent(new Attacker_LookAtTarget_Callback(target.x, target.y, target.z), GetReplayID());
		}
		
		bool returnVal = false;
		if (deltaTime <= 0)
		{
			return false;
		}

		//you'll need to set the "Turn Speed" in Prefab>StaticProperties for lookat to work.
		//but attackers that don't move, like Propped Cannon, don't NEED to lookat, and even flies can't always lookat
		if (me.Properties.Attacker.TurnSpeed <= 0)
		{
			return true;
		}

		if (pivotTransform == null) 
		{
			pivotTransform = transform;
		}
        float targetYaw = Util.GetYawAngle(pivotTransform.position, target);
        float currentYaw = pivotTransform.localEulerAngles.y;

        //Since we only care about the yaw, we'll find the magnitude of that.
        float yawDist = targetYaw - currentYaw;
        // Wraps the difference into [-180, 180]. For example, target 10 and current 350 give -340,
        // which becomes 20.
        if (yawDist > 180)
        {
            yawDist = yawDist - 360;
        }
        else if (yawDist < -180)
        {
            yawDist = yawDist + 360;
        }

        //absolute value
        yawDist = Mathf.Abs(yawDist);

        //The turnspeed is a percentage / second
        float newYaw = Mathf.LerpAngle(currentYaw, targetYaw, me.Properties.Attacker.TurnSpeed * deltaTime / yawDist);
        pivotTransform.localRotation = Quaternion.Euler(0, newYaw, 0);

        // Tested on the angle before this frame's step.
        if (yawDist < 3)
        {
            returnVal = true;
        }

		if(aimTransform != null)
		{
            // Takes only the pitch from `LookAt` and restores the aim's previous yaw and roll,
            // since yaw comes from the pivot.
            Vector3 tryEulers = aimTransform.localEulerAngles;
            aimTransform.LookAt(target);


            Vector3 rotation = aimTransform.localEulerAngles;
            aimTransform.localRotation = Quaternion.Euler(rotation.x, tryEulers.y, tryEulers.z);
        }
		return returnVal;
	}

	public void SetPivotTransform(Transform pivot)
	{
		pivotTransform = pivot;
	}

	public void SetAimTransform(Transform aim)
	{
		aimTransform = aim;
	}


    // Allow the animation system to associate animations attached to the mesh that holds the attacker.
    public void SetAnimations(Animation animParent, AnimationClip attack, AnimationClip reload)
    {
        // Only the first call with a non-null `animParent` takes effect; later calls are ignored.
        if (animationParent == null)
        {
            animationParent = animParent;
            attackClip = attack;
            reloadClip = reload;

            if (animationParent != null)
            {
                if (attackClip != null)
                {
                    animationParent.AddClip(attackClip, attackClip.name);
                }
                if (reloadClip != null)
                {
                    animationParent.AddClip(reloadClip, reloadClip.name);
                }
            }
        }
    }

	private void PlayAttackClip()
	{
        if (attackClip != null)
        {
			// Stops every other clip on the parent, including a running reload.
			animationParent.Play(attackClip.name, PlayMode.StopAll);
        }
    }

	private void PlayReloadClip(float reloadTime)
	{
        if (reloadClip != null)
        {
            StartCoroutine(PlayReloadCoroutine(reloadTime));
        }
    }

    /// <summary>
    /// Waits until the attack clip has finished, then speeds the reload clip so it ends with the
    /// reload time. For example, reload 2 s, attack clip 0.5 s and reload clip 3 s give speed 3 /
    /// 1.5 = 2.
    /// </summary>
    IEnumerator PlayReloadCoroutine(float reloadTime)
    {
        float delay = 0.0f;

        if (attackClip != null)
        {
            delay = attackClip.length;

            yield return new WaitForSeconds(delay);
        }

        animationParent[reloadClip.name].speed = animationParent[reloadClip.name].length / (reloadTime - delay);
        animationParent.Play(reloadClip.name, PlayMode.StopAll);
    }
    // ---- Monobehaviour message handlers ----
    private void OnApplicationQuit()
    {
        isQuitting = true;
    }
    private void OnDestroy()
    {
        if (isQuitting)
        {
            return;
        }
        EndAttack();
    }


    /// <summary>
    /// Stops the attack and disables the weapon; `OnRepaired` reconfigures the weapon but does not
    /// re-enable it.
    /// </summary>
    private void OnDeath(ItemInstance itemInstance)
    {
        EndAttack();
        if (weapon != null)
            weapon.enabled = false;
    }
}
