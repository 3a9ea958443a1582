/*
 * Drives one unit's movement through a Unity NavMeshAgent, steering waypoint by waypoint along
 * paths from a GridAgent when one is present. Ground units with a grid agent ask it for a path;
 * Update waits for that path, then hands waypoints one at a time to the NavMeshAgent and calls
 * StopMoving once none remain. Flying units, units without a grid agent, and destinations the grid
 * agent does not accept go straight to the NavMeshAgent. The flags waitingForPath and
 * hasDestination and the field curDestination are shared by Update, SetDestination, SetPath, Hide
 * and StopMoving. Outside replay mode, movement calls record events whose values the matching
 * _Replay methods take back as doubles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(NavMeshAgent))]
public class Mobile : ItemInstanceComponent
{
    /// <summary>
    /// Set in Bootstrap and needed by every method that steers; OnDeath destroys it and sets it to
    /// null for non-flying units.
    /// </summary>
    private NavMeshAgent navMeshAgent = null;
    /// <summary>
    /// Grid path provider; when it is null, Update does nothing outside replay mode and the unit
    /// steers with the NavMeshAgent alone.
    /// </summary>
    private GridAgent gridAgent = null;

    /// <summary>
    /// Read by HasPath, IsAtDestination, Hide and the trim step; SetPath and direct NavMeshAgent
    /// destinations set it, while a grid SetDestination request and StopMoving clear it.
    /// </summary>
    private bool hasDestination = false;
    /// <summary>
    /// Copied from SetPath's regenerateAtDestination and exposed as TryAgainAtDestination; this
    /// class only stores it.
    /// </summary>
    private bool tryAgain = false;

    private Placeable itemInOurPath = null;

    /// <summary>
    /// Last requested destination; Hide re-issues it on unhide, and StopMoving sets it to the
    /// current position.
    /// </summary>
    private Vector3 curDestination = Vector3.zero;
    private Vector3 curWaypoint;

    /// <summary>
    /// While true, Update polls the grid agent for a path instead of checking arrival.
    /// </summary>
    private bool waitingForPath = true;

    /// <summary>
    /// Tracks whether the sight object was last shown, so it is switched off once per stop rather
    /// than every frame.
    /// </summary>
    private bool visionOn = true;
    private GameObject sight = null;

    /// <summary>
    /// Set only when SetPath records a non-empty path; it gates TrimLastSetPathToCurrentPos so only
    /// that recorded path is trimmed, and SetDestination, ClearPath or StopMoving clear it.
    /// </summary>
    private bool Replay_LastSetPathIsValid = false;

    public bool replayHidden;

    // add a static bool for each method on mobile you want to record.
    // set the bool to false before calling the mehod on mobile somewhere in code that is not supposed to be recorded/replayed.
    // the reason we don't need to set pass in local variables to track recording/not-recording is because those 
    // local variables don't get default values until the state after they are initialized with Bootstrap(),
    // NOT when the ItemInstanceComponent is instantiated.  So the first several times a method is called from the ItemType constuctor:
    //      mobileComponent.SetDestination(regenPos);
    // the record bool will pass in as false, because it will be assigned to the component AFTER the component's constructor is called.
    // this is naive, but works quite nicely.
    private static bool recordSetPath = false;
    private static bool recordSetDestination = false;
    private static bool recordSetStopDistance = false;
    private static bool recordStopMovingAsNavMeshAgentSetDestination = false;
    /// <summary>
    /// As set here, raw NavMeshAgent destinations and stops are recorded and the last path is
    /// trimmed on stop, while SetPath, SetDestination and SetStopDistance calls are not recorded.
    /// </summary>
    private static bool recordNaveMeshAgentSetDestination = true;
    private static bool recordStopMoving = true;
    private static bool trimSetPathOnStopMoving = true;

    /// <summary>
    /// DriftToAStop pulls the unit toward replay_stoppingPos while replay_isStopping holds; any
    /// replayed path or destination call cancels the drift.
    /// </summary>
    private bool replay_isStopping = false;
    private Vector3 replay_stoppingPos = Vector3.zero;


    /// <summary>
    /// Single-bit walkableMask values for the navmesh areas the agent can switch between;
    /// SwitchNavMesh also maps each one to a height.
    /// </summary>
    private const int NAV_LAYER_DEFAULT = 1;
    private const int NAV_LAYER_FLYING = 8;
    private const int NAV_LAYER_HIDDEN = 16;
    private const int NAV_LAYER_GROUNDTROOPS = 32;

    // accesors
    public GridAgent agent { get { return gridAgent; } }

    /// <summary>
    /// WaypointReached sets this to the current waypoint plus one unit up, so it can differ from
    /// curDestination.
    /// </summary>
    public Vector3 Destination
    {
        get
        {
            return navMeshAgent.destination;
        }
    }

    public bool TryAgainAtDestination
    {
        get { return tryAgain; }
    }

    public Placeable ItemInOurWay
    {
        get { return itemInOurPath; }
    }

    protected override void Bootstrap(SerializedItemInstance serializedItem)
    {
        navMeshAgent = this.gameObject.GetComponent<NavMeshAgent>();
    }

    /// <summary>
    /// Applies the configured movement stats to the NavMeshAgent and needs navMeshAgent already set
    /// by Bootstrap. For a unit that is both a ground troop and flying, the flying layer wins
    /// because its switch runs second.
    /// </summary>
    override protected void FactoryReset(SerializedItemInstance serializedItem)
    {
        SetSpeedAndAcceleration(me.EquippedProperties.MovementSpeed, me.Properties.Mobile.Acceleration);

        navMeshAgent.angularSpeed = me.Properties.Mobile.TurnSpeed;
        navMeshAgent.stoppingDistance = me.Properties.Mobile.StoppingDistance;
        navMeshAgent.radius = me.Properties.Mobile.CollisionRadius;
        navMeshAgent.avoidancePriority = me.Properties.Mobile.avoidancePriority;

        //if we're watching a replay we don't want to do any pathing
        if (me.replayMode)
        {
            navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        }

        //Sets the navmesh for all ground troops
        if (Util.HasTag(me.Properties.itemTags, ItemTags.GroundTroop))
        {
            SwitchNavMesh(NAV_LAYER_GROUNDTROOPS);
        }

        if (me.Properties.Mobile.IsFlying)
        {
            SwitchNavMesh(NAV_LAYER_FLYING);
        }

        gridAgent = this.gameObject.GetComponent<GridAgent>();

        if (gridAgent != null)
        {
            gridAgent.SetRadius(me.Properties.Mobile.CollisionRadius);
            gridAgent.mobileComponent = this;
        }

        if (me.Properties.Mobile.SightAreaPrefab != null)
        {
            // The sight area is a child that follows the unit and starts collapsed to zero scale,
            // so it covers nothing until GiveVision sets its radius.
            sight = Instantiate(me.Properties.Mobile.SightAreaPrefab) as GameObject;
            sight.transform.parent = this.transform;
            sight.transform.localPosition = Vector3.zero;
            SetSightDistance(0);
        }
        else
        {
            Warning.Log(this.name + " is missing a sight area prefab, will be unable to reveal fog of war");
        }
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem)
    {

    }

    /// <summary>
    /// Scales the sight object uniformly, so the distance multiplies the prefab's own size; 0
    /// collapses it.
    /// </summary>
    public void SetSightDistance(float distance)
    {
        if (sight != null)
        {
            sight.transform.localScale = Vector3.one * distance;
        }
    }

    public void GiveVision(bool vision = true)
    {
        SetSightDistance(vision ? me.EquippedProperties.SightRadius : 0);
    }

    public void Hide_Replay(bool hide, bool imNotKidding)
    {
        replayHidden = hide;
        Hide(hide, imNotKidding);
    }
    /// <summary>
    /// Hiding freezes movement and scales the unit to zero, and imNotKidding also moves it to the
    /// hidden navmesh height. Unhiding restores speed, picks the layer by flying first, then ground
    /// troop, then default, re-issues any pending destination and reactivates the decal shadow.
    /// Outside replay mode the call is recorded first.
    /// </summary>
    public void Hide(bool hide, bool imNotKidding = true)
    {
        if (!me.replayMode)
        {
            ReplayRecorder.instance.RecordNewEvent(new Mobile_Hide_Callback(hide, imNotKidding), GetReplayID());
        }

        if (hide)
        {
            LockMovement();

            if (imNotKidding)
            {
                SwitchNavMesh(NAV_LAYER_HIDDEN);
            }

            this.transform.localScale = Vector3.zero;
        }
        else
        {
            UnlockMovement();
            this.transform.localScale = Vector3.one;

            if (me.Properties.Mobile.IsFlying)
            {
                SwitchNavMesh(NAV_LAYER_FLYING);
            }
            else if (Util.HasTag(me.Properties.itemTags, ItemTags.GroundTroop))
            {
                SwitchNavMesh(NAV_LAYER_GROUNDTROOPS);
            }
            else
            {
                SwitchNavMesh(NAV_LAYER_DEFAULT);
            }
            
            // SwitchNavMesh has just toggled the agent off and on, so the stored destination is
            // sent again.
            if (hasDestination)
            {
                SetDestination(curDestination);
            }

            ShadowInstance shadow = gameObject.GetComponentInChildren<ShadowInstance>();//Get the decal shadow
            if (shadow != null)
            {
                shadow.gameObject.SetActive(true);//make it active
            }

            this.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Disables the agent while it changes the walkable mask and snaps y to the layer's height,
    /// then re-enables it at the new position. Ground troops share the default height but get a
    /// negative base offset, e.g. a GroundTroopHeight of 0.5 gives baseOffset -0.5, which lowers
    /// the object relative to the agent. A mask with no case keeps the current y with offset 0.
    /// </summary>
    private void SwitchNavMesh(int navLayer)
    {
        this.navMeshAgent.enabled = false;
        navMeshAgent.walkableMask = navLayer;
        this.navMeshAgent.baseOffset = 0;

        Vector3 position = this.transform.position;

        switch (navLayer)
        {
            case NAV_LAYER_DEFAULT:
                position.y = GridSpace.Instance.DefaultHeight;
                break;
            case NAV_LAYER_FLYING:
                position.y = GridSpace.Instance.FlyingHeight;
                break;
            case NAV_LAYER_HIDDEN:
                position.y = GridSpace.Instance.HiddenHeight;
                break;
            case NAV_LAYER_GROUNDTROOPS:
                position.y = GridSpace.Instance.DefaultHeight;
                this.navMeshAgent.baseOffset = -GridSpace.Instance.GroundTroopHeight;
                break;
        }

        transform.position = position;
        this.navMeshAgent.enabled = true;


    }

    /// <summary>
    /// Applies a recorded raw NavMeshAgent destination, converting the doubles back to floats, and
    /// cancels any replay stop drift.
    /// </summary>
    public void NavMeshAgentSetDestination_Replay(double x, double y, double z)
    {
        if (gridAgent == null || navMeshAgent == null)
            return;
        
        replay_isStopping = false;
        
        
        Vector3 pos_castToFloat = new Vector3((float)x, (float)y, (float)z);
        
        bool setDestWorked = false;
        if (navMeshAgent != null)
        {
            this.navMeshAgent.enabled = true;
            navMeshAgent.SetDestination(pos_castToFloat);
            setDestWorked = true;
            
        }
        else
        {
            Error.Log("navMeshAgent:" + navMeshAgent);
        }
        
        
        // Three overlapping Scene-view debug lines to the target: full alpha for 0.5 s, half alpha
        // for 1 s and 0.1 alpha for 5 s, so a new destination shows brightest.
        float destroy_after_time = 0.5f;
        float alpha = 1.0f;
        Debug.DrawLine(this.transform.position, pos_castToFloat, (setDestWorked) ? new Color(0, 1, 0, alpha) : new Color(1, 0, 0, alpha), destroy_after_time);
        
        destroy_after_time = 1;
        alpha = 0.5f;
        Debug.DrawLine(this.transform.position, pos_castToFloat, (setDestWorked) ? new Color(0, 1, 0, alpha) : new Color(1, 0, 0, alpha), destroy_after_time);
        
        destroy_after_time = 5;
        alpha = 0.1f;
        Debug.DrawLine(this.transform.position, pos_castToFloat, (setDestWorked) ? new Color(0, 1, 0, alpha) : new Color(1, 0, 0, alpha), destroy_after_time);
    }

    //Used to tell us when we're at our destination
    private void WaypointReached()
    {
        // Advances to the grid agent's next waypoint, steering to a point one unit above it and
        // recording the waypoint itself. When the agent is disabled or no waypoint remains, the
        // unit stops and goes back to waiting for a path.
        if (me.replayMode)
            return;
        if (navMeshAgent.enabled && gridAgent.NextWaypoint(out curWaypoint))
        {
            waitingForPath = false;
            Vector3 newPosition = curWaypoint + Vector3.up;
            navMeshAgent.SetDestination(newPosition);
            if (!me.replayMode && recordNaveMeshAgentSetDestination)
            {
                ReplayRecorder.instance.RecordNewEvent(new Mobile_NavMeshAgentSetDestination_Callback(curWaypoint.x, curWaypoint.y, curWaypoint.z), GetReplayID());
            }
        }
        else
        {
            StopMoving();
            waitingForPath = true;
            hasDestination = false;
        }
    }

    /// <summary>
    /// Outside replay mode this drives pathing: while waitingForPath it waits for the grid agent to
    /// have a path and takes the first waypoint; otherwise it takes the next waypoint once the
    /// current one is reached. A missing grid agent returns early, which also skips the vision
    /// toggle. The sight object is active whenever the unit is not done moving.
    /// </summary>
    void Update()
    {
        if (!me.replayMode)
        {
            if (gridAgent == null)
                return;

            if (waitingForPath)
            {
                if (gridAgent.HasPath())
                {
                    WaypointReached();
                }
            }
            else if (HasPath() && IsAtDestination())
            {
                WaypointReached();
            }
        }

        if (IsDoneMoving())
        {
            if (visionOn)
            {
                if (sight != null)
                    sight.SetActive(false);
                visionOn = false;
            }
        }
        else
        {
            if (sight != null)
                sight.SetActive(true);
            visionOn = true;
        }
    }

    /// <summary>
    /// True only with a destination set and either flying or a grid path present; a ground unit
    /// without a grid agent reports false.
    /// </summary>
    public bool HasPath()
    {
        if (hasDestination)
        {
            if(    me.Properties.Mobile.IsFlying
                ||  ( gridAgent != null && gridAgent.HasPath()    )    )
                return true;
        }
        return false;
    }

    public void ClearPath()
    {
        Replay_LastSetPathIsValid = false;
        if (gridAgent != null)
            gridAgent.ClearPath();
    }

    public void SetPosition_Replay( double x, double y, double z)
    {
        this.transform.position = new Vector3((float)x, (float)y, (float)z);
    }
    
    /// <summary>
    /// Records the move with no replay-mode or flag check, then teleports the transform.
    /// </summary>
    public void SetPosition(Vector3 pos)
    {
        ReplayRecorder.instance.RecordNewEvent(new Mobile_SetPosition_Callback(pos.x, pos.y, pos.z), GetReplayID());

        this.transform.position = pos;

    }

    /// <summary>
    /// Rebuilds the recorded path from double triples, logging and skipping entries that are not
    /// three long. It then leaves the state as SetPath does, except that tryAgain is false and
    /// there is no obstruction.
    /// </summary>
    public void SetPath_Replay(double[][] path, int startIndex)
    {
        replay_isStopping = false;
        
        List<Vector3> path_CastToVec3 = new List<Vector3>();
        foreach (double[] vec3 in path)
        {
            if (vec3.Length == 3)
            {
                if (((object)vec3).GetType() == typeof(int[]))
                {
                    Debug.Log("Error: when calling SetPath_Replay(), it was invoked with ints instead of doubles");
                }
                else
                {
                    float x = Convert.ToSingle(vec3[0]);
                    float y = Convert.ToSingle(vec3[1]);
                    float z = Convert.ToSingle(vec3[2]);
                    
                    Vector3 castToVector3 = new Vector3(x, y, z);
                    path_CastToVec3.Add(castToVector3);
                }
            }
            else
            {
                Debug.Log("Error: bad input data to SetPath_Replay()");
            }
        }
        
        gridAgent.SetPath(path_CastToVec3, startIndex);
        waitingForPath = true;
        hasDestination = true;
        tryAgain = false;
        itemInOurPath = null;
    }
    
	/// <summary>
	/// When recording, stores the path as float triples; an empty path records nothing and marks
	/// the last recorded path invalid. In replay mode a call without fromReplay stops there.
	/// Otherwise the grid agent takes the path and Update starts pulling waypoints.
	/// </summary>
	public void SetPath( List<Vector3> path, bool regenerateAtDestination = false, int startIndex = 0, Placeable obstruction = null, bool fromReplay = false)
	{
        if (!me.replayMode && recordSetPath)
        {
            List<float[]> path_CastToDoublesAndFloats = new List<float[]>();
                foreach (Vector3 vec3 in path)
                {
                    path_CastToDoublesAndFloats.Add(new float[]{vec3.x, vec3.y, vec3.z});
                }
            
            if (path_CastToDoublesAndFloats.Count > 0)
            {
                ReplayRecorder.instance.RecordNewEvent(new Mobile_SetPath_Callback(path_CastToDoublesAndFloats, startIndex), GetReplayID());
                Replay_LastSetPathIsValid = true;
            }
            else
            {
                Replay_LastSetPathIsValid = false;
            }
        }
        if (me.replayMode && !fromReplay)
            return;

        gridAgent.SetPath(path, startIndex);
        waitingForPath = true;
        hasDestination = true;
        tryAgain = regenerateAtDestination;
        itemInOurPath = obstruction;
	}
    
    /// <summary>
    /// Mirrors SetDestination without asking the grid agent. A ground unit with a grid agent only
    /// enters the waiting state, so it moves once a grid path is set, such as by SetPath_Replay;
    /// other units get the NavMeshAgent destination directly.
    /// </summary>
    public void SetDestination_Replay(double x, double y, double z)
    {
        
        replay_isStopping = false;
        
        Vector3 pos_castToFloat = new Vector3((float)x, (float)y, (float)z);
        
        waitingForPath = false;
        
        EnableSteering(true);
        
        if (!me.Properties.Mobile.IsFlying && gridAgent != null)
        {
            waitingForPath = true;
            hasDestination = false;
        }
        else
        {
            navMeshAgent.SetDestination(pos_castToFloat);
            waitingForPath = false;
            hasDestination = true;
        }
        
        curDestination = pos_castToFloat;
        
        if (me.effects != null)
            me.effects.PlayMovement(true);
    }
    
    /// <summary>
    /// Clears trim eligibility and makes sure the agent is enabled. It then either asks the grid
    /// agent for a path (ground units with a grid agent, when the agent accepts) and waits for it
    /// in Update, or steers the NavMeshAgent straight at pos and records that raw destination.
    /// Movement effects start in both cases, and the result is always true.
    /// </summary>
    public bool SetDestination( Vector3 pos) 
    {
        
        
        if (!me.replayMode && recordSetDestination)
        {
            ReplayRecorder.instance.RecordNewEvent(new Mobile_SetDestination_Callback(pos.x, pos.y, pos.z), GetReplayID());
        }

        Replay_LastSetPathIsValid = false;

        waitingForPath = false;

        EnableSteering(true);

        if (!me.Properties.Mobile.IsFlying && gridAgent != null && gridAgent.SetDestination(pos))
        {
            waitingForPath = true;
            hasDestination = false;
        }
        else
        {
            navMeshAgent.SetDestination(pos);
            if (!me.replayMode && recordNaveMeshAgentSetDestination)
            {
                ReplayRecorder.instance.RecordNewEvent(new Mobile_NavMeshAgentSetDestination_Callback(pos.x, pos.y, pos.z), GetReplayID());
            }
            waitingForPath = false;
            hasDestination = true;
        }

        curDestination = pos;

        if (me.effects != null)
            me.effects.PlayMovement(true);

        return true;
    }

    public void SetStopDistance_Replay(double dist)
    {
        SetStopDistance((float)dist);
    }
    
    public void SetStopDistance(float dist)
    {
        if (!me.replayMode && recordSetStopDistance)
        {
            ReplayRecorder.instance.RecordNewEvent(new Mobile_SetStopDistance_Callback(dist), GetReplayID());
        }
        navMeshAgent.stoppingDistance = dist;
    }

    public float GetStopDistance()
    {
        return navMeshAgent.stoppingDistance;
    }
    
    /// <summary>
    /// Each call blends the position toward replay_stoppingPos and re-queues itself through
    /// SimpleWaitAFrameThenCallback until the unit is within 0.1 units or replay_isStopping is
    /// cleared. The fraction kept shrinks at higher time scales: at 1x, 99% stays, so each call
    /// closes 1% of the gap; at 3x, half; above 25x the unit snaps to the target at once.
    /// </summary>
    private void DriftToAStop()
    {
        // UnityEngine.Object's == treats a destroyed component as null, so a callback still queued
        // after destruction ends here.
        if (this == null)
            return;
        
        if (replay_isStopping)
        {
            if (Vector3.Distance(base.transform.position, replay_stoppingPos) < 0.1f)
            {
                replay_isStopping = false;
            }
            else
            {
                float speed = 0.99f;
                if (Time.timeScale > 25f)
                {
                    speed = 0f;
                }
                else if (Time.timeScale > 5f)
                {
                    speed = .1f;
                }
                else if (Time.timeScale > 2f)
                {
                    speed = .5f;
                }
                else if (Time.timeScale > 1f)
                {
                    speed = .75f;
                }
                
                float anti_speed = 1 - speed;
                base.transform.position = (base.transform.position * speed) + (replay_stoppingPos * anti_speed);
                
                SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(DriftToAStop);
            }
        }
    }
    
    /// <summary>
    /// Marks the recorded stop point with a blue cross in the Scene view, starts the drift toward
    /// it, then runs the normal StopMoving.
    /// </summary>
    public void StopMoving_Replay( double x, double y, double z)
    {
        if (gridAgent == null || navMeshAgent == null)
            return;
        
        replay_isStopping = true;
        
        Vector3 pos_castToFloat = new Vector3((float)x, (float)y, (float)z);
        
        Debug.DrawLine(pos_castToFloat + new Vector3(1, 0, 0), pos_castToFloat + new Vector3(-1, 0, 0), Color.blue, 2);
        Debug.DrawLine(pos_castToFloat + new Vector3(0, 0, 1), pos_castToFloat + new Vector3(0, 0, -1), Color.blue, 2);
        
        replay_stoppingPos = new Vector3((float)x, (float)y, (float)z);
        
        DriftToAStop();
        
        StopMoving();
    }
    
    /// <summary>
    /// Edits the path list inside the last recorded Mobile_SetPath_Callback in place, so a replay
    /// ends where the unit stopped: the current waypoint becomes the current position and later
    /// points are dropped. E.g. five points at waypoint index 2 keep points 0–1 plus the current
    /// position, and a startIndex of 4 is lowered to 2.
    /// </summary>
    private void TrimLastSetPathToCurrentPos()
    {
        if (Replay_LastSetPathIsValid && hasDestination)
        {
            Vector3 currentWaypointPos;
            int currentWaypointIndex;
            bool succeed = gridAgent.GetWaypoint(out currentWaypointPos, out currentWaypointIndex);
            
            ReplayEvent replayEvent;
            if (succeed && ReplayRecorder.instance.GetLastEvent(out replayEvent, GetReplayID(), typeof(Mobile_SetPath_Callback)))
            {
                Mobile_SetPath_Callback callback = replayEvent.replayEventCallback as Mobile_SetPath_Callback;
                
                if (callback != null)
                {
                    List<float[]> path = callback.parameters[0] as List<float[]>;
                    
                    if (path != null)
                    {
                        int pathCount = path.Count;
                        
                        if (pathCount > currentWaypointIndex)
                        {
                            path[currentWaypointIndex] = new float[]{base.transform.position.x, base.transform.position.y, base.transform.position.z};
                        }
                        
                        if (pathCount > currentWaypointIndex + 1)
                        {
                            path.RemoveRange(currentWaypointIndex + 1, path.Count - currentWaypointIndex - 1);
                        }
                        
                        if (currentWaypointIndex < (int)callback.parameters[1]) //if the next waypoint is before the current startIndex, set the startIndex to the next waypoint
                        {
                            callback.parameters[1] = currentWaypointIndex;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// When recording, trims the last path and records the stop with the current position. It then
    /// steers to the current position and halts; SetDestination and Stop need an enabled agent, so
    /// steering is forced on for the call and restored after. Finally movement effects stop and the
    /// grid path is cleared.
    /// </summary>
    public void StopMoving()
    {
        if (!me.replayMode && recordStopMoving)
        {
            if (trimSetPathOnStopMoving)
            {
                TrimLastSetPathToCurrentPos();
            }

            ReplayRecorder.instance.RecordNewEvent(new Mobile_StopMoving_Callback(base.transform.position.x, base.transform.position.y, base.transform.position.z), GetReplayID());
        }
        Replay_LastSetPathIsValid = false;
        
        bool originalValueOfEnable = false;
        
        if (navMeshAgent == null)
        {
            return;
        }

        originalValueOfEnable = navMeshAgent.enabled;
        EnableSteering(true);

        hasDestination = false;
        curDestination = base.transform.position;

        navMeshAgent.SetDestination(curDestination);
        if (!me.replayMode && recordStopMovingAsNavMeshAgentSetDestination)
        {
            ReplayRecorder.instance.RecordNewEvent(new Mobile_NavMeshAgentSetDestination_Callback(curDestination.x, curDestination.y, curDestination.z), GetReplayID());
        }
        navMeshAgent.Stop();

        EnableSteering(originalValueOfEnable);

        if (me.effects != null)
            me.effects.PlayMovement(false);

        ClearPath();
    }

    /// <summary>
    /// Zero speed and acceleration with avoidance off leave the unit in place; UnlockMovement
    /// restores them from the configured stats.
    /// </summary>
    public void LockMovement()
    {
        navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        navMeshAgent.speed = 0;
        navMeshAgent.acceleration = 0;       
    }

    public void UnlockMovement()
    {
        //if we're not ground troops
        if (!Util.HasTag(me.Properties.itemTags, ItemTags.GroundTroop))
        {
            navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;
        }
        SetSpeedAndAcceleration(me.EquippedProperties.MovementSpeed, me.Properties.Mobile.Acceleration);
    }

    /// <summary>
    /// Raises acceleration when speed is above the base Mobile.Speed, multiplying it by twice the
    /// ratio: speed 6 over base 3 gives a ratio of 2, so an acceleration of 10 becomes 40. At or
    /// below base speed the acceleration stays as given.
    /// </summary>
    private void SetSpeedAndAcceleration(float speed, float accel)
    {
        navMeshAgent.speed = speed;
        navMeshAgent.acceleration = accel;

        // when a unit is speeding up or slowing down heavily, it can travel
        // really far in the wrong direction, need to increase the acceleration
        // but keep it proportional to the desired speed
        float speedDiff = navMeshAgent.speed / me.Properties.Mobile.Speed;
        if( speedDiff > 1f )
        {
            navMeshAgent.acceleration *= speedDiff * 2f; 
        }
    }

    /// <summary>
    /// Requires arrival and a squared velocity that Mathf.Approximately treats as zero.
    /// </summary>
    public bool IsDoneMoving()
    {
        if ( IsAtDestination() )//checked too, because when turning around 180 degrees we could think we are done moving
        {
            if (Mathf.Approximately( navMeshAgent.velocity.sqrMagnitude , 0.0f))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasDestination()
    {
        return hasDestination;
    }

    /// <summary>
    /// A live current target within stop range counts as arrival, compared on the horizontal plane.
    /// The squared distance must be at most 0.8 times stopDist squared, about 0.89 of stopDist, so
    /// a stop distance of 5 counts up to about 4.47. Otherwise having no destination or a disabled
    /// agent counts as arrived, and with no path pending, arrival means a remaining distance within
    /// the agent's stopping distance.
    /// </summary>
    private bool IsAtDestination()
    {
        //This checks if me is close enough to my active target to say its at destination
        if (me.CurrentTarget != null && !me.CurrentTarget.IsDead)
        {
            float stopDist = Util.GetStopDistance(this, me.CurrentTarget);

            var targetPos = me.CurrentTarget.GetCenterPosition();
            var myPos = me.GetCenterPosition();
            myPos.y = 0;
            targetPos.y = 0;
            if ((myPos - targetPos).sqrMagnitude <= stopDist * stopDist * 0.8f)
                return true;
        }

        if (!hasDestination)
        {
            // if no destination, we are at destination
            return true;
        }

        if (!navMeshAgent.enabled)
        {
            return true;
        }

        if (!navMeshAgent.pathPending)
        {
            float stopDist = navMeshAgent.stoppingDistance;
            if (navMeshAgent.remainingDistance <= stopDist)
            {
                return true;
            }
        }
        return false;
    }

    public void EnableSteering(bool enable)
    {
        if (navMeshAgent != null && navMeshAgent.enabled != enable)
        {
            navMeshAgent.enabled = enable;
        }
    }

    /// <summary>
    /// Hides the unit when configured and removes its vision. Non-flying units stop and freeze, and
    /// their grid agent, this component and the NavMeshAgent are destroyed; Destroy takes effect at
    /// frame end, so the lines after Destroy(this) still run. Flying units keep all their movement
    /// components.
    /// </summary>
    public void OnDeath(ItemInstance itemInstance)
    {
        if (itemInstance.Properties.MapDisplayable.hideWhenDestroyed)
        {
            Hide(true);
        }

        GiveVision(false);

        if (!me.Properties.Mobile.IsFlying)
        {
            StopMoving();
            LockMovement();
            if (gridAgent != null)
            {
                Destroy(gridAgent);
                gridAgent = null;
            }
            Destroy(this);

            if (navMeshAgent != null)
            {
                Destroy(navMeshAgent);
                navMeshAgent = null;
            }
        }
        
    }

}
