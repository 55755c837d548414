// Stand-in for Unity's 2D physics: colliders as boxes (the cell's box scaled by the transform), Physics2D queries, Rigidbody2D motion and trigger callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CapsuleDirection2D { Vertical, Horizontal }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public LayerMask excludeLayers;
        internal virtual Vector2 LocalSize => Vector2.one;

        public Bounds bounds
        {
            get
            {
                // Rotation moves the centre through TransformPoint but never widens the box,
                // whereas Unity's bounds grow to enclose a rotated shape.
                Vector3 s = transform.lossyScale;
                Vector2 size = LocalSize;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
        internal bool Live => !m_Destroyed && enabled && m_GameObject.activeInHierarchy;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    // Shaped as the cell's box (Unity would trace the sprite).
    public class PolygonCollider2D : Collider2D { }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        [NonSerialized] Vector2 m_Force;
        public void AddForce(Vector2 force) => m_Force += force;

        internal void Step(float dt)
        {
            velocity += (Physics2D.s_Gravity * gravityScale + m_Force) * dt;
            m_Force = Vector2.zero;
            Vector2 move = velocity * dt;
            if (move.x != 0 && Physics2D.MoveAxis(this, move.x, 0)) velocity.x = 0;
            if (move.y != 0 && Physics2D.MoveAxis(this, move.y, 1)) velocity.y = 0;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        internal float distance;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly Vector2 s_Gravity = new Vector2(0, -9.81f);

        static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        static readonly HashSet<(Collider2D, Collider2D)> s_Contacts = new HashSet<(Collider2D, Collider2D)>();
        const float Skin = 1e-4f;

        internal static void Added(Component c)
        {
            if (c is Collider2D col) s_Colliders.Add(col);
            else if (c is Rigidbody2D rb) s_Bodies.Add(rb);
        }

        internal static void Reset()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Contacts.Clear();
        }

        static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            for (int i = 0; i < s_Colliders.Count; i++)
            {
                Collider2D c = s_Colliders[i];
                if (c.Live && (layerMask & (1 << c.m_GameObject.layer)) != 0)
                    yield return c;
            }
        }

        // ---- queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }
        /// <summary>All hits, nearest first. A ray starting inside a collider, or with no direction (a point pick),
        /// reports it at distance 0.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Candidates(layerMask))
            {
                Bounds b = c.bounds;
                float tmin = 0, tmax = float.PositiveInfinity;
                if (Slab(origin.x, dir.x, b.min.x, b.max.x, ref tmin, ref tmax) && Slab(origin.y, dir.y, b.min.y, b.max.y, ref tmin, ref tmax) && tmin <= distance)
                    hits.Add(new RaycastHit2D { collider = c, distance = tmin });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }

        static bool Slab(float o, float d, float min, float max, ref float tmin, ref float tmax)
        {
            if (d == 0) return o >= min && o <= max;
            float t1 = ((d > 0 ? min : max) - o) / d, t2 = ((d > 0 ? max : min) - o) / d;
            if (t1 > tmin) tmin = t1;
            if (t2 < tmax) tmax = t2;
            return tmin <= tmax;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, DefaultRaycastLayers);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                Bounds b = c.bounds;
                float dx = Math.Max(b.min.x - point.x, Math.Max(0, point.x - b.max.x));
                float dy = Math.Max(b.min.y - point.y, Math.Max(0, point.y - b.max.y));
                if (dx * dx + dy * dy <= radius * radius) list.Add(c);
            }
            return list.ToArray();
        }

        // The capsule is taken as its bounding box.
        public static int OverlapCapsuleNonAlloc(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle, Collider2D[] results, int layerMask)
        {
            // Direction and angle are ignored here, whereas Unity turns the capsule by angle.
            int n = 0;
            var box = new Bounds(point, size);
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (n >= results.Length) break;
                if (Overlap(box, c.bounds, 0f)) results[n++] = c;
            }
            return n;
        }

        static bool Overlap(Bounds a, Bounds b, float skin) =>
            a.min.x < b.max.x - skin && b.min.x < a.max.x - skin && a.min.y < b.max.y - skin && b.min.y < a.max.y - skin
            || skin == 0f && a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;

        // ---- simulation ----

        static bool Collides(Collider2D a, Collider2D b) => a.m_GameObject != b.m_GameObject
            && (a.excludeLayers & 1 << b.m_GameObject.layer) == 0 && (b.excludeLayers & 1 << a.m_GameObject.layer) == 0;

        // Moves the body along one axis; stops it at the first solid collider. True if it was stopped.
        internal static bool MoveAxis(Rigidbody2D rb, float delta, int axis)
        {
            Transform t = rb.transform;
            Vector3 p = t.position;
            if (axis == 0) p.x += delta; else p.y += delta;
            t.position = p;
            bool stopped = false;
            foreach (Collider2D own in rb.GetComponents<Collider2D>())
            {
                if (!own.Live || own.isTrigger) continue;
                foreach (Collider2D other in s_Colliders)
                {
                    if (!other.Live || other.isTrigger || !Collides(own, other)) continue;
                    Bounds a = own.bounds, b = other.bounds;
                    if (!Overlap(a, b, Skin)) continue;
                    p = t.position;
                    if (axis == 0) p.x += delta > 0 ? b.min.x - a.max.x : b.max.x - a.min.x;
                    else p.y += delta > 0 ? b.min.y - a.max.y : b.max.y - a.min.y;
                    t.position = p;
                    stopped = true;
                }
            }
            return stopped;
        }

        // One physics step: bodies move, then OnTriggerEnter2D / Stay / Exit go to both sides of each trigger contact.
        internal static void Step(float dt)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            if (dt > 0)
                foreach (Rigidbody2D rb in s_Bodies.ToArray())
                    if (!rb.m_Destroyed && rb.m_GameObject.activeInHierarchy) rb.Step(dt);

            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Rigidbody2D rb in s_Bodies)
            {
                if (rb.m_Destroyed || !rb.m_GameObject.activeInHierarchy) continue;
                foreach (Collider2D own in rb.GetComponents<Collider2D>())
                {
                    if (!own.Live) continue;
                    foreach (Collider2D other in s_Colliders)
                    {
                        if (!other.Live || !(own.isTrigger || other.isTrigger) || !Collides(own, other)) continue;
                        if (!Overlap(own.bounds, other.bounds, 0f)) continue;
                        now.Add(own.m_Id < other.m_Id ? (own, other) : (other, own));
                    }
                }
            }
            foreach (var pair in now)
            {
                string msg = s_Contacts.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(pair.Item1, pair.Item2, msg);
                Send(pair.Item2, pair.Item1, msg);
            }
            foreach (var pair in s_Contacts)
            {
                if (now.Contains(pair)) continue;
                Send(pair.Item1, pair.Item2, "OnTriggerExit2D");
                Send(pair.Item2, pair.Item1, "OnTriggerExit2D");
            }
            s_Contacts.Clear();
            s_Contacts.UnionWith(now);
        }

        static void Send(Collider2D to, Collider2D other, string message)
        {
            if (to.m_Destroyed || other.m_Destroyed || !to.m_GameObject.activeInHierarchy) return;
            // Disabled MonoBehaviours are skipped here, whereas Unity sends trigger messages to
            // disabled ones too.
            foreach (Component c in to.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.m_Destroyed) Engine.SendMessage(mb, message, other);
        }
    }
}
