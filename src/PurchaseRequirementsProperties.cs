/*
 * Holds the serializable purchase conditions for an item: level, an optional IAP identifier, items
 * that must or must not exist, a count limit and an embargo. IAPprice and IAPdata are not
 * serialized.
 */
using UnityEngine;
using System.Collections.Generic;
using Mobage;
using System;

[Serializable]
public class PurchaseRequirementsProperties
{
	[NonSerialized] public string IAPprice = string.Empty;
	[NonSerialized] public ItemData IAPdata = null;
	
	[Balanced("Level")] public int levelRequirement;
	public string IAP = null;
	public List<ItemStaticProperties> itemsMustExist = null;
	public List<ItemStaticProperties> itemsCanNotExist = null;
	public int maxCanExist;
	public EmbargoDate embargoDate = null;
}

[Serializable]
public class EmbargoDate
{
	public int YearOffsetFrom2012 = 0;
	public int Month;
	public int Day;
	public int Hour = 0;
}
