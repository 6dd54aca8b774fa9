// Stand-in for Unity's physics (PhysX): a plain integrator, not a physics engine. Rigidbodies move
// by their velocity and lose speed to drag; gravity is not simulated (bodies keep their height).
// Colliders have axis-aligned bounds from their size; trigger and collision enter/stay/exit messages
// come from bounds overlap between enabled colliders (at least one with a rigidbody), respecting
// Physics.IgnoreCollision; raycasts test collider bounds. Joints only hold their values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode { Acceleration }

    public enum JointDriveMode { None, Position, Velocity, PositionAndVelocity }

    public class Rigidbody : Component
    {
        internal Vector3 m_accumulatedAcceleration;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force, ForceMode mode) { m_accumulatedAcceleration += force; }
    }

    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
    }

    public abstract class Collider : Component
    {
        private PhysicMaterial _material;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get { return _material ?? (_material = new PhysicMaterial()); } set { _material = value; } }
        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }

        /// <summary>World axis-aligned bounds.</summary>
        public abstract Bounds bounds { get; }

        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            // Box and mesh colliders are tested against their world axis-aligned bounds, so for a
            // rotated box the hit point can lie outside the real box, whereas Unity tests the
            // oriented box.
            Bounds b = bounds;
            // As in Unity, a collider that holds the ray's origin is not hit.
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out d) || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d);
            hitInfo = new RaycastHit { point = p, distance = d, collider = this };
            return true;
        }

        protected static Vector3 worldScale(Transform t) { Vector3 s = t.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var t = transform;
                Vector3 e = size * 0.5f;
                var b = new Bounds(t.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public float WorldRadius { get { Vector3 s = worldScale(transform); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
        public Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(2 * r, 2 * r, 2 * r)); } }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 oc = ray.origin - WorldCenter;
            float r = WorldRadius, bq = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            float disc = bq * bq - c;
            if (c < 0 || disc < 0) return false;
            float d = -bq - (float)Math.Sqrt(disc);
            if (d < 0 || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d);
            hitInfo = new RaycastHit { point = p, distance = d, collider = this };
            return true;
        }
    }

    /// <summary>A mesh collider whose shape stands in as a box (center, size), as BoxCollider.</summary>
    public class MeshCollider : BoxCollider { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider otherCollider { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct JointDrive
    {
        public JointDriveMode mode { get; set; }
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
    }

    public class Joint : Component { }

    public class FixedJoint : Joint { }

    public class ConfigurableJoint : Joint
    {
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public Vector3 targetAngularVelocity { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
    }

    public static class Physics
    {
        /// <summary>
        /// Only held: the step below never reads it.
        /// </summary>
        public static float minPenetrationForPenalty { get; set; } = 0.01f;

        public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore) { PhysicsWorld.SetIgnored(a, b, ignore); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            var hits = RaycastAll(origin, direction, maxDistance);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return RaycastAll(origin, direction, Mathf.Infinity); }

        /// <summary>Hits on every enabled collider of active objects, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            // No layer mask applies here, so colliders that Unity's default raycast mask skips,
            // such as those on the Ignore Raycast layer, are hit too.
            foreach (var c in PhysicsWorld.ActiveColliders())
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            // Unity's RaycastAll gives hits in no guaranteed order; this sorts them, and
            // Physics.Raycast above relies on that sorting to return the nearest hit.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The physics step of the stand-in, and the one call that gives the club-to-ball contact PhysX would produce (not Unity API).</summary>
    public static class PhysicsWorld
    {
        private class Contact { public Collider A, B; public bool Trigger; public int ForcedSteps; }

        private static readonly List<Contact> _contacts = new List<Contact>();
        private static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>(new PairComparer());

        private class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y) { return same(x.Item1, x.Item2, y.Item1, y.Item2); }

            public int GetHashCode((Collider, Collider) p)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        internal static List<Collider> ActiveColliders()
        {
            var list = new List<Collider>();
            foreach (var go in Player.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    var collider = c as Collider;
                    if (collider != null && collider.enabled && !collider.m_destroyed) list.Add(collider);
                }
            }
            return list;
        }

        internal static void SetIgnored(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) return;
            // Pairs of colliders destroyed since (earlier scenes) go too.
            _ignored.RemoveWhere(p => p.Item1.m_destroyed || p.Item2.m_destroyed);
            // The pair stays ignored through deactivation and reactivation of its objects, whereas
            // Unity forgets an ignored pair once one of its colliders is deactivated.
            if (ignore) _ignored.Add((a, b));
            else _ignored.Remove((a, b));
        }

        public static bool IsIgnored(Collider a, Collider b) { return _ignored.Contains((a, b)); }

        internal static Vector3 BoxNormal(Bounds b, Vector3 p)
        {
            Vector3 d = p - b.center, e = b.extents;
            float bx = e.x > 0 ? Math.Abs(d.x) / e.x : 0, by = e.y > 0 ? Math.Abs(d.y) / e.y : 0, bz = e.z > 0 ? Math.Abs(d.z) / e.z : 0;
            if (bx >= by && bx >= bz) return new Vector3(Math.Sign(d.x), 0, 0);
            if (by >= bz) return new Vector3(0, Math.Sign(d.y), 0);
            return new Vector3(0, 0, Math.Sign(d.z));
        }

        /// <summary>
        /// Stand-in for the contact PhysX computes when the club head meets the ball: gives the ball its
        /// velocity, sends OnCollisionEnter to both sides (the club's with the ball as the other party),
        /// and OnCollisionExit once they are apart, after at least one physics step.
        /// </summary>
        public static void HitBall(Collider club, Collider ball, Vector3 ballVelocity)
        {
            if (IsIgnored(club, ball)) return;
            var body = ball.attachedRigidbody;
            if (body != null) body.velocity = ballVelocity;
            var existing = find(club, ball);
            if (existing != null) _contacts.Remove(existing);
            var contact = new Contact { A = club, B = ball, Trigger = false, ForcedSteps = 1 };
            _contacts.Add(contact);
            sendCollision(club, ball, "OnCollisionEnter");
        }

        public static void Reset() { _contacts.Clear(); _ignored.Clear(); }

        private static Contact find(Collider a, Collider b)
        {
            return _contacts.FirstOrDefault(c => same(c.A, c.B, a, b));
        }

        internal static void Step(float dt)
        {
            var live = Player.LiveObjects();
            foreach (var go in live)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    var rb = c as Rigidbody;
                    if (rb == null) continue;
                    if (rb.isKinematic) { rb.m_accumulatedAcceleration = Vector3.zero; continue; }
                    rb.velocity += rb.m_accumulatedAcceleration * dt;
                    rb.m_accumulatedAcceleration = Vector3.zero;
                    // Bodies pass through each other: overlaps only produce messages, with no
                    // pushing apart, bounce or friction, so PhysicMaterial values have no effect.
                    if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;
                    rb.velocity = rb.velocity * Math.Max(0f, 1f - rb.drag * dt);
                    // Angular speed has no cap here, unlike Unity, which limits it by
                    // Rigidbody.maxAngularVelocity.
                    Vector3 w = rb.angularVelocity;
                    if (w.sqrMagnitude > 0)
                    {
                        rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
                        rb.angularVelocity = w * Math.Max(0f, 1f - rb.angularDrag * dt);
                    }
                }
            }
            updateContacts();
        }

        private static bool overlaps(Collider a, Collider b)
        {
            var sa = a as SphereCollider;
            var sb = b as SphereCollider;
            const float eps = 1e-5f;
            if (sa != null && sb != null)
            {
                float r = sa.WorldRadius + sb.WorldRadius + eps;
                return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r;
            }
            if (sa != null || sb != null)
            {
                var s = sa ?? sb;
                Bounds box = (sa != null ? b : a).bounds;
                Vector3 c = s.WorldCenter, mn = box.min, mx = box.max;
                Vector3 q = new Vector3(Mathf.Clamp(c.x, mn.x, mx.x), Mathf.Clamp(c.y, mn.y, mx.y), Mathf.Clamp(c.z, mn.z, mx.z));
                float r = s.WorldRadius + eps;
                return (q - c).sqrMagnitude <= r * r;
            }
            // Two non-sphere colliders compare world axis-aligned bounds, so rotated boxes touch
            // sooner than Unity's oriented boxes would.
            Bounds ba = a.bounds, bb = b.bounds;
            ba.extents += new Vector3(eps, eps, eps);
            return ba.Intersects(bb);
        }

        private static void updateContacts()
        {
            var colliders = ActiveColliders();
            // Each collider's bounds once a step, a little enlarged: pairs whose bounds are apart are skipped.
            var near = colliders.Select(c => { var b = c.bounds; b.extents += new Vector3(1e-4f, 1e-4f, 1e-4f); return b; }).ToList();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToList();
            var current = new List<Contact>();
            for (int i = 0; i < colliders.Count; i++)
            {
                var a = colliders[i];
                var ra = bodies[i];
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var b = colliders[j];
                    var rb = bodies[j];
                    if ((ra == null && rb == null) || (ra != null && ReferenceEquals(ra, rb))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // PhysX reports a collision (not a trigger) only when one of the bodies is dynamic.
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (!near[i].Intersects(near[j]) || IsIgnored(a, b) || !overlaps(a, b)) continue;
                    current.Add(new Contact { A = a, B = b, Trigger = trigger });
                }
            }
            foreach (var old in _contacts.ToList())
            {
                // A pair whose collider was destroyed, disabled or deactivated still ends with an
                // Exit message here, which reaches whichever side is still active; Unity sends no
                // OnTriggerExit when a collider inside a trigger is deactivated or destroyed.
                bool live = !old.A.m_destroyed && !old.B.m_destroyed && old.A.enabled && old.B.enabled
                    && old.A.gameObject.activeInHierarchy && old.B.gameObject.activeInHierarchy;
                bool still = live && current.Any(c => same(c.A, c.B, old.A, old.B)) && !IsIgnored(old.A, old.B);
                if (old.ForcedSteps > 0) { old.ForcedSteps--; if (live) continue; }
                if (still) continue;
                _contacts.Remove(old);
                if (old.Trigger) sendTrigger(old.A, old.B, "OnTriggerExit");
                else sendCollision(old.A, old.B, "OnCollisionExit");
            }
            foreach (var c in current)
            {
                var known = _contacts.FirstOrDefault(k => same(k.A, k.B, c.A, c.B));
                if (known != null)
                {
                    // Only trigger pairs get a Stay message; Unity also sends OnCollisionStay
                    // every physics step while a collision lasts, which never happens here.
                    if (known.Trigger) sendTrigger(c.A, c.B, "OnTriggerStay");
                    continue;
                }
                _contacts.Add(c);
                if (c.Trigger) sendTrigger(c.A, c.B, "OnTriggerEnter");
                else sendCollision(c.A, c.B, "OnCollisionEnter");
            }
        }

        /// <summary>Whether a1-b1 and a2-b2 are the same pair of colliders, in either order.</summary>
        private static bool same(Collider a1, Collider b1, Collider a2, Collider b2)
        {
            return (ReferenceEquals(a1, a2) && ReferenceEquals(b1, b2)) || (ReferenceEquals(a1, b2) && ReferenceEquals(b1, a2));
        }

        private static IEnumerable<GameObject> receivers(Collider c)
        {
            yield return c.gameObject;
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) yield return rb.gameObject;
        }

        private static void send(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var comp in go.m_components.ToList())
                if (comp is Behaviour && comp.m_awoken) Messages.Send(comp, message, arg);
        }

        private static void sendTrigger(Collider a, Collider b, string message)
        {
            foreach (var go in receivers(a).ToList()) send(go, message, b);
            foreach (var go in receivers(b).ToList()) send(go, message, a);
        }

        private static void sendCollision(Collider a, Collider b, string message)
        {
            foreach (var go in receivers(a).ToList()) send(go, message, collision(a, b));
            foreach (var go in receivers(b).ToList()) send(go, message, collision(b, a));
        }

        /// <summary>The collision as self sees it: other is the collider hit, the normal points from other towards self.</summary>
        private static Collision collision(Collider self, Collider other)
        {
            Vector3 selfCenter = self.bounds.center;
            Bounds ob = other.bounds;
            Vector3 normal = other is SphereCollider ? (selfCenter - ob.center).normalized : BoxNormal(ob, selfCenter);
            var rs = self.attachedRigidbody;
            var ro = other.attachedRigidbody;
            Vector3 vs = rs != null ? rs.velocity : Vector3.zero, vo = ro != null ? ro.velocity : Vector3.zero;
            // The single contact point is self's bounds center, not a point on the touching
            // surfaces as in Unity, whose contacts lie where the shapes meet.
            return new Collision
            {
                collider = other,
                contacts = new[] { new ContactPoint { point = selfCenter, normal = normal, otherCollider = other } },
                relativeVelocity = vo - vs
            };
        }
    }
}
