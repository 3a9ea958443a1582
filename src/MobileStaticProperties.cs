/*
 * Serializable movement settings that Mobile reads to configure a unit's NavMeshAgent, sight area
 * and navmesh layer.
 */
using System;
using UnityEngine;


[Serializable]
public class MobileStaticProperties
{
    [Balanced("Speed")]
    public float Speed;
    [Balanced("Accel")]
    public float Acceleration;
    [Balanced("Turn")]
    public float TurnSpeed;
    [Balanced("StopDistance")]
    public float StoppingDistance;
	[Balanced("Radius")]
    public float CollisionRadius;	
    [Balanced("SightDistance")]
    public float SightDistance;
    [Balanced("IsFlying")]
    public bool IsFlying;

    public GameObject SightAreaPrefab;

    /// <summary>
    /// Copied to NavMeshAgent.avoidancePriority, where Unity treats lower values as more important
    /// within 0–99.
    /// </summary>
    public int avoidancePriority= 50;
}
