/*
 * Scrapping settings: whether scrapping is allowed, protection for the last copy, and the refund
 * fraction.
 */
using UnityEngine;
using System;

[Serializable]
public class ScrappableStaticProperties
{
	[BalancedCondition]
	public bool isScrappable = false;
	public bool cantScrapLastOne = false;

	[Balanced("Percent")]
	public float percentageResourcesReturned = 1.0f;
}
