// Stand-in for UnityEngine's Rigidbody: no gravity and no solver; each physics step a non-kinematic body moves by its velocities (constraints and max speeds applied), and forces change the velocities by ForceMode.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3? _pendingPosition;
        private Quaternion? _pendingRotation;

        public Rigidbody() { Physics.Register(this); }

        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [field: SerializeField] public float maxLinearVelocity { get; set; } = 1e16f;
        [field: SerializeField] public float maxAngularVelocity { get; set; } = 50f;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// Only stored: nothing in this stub reads either solver count, whereas Unity's solver uses
        /// them each step.
        /// </summary>
        [field: SerializeField] public int solverIterations { get; set; } = 6;
        [field: SerializeField] public int solverVelocityIterations { get; set; } = 1;

        [SerializeField] private float m_Mass = 1f;
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }

        /// <summary>
        /// Reads and writes the transform directly; in Unity this is the physics body's pose, which
        /// is synced with the transform only at certain points.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // The centre of mass is taken at the body's origin.
        public Vector3 worldCenterOfMass => transform.position;

        /// <summary>
        /// The velocity changes at once, so reading linearVelocity right after AddForce already
        /// shows the force; Unity gathers forces and applies them during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => linearVelocity += VelocityChange(force, mode);
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        // Torque uses the mass in place of the inertia tensor.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += VelocityChange(torque, mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) =>
            AddTorque(transform.rotation * new Vector3(x, y, z), mode);

        // Applied at the next physics step, as Unity does.
        public void MovePosition(Vector3 position) => _pendingPosition = position;
        public void MoveRotation(Quaternion rot) => _pendingRotation = rot;

        private Vector3 VelocityChange(Vector3 v, ForceMode mode)
        {
            if (isKinematic) return Vector3.zero;
            switch (mode)
            {
                case ForceMode.Impulse: return v / mass;
                case ForceMode.VelocityChange: return v;
                default: return v * Time.fixedDeltaTime / mass;
            }
        }

        internal bool Simulated => gameObject != null && gameObject.activeInHierarchy;

        internal void ApplyPendingMoves()
        {
            if (_pendingPosition.HasValue) transform.position = _pendingPosition.Value;
            if (_pendingRotation.HasValue) transform.rotation = _pendingRotation.Value;
            _pendingPosition = null;
            _pendingRotation = null;
        }

        /// <summary>Clamps and constrains the velocities, then gives the pose after <paramref name="dt"/>.</summary>
        internal void Integrate(float dt, out Vector3 newPosition, out Quaternion newRotation)
        {
            Vector3 v = Vector3.ClampMagnitude(linearVelocity, maxLinearVelocity);
            Vector3 w = Vector3.ClampMagnitude(angularVelocity, maxAngularVelocity);
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            linearVelocity = v;
            angularVelocity = w;

            newPosition = transform.position + v * dt;
            newRotation = transform.rotation;
            float speed = w.magnitude;
            if (speed > 1e-9f)
                newRotation = (Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * newRotation).normalized;
        }
    }
}
