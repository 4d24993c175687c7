// Stand-in for Unity's 2D physics: Physics2D, Collider2D, BoxCollider2D, CircleCollider2D,
// Rigidbody2D, RigidbodyType2D, ForceMode2D, ContactFilter2D, RaycastHit2D (Unity engine core).
// Not a physics engine: shapes are circles and (rotated) boxes placed by their transforms, queries
// are answered by geometry and layer mask, a Rigidbody2D's velocity moves its transform each frame
// (no gravity, drag, mass ratios or solid collision response), and each frame the trigger pass
// sends OnTriggerEnter2D/Stay2D/Exit2D to both sides of every overlapping pair where one collider
// is a trigger and one side has a simulated Rigidbody2D. No OnCollision* messages, no joints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public struct ContactFilter2D
    {
        /// <summary>
        /// Only these three settings exist here; Unity's ContactFilter2D also filters by depth and
        /// normal angle and offers methods such as SetLayerMask and NoFilter, which this stub
        /// lacks.
        /// </summary>
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c)
        {
            if (!useTriggers && c.isTrigger) return false;
            if (useLayerMask && ((1 << c.gameObject.layer) & layerMask.value) == 0) return false;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// Only collider is public in this stub; Unity's RaycastHit2D also exposes point, distance,
        /// normal and fraction, and converts to true when something was hit. Here a miss can be
        /// detected only by a null collider.
        /// </summary>
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal float m_Distance;

        public Collider2D collider => m_Collider;
    }

    public class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;
        private bool m_Simulated = true;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        internal float mass { get; set; } = 1f;

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        /// <summary>Turning simulation off removes the body and its colliders from triggers and queries.</summary>
        public bool simulated
        {
            get => m_Simulated;
            set => m_Simulated = value;
        }

        /// <summary>The body's position: the transform's world x/y.</summary>
        public Vector2 position
        {
            get => transform.position;
            set
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        /// <summary>Force: velocity changes by force/mass over one fixed step; Impulse: by force/mass at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            float m = mass <= 0f ? 1f : mass;
            m_Velocity += mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m);
        }

        internal void Integrate(float dt)
        {
            if (!m_Simulated || bodyType == RigidbodyType2D.Static || dt == 0f) return;
            if (m_Velocity.x == 0f && m_Velocity.y == 0f) return;
            position = position + m_Velocity * dt;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }

        /// <summary>The Rigidbody2D on this GameObject or the nearest parent, if any.</summary>
        internal Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                Shape s = GetShape();
                Vector2 e = s.AabbExtents();
                float z = transform.position.z;
                return new Bounds(new Vector3(s.Center.x, s.Center.y, z), new Vector3(e.x * 2f, e.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point) => Physics2DWorld.IsActive(this) && GetShape().Contains(point);

        /// <summary>Fills results with the active colliders that overlap this one and pass the filter; returns the count.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (results == null || !Physics2DWorld.IsActive(this)) return 0;
            Shape mine = GetShape();
            Rigidbody2D myBody = attachedRigidbody;
            int n = 0;
            foreach (Collider2D c in Physics2DWorld.ActiveColliders())
            {
                if (n >= results.Length) break;
                if (c == this || !contactFilter.Accepts(c)) continue;
                Rigidbody2D b = c.attachedRigidbody;
                if (myBody != null && b == myBody) continue;
                if (Shape.Overlap(mine, c.GetShape())) results[n++] = c;
            }
            return n;
        }

        internal virtual Shape GetShape()
        {
            Vector2 c = transform.TransformPoint(offset);
            return Shape.Circle(c, 0f);
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return Shape.Circle(transform.TransformPoint(offset), radius * MaxAbs(s.x, s.y));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
            return Shape.Box(transform.TransformPoint(offset), new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f), angle);
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Private in this stub, while Unity's Physics2D.DefaultRaycastLayers is public. The value
        /// still matches Unity's: every layer except layer 2.
        /// </summary>
        private const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Trigger colliders are always included by these queries, by OverlapPoint and by Raycast.
        /// Unity includes them only while Physics2D.queriesHitTriggers is true, which is its
        /// default, and this stub has no such setting.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Physics2DWorld.Query(Shape.Circle(point, radius), layerMask).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Physics2DWorld.Fill(Physics2DWorld.Query(Shape.Circle(point, radius), layerMask), results);

        /// <summary>Colliders overlapping a box of the given size at point, rotated by angle degrees.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => Physics2DWorld.Query(Shape.Box(point, new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f), angle * Mathf.Deg2Rad), layerMask).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in Physics2DWorld.ActiveColliders())
                if (Physics2DWorld.InMask(c, layerMask) && c.GetShape().Contains(point)) return c;
            return null;
        }

        /// <summary>The nearest collider on the ray (a collider holding the origin is hit at distance 0).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hit = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            if (dir.x == 0f && dir.y == 0f) return hit;
            float best = float.PositiveInfinity;
            foreach (Collider2D c in Physics2DWorld.ActiveColliders())
            {
                if (!Physics2DWorld.InMask(c, layerMask)) continue;
                // A collider that holds the origin always gives a hit at distance 0 here. Unity
                // does this only while Physics2D.queriesStartInColliders is true, which is its
                // default, and this stub has no such setting.
                float t = c.GetShape().RayDistance(origin, dir);
                if (t >= 0f && t <= distance && t < best)
                {
                    best = t;
                    hit.m_Collider = c;
                    hit.m_Distance = t;
                    hit.m_Point = origin + dir * t;
                }
            }
            return hit;
        }
    }

    /// <summary>A circle or a rotated box in world space.</summary>
    internal struct Shape
    {
        internal bool IsBox;
        internal Vector2 Center;
        internal float Radius;
        internal Vector2 Half;
        internal float Cos, Sin;

        internal static Shape Circle(Vector2 c, float r) => new Shape { IsBox = false, Center = c, Radius = Math.Max(0f, r), Cos = 1f };

        internal static Shape Box(Vector2 c, Vector2 half, float angleRad)
            => new Shape { IsBox = true, Center = c, Half = half, Cos = (float)Math.Cos(angleRad), Sin = (float)Math.Sin(angleRad) };

        private Vector2 ToLocal(Vector2 p)
        {
            float dx = p.x - Center.x, dy = p.y - Center.y;
            return new Vector2(dx * Cos + dy * Sin, -dx * Sin + dy * Cos);
        }

        private Vector2 AxisX => new Vector2(Cos, Sin);
        private Vector2 AxisY => new Vector2(-Sin, Cos);

        internal Vector2 AabbExtents()
        {
            if (!IsBox) return new Vector2(Radius, Radius);
            float ex = Math.Abs(Cos) * Half.x + Math.Abs(Sin) * Half.y;
            float ey = Math.Abs(Sin) * Half.x + Math.Abs(Cos) * Half.y;
            return new Vector2(ex, ey);
        }

        internal bool Contains(Vector2 p)
        {
            if (!IsBox) return (p - Center).sqrMagnitude <= Radius * Radius;
            Vector2 l = ToLocal(p);
            return Math.Abs(l.x) <= Half.x && Math.Abs(l.y) <= Half.y;
        }

        internal static bool Overlap(Shape a, Shape b)
        {
            if (!a.IsBox && !b.IsBox)
            {
                float r = a.Radius + b.Radius;
                return (a.Center - b.Center).sqrMagnitude <= r * r;
            }
            if (a.IsBox && !b.IsBox) return BoxCircle(a, b);
            if (!a.IsBox && b.IsBox) return BoxCircle(b, a);
            return BoxBox(a, b);
        }

        private static bool BoxCircle(Shape box, Shape circle)
        {
            Vector2 l = box.ToLocal(circle.Center);
            float cx = Math.Max(-box.Half.x, Math.Min(box.Half.x, l.x));
            float cy = Math.Max(-box.Half.y, Math.Min(box.Half.y, l.y));
            float dx = l.x - cx, dy = l.y - cy;
            return dx * dx + dy * dy <= circle.Radius * circle.Radius;
        }

        private static bool BoxBox(Shape a, Shape b)
        {
            Vector2[] axes = { a.AxisX, a.AxisY, b.AxisX, b.AxisY };
            Vector2 d = b.Center - a.Center;
            foreach (Vector2 axis in axes)
            {
                float ra = a.Half.x * Math.Abs(Vector2.Dot(a.AxisX, axis)) + a.Half.y * Math.Abs(Vector2.Dot(a.AxisY, axis));
                float rb = b.Half.x * Math.Abs(Vector2.Dot(b.AxisX, axis)) + b.Half.y * Math.Abs(Vector2.Dot(b.AxisY, axis));
                if (Math.Abs(Vector2.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }

        /// <summary>Distance along the unit direction to the shape's edge, 0 if the origin is inside, -1 for a miss.</summary>
        internal float RayDistance(Vector2 origin, Vector2 dir)
        {
            if (Contains(origin)) return 0f;
            if (!IsBox)
            {
                Vector2 m = origin - Center;
                float b = Vector2.Dot(m, dir);
                float c = m.sqrMagnitude - Radius * Radius;
                if (c > 0f && b > 0f) return -1f;
                float disc = b * b - c;
                if (disc < 0f) return -1f;
                float t = -b - (float)Math.Sqrt(disc);
                return t < 0f ? -1f : t;
            }
            Vector2 o = ToLocal(origin);
            var ld = new Vector2(dir.x * Cos + dir.y * Sin, -dir.x * Sin + dir.y * Cos);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            if (!Slab(o.x, ld.x, Half.x, ref tmin, ref tmax)) return -1f;
            if (!Slab(o.y, ld.y, Half.y, ref tmin, ref tmax)) return -1f;
            if (tmax < 0f || tmin > tmax) return -1f;
            return tmin < 0f ? 0f : tmin;
        }

        private static bool Slab(float o, float d, float half, ref float tmin, ref float tmax)
        {
            if (Math.Abs(d) < 1e-8f) return o >= -half && o <= half;
            float t1 = (-half - o) / d, t2 = (half - o) / d;
            if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
            tmin = Math.Max(tmin, t1);
            tmax = Math.Min(tmax, t2);
            return tmin <= tmax;
        }
    }

    /// <summary>The registry of colliders and bodies, the per-frame movement and trigger pass.</summary>
    internal static class Physics2DWorld
    {
        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static Dictionary<(int, int), (Collider2D, Collider2D)> s_Contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        internal static void Register(Component c)
        {
            if (c is Collider2D col) s_Colliders.Add(col);
            else if (c is Rigidbody2D rb) s_Bodies.Add(rb);
        }

        internal static void Compact()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            s_Bodies.RemoveAll(b => b.m_Destroyed);
        }

        internal static void Clear()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Contacts.Clear();
        }

        internal static bool IsActive(Collider2D c)
        {
            if (c.m_Destroyed || !c.m_Enabled || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) return false;
            Rigidbody2D rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        internal static List<Collider2D> ActiveColliders()
        {
            var list = new List<Collider2D>(s_Colliders.Count);
            foreach (Collider2D c in s_Colliders)
                if (IsActive(c)) list.Add(c);
            return list;
        }

        internal static bool InMask(Collider2D c, int layerMask) => ((1 << c.m_GameObject.layer) & layerMask) != 0;

        internal static List<Collider2D> Query(Shape s, int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in ActiveColliders())
                if (InMask(c, layerMask) && Shape.Overlap(s, c.GetShape())) list.Add(c);
            return list;
        }

        internal static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        /// <summary>Moves the bodies by their velocity, then sends the trigger messages.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D rb in s_Bodies.ToArray())
                if (!rb.m_Destroyed && rb.m_GameObject.activeInHierarchy) rb.Integrate(dt);

            List<Collider2D> active = ActiveColliders();
            int n = active.Count;
            var shapes = new Shape[n];
            var bodies = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = active[i].GetShape();
                bodies[i] = active[i].attachedRigidbody;
            }
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider2D a = active[i], b = active[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (!Shape.Overlap(shapes[i], shapes[j])) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    now[key] = ia < ib ? (a, b) : (b, a);
                }

            Dictionary<(int, int), (Collider2D, Collider2D)> before = s_Contacts;
            s_Contacts = now;
            foreach (var kv in now)
            {
                string msg = before.ContainsKey(kv.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                SendPair(kv.Value.Item1, kv.Value.Item2, msg);
            }
            foreach (var kv in before)
            {
                if (now.ContainsKey(kv.Key)) continue;
                SendPair(kv.Value.Item1, kv.Value.Item2, "OnTriggerExit2D");
            }
        }

        private static void SendPair(Collider2D a, Collider2D b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        /// <summary>Sends the message (with the other collider) to the behaviours on the collider's GameObject
        /// and on its Rigidbody2D's GameObject, enabled or not, while that GameObject is active.</summary>
        private static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (self.m_Destroyed || self.m_GameObject == null || self.m_GameObject.m_Destroyed) return;
            GameObject go = self.m_GameObject;
            SendToObject(go, other, message);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.m_GameObject != go) SendToObject(rb.m_GameObject, other, message);
        }

        private static void SendToObject(GameObject go, Collider2D other, string message)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                    EngineLoop.Send(mb, message, typeof(Collider2D), other);
            }
        }
    }
}
