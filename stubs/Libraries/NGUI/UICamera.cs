// Stands in for NGUI 2.x UICamera (its raycast and event delivery) and UIEventListener. There is no touch input: a
// driver (host or test) calls UICamera.Click/Press on the object that was touched, and the messages reach its scripts
// as NGUI sends them (SendMessage: every script's method of that name, any access level), the listener's included.
using System;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public LayerMask eventReceiverMask = -1;

	public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
	{
		foreach (UICamera uc in FindObjectsOfType(typeof(UICamera)))
		{
			Camera cam = uc.GetComponent<Camera>();
			if (!uc.enabled || cam == null || !cam.enabled) continue;
			Vector3 vp = cam.ScreenToViewportPoint(inPos);
			if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;
			if (Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, cam.farClipPlane - cam.nearClipPlane, uc.eventReceiverMask)) return true;
		}
		return false;
	}

	public static void Click(GameObject go)
	{
		Press(go, true);
		Press(go, false);
		Notify(go, "OnClick", null);
	}

	public static void Press(GameObject go, bool pressed)
	{
		Notify(go, "OnPress", pressed);
	}

	public static void Notify(GameObject go, string funcName, object arg)
	{
		if (go == null || !go.activeInHierarchy) return;
		object[] args = arg == null ? new object[0] : new object[] { arg };
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(funcName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Array.ConvertAll(args, a => a.GetType()), null);
				if (m == null) continue;
				m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
				break;
			}
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}
