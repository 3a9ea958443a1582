/*
 * Drives a legacy Animation component for a unit model from the state of Attacker, Mobile and
 * Mortal components found on its parents. Start registers each non-null clip with its speed and
 * wrap mode and plays idle. LateUpdate then compares those components' state with local flags and
 * cross-fades to death, attack, idle or walk when they differ. A non-looped attack clip is
 * replayed only when Attack is called from an animation event.
 */
using UnityEngine;

public class ModelLocomotion : MonoBehaviour {
    public AnimationClip idleAnim;
    public AnimationClip walkAnim;
    public AnimationClip attackAnim;
    public AnimationClip deathAnim;
    
    public float idleSpeed = 1f;
    public float walkSpeed = 1f;
    public float attackSpeed = 1f;
    public float deathSpeed = 1f;

    public bool loopedAttack = false;

    float gridWidth;
    float halfGridWidth;
    
    bool isDead = false;
    bool isIdle = true;
    bool isAttacking = false;
    AnimationClip curAnim;

    Attacker attacker;
    Mobile mobile;
    Mortal mortal;

    /// <summary>
    /// Picks the clip by priority: death, then attack, then idle, else walk.
    /// </summary>
    AnimationClip currentClip {
        get {
            if (isDead)
                return deathAnim;
            if (isAttacking)
                return attackAnim;
            if (isIdle)
                return idleAnim;
            return walkAnim;
        }
    }
    
    void Start ()
    {
        attacker = Util.GetComponentInParent<Attacker>(gameObject);
        mobile = Util.GetComponentInParent<Mobile>(gameObject);
        mortal = Util.GetComponentInParent<Mortal>(gameObject);
        
        AddClip(idleAnim,   idleSpeed,   WrapMode.Loop);
		AddClip(walkAnim,   walkSpeed,   WrapMode.Loop);
        AddClip(attackAnim, attackSpeed, loopedAttack ? WrapMode.Loop : WrapMode.ClampForever);
		AddClip(deathAnim,  deathSpeed,  WrapMode.ClampForever);

        if (idleAnim != null) {
            isIdle = true;
            curAnim = idleAnim;
            animation.Play(idleAnim.name);
        }
    }

    void LateUpdate ()
    {
        // Death takes precedence and plays once; while the unit stays dead, nothing else in
        // LateUpdate changes the animation.
        if (mortal != null && mortal.IsDead) { // death
            if (!isDead)
                PlayDeath();
        }
        else if (attacker != null && attacker.IsAttacking != isAttacking) { // attack
            // Flips the flag to match the attacker. A non-looped attack only starts from Attack,
            // and ending an attack returns to idle or walk.
            isAttacking = !isAttacking;
            if (isAttacking) {
                if (loopedAttack)
                    CrossFade(attackAnim, 0.2f);
            }
            else {
                PlayLocomotion();
            }
        }
        else if (mobile != null && (mobile.IsDoneMoving() != isIdle)) {
            PlayLocomotion();
        }
    }

    void PlayLocomotion () {
        // With no Mobile component the model counts as idle.
        isIdle = mobile != null ? mobile.IsDoneMoving() : true;
        CrossFade(isIdle ? idleAnim : walkAnim, 0.3f);
    }

    void PlayDeath() {
        isDead = true;
        CrossFade(deathAnim, 0.2f);
    }
    
    void AddClip(AnimationClip clip, float speed, WrapMode wrapMode) {
        if (clip == null) return;
        
        animation.AddClip(clip, clip.name);
        animation[clip.name].speed = speed;
        animation[clip.name].wrapMode = wrapMode;
    }

    void UpdateDepth() {
    }

    void CrossFade(AnimationClip clip, float blendTime) {
        if (clip != null) {
            // Rewinding to zero restarts the clip even if it is already playing.
            animation [clip.name].time = 0f;
            animation.CrossFade(clip.name, blendTime);
        }
        else if (curAnim != null) {
            animation.Blend(curAnim.name, 0f, 0.3f);
        }
    }
    
    void PlayClip(AnimationClip clip) {
        if (clip != null) {
            animation[clip.name].time = 0f;
            animation.Play(clip.name);
        }
    }

    // NOTE: called from melee attacker animation event
    public void Attack () {
        if (!loopedAttack)
            PlayClip(attackAnim);
    }
}
