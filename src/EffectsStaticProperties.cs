/*
 * Per-definition effect settings read by Effects: the effect root's normal and mirrored positions,
 * one Template per effect kind, and sound names, where null or empty means that sound is not
 * played.
 */
using UnityEngine;
using System;

[Serializable]
public class EffectsStaticProperties
{
    public Vector3 rootPosition;
    public Vector3 rootPositionMirrored;

	public Effects.Template bulletImpact;
	
    public Effects.Template burning;
    public Effects.Template damaged;
    public Effects.Template destruction;
    public Effects.Template placement;
    public Effects.Template construction;
    public Effects.Template completion;
    public Effects.Template repaired;
    public Effects.Template production;

    public Effects.Template collection;
    public Effects.Template movement;
    public Effects.Template scrapping;
    
    public Effects.Template ambient;
	
	public string notificationSound = null;
	public string attackSound = null;

    public string destructionSound = null;
    /// <summary>
    /// When true, PlayAttackSound keeps one looping sound running instead of playing once per call.
    /// </summary>
    public bool attackSoundIsLoop = false;
    public string ambientSound = null;
}
