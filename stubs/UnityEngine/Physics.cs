// Stand-in for the engine's (Unity's) physics: box colliders, rigidbodies under gravity and drag,
// raycasts against colliders and trigger enter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// A collider other than a box is only a point at its transform here, unlike Unity, where
        /// each shape keeps its own volume.
        /// </summary>
        internal virtual (Vector3 min, Vector3 max) WorldBounds() => (transform.position, transform.position);
        internal bool Live => enabled && !_destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The world box around the eight transformed corners.</summary>
        internal override (Vector3 min, Vector3 max) WorldBounds()
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(center.x + ((i & 1) == 0 ? -size.x : size.x) / 2, center.y + ((i & 2) == 0 ? -size.y : size.y) / 2, center.z + ((i & 4) == 0 ? -size.z : size.z) / 2);
                Vector3 w = transform.TransformPoint(corner);
                for (int k = 0; k < 3; k++) { min[k] = Math.Min(min[k], w[k]); max[k] = Math.Max(max[k], w[k]); }
            }
            return (min, max);
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float drag { get; set; }
        public Vector3 velocity { get; set; }
        public RigidbodyConstraints constraints { get; set; }
    }

    /// <summary>
    /// Only the collider is kept here, while Unity's hit also gives the point, normal and distance.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders() =>
            Host.Objects().SelectMany(go => go._components.OfType<Collider>()).Where(c => c.Live);

        /// <summary>The nearest enabled, non-trigger collider of an active object along the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in Colliders().Where(c => !c.isTrigger))
            {
                var (min, max) = c.WorldBounds();
                if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y && origin.z >= min.z && origin.z <= max.z) continue;
                float tmin = 0, tmax = maxDistance;
                bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    if (Math.Abs(d[k]) < 1e-8f) { miss = origin[k] < min[k] || origin[k] > max[k]; continue; }
                    float t1 = (min[k] - origin[k]) / d[k], t2 = (max[k] - origin[k]) / d[k];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    tmin = Math.Max(tmin, t1);
                    tmax = Math.Min(tmax, t2);
                    miss = tmin > tmax;
                }
                if (!miss && tmin < best)
                {
                    best = tmin;
                    hit = new RaycastHit { collider = c };
                }
            }
            return hit.collider != null;
        }

        /// <summary>One fixed step: moves free bodies, then sends OnTriggerEnter for new overlaps.</summary>
        internal static void Step(float dt)
        {
            var bodies = Host.Objects().Where(go => go.activeInHierarchy).SelectMany(go => go._components.OfType<Rigidbody>()).ToList();
            // Bodies only fall and drift here: they do not collide with solid colliders and never
            // rotate, and constraints are never read, unlike Unity.
            foreach (Rigidbody rb in bodies.Where(b => !b.isKinematic))
            {
                Vector3 v = rb.velocity;
                if (rb.useGravity) v += gravity * dt;
                v = v * (1f / (1f + rb.drag * dt));
                rb.velocity = v;
                rb.transform.position += v * dt;
            }
            var triggers = Colliders().Where(c => c.isTrigger).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody rb in bodies)
                foreach (Collider mine in rb.GetComponentsInChildren<Collider>().Where(c => c.Live))
                {
                    var (amin, amax) = mine.WorldBounds();
                    foreach (Collider other in triggers)
                    {
                        if (other == mine) continue;
                        var (bmin, bmax) = other.WorldBounds();
                        bool overlap = amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
                        if (!overlap) continue;
                        now.Add((mine, other));
                        if (_touching.Contains((mine, other))) continue;
                        // Only enter is sent; there are no stay or exit messages, unlike Unity.
                        rb.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
                        if (other != null && other.gameObject.activeInHierarchy)
                            other.gameObject.SendMessage("OnTriggerEnter", mine, SendMessageOptions.DontRequireReceiver);
                    }
                }
            _touching = now;
        }
    }
}
