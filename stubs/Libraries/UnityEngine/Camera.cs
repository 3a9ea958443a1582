// Stands in for Unity's engine: the Camera component. Nothing is drawn; projections are computed from its transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Here any enabled camera on an active GameObject qualifies, and the first one
        /// FindObjectsOfType gives is returned; Unity's main is the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { foreach (Camera c in Live()) return c; return null; } }
        public static Camera[] allCameras => new List<Camera>(Live()).ToArray();
        static IEnumerable<Camera> Live()
        {
            foreach (Object o in FindObjectsOfType(typeof(Camera)))
                if (o is Camera c && c.enabled && c.gameObject.activeInHierarchy) yield return c;
        }

        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Ray ViewportPointToRay(Vector3 p)
        {
            float nx = 2f * p.x - 1f, ny = 2f * p.y - 1f;
            Quaternion q = transform.rotation;
            Vector3 pos = transform.position;
            if (orthographic)
                return new Ray(pos + q * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane), q * Vector3.forward);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 d = q * new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(pos + d * nearClipPlane, d);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
    }
}
