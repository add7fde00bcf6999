// Part of the engine stand-in: physics. The world is the axis-aligned boxes of the enabled colliders (see
// Collider.bounds). RaycastNonAlloc, SphereCastNonAlloc, BoxCastNonAlloc and BoxCast meet the boxes on the
// given layers that the ray, or the sphere's or turned box's box swept along it, enters (a cast starting
// inside a box does not meet it); OverlapBoxNonAlloc and OverlapSphereNonAlloc find the boxes on the given
// layers that touch the query's box; the bool Raycast overloads hit nothing. Once a fixed step a
// non-kinematic Rigidbody that moves falls under gravity and moves by its velocity (one at rest stays, as
// on a floor); once a frame a collider whose box starts or stops touching a trigger's box sends both
// OnTriggerEnter or OnTriggerExit, if either has a Rigidbody and not the same one. Nothing collides.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        /// <summary>The nearest collider that the turned box meets.</summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo,
            Quaternion orientation, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (RaycastHit hit in Cast(center, Box(Vector3.zero, halfExtents, orientation).extents, direction,
                maxDistance, layerMask))
                if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
            return hitInfo.collider != null;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask)
        {
            return Fill(Cast(origin, Vector3.zero, direction, maxDistance, layerMask), results);
        }

        /// <summary>Sweeps a box of the given extents (zero for a ray) from origin: the colliders whose boxes it
        /// enters within maxDistance, with where its centre is then.</summary>
        static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 extents, Vector3 direction, float maxDistance,
            int layerMask)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds box = c.bounds;
                box.extents += extents;
                float distance;
                if (Enters(box, origin, dir, out distance) && distance <= maxDistance)
                    yield return new RaycastHit { collider = c, point = origin + dir * distance, distance = distance };
            }
        }

        static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int count = 0;
            foreach (T item in found)
            {
                if (count == results.Length) break;
                results[count++] = item;
            }
            return count;
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        /// <summary>The axis-aligned box around a box of the given half extents turned by orientation.</summary>
        static Bounds Box(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Bounds box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * Vector3.Scale(halfExtents,
                    new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
            return box;
        }

        static bool Touch(Bounds a, Bounds b)
        {
            for (int axis = 0; axis < 3; axis++)
                if (Axis(a.min, axis) > Axis(b.max, axis) || Axis(b.min, axis) > Axis(a.max, axis)) return false;
            return true;
        }

        /// <summary>Where a ray from outside a box enters it (slab test).</summary>
        static bool Enters(Bounds box, Vector3 origin, Vector3 dir, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(origin, axis), d = Axis(dir, axis), lo = Axis(box.min, axis), hi = Axis(box.max, axis);
                if (d == 0f)
                {
                    if (o < lo || o > hi) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
            }
            distance = near;
            return near > 0f && near <= far;
        }

        static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance,
            int layerMask)
        {
            return SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance, int layerMask)
        {
            return Fill(Cast(origin, Vector3.one * radius, direction, maxDistance, layerMask), results);
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results,
            Quaternion orientation, float maxDistance, int layerMask)
        {
            return Fill(Cast(center, Box(Vector3.zero, halfExtents, orientation).extents, direction, maxDistance,
                layerMask), results);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results,
            Quaternion orientation, int mask)
        {
            return Overlap(Box(center, halfExtents, orientation), results, mask);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            return Overlap(new Bounds(position, Vector3.one * (radius * 2f)), results, layerMask);
        }

        static int Overlap(Bounds box, Collider[] results, int layerMask)
        {
            return Fill(System.Linq.Enumerable.Where(Colliders(layerMask), c => Touch(c.bounds, box)), results);
        }

        /// <summary>One fixed step of the bodies.</summary>
        internal static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic || body.velocity == Vector3.zero) continue;
                body.velocity += gravity * step;
                body.position += body.velocity * step;
            }
        }

        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>Once a frame: the trigger messages. A collider disabled, deactivated or destroyed inside a
        /// trigger sends no OnTriggerExit, as in the engine.</summary>
        internal static void SendTriggers()
        {
            Collider[] all = System.Linq.Enumerable.ToArray(Colliders(~0));
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = 0; all[i].isTrigger && j < all.Length; j++)
                    if ((!all[j].isTrigger || j > i) && Touch(all[i].bounds, all[j].bounds)
                        && all[i].attachedRigidbody != all[j].attachedRigidbody) now.Add((all[i], all[j]));
            foreach (var pair in now)
                if (!_touching.Contains(pair)) Send(pair, "OnTriggerEnter");
            foreach (var pair in _touching)
                if (!now.Contains(pair) && System.Array.IndexOf(all, pair.Item1) >= 0
                    && System.Array.IndexOf(all, pair.Item2) >= 0) Send(pair, "OnTriggerExit");
            _touching = now;
        }

        static void Send((Collider, Collider) pair, string message)
        {
            foreach (Component c in pair.Item1.gameObject.Components.ToArray())
                (c as MonoBehaviour)?.Send(message, pair.Item2);
            foreach (Component c in pair.Item2.gameObject.Components.ToArray())
                (c as MonoBehaviour)?.Send(message, pair.Item1);
        }
    }

    /// <summary>What a physics query hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public enum CollisionFlags
    {
        None = 0
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1
    }
}
