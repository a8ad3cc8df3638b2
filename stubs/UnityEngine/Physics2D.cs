// Stand-in for the Unity engine: 2D physics (bodies moved by gravity, overlap detection and contact messages, no response).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static Dictionary<(Collider2D, Collider2D), Contact> touching = new Dictionary<(Collider2D, Collider2D), Contact>();

        struct Contact { public bool trigger; public Vector2[] points; }

        /// <summary>
        /// One fixed step: bodies move, then pairs that start, keep or stop overlapping get
        /// OnTrigger*2D (either is a trigger) or OnCollision*2D, on both sides.
        /// </summary>
        internal static void Step(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            foreach (var rb in bodies.ToArray())
            {
                if (!EngineHost.Live(rb)) continue;
                if (!rb.isKinematic) rb.velocity += gravity * (rb.gravityScale * dt);
                if (rb.velocity != Vector2.zero) rb.position += rb.velocity * dt;
            }

            // Overlapping colliders are only reported. Bodies are never pushed apart, stopped or
            // bounced, unlike in Unity, where non-trigger colliders block each other.
            var live = colliders.Where(c => c.enabled && EngineHost.Live(c)).ToArray();
            var now = new Dictionary<(Collider2D, Collider2D), Contact>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra == rb) continue;
                    // A pair of kinematic bodies, or a kinematic body and a collider with no body,
                    // still gets OnCollision*2D here. Unity by default reports only trigger
                    // contacts for such pairs.
                    if (Overlap(a, b, out var pts))
                        now[(a, b)] = new Contact { trigger = a.isTrigger || b.isTrigger, points = pts };
                }
            var old = touching;
            touching = now;
            foreach (var kv in now)
                Deliver(kv.Key.Item1, kv.Key.Item2, kv.Value, old.ContainsKey(kv.Key) ? "Stay" : "Enter");
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key)) Deliver(kv.Key.Item1, kv.Key.Item2, new Contact { trigger = kv.Value.trigger, points = new Vector2[0] }, "Exit");
        }

        static void Deliver(Collider2D a, Collider2D b, Contact c, string phase)
        {
            Send(a, b, c.trigger, phase, c.points);
            Send(b, a, c.trigger, phase, c.points);
        }

        /// <summary>To the collider's object and to its rigidbody's object when that is another one.</summary>
        static void Send(Collider2D self, Collider2D other, bool trigger, string phase, Vector2[] pts)
        {
            string msg = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg = trigger ? (object)other : new Collision2D(pts);
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var g in targets)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var mb in g.GetComponents<MonoBehaviour>()) EngineHost.Send(mb, msg, arg);
        }

        static Vector2[] Corners(BoxCollider2D b)
        {
            Transform t = b.transform;
            Vector2 h = b.size * 0.5f, o = b.offset;
            return new Vector2[]
            {
                t.TransformPoint(o + new Vector2(-h.x, -h.y)), t.TransformPoint(o + new Vector2(h.x, -h.y)),
                t.TransformPoint(o + new Vector2(h.x, h.y)), t.TransformPoint(o + new Vector2(-h.x, h.y)),
            };
        }

        static void Circle(CircleCollider2D c, out Vector2 center, out float r)
        {
            Vector3 s = c.transform.lossyScale;
            center = c.transform.TransformPoint(c.offset);
            r = c.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        const float Skin = 0.001f;

        /// <summary>Overlap test (separating axes for boxes); the contact points lie where they touch.</summary>
        static bool Overlap(Collider2D a, Collider2D b, out Vector2[] pts)
        {
            pts = null;
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                Circle(ca, out var p, out var r);
                Circle(cb, out var q, out var s);
                Vector2 d = p - q;
                if (d.magnitude > r + s + Skin) return false;
                pts = new[] { q + d.normalized * s };
                return true;
            }
            if (a is CircleCollider2D || b is CircleCollider2D)
            {
                bool flip = b is CircleCollider2D;
                var circle = (CircleCollider2D)(flip ? b : a);
                if (!((flip ? a : b) is BoxCollider2D box)) return false;
                Circle(circle, out var c, out var r);
                var poly = Corners(box);
                Vector2 q = Closest(poly, c);
                if (!Inside(poly, c) && (c - q).magnitude > r + Skin) return false;
                pts = new[] { q };
                return true;
            }
            if (!(a is BoxCollider2D ba) || !(b is BoxCollider2D bb)) return false;
            Vector2[] A = Corners(ba), B = Corners(bb);
            foreach (var poly in new[] { A, B })
                for (int i = 0; i < 4; i++)
                {
                    Vector2 e = poly[(i + 1) % 4] - poly[i], axis = new Vector2(-e.y, e.x);
                    if (axis.sqrMagnitude < 1e-12f) continue;
                    axis = axis.normalized;
                    Project(A, axis, out var amin, out var amax);
                    Project(B, axis, out var bmin, out var bmax);
                    if (Mathf.Min(amax, bmax) - Mathf.Max(amin, bmin) < -Skin) return false;
                }
            var list = A.Where(p => Inside(B, p)).Concat(B.Where(p => Inside(A, p))).ToList();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (Cross(A[i], A[(i + 1) % 4], B[j], B[(j + 1) % 4], out var x)) list.Add(x);
            if (list.Count == 0) list.Add(Closest(B, (A[0] + A[2]) * 0.5f));
            pts = list.ToArray();
            return true;
        }

        static void Project(Vector2[] poly, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (var p in poly) { float d = Vector2.Dot(p, axis); min = Mathf.Min(min, d); max = Mathf.Max(max, d); }
        }

        static bool Inside(Vector2[] poly, Vector2 p)
        {
            int sign = 0;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % poly.Length];
                float c = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                int s = c > 1e-7f ? 1 : c < -1e-7f ? -1 : 0;
                if (s != 0) { if (sign != 0 && s != sign) return false; sign = s; }
            }
            return true;
        }

        static Vector2 Closest(Vector2[] poly, Vector2 p)
        {
            Vector2 best = poly[0];
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 a = poly[i], e = poly[(i + 1) % poly.Length] - a;
                float t = e.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, e) / e.sqrMagnitude) : 0;
                Vector2 q = a + e * t;
                if ((q - p).sqrMagnitude < (best - p).sqrMagnitude) best = q;
            }
            return best;
        }

        static bool Cross(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out Vector2 x)
        {
            Vector2 r = p2 - p, s = q2 - q;
            float d = r.x * s.y - r.y * s.x;
            x = default;
            if (Math.Abs(d) < 1e-9f) return false;
            float t = ((q.x - p.x) * s.y - (q.y - p.y) * s.x) / d, u = ((q.x - p.x) * r.y - (q.y - p.y) * r.x) / d;
            x = p + r * t;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }

    public class Rigidbody2D : Component
    {
        [NonSerialized] public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        /// <summary>Moved by its velocity only, not by gravity.</summary>
        public bool isKinematic;

        public Rigidbody2D() { Physics2D.bodies.Add(this); }

        /// <summary>The transform's world position: setting it moves the object at once.</summary>
        public Vector2 position
        {
            get => transform.position;
            // Unity applies a position set on a Rigidbody2D to the Transform only after the next
            // physics step.
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Collider2D() { Physics2D.colliders.Add(this); }

        /// <summary>The Rigidbody2D on this object or its nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        public ContactPoint2D[] contacts { get; }

        internal Collision2D(Vector2[] points)
        {
            contacts = points.Select(p => new ContactPoint2D { point = p }).ToArray();
        }
    }
}
