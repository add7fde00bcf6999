// Part of the engine stand-in: physics queries. The stand-in has no physics world: RaycastNonAlloc meets the
// world boxes around the enabled colliders (a ray starting inside one does not meet it, as in the engine);
// every other query hits nothing (casts return false, the other NonAlloc variants fill no entries and return 0).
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

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo,
            Quaternion orientation, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask)
        {
            Vector3 dir = direction.normalized;
            int count = 0;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (count == results.Length) break;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float distance;
                if (!Enters(c.bounds, origin, dir, out distance) || distance > maxDistance) continue;
                results[count++] = new RaycastHit { collider = c, point = origin + dir * distance, distance = distance };
            }
            return count;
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
            return 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance, int layerMask)
        {
            return 0;
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results,
            Quaternion orientation, float maxDistance, int layerMask)
        {
            return 0;
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results,
            Quaternion orientation, int mask)
        {
            return 0;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            return 0;
        }
    }

    /// <summary>What a physics query hit (filled by RaycastNonAlloc).</summary>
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
