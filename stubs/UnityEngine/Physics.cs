// Stand-in for the engine's physics (UnityEngine): axis-aligned box colliders, layer masks, rays cast
// against them, and rigid bodies that fall under gravity and report the first touch of another
// collider. Not the engine; written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Holds only the collider; Unity's RaycastHit also reports point, normal and distance.
        /// </summary>
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual bool Bounds(out Vector3 min, out Vector3 max) { min = max = Vector3.zero; return false; }
        internal virtual bool Enter(Vector3 origin, Vector3 dir, out float enter) { enter = 0; return false; }
        internal bool Live => enabled && !destroyed && !gameObject.isPrefab && gameObject.activeInHierarchy;
    }

    /// <summary>A box with centre and size in its own space: rays test it there, touches between bodies test the box around its corners in the world.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        long cachedStamp = -1;
        Vector3 cachedMin, cachedMax;

        internal override bool Bounds(out Vector3 min, out Vector3 max)
        {
            long stamp = transform.ChainStamp;
            if (stamp != cachedStamp)
            {
                cachedMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                cachedMax = -cachedMin;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3((i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) * 0.5f;
                    Vector3 w = transform.TransformPoint(corner);
                    cachedMin = new Vector3(Mathf.Min(cachedMin.x, w.x), Mathf.Min(cachedMin.y, w.y), Mathf.Min(cachedMin.z, w.z));
                    cachedMax = new Vector3(Mathf.Max(cachedMax.x, w.x), Mathf.Max(cachedMax.y, w.y), Mathf.Max(cachedMax.z, w.z));
                }
                cachedStamp = stamp;
            }
            min = cachedMin;
            max = cachedMax;
            return true;
        }

        /// <summary>The ray taken into the box's own space; the distance stays in world units, since the map is affine.</summary>
        internal override bool Enter(Vector3 origin, Vector3 dir, out float enter)
        {
            Vector3 localOrigin = transform.InverseTransformPoint(origin);
            return Physics.Span(localOrigin, transform.InverseTransformPoint(origin + dir) - localOrigin, center - size * 0.5f, center + size * 0.5f, out enter, out _) && enter >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;

        /// <summary>
        /// Adds force times the fixed step straight to velocity and never divides by mass, whereas
        /// Unity's default force mode divides by the body's mass.
        /// </summary>
        public void AddForce(Vector3 force) { velocity += force * Time.fixedDeltaTime; }
        /// <summary>
        /// The position is ignored here, so no spin results; Unity also adds torque from the
        /// point's offset to the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForce(force); }
    }

    public static class Physics
    {
        /// <summary>
        /// Fixed in this stub, unlike Unity's Physics.gravity, which scripts can set.
        /// </summary>
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);

        /// <summary>The nearest enabled collider of an active object in the mask; one that holds the origin is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in colliders)
            {
                // The box around the corners holds the turned box, so a ray that never reaches it misses.
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Live || !c.Bounds(out Vector3 min, out Vector3 max) || !Span(origin, dir, min, max, out _, out float exit) || exit < 0) continue;
                if (c.Enter(origin, dir, out float t) && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c };
                }
            }
            return best < float.MaxValue;
        }

        internal static bool Span(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float near, out float far)
        {
            near = float.MinValue;
            far = float.MaxValue;
            return Slab(o.x, d.x, min.x, max.x, ref near, ref far) & Slab(o.y, d.y, min.y, max.y, ref near, ref far) & Slab(o.z, d.z, min.z, max.z, ref near, ref far) && near <= far;
        }

        static bool Slab(float o, float d, float min, float max, ref float near, ref float far)
        {
            if (d == 0) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            return true;
        }

        /// <summary>One fixed step: free bodies fall and move; a collider of theirs that comes to overlap another reports OnCollisionEnter once.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in bodies.ToArray())
            {
                if (body.destroyed || body.isKinematic || body.gameObject.isPrefab || !body.gameObject.activeInHierarchy) continue;
                if (body.useGravity) body.velocity += gravity * dt;
                body.velocity *= Mathf.Clamp01(1 - body.drag * dt);
                body.transform.position += body.velocity * dt;
                List<Collider> own = new List<Collider>();
                Collect(body.transform, own);
                foreach (Collider mine in own)
                {
                    if (!mine.Live || !mine.Bounds(out Vector3 amin, out Vector3 amax)) continue;
                    foreach (Collider other in colliders)
                    {
                        if (own.Contains(other) || !other.Live || !other.Bounds(out Vector3 bmin, out Vector3 bmax)) continue;
                        bool touching = amin.x < bmax.x && amax.x > bmin.x && amin.y < bmax.y && amax.y > bmin.y && amin.z < bmax.z && amax.z > bmin.z;
                        // A new touch notifies only the moving body's object here; Unity also
                        // sends OnCollisionEnter to the other collider's object.
                        if (!touching) contacts.Remove((mine, other));
                        else if (contacts.Add((mine, other)))
                            body.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other }, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        static void Collect(Transform t, List<Collider> list)
        {
            foreach (Component c in t.gameObject.components) if (c is Collider col) list.Add(col);
            foreach (Transform child in t.children) if (child.GetComponent<Rigidbody>() == null) Collect(child, list);
        }
    }
}
