/*
 * Drives a billboarded UISprite for a unit by choosing, each LateUpdate, an animation set (idle,
 * walk, attack, death, burn, burn-death) and one of twelve facing directions, then stepping that
 * set's frames by swapping the sprite name. The optional Attacker, Mobile and Mortal components
 * found from the parent chain decide the set, and the parent's y rotation decides the direction.
 * On death it also plays a scripted fall for flying units or an arcing throw for exploding ones,
 * and reports the kill to Mobile when a burn or explode animation ends.
 */
using UnityEngine;

public class SpriteLocomotion : UISprite 
{
    /// <summary>
    /// Declaration order is the index into every SpriteData array via (int)currentDir, so each
    /// array needs twelve entries in this order; UpdateDirection maps 30-degree bands of y rotation
    /// onto these values.
    /// </summary>
    public enum Direction
    {
        UpLeft,
        Up,
        UpRight,
        RightUp,
        Right,
        RightDown,
        DownRight,
        Down,
        DownLeft,
        LeftDown,
        Left,
        LeftUp
    }

    /// <summary>
    /// One animation strip for one direction: curFrame is kept per entry, so each direction and set
    /// remembers its own position, and mirror makes the billboard face the camera's back vector.
    /// </summary>
    [System.Serializable]
    public class SpriteData
    {
        public string spriteName;
        public bool mirror;
        public int numFrames = 1;
        public int curFrame = 1;
    }

    private Direction      currentDir;

    private float           lastFacing;       // last monster facing 

    // sprite assets
    public SpriteData [] idleSprite         = new SpriteData[0];
    public SpriteData [] locomotionSprite   = new SpriteData[0];
    public SpriteData [] attackSprite       = new SpriteData[0];
    public SpriteData [] deathSprite        = new SpriteData[0];
    public SpriteData[] burnSprite = new SpriteData[0];
    public SpriteData[] burnDeathSprite = new SpriteData[0];

    // FPS
    public int idleFPS = 5;
    public int walkFPS = 5;
    public int attackFPS = 5;
    public int deathFPS = 5;
    public int burnFPS = 5;
    public int burnDeathFPS = 5;

    private static float fallDuration = 0.5f;
    private static float fallDist = 3;

    private static float explodeDuration = 1;
    private static float explodeDist = 6;
    private static float explodeHeight = 4;

    private Transform parentTransform;      // parent transform
    private Transform cameraTransform;      // camera transform

    private float     gridWidth;            // grid width

    private bool      isIdle        = true;          // is the parent GameObject idle
    private bool      isAttacking   = false;        // is the parent GameObject attacking
	private bool 	  isDead        = false;
	private bool 	  isBurning 	= false;
	private bool 	  isBurningAndDead 	= false;
	private bool 	  isExploding 	= false;
	private bool 	  isFalling 	= false;
	private Vector3 	  explodeVector;
	private Vector3 	  deathPos;
    private float       animTick;             // animation tick

    private float 	  timeOfDeath; 

    private SpriteScale spriteScale;          // sprite scale

    private Attacker attacker;                // attacker component (if avaiable)

    private Mobile mobile;                    // mobile component (if available)

    private Mortal mortal;

    private SpriteData curSprite;            // current sprite data

    private bool turnOnDeath = false;        // lets the death-frame turn reach UpdateDirection

    private bool spriteIsStale = true;       // is the cached sprite stale

    /// <summary>
    /// Resolves the strip for currentDir in the priority dead, attacking, moving, idle, but only on
    /// the first read after LateUpdate marks it stale; later reads in the same frame return that
    /// cached entry even if currentDir or unit state has changed.
    /// </summary>
    private SpriteData currentSprite         // current sprite data
    {
        get
        {
            if (spriteIsStale)
            {
                spriteIsStale = false;
                if (mortal != null && mortal.IsDead)
                {
					// A flying unit that dies falls using the plain death strip; a burning unit
					// switches from the burn strip to burn-death once the burn loop has wrapped.
					if(isFalling){
						curSprite = deathSprite[(int)currentDir];
					}else if(isBurning){
						if(isBurningAndDead){
							curSprite = burnDeathSprite[(int)currentDir];
						}else{
							curSprite = burnSprite[(int)currentDir];
						}
					}else{
                    	curSprite = deathSprite[(int)currentDir];
					}
				}
                else if (attacker != null && attacker.IsAttacking)
                    curSprite = attackSprite[(int)currentDir];
                else if (mobile != null && !mobile.IsDoneMoving()) 
                    curSprite = locomotionSprite[(int)currentDir];
                else
                    curSprite = idleSprite[(int)currentDir];
            }

            return curSprite; 
        }
    }

    private void Start()
    {
		parentTransform = (transform.parent != null ? transform.parent : transform);
        spriteScale     = gameObject.GetComponent<SpriteScale>();
        attacker        = Util.GetComponentInParent<Attacker>(gameObject, false);
        mobile          = Util.GetComponentInParent<Mobile>(gameObject, false);
        mortal          = Util.GetComponentInParent<Mortal>(gameObject, false);

        lastFacing      = parentTransform.rotation.eulerAngles.y;
        UpdateDirection(lastFacing);
        // Overrides the direction chosen just above; the int overload of Random.Range excludes its
        // max, so the index is 0 to 10.
        SetSprite((Direction)UnityEngine.Random.Range(0, 11));  // set a random sprite, idle sprite will be correctly set when object is initialized
        
        gridWidth       = GridSpace.Instance.NumRows * GridSpace.Instance.TileSize;
    }
  
    /// <summary>
    /// Order matters: the cache is invalidated first, then direction, then at most one state
    /// transition, then frame stepping and depth, so everything after the first currentSprite read
    /// this frame shares one strip.
    /// </summary>
    private void LateUpdate()
    {
        // mark the 'cached' sprite as expired
        spriteIsStale = true;

        // ****************************************************
        // AXIS: use the 'y' axis to determine billboard state
        // ****************************************************
		float curFacing = parentTransform.rotation.eulerAngles.y;
        // Direction and billboard are recomputed only when the parent's y rotation changes, so a
        // unit that does not turn keeps its last orientation even if the camera moves.
        if (curFacing != lastFacing)
        {
            UpdateDirection(curFacing); 
            UpdateBillboard();                              // update the sprite based on current camera rotation           
            lastFacing = curFacing;                       
        }

		// The death setup runs once, guarded by isDead; after that the unit never leaves this
		// branch, so attack and movement transitions are no longer checked.
		if(mortal != null && mortal.IsDead){
			// we just died, so force to the death sprite
			if(!isDead){
				isDead = true;
				timeOfDeath = Time.time;
				// Flying units always fall; burning and exploding apply only to ground units, and
				// the death position snaps to the flying or default height plus the sprite's local
				// offset.
				isFalling = mobile.me.Properties.Mobile.IsFlying;
				isBurning = (mobile.me.Properties.Mobile.IsFlying? false : mortal.IsBurning);
				isBurningAndDead = false;
				isExploding = (mobile.me.Properties.Mobile.IsFlying? false : mortal.IsExploding);
				deathPos = mortal.transform.position;
				deathPos.y = mobile.me.Properties.Mobile.IsFlying? GridSpace.Instance.FlyingHeight : GridSpace.Instance.DefaultHeight;
                deathPos += transform.localPosition;
                transform.position = deathPos;
				if(isExploding && mobile != null){
					mobile.EnableSteering(false); //HACK - right now we use isFalling to only handle explosion because so much changes
                    // Points from the last hit position to the unit, so the body is thrown away
                    // from the hit; turnOnDeath briefly lets UpdateDirection pass its dead guard
                    // to face that way.
                    explodeVector = (mortal.transform.position - mortal.LastHitPos).normalized;
                    parentTransform.LookAt(parentTransform.position + explodeVector, Vector3.up);
                    turnOnDeath = true;
                    UpdateDirection(parentTransform.rotation.eulerAngles.y);
                    turnOnDeath = false;
                }else if(isFalling){
					mobile.EnableSteering(false);
				}
                SetSprite(currentDir, true);
                ResetAnimation(deathFPS);
            }
        } else 
        if (attacker != null && attacker.IsAttacking != isAttacking)
        {
            // Because this is an else-if chain, a frame handles at most one transition, attack
            // before idle/walk; a skipped movement change is caught on a later frame because
            // isIdle still differs.
            isAttacking = !isAttacking;
            SetSprite(currentDir, true);
            ResetAnimation(attackFPS);                          
        } else
        if (mobile != null)
        {
            bool testIsIdle = mobile.IsDoneMoving();
            if (testIsIdle != isIdle)
            {
                isIdle = testIsIdle;
                SetSprite(currentDir, true);
                ResetAnimation(isIdle ? idleFPS : walkFPS);
            }
        }

		// Animate sprites
		if(isDead){
			if(isFalling){
				// Example: at timeDead 0.25, dist = 0.5 * (3 / 0.5) = 3 and height = FlyingHeight
				// - 0.5; after 0.5 s the parent stops moving while the death frames keep looping.
				float timeDead = Time.time - timeOfDeath;
				if(timeDead < fallDuration){
					float dist = (timeDead / fallDuration) * (fallDist / fallDuration);
					Vector3 pos = deathPos + (explodeVector * dist);
					float height = GridSpace.Instance.FlyingHeight - (timeDead/fallDuration);
					pos.y = height;
					transform.parent.position = pos;
				}
				UpdateAnimation(deathFPS, true);
			}else if(isExploding){
				float timeDead = Time.time - timeOfDeath;
				if(timeDead < explodeDuration){
					float dist = (timeDead / explodeDuration) * (explodeDist / explodeDuration);
					Vector3 pos = deathPos + (explodeVector * dist);
					float height = (timeDead - (explodeDuration * 0.5f)) * explodeHeight;
					// With the defaults, height = (t - 0.5) * 4, so y = 4 - height squared: 0 at t
					// = 0, a peak of 4 at t = 0.5, and 0 again at t = 1.
					pos.y = -(height * height) + (explodeDuration * explodeHeight);
					transform.position = pos;
				}else{
					// Death frames only start stepping after the arc ends, and they do not loop.
					UpdateAnimation(deathFPS, false);
				}
			}else{
				// A burning unit loops the burn strip until its first wrap marks it
				// burning-and-dead, then plays the burn-death strip once.
				int fps = (isBurningAndDead) ? burnDeathFPS : ((isBurning) ? burnFPS : deathFPS);
				UpdateAnimation(fps, (isBurning && !isBurningAndDead));
			}
		}else if (isAttacking)
			UpdateAnimation(attackFPS, false);
		else if (isIdle)
			UpdateAnimation(idleFPS, true);
		else {
			UpdateAnimation(walkFPS, true);
		}

        // update the object's depth
        UpdateDepth();
    }

    /// <summary>
    /// Restarts whichever strip is current from frame 0.
    /// </summary>
    public void Attack()
    {
        ResetAnimation(attackFPS);
    }

    private void ResetAnimation(float fps)
    {
        SpriteData data = currentSprite;
        // Frame 0 with animTick set to now makes the next UpdateAnimation advance to frame 1 at
        // once, which happens in the same LateUpdate because stepping follows the transitions.
        data.curFrame = 0;
        animTick = Time.time;
    }

    private void UpdateAnimation(float fps, bool loop)
    {
        SpriteData data = currentSprite;
        if (data.numFrames <= 1)
            return;

        if (data.curFrame < data.numFrames || loop)
        {
            if (Time.time >= animTick)
            {
                ++data.curFrame;
                // A non-looping exploding strip reports the kill as it reaches its last frame;
                // afterwards curFrame equals numFrames and the strip stops advancing, so this
                // fires once per reset.
                if (!loop && isExploding && data.curFrame == data.numFrames && mobile != null)
                {
                    // tell the mobil it was killed
                    mobile.OnDeath(mobile.me);
                }
                // Wrapping past the last frame returns the strip to frame 1; for a burning unit
                // this is also where the death is reported and the burn-death strip takes over at
                // the next cache refresh.
                if (loop && data.curFrame > data.numFrames)
				{
                    if (isBurning) 
                    {
                        isBurningAndDead = true; 
					    // tell the mobil it was killed
					    if(mobile != null){
						    mobile.OnDeath(mobile.me);
					    }
                    }
                    else if (isExploding && mobile != null) 
                    {
					    // tell the mobil it was killed
                        mobile.OnDeath(mobile.me);
                    }
                    data.curFrame = 1;
				}
                SetSprite(currentDir, true);
                animTick = Time.time + (1f/fps);
            }
        }
    }

    /// <summary>
    /// Updates the billboard rotation based on the angle between camera and direction of the sprite
    /// </summary>
    private void UpdateBillboard()                                      
    {
        // ******************************************************************************
        // AXIS: we recalculate the  main camera reference if we cannot find it
        // ******************************************************************************                               
        if (cameraTransform == null)
        {
            if (Camera.main != null)
            {
                cameraTransform = Camera.main.transform;
            }
            else
            {
                // Without a main camera the sprite takes the shared fixed rotation and
                // cameraTransform stays null, so the lookup is retried on the next call.
                transform.rotation = Util.billboardRotation;    // sprite is fully billboarded
                return;
            }
        }

        // ********************************************************************
        // AXIS: determine the billboard rotation of the sprite
        // ********************************************************************
        if (cameraTransform != null && currentSprite != null)
        {
            // Mirrored strips look along the camera's back vector, turning the quad around so the
            // same art serves the opposite facing.
            if (currentSprite.mirror)
                transform.LookAt(transform.position + (cameraTransform.rotation * Vector3.back), cameraTransform.rotation * Vector3.up);
            else
                transform.LookAt(transform.position + (cameraTransform.rotation * Vector3.forward), cameraTransform.rotation * Vector3.up);
        }
    }

    // ****************************************************************
    // AXIS: used to determin depth of sprite
    // ****************************************************************
    private void UpdateDepth()                              
    {
        Vector3 pos = transform.position; 
        float xPos = pos.x;
        float zPos = pos.z;
        // Example: with gridWidth 100, a sprite at x 10, z 30 gets depth 10 + 70 = 80; moving
        // toward +x or -z raises depth.
        depth = xPos + (gridWidth - zPos);
    }

    // *******************************************************************************************
    // AXIS: based on the objects rotation around the y-axis, determine the direction of the sprite
    // *******************************************************************************************
    private void UpdateDirection(float angle)
    {
		// don't change direction if the sprite is dead
		if(mortal != null && mortal.IsDead && !turnOnDeath){
			return;
		}
        // eulerAngles.y lies in [0, 360), so the final else covers 330 to 360; for example 45
        // degrees selects Right and 100 selects DownRight.
        if (angle >= 0 && angle < 30)
            SetSprite(Direction.RightUp);
        else if (angle >= 30 && angle < 60)
            SetSprite(Direction.Right);
        else if (angle >= 60 && angle < 90)
            SetSprite(Direction.RightDown);
        else if (angle >= 90 && angle < 120)
            SetSprite(Direction.DownRight);
        else if (angle >= 120 && angle < 150)
            SetSprite(Direction.Down);
        else if (angle >= 150 && angle < 180)
            SetSprite(Direction.DownLeft);
        else if (angle >= 180 && angle < 210)
            SetSprite(Direction.LeftDown);
        else if (angle >= 210 && angle < 240)
            SetSprite(Direction.Left);
        else if (angle >= 240 && angle < 270)
            SetSprite(Direction.LeftUp);
        else if (angle >= 270 && angle < 300)
            SetSprite(Direction.UpLeft);
        else if (angle >= 300 && angle < 330)
            SetSprite(Direction.Up);
        else
            SetSprite(Direction.UpRight);
    }

    private void SetSprite(Direction dir, bool force = false)
    {
        if (currentDir != dir || force)
        {
            currentDir = dir;
            SpriteData data = currentSprite;
            if (data != null)
            {
                spriteName = GetSpriteName(data);
                if (spriteScale != null)
                {
                    SpriteScale.FixScale(spriteScale);
                }
            }
        }
    }
    
    public static string GetSpriteName(SpriteData spriteData)
    {
        if (spriteData.numFrames <= 1)
            return spriteData.spriteName;
        // Strips the trailing digit, or two once curFrame reaches 10, and appends curFrame; with a
        // stored name such as "walk01", frame 3 gives "walk03" and frame 12 gives "walk12".
        return spriteData.spriteName.Substring(0, spriteData.spriteName.Length - 1 - ((spriteData.curFrame >= 10)?1:0)) + spriteData.curFrame;
    }
}
