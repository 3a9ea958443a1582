/*
 * Keeps an item's hit points and turns attacks into damage, death and visual feedback. Live damage
 * goes through BeginDamage, TakeDamage and EndDamage, and each of these also writes a replay
 * event. In replay mode, state changes only through the matching _Replay methods, which are fed
 * those events. Bootstrap hooks the item's repair and death events, and OnDestroy unhooks them.
 * TakeDamage lowers currentHealth and calls Die at zero; Update notices the change later and
 * refreshes the health meter, the reveal callback and the damage effects.
 */
using UnityEngine;
using System;

public class Mortal : ItemInstanceComponent {

	private const float BURN_TIME = 0f;
	
	private int currentHealth;
	private MeterGUI healthMeter;
	private UISlider healthBar;
	private float burnTimer;
	private string killedBy;
	private Attacker lastAttackedBy;
	/// <summary>
	/// Starts at -1 and is set to MaxHealth in Bootstrap. Update compares it with currentHealth so
	/// that it reacts once per change.
	/// </summary>
	private float lastHealth = -1f;
	public System.Action onReveal;
	
	public event Action<Mortal> Died;

	/// <summary>
	/// Counts the bullet attackers currently firing; incomingBullets sums their shots per second,
	/// which sets the size of the hit effect.
	/// </summary>
	private int attacking;
	private float incomingBullets;

	public Mortal()
	{
	}

	public bool IsDead
	{
		get
		{
			return (me.IsDead);
		}
	}

	public bool IsBurning { get; set; }
	public bool IsExploding { get; set; }
	public Vector3 LastHitPos { get; set; }
	
	public int CurrentHealth
	{
		get
		{
			return (this.currentHealth);
		}
	}
	
	public int MaxHealth
	{
		get
		{
			return (me.EquippedProperties.MaxHealth);
		}
	}
	
	/// <summary>
	/// Health is clamped to at least 1, so this can lower health but can never kill; for example, 0
	/// becomes 1.
	/// </summary>
	public void SetHealth(int health, bool updateHealthBar = true)
	{
		if (updateHealthBar) CreateHealthBar();
		this.currentHealth = Mathf.Clamp(health, 1, this.MaxHealth);
	}
	
	public Attacker LastAttackedBy
	{
		get
		{
			return (this.lastAttackedBy);
		}
	}
	
	public string KilledBy 
	{ 
		get
		{ 
			return (this.killedBy); 
		}
	}

	public void Refresh()
	{
		
	}

	protected override void Bootstrap(SerializedItemInstance serializedItem)
	{	
		me.OnNeedsRepair += OnNeedsRepair;
		me.OnRepaired += OnRepaired;
		me.OnDeath += OnDeath;

		lastHealth = MaxHealth;
	}

	protected override void FactoryReset(SerializedItemInstance serializedItem)
	{
		currentHealth = MaxHealth;
	}

	public override void UpdateSerializedVersion (SerializedItemInstance serializedItem)
	{
		//doesn't save anything for mortal
	}

	private void OnDestroy()
	{
		me.OnNeedsRepair -= OnNeedsRepair;
		me.OnRepaired -= OnRepaired;
		me.OnDeath -= OnDeath;
	}

	private void Update()
	{
		// This block runs once per health change rather than every frame. The damaged effect
		// switches to its heavy form below a quarter of MaxHealth, for example under 50 when
		// MaxHealth is 200.
		if (currentHealth != lastHealth)
		{
			if (healthMeter != null)
			{
				healthMeter.Update(MaxHealth, currentHealth);
			
			}

			lastHealth = currentHealth;

			if (onReveal != null) onReveal();
			
			//play effects
			if (me.effects != null)
				me.effects.PlayDamaged(currentHealth < MaxHealth * 0.25f);
		}
		
		if (healthBar != null && healthBar.transform.rotation != Util.billboardRotation)
			healthBar.transform.rotation = Util.billboardRotation;
		
		// Burning clears itself when the countdown reaches zero, and the countdown stops once the
		// item is dead.
		if (burnTimer > 0f && !IsDead)
		{
			burnTimer -= Time.deltaTime;
			if (burnTimer <= 0f)
			{
				IsBurning = false;
			}
		}
	}

	public void BeginDamage_Replay(int attackerReplayID)
	{
		Attacker attacker = null;
		
		// A replay ID of -1 means there is no attacker; if the ID is not found, nothing is
		// applied.
		if (attackerReplayID != -1)
		{
			ItemInstance attackerInstance = ReplayPlayer.instance.GetItemByReplayID(attackerReplayID);
			
			if (attackerInstance != null)
			{
				attacker = attackerInstance.gameObject.GetComponent<Attacker>();
				BeginDamage(attacker);
			}
		}
	}

	public void BeginDamage(Attacker attacker)
	{
		// A dead target takes no new attackers, so attacking cannot grow after Die.
		if (IsDead)
		{
			return;
		}
		
		if(!me.replayMode)
		{
			ReplayRecorder.instance.RecordNewEvent(new Mortal_BeginDamage_Callback(attacker.GetReplayID()), GetReplayID());
		}
		
		if (attacker.me.Properties.Attacker.Type == AttackerStaticProperties.WeaponType.Bullet)
		{
			attacking++;
			// Adds the attacker's shots per second; for example, an AttackCooldown of 0.5 adds 2.
			incomingBullets += 1.0f/attacker.me.EquippedProperties.AttackCooldown;
		}
	}

	public void EndDamage_Replay(int attackerReplayID)
	{
		Attacker attacker = null;
		
		if (attackerReplayID != -1)
		{
			ItemInstance attackerInstance = ReplayPlayer.instance.GetItemByReplayID(attackerReplayID);
			
			if (attackerInstance != null)
			{
				attacker = attackerInstance.gameObject.GetComponent<Attacker>();
				EndDamage(attacker);
			}
		}
	}

	public void EndDamage(Attacker attacker)
	{
		if(!me.replayMode)
		{
			ReplayRecorder.instance.RecordNewEvent(new Mortal_EndDamage_Callback(attacker.GetReplayID()), GetReplayID());
		}
		
		if (attacker.me.Properties.Attacker.Type == AttackerStaticProperties.WeaponType.Bullet)
		{
			attacking--;
			incomingBullets -= 1.0f/attacker.me.EquippedProperties.AttackCooldown;
			// When the count reaches zero, both counters are reset to exactly zero, which discards
			// float drift left by repeated adds and subtracts, and hit effects stop. Die sets
			// attacking to -100 and BeginDamage refuses dead targets, so after death every
			// EndDamage lands in this branch.
			if (attacking <= 0)
			{
				attacking = 0;
				incomingBullets = 0;
				if (me.effects != null)
					me.effects.PlayHits(0);
			}
		}
	}

	//improved to only play history out in replay when thresholds are hit
	//this makes high-dps barrage weapons not nearly as jerky because they're not constantly resetting the interpolation
	public void TakeDamage_Replay(int damage, double x, double y, double z, int attackerReplayID)
	{
		Attacker attacker = null;
		
		if (attackerReplayID != -1)
		{
			ItemInstance attackerInstance = ReplayPlayer.instance.GetItemByReplayID(attackerReplayID);
			
			if (attackerInstance != null)
			{
				attacker = attackerInstance.gameObject.GetComponent<Attacker>();
			}
		}
		
		// Unlike the begin and end variants, damage is applied here even when the attacker cannot
		// be found.
		TakeDamage(damage, new Vector3((float)x, (float)y, (float)z), attacker, true);
	}
	
	public void Burn_Replay()
	{
		IsBurning = true;
	}
	
	public void Explode_Replay()
	{
		IsExploding = true;
	}

	private void CreateHealthBar()
	{
		// The health bar is created lazily on the first damage or SetHealth, and only for item
		// types that define a health bar prefab.
		if (healthBar == null && me.Properties.Mortal.HealthBarPrefab != null)
		{
			healthBar = GameObject.Instantiate(me.Properties.Mortal.HealthBarPrefab) as UISlider;
			healthBar.transform.parent = (this.transform);
			healthBar.transform.localPosition = me.Properties.Mortal.HealthBarOffset;
			healthBar.transform.rotation = Util.billboardRotation;
			healthBar.transform.localScale = Vector3.Scale(me.Properties.Mortal.HealthBarScale, me.Properties.Mortal.HealthBarPrefab.transform.localScale);
			healthMeter = new MeterGUI(healthBar, 0.2f);
			healthMeter.Init(MaxHealth, currentHealth);
		}
	}

	public void TakeDamage(int damage, Vector3 hitPos, Attacker attacker = null, bool fromReplay = false)
	{
		
		// In replay mode only replayed events may deal damage, so live callers are ignored.
		if (me.replayMode && !fromReplay) return;
		
		lastAttackedBy = attacker;
		
		CreateHealthBar();
		
		int actualDamage = damage;

		//by default no found resistance
			
		if (!me.replayMode)
		{
			if(attacker != null && me.Properties.Mortal.Resistances != null && me.Properties.Mortal.Resistances.Length > attacker.DamageType)
			{
				// Resistance acts as a divisor: damage 50 with resistance 25 gives 50 * 100 / 125
				// = 40. Any result of zero or less is raised to 1.
				actualDamage = Mathf.RoundToInt(damage* (100.0f/(100+(float)me.EquippedProperties.Resistances[attacker.DamageType])));
				
				if(actualDamage <= 0)
				{
					actualDamage = 1;
				}
			}
			
			//record the amount of damage taken in chunks.  if replay data was recorded differently than that, interpolate
			//in the replay to make things smoother.  by recording the damage only when thresholds are hit, we get 
			//very few events through in the replay to interpolate on
			int replayDamageChunkFraction = System.Math.Max(1, MaxHealth / 20);
			// Only whole chunks of one twentieth of MaxHealth are recorded. With MaxHealth 1000 a
			// chunk is 50. At health 1000, a hit of 30 moves from chunk 20 to chunk 19 and records
			// 50; the next hit of 30 moves from 19 to 18 and records another 50.
			int replayHealthChunkStart = CurrentHealth / replayDamageChunkFraction;
			int replayHealthChunkEnd = (CurrentHealth - actualDamage) / replayDamageChunkFraction;
			if (replayHealthChunkEnd < replayHealthChunkStart)
			{
				int replayDamage = replayDamageChunkFraction * (replayHealthChunkStart - replayHealthChunkEnd);
				ReplayRecorder.instance.RecordNewEvent(new Mortal_TakeDamage_Callback(replayDamage, hitPos.x, hitPos.y, hitPos.z, (attacker == null ? -1 : attacker.GetReplayID())), GetReplayID());
			}
		}
		else
		{
			// Replayed damage was recorded after resistance was applied, so it is used as is.
			actualDamage = damage;
		}
		
		// Damage to an item already at zero health or below is ignored, so this path calls Die
		// only on the hit that crosses zero.
		if (currentHealth > 0)
		{
			// This is true only on the hit that crosses half health. With MaxHealth 200, health
			// 120 taking 30 falls to 90 and triggers it; a later hit starting from 90 does not.
			bool halfDamaged = currentHealth > (MaxHealth * 0.5f) && (currentHealth - actualDamage <= MaxHealth * 0.5f);
			
			currentHealth -= actualDamage;
			
			LastHitPos = hitPos;

			if (attacker != null && me.effects != null && 
				attacker.me.Properties.Attacker.Type == AttackerStaticProperties.WeaponType.Bullet)
			{
				me.effects.PlayHits(incomingBullets, attacker.transform);
			}
			
			if (halfDamaged)
			{
				if (Util.HasTag(me.Properties.itemTags, ItemTags.Wall))
				{
					if(me.display != null)
						me.display.ShowHalfDestroyed();	
					
					if (me.effects != null)
						me.effects.PlayDestruction();
				}
			}
			
			if (attacker != null)
			{
				bool isWall = Util.HasTag(me.Properties.itemTags, ItemTags.Wall);
				if (isWall || Util.HasTag(me.Properties.itemTags, ItemTags.Unit) || Util.HasTag(me.Properties.itemTags, ItemTags.Turret))
				{
					// Walls are reported under a shared "Wall" label instead of their own item
					// name.
					FlurryWrapper.LogBattleDamage(attacker.me.Properties.itemId.Name, isWall ? "Wall" : me.Properties.itemId.Name, actualDamage, currentHealth <= 0, isWall);
				}
			}
			
			if (currentHealth <= 0)
			{
				// Reset on each death; it stays empty when no attacker is known.
				killedBy = string.Empty;
				
				if (attacker != null)
				{
					killedBy = attacker.me.Properties.name;
					
					if (attacker.DamageType == (int)AttackerStaticProperties.DamageTypes.Burn)
					{
						// The burn and explode flags are recorded as separate events before Die
						// records its own event, so Burn_Replay and Explode_Replay set them ahead
						// of the replayed death.
						IsBurning = true;
						
						if(!me.replayMode)
						{
							ReplayRecorder.instance.RecordNewEvent(new Mortal_Burn_Callback(), GetReplayID());
						}
					}
					else if (attacker.DamageType == (int)AttackerStaticProperties.DamageTypes.Explode)
					{
						IsExploding = true;
						
						if(!me.replayMode)
						{
							ReplayRecorder.instance.RecordNewEvent(new Mortal_Explode_Callback(), GetReplayID());
						}
					}
				}
				Die();
			}
		}
	}
	
	public void Kill()
	{
		// Skips TakeDamage, so no resistance, analytics or damage replay event applies; Die still
		// records its own event.
		currentHealth = 0;
		
		Die();
	}
	
	public void Die_Replay()
	{
		Die(true);
	}
	
	private void Die(bool fromReplay = false)
	{
		if (me.replayMode && !fromReplay) return;
		
		if(!me.replayMode)
		{
			ReplayRecorder.instance.RecordNewEvent(new Mortal_Die_Callback(), GetReplayID());
		}

		if (healthBar != null)
		{
			GameObject.Destroy(healthBar.gameObject);
		}
		healthMeter = null;
		
		me.IsDead = true;

		attacking = -100;

		if (me.effects != null)
			me.effects.PlayHits(0);
	}
	
	private void OnNeedsRepair(ItemInstance itemInstance)
	{
		// Sets health just above ten percent: MaxHealth 95 gives ceil(9.5) + 1 = 11. This call
		// also creates the health bar.
		SetHealth(Mathf.CeilToInt(MaxHealth * 0.1f) + 1);
	}
	
	private void OnRepaired(ItemInstance itemInstance)
	{
		currentHealth = MaxHealth;
	}

	private void OnDeath(ItemInstance itemInstance)
	{
		if (me != null && me.Army != null)
		{
			me.Army.KillItem(me);
		}
	}
}

[Serializable]
public class MortalStaticProperties
{
	[BalancedCondition]
	public bool IsMortal =false;
	[Balanced("Health")]
	public int MaxHealth = 0;
	public UISlider HealthBarPrefab = null;
	public Vector3 HealthBarOffset = Vector3.zero;
	public Vector3 HealthBarScale = Vector3.one;

	/// <summary>
	/// Indexed by the attacker's DamageType in TakeDamage; a type index beyond this array's length
	/// takes full damage.
	/// </summary>
	[Balanced("Resist", ArrayLength=5)]
	public int[] Resistances;

	public Vector3 targetOffset;
}
