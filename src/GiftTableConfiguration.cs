using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items the server may gift to a player; an incoming gift is matched by definition id.
/// </summary>
[Serializable]
public class GiftTableConfiguration : ScriptableObject
{
	public List<ItemStaticProperties> itemsThatCanBeGifts = new List<ItemStaticProperties>();
}
