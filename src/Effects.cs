/*
 * Plays particle and sound effects for an item, configured by its definition's
 * EffectsStaticProperties. Particle systems come from shared ring pools keyed by prefab, are
 * parented under this item's effectRoot while in use, and are moved under a global "Effect Pool"
 * object when stopped or right after a one-shot effect starts. Looping effects keep a field
 * reference, and each Play call with true ends the previous instance and takes a fresh one from
 * the pool. Whether this item still owns a system is checked by comparing its parent with
 * effectRoot, because Create reparents a pooled system for whichever item dequeues it next.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MapDisplayable))]
public class Effects : ItemInstanceComponent
{
    // Modifiers
    private bool _mirrored = false;

    #region internal members
    [HideInInspector]
    public Transform effectRoot  = null; // GameObject for attaching all particle systems and sound effects to

    /// <summary>
    /// Handle for the ambient sound started in FactoryReset, kept so OnDisable can stop it.
    /// </summary>
    private AudioObject ambientSound;

    private ParticleSystem m_ambient    = null;
    private ParticleSystem m_bulletHits = null;
	private SoundSequence m_bulletHitSoundSequence = null;
    private ParticleSystem m_burn       = null;
    private ParticleSystem m_damage     = null;
    private ParticleSystem m_construct  = null;
    private ParticleSystem m_product    = null;
    private ParticleSystem m_collect    = null;
	private ParticleSystem m_move       = null;
	/// <summary>
	/// Handle for a looping attack sound, kept so the loop is started only once and can be stopped.
	/// </summary>
	private AudioObject attackLoop;
    
    /// <summary>
    /// Fixed-size ring of particle systems for one prefab, shared by every item using that prefab.
    /// CreateOrDequeue returns slots in turn and wraps, e.g. with size 2 the calls return slot 0,
    /// 1, then 0 again, handing back the same system even if another item is still using it. An
    /// empty or destroyed slot is refilled by instantiating the prefab.
    /// </summary>
    private class Pool
    {
        private int last = 0;
        private int size;
        private ParticleSystem[] objects;

        public Pool(int s)
        {
            objects = new ParticleSystem[s];
            size = s;
        }

        public ParticleSystem CreateOrDequeue(GameObject prefab)
        {
            if (last >= size) last = 0;
            if (objects[last] == null)
            {
                GameObject instance = (GameObject) Instantiate(prefab);
                objects[last] = instance.GetComponentInChildren<ParticleSystem>();
            }
            return objects[last++];
        }
    }
    [System.Serializable]
    public class Template
    {
        const int ARBITRARY_LOD_LEVEL_WICH_TO_INCREASE_POOL_BY_ONE = 3; //this is the value from "no particles"

        /// <summary>
        /// One pool per prefab, created by the first Template that uses that prefab, so that
        /// template's poolLimit fixes the pool size for all later users.
        /// </summary>
        private static Dictionary<GameObject, Pool> ms_pooledEffects = new Dictionary<GameObject, Pool>();

        public Quaternion rotation { get { return Quaternion.Euler(rotationEuler); } }

		//particle system object reference
        public GameObject prefab;
		
		//min LOD level which has to be met for this particle to be enabled (e.g. 0 = high, 1 = low, 2 = no particles, 3 = ignore particle level)
		public int LOD;
		
        public Vector3 position;
        public Vector3 rotationEuler;
        public int poolLimit = 1;
        public Vector3 scale = Vector3.one;
		
		/// <summary>
		/// Takes a system from the prefab's pool and attaches it to parent at this template's
		/// position with unit local scale; the result can be null if the prefab has no
		/// ParticleSystem.
		/// </summary>
		public ParticleSystem Create(Transform parent)
		{
            if (!ms_pooledEffects.ContainsKey(prefab))
            {
                ms_pooledEffects[prefab] = new Pool(poolLimit);
            }
			
            ParticleSystem effect = ms_pooledEffects[prefab].CreateOrDequeue(prefab);
            if (effect)
            {
                effect.transform.parent = parent;
                effect.transform.localPosition = position;
                effect.transform.localScale = Vector3.one;
            }
			
			return effect;
		}
    }
    
    /// <summary>
    /// Sets whether this instance is mirrored. call is expensive
    /// </summary>
    public bool Mirrored
    {
        set
        {
            // Stores the flag and, if the root exists, turns it -90 degrees about Y and moves it
            // to the mirrored position, or restores identity rotation and the normal position.
            _mirrored = value;
            // UPDATE CHILD ROOT
            if (effectRoot != null)
            {
                if (value)
                {
                    effectRoot.transform.localRotation = Quaternion.Euler(0, -90, 0);
                    effectRoot.localPosition = me.Properties.Effects.rootPositionMirrored;
                }
                else
                {
                    effectRoot.transform.localRotation = Quaternion.identity;
                    effectRoot.localPosition = me.Properties.Effects.rootPosition;
                }
            }
        }
    }
    #endregion

    #region base methods
    /// <summary>
    /// Creates the shared pool parent once for all items and a fresh effect root under this item;
    /// FactoryReset uses this root.
    /// </summary>
    protected override void Bootstrap(SerializedItemInstance serializedProps = null)
    {
		if (ms_effectPool == null) {
			ms_effectPool = new GameObject("Effect Pool").transform;
		}

        // CREATE ROOTS
        effectRoot = new GameObject("Effect Root").transform;
        effectRoot.parent = transform;
    }

    /// <summary>
    /// Applies the saved mirror flag to the effect root, starts the ambient particles and, when a
    /// name is set, the ambient sound on the nav agent's transform if there is one.
    /// </summary>
    protected override void FactoryReset(SerializedItemInstance serializedProps = null)
    {
        if (serializedProps != null) _mirrored = serializedProps.mirrored;

        if (_mirrored) {
             effectRoot.transform.localRotation = Quaternion.Euler(0, -90, 0);
             effectRoot.localPosition = me.Properties.Effects.rootPositionMirrored;
        } else {
            effectRoot.transform.localRotation = Quaternion.identity;
            effectRoot.localPosition = me.Properties.Effects.rootPosition;
        }
        effectRoot.localScale = Vector3.one;
        
        PlayAmbient();
        if (!string.IsNullOrEmpty(me.Properties.Effects.ambientSound))
        {
			Transform obj = (me.navAgent != null)? me.navAgent.transform : transform;
            ambientSound = AudioController.Play(me.Properties.Effects.ambientSound, obj);
        }
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem)
    {
    }

    /// <summary>
    /// Stops the ambient sound and drops the handle so a later FactoryReset starts a new one.
    /// </summary>
    void OnDisable()
    {
        if (ambientSound != null)
        {
            ambientSound.Stop(0.2f);
            ambientSound = null;
        }
    }
	
	#endregion
	
	/// <summary>
	/// A template is usable only when it has a prefab and its LOD value is below Unity's
	/// QualitySettings.maximumLODLevel.
	/// </summary>
	public bool IsValid(Template t)
	{
		return t != null && t.prefab != null && t.LOD < QualitySettings.maximumLODLevel;
	}

    #region Control Effects

	public static Transform ms_effectPool = null;
	public bool m_cacheEffects = true;
	/// <summary>
	/// Stops and clears every particle system currently under the pool parent but leaves them there
	/// for reuse.
	/// </summary>
	public static void ClearPool()
	{
		if (ms_effectPool == null) {
			return;
		}

		ParticleSystem[] effects = ms_effectPool.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in effects) {
			p.Stop();
			p.Clear();
		}
	}

	/// <summary>
	/// Returns a system to the pool parent only if it is still attached to this item, so a system
	/// another item has taken is left alone.
	/// </summary>
	void EndEffect(ParticleSystem p)
	{
		if (p != null && p.transform.parent == effectRoot) {
			p.Stop();
			p.transform.parent = ms_effectPool;
		}
	}
	
    /// internal use
    public void Toggle(ParticleSystem p, bool play)
    {
        if ((bool)p && p.transform.parent == effectRoot)
        {
            if (play) p.Play();
            else if( !play && p.isPlaying)
       	    {
				p.Stop();
				p.transform.parent = ms_effectPool;
			}
        }
    }
	
	/// <summary>
	/// Count sets the emission rate of one looping impact system and the sound spacing, e.g. count
	/// 4 gives 4 particles per second and a 0.25 second sound delay; zero or less stops both. The
	/// system faces the attacker with a random up vector.
	/// </summary>
	public void PlayHits(float count,Transform attacker = null)
	{
        if (count > 0 && IsValid(me.Properties.Effects.bulletImpact))
        {
           if (m_bulletHits == null || m_bulletHits.transform.parent != effectRoot)
		   {
				EndEffect(m_bulletHits);
				m_bulletHits = me.Properties.Effects.bulletImpact.Create(effectRoot);
				//looping is ok because the emmition rate is 0 anyway
                if ((bool)m_bulletHits) m_bulletHits.loop = true;
            	m_bulletHitSoundSequence = m_bulletHits.gameObject.GetComponentInChildren<SoundSequence>();
           }
        }
       if (m_bulletHits && m_bulletHits.transform.parent == effectRoot)
       {
            if (count > 0)
            {
               if (!m_bulletHits.isPlaying)
				{
					m_bulletHits.Play();
				}
                m_bulletHits.emissionRate = count;
                m_bulletHits.transform.LookAt(attacker, Random.onUnitSphere);
				if(m_bulletHitSoundSequence)
				{
					float delay = 1.0f/count;
					m_bulletHitSoundSequence.Play(effectRoot,true,delay);
				}
            }
            else
            {
            	m_bulletHits.Stop();
	        	if(m_bulletHitSoundSequence) m_bulletHitSoundSequence.Stop(false);
            }
        }
    }

    /// <summary>
    /// Playing always swaps in a new pooled system, then tints it with the equipped smoke color.
    /// </summary>
    public void PlayAmbient(bool play = true)
    {
		if(!IsValid(me.Properties.Effects.ambient)) return;
		
        if ( play ) //create a new one
 	   {
			EndEffect(m_ambient);
			m_ambient = me.Properties.Effects.ambient.Create(effectRoot);
		}
		
		Toggle(m_ambient, play);
		
		if (m_ambient != null) {
			m_ambient.startColor = me.EquippedProperties.SmokeTint;
		}
    }

    public void PlayBurning(bool play = true)
    {
		if(!IsValid(me.Properties.Effects.burning)) return;
		
        if ( play ) {
			EndEffect(m_burn);
			m_burn = me.Properties.Effects.burning.Create(effectRoot);
			if ((bool)m_burn) m_burn.loop = true;
		}
		Toggle(m_burn, play);
    }

    public void PlayDamaged(bool play = true)
    {
		if(!IsValid(me.Properties.Effects.damaged)) return;
		
        if ( play ) {
			EndEffect(m_damage);
			m_damage = me.Properties.Effects.damaged.Create(effectRoot);
			if ((bool)m_damage) m_damage.loop = true;
		}
		
		Toggle(m_damage, play);
    }

    /// <summary>
    /// One-shot effects are started and then moved at once under the pool parent, keeping their
    /// world position, so they finish where they began and later EndEffect or Toggle calls on this
    /// item do not touch them.
    /// </summary>
    public void PlayDestruction()
    {
        PlayDamaged(false); // TOGGLE OFF DAMAGED EFFECT

		if(IsValid(me.Properties.Effects.destruction))
		{
			ParticleSystem p = me.Properties.Effects.destruction.Create(effectRoot);
			p.Clear();
			p.Play();
			SoundSequence seq = p.gameObject.GetComponentInChildren<SoundSequence>();
			if(seq) {
				seq.Play(effectRoot, false,1.0f);
			}
			p.transform.parent = ms_effectPool;
		}
		
		if(!string.IsNullOrEmpty(me.Properties.Effects.destructionSound))
		{
			AudioController.Play(me.Properties.Effects.destructionSound,effectRoot.position);
     	}
    }
	
    public void PlayScrap()
    {
		if(IsValid(me.Properties.Effects.scrapping))
		{
			ParticleSystem p = me.Properties.Effects.scrapping.Create(effectRoot);
			p.Clear();
			p.Play();
			SoundSequence seq = p.gameObject.GetComponentInChildren<SoundSequence>();
			if(seq) {
				seq.Play();
			}
			p.transform.parent = ms_effectPool;
		}
    }
		
    public void PlayPlace()
    {
		if(IsValid(me.Properties.Effects.placement))
		{
			ParticleSystem p = me.Properties.Effects.placement.Create(effectRoot);
			p.Clear();
			p.Play();
			p.transform.parent = ms_effectPool;
		}
    }
	
    public void PlayComplete()
    {
    	if(IsValid(me.Properties.Effects.completion))
    	{
			ParticleSystem p = me.Properties.Effects.completion.Create(effectRoot);
			p.Clear();
			p.Play();
			p.transform.parent = ms_effectPool;
    	}
    }
	
    public void PlayRepair()
    {
		if(IsValid(me.Properties.Effects.repaired))
		{
			ParticleSystem p = me.Properties.Effects.repaired.Create(effectRoot);
			p.Clear();
			p.Play();
			p.transform.parent = ms_effectPool;
		}
    }

    public void PlayConstruction(bool play = true)
    {
        if(!IsValid(me.Properties.Effects.construction)) return;

        if (play) {
			EndEffect(m_construct);
			m_construct = me.Properties.Effects.construction.Create(effectRoot);
			if ((bool)m_construct) m_construct.loop = true;
		}
		Toggle(m_construct, play);
    }

    public void PlayProduction(bool play = true)
    {
        if(!IsValid(me.Properties.Effects.production)) return;

        if (play) {
			EndEffect(m_product);
			m_product = me.Properties.Effects.production.Create(effectRoot);
			if ((bool)m_product) m_product.loop = true;
		}
		Toggle(m_product, play);
    }

    public void PlayCollect(bool play = true)
    {
        if(!IsValid(me.Properties.Effects.collection)) return;

        if (play) {
			EndEffect(m_collect);
			m_collect = me.Properties.Effects.collection.Create(effectRoot);
		}
        Toggle(m_collect, play);
    }

    public void PlayMovement(bool play = true)
    {
        if(!IsValid(me.Properties.Effects.movement)) return;

        if (play) {
			EndEffect(m_move);
			m_move = me.Properties.Effects.movement.Create(effectRoot);
			if ((bool)m_move) m_move.loop = true;
			}
        Toggle(m_move, play);
    }
    #endregion

    public void PlayNotificationSound() // Not related to producing or training items, general notification sound
    {
        if (!string.IsNullOrEmpty(me.Properties.Effects.notificationSound)) {
			AudioController.Play(me.Properties.Effects.notificationSound);
		}
    }
    public void PlayNotificationSound(Vector3 position) // Not related to producing or training items, general notification sound
    {
        if (!string.IsNullOrEmpty(me.Properties.Effects.notificationSound)) {
            AudioController.Play(me.Properties.Effects.notificationSound, position);
		}
    }
    
    /// <summary>
    /// A looping attack sound is started only when no loop is playing and is stopped with play
    /// false; a non-looping sound plays once per call with play true.
    /// </summary>
    public void PlayAttackSound(bool play = true)
    {
        string attackSound = me.Properties.Effects.attackSound;
        if(string.IsNullOrEmpty(attackSound)) return;

        if (me.Properties.Effects.attackSoundIsLoop)
        {
            if (play)
            {
            	if(attackLoop == null || !attackLoop.IsPlaying())
            	{
                	attackLoop = AudioController.Play(attackSound, gameObject.transform.position);
                	Spam.Log("starting firing");
            	}
            }
            else
            {
            	if(attackLoop != null)
            	{
                	attackLoop.Stop(0.1f);
            		attackLoop = null;
                	Spam.Log("stopping firing");
            	}
            }
        }
	    else
	    {
    	    if (play) AudioController.Play(attackSound, gameObject.transform.position);
	    }
    }
}
