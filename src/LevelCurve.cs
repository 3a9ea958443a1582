/*
 * Asset holding the array of level rows and an object-to-flag dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelCurve : ScriptableObject
{
	[BalancedExport]
	public Level[] levels;
	public Dictionary<object, bool> _editorListItemStates = new Dictionary<object, bool>();
}
