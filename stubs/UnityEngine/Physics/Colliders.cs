// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, PhysicsMaterial, Collision and RaycastHit: each collider is its world axis-aligned box (from the transform's pose and lossyScale and the shape's own sizes); materials are stored only.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal readonly int physicsId;
        [SerializeField] private PhysicsMaterial m_Material;

        public Collider() { physicsId = Physics.Register(this); }

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public LayerMask excludeLayers { get; set; }

        // Reading the material gives this collider its own one when it has none, as in Unity.
        public PhysicsMaterial material
        {
            get => m_Material ??= new PhysicsMaterial(name + " (Instance)");
            set => m_Material = value;
        }

        // The Rigidbody on this object or on its nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                WorldBox(transform.position, transform.rotation, out Vector3 min, out Vector3 max);
                var b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }

        internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>The shape's centre and half sizes along its local axes, already scaled.</summary>
        internal virtual void LocalShape(Vector3 scale, out Vector3 center, out Vector3 halfExtents)
        {
            center = Vector3.zero;
            halfExtents = Vector3.zero;
        }

        /// <summary>The world axis-aligned box of this collider placed at <paramref name="pos"/>, <paramref name="rot"/>.</summary>
        internal void WorldBox(Vector3 pos, Quaternion rot, out Vector3 min, out Vector3 max)
        {
            LocalShape(transform.lossyScale, out Vector3 c, out Vector3 h);
            Vector3 center = pos + rot * c;
            Vector3 ax = Abs(rot * Vector3.right), ay = Abs(rot * Vector3.up), az = Abs(rot * Vector3.forward);
            Vector3 e = ax * h.x + ay * h.y + az * h.z;
            min = center - e;
            max = center + e;
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        internal override void LocalShape(Vector3 scale, out Vector3 c, out Vector3 h)
        {
            c = Vector3.Scale(center, scale);
            h = Abs(Vector3.Scale(size, scale)) * 0.5f;
        }
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;

        internal override void LocalShape(Vector3 scale, out Vector3 c, out Vector3 h)
        {
            Vector3 s = Abs(scale);
            float r = Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z));
            c = Vector3.Scale(center, scale);
            h = new Vector3(r, r, r);
        }
    }

    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        // 0 is the X axis, 1 Y, 2 Z.
        [field: SerializeField] public int direction { get; set; } = 1;

        internal override void LocalShape(Vector3 scale, out Vector3 c, out Vector3 h)
        {
            Vector3 s = Abs(scale);
            c = Vector3.Scale(center, scale);
            int d = direction;
            float axisScale = d == 0 ? s.x : d == 2 ? s.z : s.y;
            float radialScale = d == 0 ? Math.Max(s.y, s.z) : d == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z);
            float r = Math.Abs(radius) * radialScale;
            float half = Math.Max(Math.Abs(height) * axisScale * 0.5f, r);
            h = d == 0 ? new Vector3(half, r, r) : d == 2 ? new Vector3(r, r, half) : new Vector3(r, half, r);
        }
    }

    // No meshes here: a mesh collider is taken as Unity's default cube mesh, a unit box.
    public class MeshCollider : Collider
    {
        internal override void LocalShape(Vector3 scale, out Vector3 c, out Vector3 h)
        {
            c = Vector3.zero;
            h = Abs(scale) * 0.5f;
        }
    }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name) { this.name = name; }

        [field: SerializeField] public float dynamicFriction { get; set; } = 0.6f;
        [field: SerializeField] public float staticFriction { get; set; } = 0.6f;
        [field: SerializeField] public PhysicsMaterialCombine frictionCombine { get; set; }
    }

    /// <summary>What an OnCollision message tells the receiver about the other collider.</summary>
    public class Collision
    {
        private readonly Collider _collider;
        private readonly Rigidbody _body;

        internal Collision(Collider other, Rigidbody otherBody)
        {
            _collider = other;
            _body = otherBody;
        }

        public Collider collider => _collider;
        // The other body's object when it has one, else the other collider's, as in Unity.
        public GameObject gameObject => _body != null ? _body.gameObject : _collider?.gameObject;
        public Transform transform => _body != null ? _body.transform : _collider?.transform;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;

        // The hit body's transform when the collider has one, else the collider's, as in Unity.
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                var rb = m_Collider.attachedRigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
    }
}
