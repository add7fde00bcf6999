// Part of the engine stand-in: colliders and the character controller. They keep their shape settings, and
// their bounds (the world box around the shape; a point for a bare Collider) are what Physics meets; the
// controller's box is its radius wide and its height tall around its position, and it moves its transform by
// the whole motion, since nothing can block it.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal Bounds BoxAround(Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y,
                    (i & 4) == 0 ? -h.z : h.z);
                Vector3 p = transform.TransformPoint(corner);
                min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
                max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return BoxAround(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float scale = System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z)));
            return new Bounds(transform.position, Vector3.one * (radius * 2f * scale));
        }
    }

    public class CharacterController : Collider
    {
        private bool _isGrounded;

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float skinWidth { get; set; } = 0.08f;
        public float slopeLimit { get; set; } = 45f;

        internal override Bounds WorldBounds()
        {
            return BoxAround(Vector3.zero, new Vector3(radius * 2f, height, radius * 2f));
        }

        /// <summary>True when the last Move went downwards.</summary>
        public bool isGrounded
        {
            get { return _isGrounded; }
        }

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
            _isGrounded = motion.y < 0f;
            return CollisionFlags.None;
        }
    }
}
