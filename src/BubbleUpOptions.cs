using UnityEngine;

/// <summary>
/// A mutable class wrapping one public continueProcessing boolean flag.
/// </summary>
public class BubbleUpOptions {
	public bool continueProcessing;
}
