// Stand-in for UnityEngine's Physics: gravity, ray and sphere casts against the colliders' world boxes, ComputePenetration, ignore settings, and the host's step (bodies move, then trigger and collision messages from overlapping boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        // Boxes this close count as touching, so a body resting on a floor stays in contact.
        private const float ContactSlop = 1e-4f;

        private static readonly List<Collider> Colliders = new List<Collider>();
        private static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private static readonly List<Joint> Joints = new List<Joint>();
        private static readonly HashSet<Joint> BrokenJoints = new HashSet<Joint>(ReferenceEqualityComparer.Instance);
        private static readonly HashSet<long> IgnoredPairs = new HashSet<long>();
        private static readonly uint[] IgnoredLayers = new uint[32];
        private static Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();
        private static int _nextId;

        public static Vector3 gravity { get; set; } = DefaultGravity;

        #region Registry

        internal static int Register(Collider c) { Colliders.Add(c); return ++_nextId; }
        internal static void Register(Rigidbody rb) => Bodies.Add(rb);
        internal static void Register(Joint j) => Joints.Add(j);

        private static void Purge()
        {
            Colliders.RemoveAll(c => c == null);
            Bodies.RemoveAll(b => b == null);
            Joints.RemoveAll(j => j == null);
        }

        private static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        #endregion

        #region Ignore settings

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            long key = Key(collider1.physicsId, collider2.physicsId);
            if (ignore) IgnoredPairs.Add(key); else IgnoredPairs.Remove(key);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
                throw new ArgumentException("Layer numbers must be between 0 and 31");
            if (ignore)
            {
                IgnoredLayers[layer1] |= 1u << layer2;
                IgnoredLayers[layer2] |= 1u << layer1;
            }
            else
            {
                IgnoredLayers[layer1] &= ~(1u << layer2);
                IgnoredLayers[layer2] &= ~(1u << layer1);
            }
        }

        private static bool LayersIgnored(int a, int b) => a >= 0 && a < 32 && b >= 0 && b < 32 && (IgnoredLayers[a] & (1u << b)) != 0;

        #endregion

        #region Queries

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            First(Cast(origin, direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            First(Cast(origin, direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false), out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        // The All and NonAlloc sweeps also report colliders the sphere starts in: distance 0, point zero, normal against the sweep.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null) return false;
            colliderA.WorldBox(positionA, rotationA, out Vector3 aMin, out Vector3 aMax);
            colliderB.WorldBox(positionB, rotationB, out Vector3 bMin, out Vector3 bMax);
            // Axis-aligned boxes only give a push along one world axis, the one with the least
            // overlap; Unity takes the separation direction from the real shapes, so it can point
            // any way.
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float down = Get(aMax, i) - Get(bMin, i), up = Get(bMax, i) - Get(aMin, i);
                if (down <= 0f || up <= 0f) return false;
                float push = Math.Min(down, up);
                if (push < best)
                {
                    best = push;
                    direction = Axis(i) * (down < up ? -1f : 1f);
                }
            }
            distance = best;
            return true;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>Sweeps a point (radius 0) or a sphere along the ray against every collider's world box; hits nearest first.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction triggers, bool reportStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            Vector3 d = direction.normalized;
            // The box is grown by the radius along each axis, so near its edges and corners a
            // sweep hits sooner than a true sphere would in Unity.
            Vector3 grow = new Vector3(radius, radius, radius);
            Purge();
            foreach (var c in Colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal behaves as Collide here; in Unity it follows
                // Physics.queriesHitTriggers, which has no counterpart in this stub.
                if (c.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                c.WorldBox(c.transform.position, c.transform.rotation, out Vector3 min, out Vector3 max);
                if (!Slab(origin, d, min - grow, max + grow, out float tEnter, out Vector3 normal)) continue;
                if (tEnter < 0f)
                {
                    if (reportStartOverlaps) hits.Add(new RaycastHit { m_Collider = c, point = Vector3.zero, normal = -d, distance = 0f });
                    continue;
                }
                if (tEnter > maxDistance) continue;
                Vector3 at = origin + d * tEnter;
                hits.Add(new RaycastHit { m_Collider = c, point = Vector3.Min(Vector3.Max(at, min), max), normal = normal, distance = tEnter });
            }
            // Every query here gets its hits nearest first; Unity leaves the order of RaycastAll
            // and NonAlloc results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>Ray against a box: the entry distance (negative when the origin is inside) and the face normal there.</summary>
        private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = Axis(i) * (di > 0f ? -1f : 1f);
                }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0f;
        }

        private static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        private static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        #endregion

        #region Step

        private sealed class Contact
        {
            public Collider A, B;
            public Rigidbody BodyA, BodyB;
            public bool Trigger;
        }

        private struct Entry
        {
            public Collider Collider;
            public Rigidbody Body;
            public Vector3 Min, Max;
            public int Layer;
        }

        /// <summary>One fixed step for the host's loop: moves the bodies, then sends the trigger and collision messages.</summary>
        internal static void StepInternal(float dt)
        {
            Purge();
            BreakJoints();
            MoveBodies(dt);
            UpdateContacts();
        }

        /// <summary>Forgets every body, collider, joint, contact and ignore setting; gravity back to its default.</summary>
        internal static void ResetInternal()
        {
            Colliders.Clear();
            Bodies.Clear();
            Joints.Clear();
            BrokenJoints.Clear();
            IgnoredPairs.Clear();
            Array.Clear(IgnoredLayers, 0, IgnoredLayers.Length);
            _contacts = new Dictionary<long, Contact>();
            gravity = DefaultGravity;
        }

        // No solver, so a joint with a break force of zero gives way at once.
        private static void BreakJoints()
        {
            // Unity sends OnJointBreak to the joint's object before removing the joint; no message
            // is sent here.
            foreach (var j in Joints.ToArray())
                if (j.breakForce <= 0f && j.gameObject != null && j.gameObject.activeInHierarchy && BrokenJoints.Add(j))
                    Object.Destroy(j);
        }

        /// <summary>
        /// There is no collision response: bodies are only integrated, so they pass through each
        /// other and through static colliders, where Unity's solver would keep them apart.
        /// </summary>
        private static void MoveBodies(float dt)
        {
            var moves = new List<(Rigidbody body, Vector3 pos, Quaternion rot, int depth)>();
            foreach (var rb in Bodies.ToArray())
            {
                if (!rb.Simulated) continue;
                rb.ApplyPendingMoves();
                if (rb.isKinematic) continue;
                rb.Integrate(dt, out Vector3 pos, out Quaternion rot);
                int depth = 0;
                for (Transform t = rb.transform.parent; t != null; t = t.parent) depth++;
                moves.Add((rb, pos, rot, depth));
            }
            // Parents first, so each body ends at its own world pose whatever its parent did.
            moves.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var m in moves)
            {
                m.body.transform.position = m.pos;
                m.body.transform.rotation = m.rot;
            }
        }

        private static void UpdateContacts()
        {
            var entries = new List<Entry>();
            foreach (var c in Colliders)
            {
                if (!c.Live) continue;
                c.WorldBox(c.transform.position, c.transform.rotation, out Vector3 min, out Vector3 max);
                entries.Add(new Entry { Collider = c, Body = c.attachedRigidbody, Min = min, Max = max, Layer = c.gameObject.layer });
            }
            entries.Sort((a, b) => a.Min.x.CompareTo(b.Min.x));

            var jointed = new HashSet<(Rigidbody, Rigidbody)>(new BodyPairComparer());
            foreach (var j in Joints)
            {
                if (j.enableCollision || BrokenJoints.Contains(j) || j.connectedBody == null || !j.gameObject.activeInHierarchy) continue;
                var own = j.GetComponent<Rigidbody>();
                if (own != null) jointed.Add((own, j.connectedBody));
            }

            var current = new Dictionary<long, Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int k = i + 1; k < entries.Count && entries[k].Min.x <= a.Max.x + ContactSlop; k++)
                {
                    Entry b = entries[k];
                    if (b.Min.y > a.Max.y + ContactSlop || a.Min.y > b.Max.y + ContactSlop) continue;
                    if (b.Min.z > a.Max.z + ContactSlop || a.Min.z > b.Max.z + ContactSlop) continue;
                    if (a.Body != null && ReferenceEquals(a.Body, b.Body)) continue;
                    long key = Key(a.Collider.physicsId, b.Collider.physicsId);
                    if (IgnoredPairs.Contains(key) || LayersIgnored(a.Layer, b.Layer)) continue;
                    if ((a.Collider.excludeLayers.value & (1 << b.Layer)) != 0 || (b.Collider.excludeLayers.value & (1 << a.Layer)) != 0) continue;
                    if (a.Body != null && b.Body != null && jointed.Contains((a.Body, b.Body))) continue;
                    bool trigger = a.Collider.isTrigger || b.Collider.isTrigger;
                    // As in Unity: a trigger needs a body on either side, a collision a non-kinematic one.
                    if (trigger ? a.Body == null && b.Body == null : !Dynamic(a.Body) && !Dynamic(b.Body)) continue;
                    current[key] = new Contact { A = a.Collider, B = b.Collider, BodyA = a.Body, BodyB = b.Body, Trigger = trigger };
                }
            }

            var exits = new List<Contact>();
            var enters = new List<Contact>();
            var stays = new List<Contact>();
            foreach (var pair in _contacts)
                if (!current.TryGetValue(pair.Key, out var now) || now.Trigger != pair.Value.Trigger) exits.Add(pair.Value);
            foreach (var pair in current)
            {
                if (_contacts.TryGetValue(pair.Key, out var before) && before.Trigger == pair.Value.Trigger) stays.Add(pair.Value);
                else enters.Add(pair.Value);
            }
            _contacts = current;

            foreach (var c in exits) Send(c, "Exit");
            foreach (var c in enters) Send(c, "Enter");
            foreach (var c in stays) Send(c, "Stay");
        }

        private static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

        private static void Send(Contact c, string phase)
        {
            string message = (c.Trigger ? "OnTrigger" : "OnCollision") + phase;
            SendTo(c.A, c.BodyA, c.B, c.BodyB, c.Trigger, message);
            SendTo(c.B, c.BodyB, c.A, c.BodyA, c.Trigger, message);
        }

        // To the collider's object and, when it is another one, to its body's object.
        private static void SendTo(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody, bool trigger, string message)
        {
            // Unity's Collision also carries contacts, impulse and relativeVelocity; the one built
            // here holds only the other collider and its body.
            object arg = trigger ? (object)other : new Collision(other, otherBody);
            GameObject go = self.gameObject;
            if (go != null && go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (selfBody == null) return;
            GameObject bodyGo = selfBody.gameObject;
            if (bodyGo != null && !ReferenceEquals(bodyGo, go) && bodyGo.activeInHierarchy)
                bodyGo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        private sealed class BodyPairComparer : IEqualityComparer<(Rigidbody, Rigidbody)>
        {
            public bool Equals((Rigidbody, Rigidbody) x, (Rigidbody, Rigidbody) y) =>
                (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2)) ||
                (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));

            public int GetHashCode((Rigidbody, Rigidbody) p) =>
                System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
        }

        #endregion
    }
}
