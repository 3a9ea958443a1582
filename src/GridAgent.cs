using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(NavMeshAgent))]
public class GridAgent : MonoBehaviour {
	/* The desire here is that this is a minimalist navmesh agent
	 * It holds path information, and not much else. We don't need to know or care about target positions, distances, or anything else.
	 * Give it a radius, and an end point, and tell it to "go".
	 * 
	 * The radius matters as we want to have the dynamic ability to pass through tight spaces, or avoid small enough spaces.
	*/

	private int pathIndex = -1;
	private int pathWidth = 1;
	private List<Vector3> pathList = null;
	public SphereCollider hitBox = null;
	private Mobile mobile;

	public Mobile mobileComponent
	{
		set {mobile = value;}
	}

	public void SetRadius(float radius){
		// The path width rounds the diameter up, e.g. radius 0.6 gives width 2.
		pathWidth = Mathf.CeilToInt(radius * 2.0f);

		if (hitBox != null)
		{
			hitBox.radius = radius;
			// The hit box is raised by half its radius.
			hitBox.center = new Vector3(0, hitBox.radius * 0.5f, 0);
		}
	}

	public bool SetDestination(Vector3 goalPos){
		if (GridSpace.Instance.RequestPath(mobile, transform.position, goalPos, pathWidth)){
			// -1 means that NextWaypoint must be called before any waypoint is returned.
			pathIndex = -1;
			return true;
		}

		return false;
	}

	public bool HasPath(){
		// This is true before the first NextWaypoint, while pathIndex is still -1.
		return pathList != null && pathIndex < pathList.Count;
	}

	public void SetPath(List<Vector3> path, int startIndex = 0){
		// Stored one below startIndex so the first NextWaypoint lands on it.
		pathIndex = startIndex - 1;
		pathList = path;
	}
	
	public void ClearPath(){
		pathList = null;
	}

	public bool GetWaypoint(out Vector3 waypoint, out int index)
	{
		waypoint = Vector3.zero;
		index = -1;
		if (pathList != null && pathIndex >= 0 && pathIndex < pathList.Count)
		{
			waypoint = pathList[pathIndex];
			index = pathIndex;
			return true;
		}
		return false;
	}
	
	public bool NextWaypoint(out Vector3 waypoint){
		int i;
		pathIndex++;
		return GetWaypoint(out waypoint, out i);
	}

	public int RemainingWaypoints(){
		if (pathList == null)
			return 0;
		// Before the first NextWaypoint this is one more than the path length.
		return pathList.Count - pathIndex;
	}

	public bool debugShowPath = true;
	public bool debugShowSearchSpace = false;

}
