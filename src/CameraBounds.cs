/*
 * Keeps the child camera's view of the ground inside m_bounds, a rectangle in this object's local
 * XZ space. Each LateUpdate casts rays through the midpoints of the viewport's left, bottom, right
 * and top edges onto the world y = 0 plane. It stores each hit in local space and moves the
 * camera's local position back by however far a hit lies past the rectangle. The world-space hits
 * are exposed as left, bottom, right, top and bounds, and Instance is the last component to run
 * Awake.
 */
using UnityEngine;

public class CameraBounds : MonoBehaviour {
	Camera cam;
	/// <summary>
	/// The Rect's x range limits local X and its y range limits local Z; by default both run from
	/// -100 to 100.
	/// </summary>
	public Rect m_bounds = new Rect(-100, -100, 200, 200);

	private Plane ground = new Plane(Vector3.up,Vector3.zero);
	/// <summary>
	/// Edge hits in this object's local space, in the order left, bottom, right, top.
	/// </summary>
	private Vector3[] points = new Vector3[4];

	private static CameraBounds instance = null;

	public static CameraBounds Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		instance = this;
		
		cam = GetComponentInChildren<Camera>();
	}

	/// <summary>
	/// Allocates a new array on each read, converting the stored local hits to world space.
	/// </summary>
	public Vector3 [] bounds {
		get { return new Vector3[] { left, bottom, right, top }; }
	}

	public Vector3 left {
		get { return transform.TransformPoint(points[0]); }
	}

	public Vector3 bottom {
		get { return transform.TransformPoint(points[1]); }
	}

	public Vector3 right {
		get { return transform.TransformPoint(points[2]); }
	}

	public Vector3 top {
		get { return transform.TransformPoint(points[3]); }
	}

	void LateUpdate() {
		Ray ray;
		float distance;
		// Corrections from all four edges add up in this copy, which is written back once at the
		// end.
		Vector3 pos = cam.transform.localPosition;

		// Example: a left-edge hit at local z = -110 with yMin = -100 gives -110 - (-100) = -10,
		// so pos.z grows by 10.
		ray = cam.ViewportPointToRay(new Vector3(0, 0.5f, 0));
		ground.Raycast(ray, out distance);
		points[0] = transform.InverseTransformPoint(ray.origin + ray.direction * distance);
		if (points[0].z < m_bounds.yMin)
			pos.z -= points[0].z - m_bounds.yMin;

		// Each viewport edge is checked against one fixed side of the rectangle, which assumes the
		// camera's orientation maps it there.
		ray = cam.ViewportPointToRay(new Vector3(0.5f, 0, 0));
		ground.Raycast(ray, out distance);
		points[1] = transform.InverseTransformPoint(ray.origin + ray.direction * distance);
		if (points[1].x > m_bounds.xMax)
			pos.x -= points[1].x - m_bounds.xMax;

		ray = cam.ViewportPointToRay(new Vector3(1, 0.5f, 0));
		ground.Raycast(ray, out distance);
		points[2] = transform.InverseTransformPoint(ray.origin + ray.direction * distance);
		if (points[2].z > m_bounds.yMax)
			pos.z -= points[2].z - m_bounds.yMax;

		ray = cam.ViewportPointToRay(new Vector3(0.5f, 1, 0));
		ground.Raycast(ray, out distance);
		points[3] = transform.InverseTransformPoint(ray.origin + ray.direction * distance);
		if (points[3].x < m_bounds.xMin)
			pos.x -= points[3].x - m_bounds.xMin;

		cam.transform.localPosition = pos;
	}

	void OnDrawGizmos() {
		// Drawing in local space puts the rectangle flat on this object's local y = 0.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(new Vector3(m_bounds.center.x, 0, m_bounds.center.y),
							new Vector3(m_bounds.width, 0, m_bounds.height));
		if (points.Length == 4) {
			Gizmos.DrawWireSphere(points[0], 1.0f);
			Gizmos.DrawWireSphere(points[1], 1.0f);
			Gizmos.DrawWireSphere(points[2], 1.0f);
			Gizmos.DrawWireSphere(points[3], 1.0f);
		}
	}
}
