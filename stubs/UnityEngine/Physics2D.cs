// Stand-in for Unity's 2D physics: box, circle and capsule colliders taken from their transform, offset and size; ray, box
// and circle casts and overlap queries with layer masks; trigger and collision messages once a fixed step; a Rigidbody2D's
// velocity moves its transform. No forces of gravity and no solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    public enum CapsuleDirection2D { Vertical, Horizontal }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
        public bool useDepth;
        public float minDepth;
        public float maxDepth;

        public ContactFilter2D NoFilter() { useTriggers = true; useLayerMask = false; layerMask = -1; return this; }
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public void ClearLayerMask() { useLayerMask = false; }

        /// <summary>
        /// useDepth, minDepth and maxDepth are never checked here. Unity filters colliders by their
        /// Z depth when useDepth is set.
        /// </summary>
        internal bool Accepts(Collider2D c) =>
            (useTriggers || !c.isTrigger || !filterSet) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);

        // A filter made with 'new ContactFilter2D()' and never set lets triggers through as Physics2D.queriesHitTriggers does.
        bool filterSet => useTriggers || useLayerMask || useDepth;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision2D
    {
        internal ContactPoint2D[] m_Contacts;

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts => m_Contacts;
        public int contactCount => m_Contacts.Length;
        public ContactPoint2D GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint2D[] contacts) { int n = Math.Min(contacts.Length, m_Contacts.Length); Array.Copy(m_Contacts, contacts, n); return n; }
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }

    #region Colliders

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public bool usedByEffector { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);
        public Bounds bounds { get { var s = WorldShape(); return s.Bounds(); } }

        internal bool Simulated => !m_Destroyed && enabled && gameObject.activeInHierarchy;
        internal abstract Shape WorldShape();

        internal Vector2 WorldCenter => transform.TransformPoint(m_Offset);

        internal Vector2 AxisU
        {
            get { Vector2 u = transform.rotation * Vector3.right; return u.sqrMagnitude < 1e-8f ? Vector2.right : u.normalized; }
        }

        internal Vector2 AbsScale { get { var s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }

        public bool OverlapPoint(Vector2 point) => Shape.Overlap(WorldShape(), Shape.Circle(point, 0f));
        public Vector2 ClosestPoint(Vector2 position) => WorldShape().ClosestPoint(position);
        public bool IsTouching(Collider2D collider) => collider != null && collider.Simulated && Simulated && Shape.Overlap(WorldShape(), collider.WorldShape());
        public bool IsTouchingLayers() => IsTouchingLayers(-1);
        public bool IsTouchingLayers(int layerMask) =>
            Physics2D.AllColliders().Any(c => c != this && (layerMask & (1 << c.gameObject.layer)) != 0 && IsTouching(c));

        public int Cast(Vector2 direction, RaycastHit2D[] results) => Cast(direction, results, Mathf.Infinity);
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance) => Cast(direction, new ContactFilter2D().NoFilter(), results, distance);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results) => Cast(direction, contactFilter, results, Mathf.Infinity);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            var hits = Physics2D.Sweep(WorldShape(), direction, distance, c => c != this && c.attachedRigidbody != attachedRigidbody | attachedRigidbody == null && contactFilter.Accepts(c));
            return Physics2D.Fill(hits, results);
        }
        public int Cast(Vector2 direction, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            results.AddRange(Physics2D.Sweep(WorldShape(), direction, distance, c => c != this));
            return results.Count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public float edgeRadius { get; set; }
        public bool autoTiling { get; set; }
        /// <summary>
        /// edgeRadius is stored but left out of the shape. Unity grows and rounds the box by it.
        /// </summary>
        internal override Shape WorldShape() => Shape.Box(WorldCenter, Vector2.Scale(m_Size, AbsScale) * 0.5f, AxisU);
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Shape WorldShape() => Shape.Circle(WorldCenter, m_Radius * Math.Max(AbsScale.x, AbsScale.y));
    }

    public class CapsuleCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = new Vector2(0.5f, 1f);
        [SerializeField] CapsuleDirection2D m_Direction;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public CapsuleDirection2D direction { get => m_Direction; set => m_Direction = value; }

        internal override Shape WorldShape()
        {
            Vector2 s = Vector2.Scale(m_Size, AbsScale);
            Vector2 u = AxisU, v = new Vector2(-u.y, u.x);
            bool vertical = m_Direction == CapsuleDirection2D.Vertical;
            float radius = (vertical ? s.x : s.y) * 0.5f;
            float half = Math.Max(0f, (vertical ? s.y : s.x) * 0.5f - radius);
            Vector2 axis = vertical ? v : u;
            Vector2 c = WorldCenter;
            return Shape.Capsule(c - axis * half, c + axis * half, radius);
        }
    }

    // Polygons and edges are taken as the box that holds their points.
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        public Vector2[] points { get => m_Paths[0]; set => m_Paths[0] = value; }
        public int pathCount { get => m_Paths.Count; set { while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]); while (m_Paths.Count > value) m_Paths.RemoveAt(m_Paths.Count - 1); } }
        public Vector2[] GetPath(int index) => m_Paths[index];
        public void SetPath(int index, Vector2[] points) { pathCount = Math.Max(pathCount, index + 1); m_Paths[index] = points; }
        internal override Shape WorldShape() => Shape.FromPoints(this, m_Paths.SelectMany(p => p));
    }

    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => m_Points; set => m_Points = value; }
        public int pointCount => m_Points.Length;
        internal override Shape WorldShape() => Shape.FromPoints(this, m_Points);
    }

    #endregion

    public class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] float m_Mass = 1f;
        [SerializeField] RigidbodyConstraints2D m_Constraints;
        [SerializeField] bool m_Simulated = true;
        Vector2? m_MovePosition;
        float? m_MoveRotation;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        /// <summary>
        /// drag and angularDrag are stored only; Integrate never slows the velocities by them as
        /// Unity does.
        /// </summary>
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public RigidbodyConstraints2D constraints { get => m_Constraints; set => m_Constraints = value; }
        public bool freezeRotation
        {
            get => (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => m_Constraints = value ? m_Constraints | RigidbodyConstraints2D.FreezeRotation : m_Constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        /// <summary>
        /// interpolation, collisionDetectionMode, sleepMode and useFullKinematicContacts are kept
        /// but nothing here reads them. Unity uses them to smooth the transform, sweep continuous
        /// bodies, start bodies asleep and report kinematic contacts.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; }
        public bool useFullKinematicContacts { get; set; }

        public Vector2 position { get => transform.position; set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
        public float rotation
        {
            // Reading from the transform's Euler z gives an angle within 0 to 360. Unity's
            // Rigidbody2D.rotation is unwrapped: after turning to 370 degrees it reads 370, where
            // this gives 10.
            get => transform.eulerAngles.z;
            set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public void MovePosition(Vector2 position) => m_MovePosition = position;
        public void MoveRotation(float angle) => m_MoveRotation = angle;
        public void MoveRotation(Quaternion rotation) => m_MoveRotation = rotation.eulerAngles.z;

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            velocity += mode == ForceMode2D.Impulse ? force / m_Mass : force / m_Mass * Time.fixedDeltaTime;
        }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.TransformDirection(relativeForce), mode);
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            // Angular change here is torque divided by mass. Unity divides by the body's
            // rotational inertia, which also depends on its shape and size.
            angularVelocity += mode == ForceMode2D.Impulse ? torque / m_Mass : torque / m_Mass * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Bodies never sleep in this stub: WakeUp and Sleep do nothing and IsSleeping is always
        /// false. Unity puts resting bodies to sleep and reports that.
        /// </summary>
        public void WakeUp() { }
        public void Sleep() { }
        public bool IsSleeping() => false;
        public bool IsAwake() => true;

        internal IEnumerable<Collider2D> Colliders() => gameObject.GetComponentsInChildren<Collider2D>().Where(c => c.attachedRigidbody == this);

        public bool IsTouching(Collider2D collider) => Colliders().Any(c => c.IsTouching(collider));
        public bool IsTouchingLayers(int layerMask = -1) => Colliders().Any(c => c.IsTouchingLayers(layerMask));
        public bool OverlapPoint(Vector2 point) => Colliders().Any(c => c.OverlapPoint(point));

        // A contact for each collider that the filter lets through and that touches one of this body's colliders.
        public int GetContacts(ContactFilter2D contactFilter, ContactPoint2D[] contacts)
        {
            var own = Colliders().ToList();
            var found = new List<ContactPoint2D>();
            foreach (var other in Physics2D.AllColliders())
            {
                if (own.Contains(other) || !contactFilter.Accepts(other)) continue;
                var self = own.FirstOrDefault(c => c.IsTouching(other));
                if (self == null) continue;
                Vector2 point = other.ClosestPoint(self.bounds.center);
                Vector2 d = (Vector2)self.bounds.center - point;
                found.Add(new ContactPoint2D { point = point, normal = d.sqrMagnitude > 1e-10f ? d.normalized : Vector2.up, collider = other, otherCollider = self });
            }
            int n = Math.Min(found.Count, contacts.Length);
            found.CopyTo(0, contacts, 0, n);
            return n;
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity) =>
            Cast(direction, new ContactFilter2D().NoFilter(), results, distance);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            var own = Colliders().ToList();
            var hits = own.SelectMany(c => Physics2D.Sweep(c.WorldShape(), direction, distance, o => !own.Contains(o) && contactFilter.Accepts(o)))
                .OrderBy(h => h.distance).ToList();
            return Physics2D.Fill(hits, results);
        }

        internal void Integrate(float dt)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static || !gameObject.activeInHierarchy) return;
            if (m_MovePosition.HasValue) { position = m_MovePosition.Value; m_MovePosition = null; }
            else
            {
                Vector2 v = velocity;
                // A frozen axis only stops the move. The velocity property keeps its value on that
                // axis, whereas Unity's body reports zero there.
                if ((m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
                if ((m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
                if (v != Vector2.zero) position += v * dt;
            }
            if (m_MoveRotation.HasValue) { rotation = m_MoveRotation.Value; m_MoveRotation = null; }
            else if (!freezeRotation && angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        static readonly int[] layerCollisionMasks = Enumerable.Repeat(-1, 32).ToArray();
        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();
        static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        internal static void Reset()
        {
            for (int i = 0; i < 32; i++) layerCollisionMasks[i] = -1;
            ignoredPairs.Clear();
            contacts.Clear();
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            queriesStartInColliders = true;
        }

        #region Collision matrix

        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore) { layerCollisionMasks[layer1] &= ~(1 << layer2); layerCollisionMasks[layer2] &= ~(1 << layer1); }
            else { layerCollisionMasks[layer1] |= 1 << layer2; layerCollisionMasks[layer2] |= 1 << layer1; }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (layerCollisionMasks[layer1] & (1 << layer2)) == 0;
        public static int GetLayerCollisionMask(int layer) => layerCollisionMasks[layer];
        public static void SetLayerCollisionMask(int layer, int layerMask) => layerCollisionMasks[layer] = layerMask;
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            var key = (Math.Min(a.GetInstanceID(), b.GetInstanceID()), Math.Max(a.GetInstanceID(), b.GetInstanceID()));
            if (ignore) ignoredPairs.Add(key); else ignoredPairs.Remove(key);
        }
        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) =>
            ignoredPairs.Contains((Math.Min(a.GetInstanceID(), b.GetInstanceID()), Math.Max(a.GetInstanceID(), b.GetInstanceID())));

        #endregion

        internal static List<Collider2D> AllColliders() =>
            Engine.Components.OfType<Collider2D>().Where(c => c.Simulated && !c.gameObject.transform.root.gameObject.m_IsPrefab).ToList();

        static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;
        static Func<Collider2D, bool> MaskFilter(int mask) => c => InMask(c, mask) && (queriesHitTriggers || !c.isTrigger);

        internal static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        #region Raycasts

        internal static List<RaycastHit2D> Ray(Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return hits;
            // Rays reach at most 100000 units here, even when the distance passed is infinite.
            // Unity puts no such cap on them.
            if (float.IsInfinity(distance) || distance > 100000f) distance = 100000f;
            foreach (var c in AllColliders())
            {
                if (!accept(c)) continue;
                if (c.WorldShape().Raycast(origin, d, distance, out float t, out Vector2 normal))
                {
                    if (t == 0f && !queriesStartInColliders) continue;
                    hits.Add(new RaycastHit2D { collider = c, point = origin + d * t, centroid = origin + d * t, normal = normal, distance = t, fraction = distance > 0f ? t / distance : 0f });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Ray(origin, direction, distance, MaskFilter(layerMask)).FirstOrDefault();
        /// <summary>
        /// minDepth, like maxDepth in the next overload, is dropped. Unity only returns colliders
        /// whose Z lies within the given depth range.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) => Raycast(origin, direction, distance, layerMask);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth) => Raycast(origin, direction, distance, layerMask);
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity) =>
            Fill(Ray(origin, direction, distance, c => contactFilter.Accepts(c)), results);
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            results.AddRange(Ray(origin, direction, distance, c => contactFilter.Accepts(c)));
            return results.Count;
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Ray(origin, direction, distance, MaskFilter(layerMask)).ToArray();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(Ray(origin, direction, distance, MaskFilter(layerMask)), results);

        // A shape moved along the direction: the first distance at which it touches each collider.
        internal static List<RaycastHit2D> Sweep(Shape shape, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            // Shape casts reach at most 1000 units, so nothing beyond that is hit even with an
            // infinite distance. Unity applies no such cap.
            if (float.IsInfinity(distance) || distance > 1000f) distance = 1000f;
            float size = Math.Max(0.01f, shape.MinExtent());
            float step = Math.Max(size * 0.5f, distance / 2000f);
            foreach (var c in AllColliders())
            {
                if (!accept(c)) continue;
                var target = c.WorldShape();
                float prev = 0f;
                bool found = false;
                float hitAt = 0f;
                // A shape that already overlaps a collider hits it at distance 0 whatever
                // queriesStartInColliders says. Unity leaves such colliders out of casts when that
                // setting is false.
                if (Shape.Overlap(shape, target)) { found = true; hitAt = 0f; }
                else
                {
                    for (float t = Math.Min(step, distance); ; t = Math.Min(t + step, distance))
                    {
                        if (Shape.Overlap(shape.Moved(d * t), target))
                        {
                            float lo = prev, hi = t;
                            for (int i = 0; i < 20; i++) { float mid = (lo + hi) * 0.5f; if (Shape.Overlap(shape.Moved(d * mid), target)) hi = mid; else lo = mid; }
                            found = true; hitAt = hi;
                            break;
                        }
                        prev = t;
                        if (t >= distance || d == Vector2.zero) break;
                    }
                }
                if (!found) continue;
                Vector2 center = shape.Center + d * hitAt;
                Vector2 point = target.ClosestPoint(center);
                Vector2 normal = (center - point).sqrMagnitude > 1e-10f ? (center - point).normalized : -d;
                hits.Add(new RaycastHit2D { collider = c, point = point, centroid = center, normal = normal, distance = hitAt, fraction = distance > 0f ? hitAt / distance : 0f });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Sweep(Shape.Box(origin, size * 0.5f, angle), direction, distance, MaskFilter(layerMask)).FirstOrDefault();
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity) =>
            Fill(Sweep(Shape.Box(origin, size * 0.5f, angle), direction, distance, c => contactFilter.Accepts(c)), results);
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Sweep(Shape.Box(origin, size * 0.5f, angle), direction, distance, MaskFilter(layerMask)).ToArray();
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(Sweep(Shape.Box(origin, size * 0.5f, angle), direction, distance, MaskFilter(layerMask)), results);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Sweep(Shape.Circle(origin, radius), direction, distance, MaskFilter(layerMask)).FirstOrDefault();
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Sweep(Shape.Circle(origin, radius), direction, distance, MaskFilter(layerMask)).ToArray();

        #endregion

        #region Overlaps

        static List<Collider2D> Overlapping(Shape shape, Func<Collider2D, bool> accept) =>
            AllColliders().Where(c => accept(c) && Shape.Overlap(shape, c.WorldShape())).ToList();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Circle(point, radius), MaskFilter(layerMask)).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Circle(point, radius), MaskFilter(layerMask)).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Overlapping(Shape.Circle(point, radius), MaskFilter(layerMask)), results);
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Box(point, size * 0.5f, angle), MaskFilter(layerMask)).FirstOrDefault();
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Box(point, size * 0.5f, angle), MaskFilter(layerMask)).ToArray();
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Overlapping(Shape.Box(point, size * 0.5f, angle), MaskFilter(layerMask)), results);
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results) =>
            Fill(Overlapping(Shape.Box(point, size * 0.5f, angle), c => contactFilter.Accepts(c)), results);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Circle(point, 0f), MaskFilter(layerMask)).FirstOrDefault();
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape.Box((pointA + pointB) * 0.5f, new Vector2(Math.Abs(pointA.x - pointB.x), Math.Abs(pointA.y - pointB.y)) * 0.5f, 0f), MaskFilter(layerMask)).FirstOrDefault();

        #endregion

        #region Simulation

        // A collider as a step sees it: its shape and body, taken once for all its pairs.
        readonly struct Body
        {
            internal readonly Collider2D collider;
            internal readonly Rigidbody2D body;
            internal readonly Shape shape;
            internal Body(Collider2D c) { collider = c; body = c.attachedRigidbody; shape = c.WorldShape(); }
        }

        /// <summary>
        /// Body type plays no part here: kinematic and static bodies pair with each other just as
        /// dynamic ones do. Unity sends collision messages between a kinematic body and a kinematic
        /// or static one only when useFullKinematicContacts is set.
        /// </summary>
        static bool Collides(Body a, Body b)
        {
            if (a.collider.gameObject == b.collider.gameObject) return false;
            if (a.body != null && a.body == b.body) return false;
            if (a.body != null && !a.body.simulated || b.body != null && !b.body.simulated) return false;
            if (GetIgnoreLayerCollision(a.collider.gameObject.layer, b.collider.gameObject.layer) || GetIgnoreCollision(a.collider, b.collider)) return false;
            return Shape.Overlap(a.shape, b.shape);
        }

        // One fixed step: bodies move by their velocity, then contacts that start, stay or stop send their messages.
        internal static void Step(float dt)
        {
            foreach (var body in Engine.Components.OfType<Rigidbody2D>().ToList())
                if (!body.m_Destroyed) body.Integrate(dt);

            var colliders = AllColliders().Select(c => new Body(c)).ToList();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Body a = colliders[i], b = colliders[j];
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    // Two colliders with no body still pair when either one is a trigger, so a
                    // static trigger over a static collider gets messages here. Unity needs a
                    // Rigidbody2D on one side for any contact.
                    if (!trigger && a.body == null && b.body == null) continue;
                    if (Collides(a, b)) now[(a.collider, b.collider)] = trigger;
                }

            var previous = contacts;
            contacts = now;
            foreach (var pair in now)
                Send(pair.Key.Item1, pair.Key.Item2, pair.Value, previous.ContainsKey(pair.Key) ? "Stay2D" : "Enter2D");
            foreach (var pair in previous)
                if (!now.ContainsKey(pair.Key)) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit2D");
        }

        static void Send(Collider2D a, Collider2D b, bool trigger, string suffix)
        {
            Deliver(a, b, trigger, suffix);
            Deliver(b, a, trigger, suffix);
        }

        // Physics messages reach disabled scripts too, on the collider's object and on its body's object.
        static void Deliver(Collider2D self, Collider2D other, bool trigger, string suffix)
        {
            if (self.m_Destroyed || self.gameObject == null || !self.gameObject.activeInHierarchy) return;
            object arg = other;
            if (!trigger)
            {
                // Each Collision2D here carries exactly one contact point: the point on the other
                // collider nearest this collider's bounds center, with separation left at 0. Unity
                // reports the full contact manifold, which can hold two points and real
                // separations.
                Vector2 ca = self.bounds.center, cb = other.bounds.center;
                Vector2 point = other.ClosestPoint(ca);
                Vector2 n = (ca - point).sqrMagnitude > 1e-10f ? (ca - point).normalized : (ca - cb).normalized;
                var rs = self.attachedRigidbody; var ro = other.attachedRigidbody;
                arg = new Collision2D
                {
                    collider = other, otherCollider = self,
                    relativeVelocity = (ro != null ? ro.velocity : Vector2.zero) - (rs != null ? rs.velocity : Vector2.zero),
                    m_Contacts = new[] { new ContactPoint2D { point = point, normal = n, collider = other, otherCollider = self } }
                };
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + suffix;
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken && Messages.Has(mb, message))
                    {
                        var result = Messages.InvokeForResult(mb, message, arg);
                        if (result is System.Collections.IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                    }
        }

        #endregion
    }

    // A collider's shape in world space: a point, a segment or a box, grown by a radius.
    internal struct Shape
    {
        internal enum Kind { Point, Segment, Box }
        internal Kind kind;
        internal Vector2 a, b;      // point / segment ends; box center in a
        internal Vector2 half;      // box half extents
        internal Vector2 u;         // box x axis
        internal float radius;

        internal static Shape Circle(Vector2 c, float r) => new Shape { kind = Kind.Point, a = c, b = c, radius = r };
        internal static Shape Capsule(Vector2 p0, Vector2 p1, float r) => new Shape { kind = Kind.Segment, a = p0, b = p1, radius = r };
        internal static Shape Box(Vector2 c, Vector2 half, Vector2 axis) => new Shape { kind = Kind.Box, a = c, half = half, u = axis };
        internal static Shape Box(Vector2 c, Vector2 half, float angleDegrees)
        {
            float r = angleDegrees * Mathf.Deg2Rad;
            return Box(c, half, new Vector2((float)Math.Cos(r), (float)Math.Sin(r)));
        }

        internal static Shape FromPoints(Collider2D c, IEnumerable<Vector2> points)
        {
            var world = points.Select(p => (Vector2)c.transform.TransformPoint(p + c.offset)).ToList();
            if (world.Count == 0) return Circle(c.transform.position, 0f);
            float minX = world.Min(p => p.x), maxX = world.Max(p => p.x), minY = world.Min(p => p.y), maxY = world.Max(p => p.y);
            return Box(new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f), new Vector2((maxX - minX) / 2f, (maxY - minY) / 2f), Vector2.right);
        }

        Vector2 v => new Vector2(-u.y, u.x);
        internal Vector2 Center => kind == Kind.Segment ? (a + b) * 0.5f : a;
        internal float MinExtent() => kind == Kind.Box ? Math.Min(half.x, half.y) * 2f : radius * 2f;

        internal Shape Moved(Vector2 delta) { var s = this; s.a += delta; s.b += delta; return s; }

        internal Bounds Bounds()
        {
            if (kind == Kind.Box)
            {
                Vector2 ex = new Vector2(Math.Abs(u.x) * half.x + Math.Abs(v.x) * half.y, Math.Abs(u.y) * half.x + Math.Abs(v.y) * half.y);
                return new Bounds(a, ex * 2f);
            }
            Vector2 min = Vector2.Min(a, b) - new Vector2(radius, radius), max = Vector2.Max(a, b) + new Vector2(radius, radius);
            var bounds = new Bounds(); bounds.SetMinMax(min, max); return bounds;
        }

        Vector2 ClosestOnCore(Vector2 p)
        {
            switch (kind)
            {
                case Kind.Point: return a;
                case Kind.Segment: return ClosestOnSegment(a, b, p);
                default:
                    Vector2 d = p - a;
                    float x = Mathf.Clamp(Vector2.Dot(d, u), -half.x, half.x), y = Mathf.Clamp(Vector2.Dot(d, v), -half.y, half.y);
                    return a + u * x + v * y;
            }
        }

        internal Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 c = ClosestOnCore(p);
            Vector2 d = p - c;
            float m = d.magnitude;
            return m <= radius ? p : c + d / m * radius;
        }

        static Vector2 ClosestOnSegment(Vector2 s0, Vector2 s1, Vector2 p)
        {
            Vector2 d = s1 - s0;
            float l = d.sqrMagnitude;
            if (l < 1e-12f) return s0;
            return s0 + d * Mathf.Clamp01(Vector2.Dot(p - s0, d) / l);
        }

        float CoreDistance(Vector2 p) => (p - ClosestOnCore(p)).magnitude;

        // Distance between the cores of two shapes (0 when they cross).
        static float CoreDistance(Shape s, Shape o)
        {
            if (s.kind == Kind.Box && o.kind == Kind.Box) return BoxesOverlap(s, o) ? 0f : BoxDistance(s, o);
            if (s.kind == Kind.Box) { var t = s; s = o; o = t; }
            if (s.kind == Kind.Point) return o.CoreDistance(s.a);
            // s is a segment: the distance to o along it is convex, so a ternary search finds its least value.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (o.CoreDistance(Vector2.LerpUnclamped(s.a, s.b, m1)) < o.CoreDistance(Vector2.LerpUnclamped(s.a, s.b, m2))) hi = m2; else lo = m1;
            }
            return o.CoreDistance(Vector2.LerpUnclamped(s.a, s.b, (lo + hi) / 2f));
        }

        static Vector2[] Corners(Shape s) => new[] { s.a + s.u * s.half.x + s.v * s.half.y, s.a - s.u * s.half.x + s.v * s.half.y, s.a - s.u * s.half.x - s.v * s.half.y, s.a + s.u * s.half.x - s.v * s.half.y };

        static bool BoxesOverlap(Shape s, Shape o)
        {
            var cs = Corners(s); var co = Corners(o);
            foreach (var axis in new[] { s.u, s.v, o.u, o.v })
            {
                float min1 = cs.Min(p => Vector2.Dot(p, axis)), max1 = cs.Max(p => Vector2.Dot(p, axis));
                float min2 = co.Min(p => Vector2.Dot(p, axis)), max2 = co.Max(p => Vector2.Dot(p, axis));
                if (max1 < min2 || max2 < min1) return false;
            }
            return true;
        }

        static float BoxDistance(Shape s, Shape o) =>
            Math.Min(Corners(s).Min(p => o.CoreDistance(p)), Corners(o).Min(p => s.CoreDistance(p)));

        internal static bool Overlap(Shape s, Shape o) => CoreDistance(s, o) <= s.radius + o.radius + 1e-5f;

        // Ray against the shape; a ray that starts inside hits at distance 0 with the normal against it.
        internal bool Raycast(Vector2 origin, Vector2 d, float maxDistance, out float t, out Vector2 normal)
        {
            t = 0f; normal = -d;
            if (Overlap(this, Circle(origin, 0f))) return true;
            switch (kind)
            {
                case Kind.Point: return RayCircle(origin, d, a, radius, maxDistance, out t, out normal);
                case Kind.Box: return RayBox(origin, d, a, half, u, maxDistance, out t, out normal);
                default:
                    bool hit = false; float best = float.MaxValue; Vector2 bestNormal = -d;
                    var candidates = new List<(bool, float, Vector2)>();
                    candidates.Add((RayCircle(origin, d, a, radius, maxDistance, out var t1, out var n1), t1, n1));
                    candidates.Add((RayCircle(origin, d, b, radius, maxDistance, out var t2, out var n2), t2, n2));
                    Vector2 axis = b - a;
                    if (axis.sqrMagnitude > 1e-12f)
                        candidates.Add((RayBox(origin, d, (a + b) * 0.5f, new Vector2(axis.magnitude * 0.5f, radius), axis.normalized, maxDistance, out var t3, out var n3), t3, n3));
                    foreach (var (h, tt, n) in candidates)
                        if (h && tt < best) { hit = true; best = tt; bestNormal = n; }
                    t = hit ? best : 0f; normal = bestNormal;
                    return hit;
            }
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, float max, out float t, out Vector2 normal)
        {
            t = 0f; normal = Vector2.zero;
            Vector2 m = o - c;
            float bq = Vector2.Dot(m, d), cq = m.sqrMagnitude - r * r;
            if (cq > 0f && bq > 0f) return false;
            float disc = bq * bq - cq;
            if (disc < 0f) return false;
            t = Math.Max(0f, -bq - (float)Math.Sqrt(disc));
            if (t > max) return false;
            Vector2 p = o + d * t;
            normal = (p - c).sqrMagnitude > 1e-12f ? (p - c).normalized : -d;
            return true;
        }

        static bool RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 half, Vector2 u, float max, out float t, out Vector2 normal)
        {
            t = 0f; normal = Vector2.zero;
            Vector2 v = new Vector2(-u.y, u.x);
            Vector2 lo = new Vector2(Vector2.Dot(o - c, u), Vector2.Dot(o - c, v));
            Vector2 ld = new Vector2(Vector2.Dot(d, u), Vector2.Dot(d, v));
            float tmin = 0f, tmax = max;
            Vector2 n = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                float p = lo[i], dir = ld[i], h = half[i];
                if (Math.Abs(dir) < 1e-9f) { if (p < -h || p > h) return false; continue; }
                float t1 = (-h - p) / dir, t2 = (h - p) / dir;
                float sign = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tmin) { tmin = t1; n = (i == 0 ? u : v) * sign; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            t = tmin;
            normal = n == Vector2.zero ? -d : n;
            return true;
        }
    }
}
