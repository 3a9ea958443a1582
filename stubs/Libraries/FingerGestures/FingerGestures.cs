// Stands in for the FingerGestures 3.x input plugin. It reads no device: whoever drives the input (host or test)
// raises gestures and finger events with FingerGestures.Raise, and they reach the static events' subscribers.
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	public class Finger
	{
		public Vector2 StartPosition { get; set; }
	}

	public static FingerGestures Instance { get; private set; }

	public static event Gesture.EventHandler OnGestureEvent;
	public static event FingerEventDetector<FingerEvent>.FingerEventHandler OnFingerEvent;

	public static void Raise(Gesture gesture)
	{
		if (OnGestureEvent != null) OnGestureEvent(gesture);
	}

	public static void Raise(FingerEvent fingerEvent)
	{
		if (OnFingerEvent != null) OnFingerEvent(fingerEvent);
	}

	void Awake() { Instance = this; }

	void OnDestroy() { if (Instance == this) Instance = null; }
}

public class Gesture
{
	public delegate void EventHandler(Gesture gesture);

	public Vector2 Position { get; set; }
	public Vector2 StartPosition { get; set; }
}

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public class TapGesture : Gesture { }

public class LongPressGesture : Gesture { }

public class DragGesture : Gesture
{
	public ContinuousGesturePhase Phase { get; set; }
	public Vector2 DeltaMove { get; set; }
}

public class FingerEvent
{
	public FingerGestures.Finger Finger { get; set; }
}

public class FingerDownEvent : FingerEvent { }

public class FingerEventDetector<T> where T : FingerEvent
{
	public delegate void FingerEventHandler(T eventData);
}
