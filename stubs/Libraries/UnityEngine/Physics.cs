// Stands in for Unity's engine: colliders and Physics queries. There is no simulation; raycasts and overlaps test
// the world bounds of the enabled colliders on active objects in the mask's layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 e = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
                if (o is Collider c && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (b.IntersectRay(ray, out float d) && d <= distance && (!found || d < hitInfo.distance))
                {
                    found = true;
                    Vector3 p = ray.GetPoint(d);
                    // The normal points from the centre of the bounds to the hit point, whereas
                    // Unity gives the normal of the surface that was hit; for example, hitting a
                    // box's top face near a corner gives a slanted normal here.
                    hitInfo = new RaycastHit { point = p, distance = d, collider = c, normal = (p - b.center).normalized };
                }
            }
            return found;
        }
        public static bool Raycast(Ray ray, float distance, int layerMask) => Raycast(ray, out RaycastHit hit, distance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var hits = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
                if (c.bounds.SqrDistance(position) <= radius * radius) hits.Add(c);
            return hits.ToArray();
        }
    }
}
