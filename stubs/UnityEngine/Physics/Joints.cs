// Stand-in for UnityEngine's Joint and ConfigurableJoint with their drive and limit structs: settings are stored only (no solver); a joint keeps its two bodies from colliding unless enableCollision, and breakForce 0 breaks it at the next physics step.
namespace UnityEngine
{
    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    /// <summary>
    /// Only limit is kept here; Unity's SoftJointLimit also has bounciness and contactDistance.
    /// </summary>
    public struct SoftJointLimit
    {
        public float limit;
    }

    public struct SoftJointLimitSpring
    {
        public float spring;
        public float damper;
    }

    public class Joint : Component
    {
        [SerializeField] private Vector3 m_ConnectedAnchor;

        public Joint() { Physics.Register(this); }

        [field: SerializeField] public Rigidbody connectedBody { get; set; }
        [field: SerializeField] public bool enableCollision { get; set; }
        /// <summary>
        /// Here only a value of zero or less ever breaks the joint, and any positive value never
        /// does; in Unity a finite value breaks the joint once the force the solver applies exceeds
        /// it.
        /// </summary>
        [field: SerializeField] public float breakForce { get; set; } = float.PositiveInfinity;
        [field: SerializeField] public Vector3 anchor { get; set; }
        [field: SerializeField] public Vector3 axis { get; set; } = Vector3.right;
        [field: SerializeField] public bool autoConfigureConnectedAnchor { get; set; } = true;
        [field: SerializeField] public float connectedMassScale { get; set; } = 1f;

        // With autoConfigureConnectedAnchor the connected anchor is where this joint's anchor lies,
        // in the connected body's space (world space when there is none).
        public Vector3 connectedAnchor
        {
            get
            {
                if (!autoConfigureConnectedAnchor || transform == null) return m_ConnectedAnchor;
                Vector3 world = transform.TransformPoint(anchor);
                return connectedBody != null ? connectedBody.transform.InverseTransformPoint(world) : world;
            }
            set => m_ConnectedAnchor = value;
        }

        // No solver, so a joint never carries torque.
        public Vector3 currentTorque => Vector3.zero;
    }

    public class ConfigurableJoint : Joint
    {
        private static JointDrive DefaultDrive => new JointDrive { maximumForce = float.MaxValue };

        [field: SerializeField] public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        [field: SerializeField] public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        [field: SerializeField] public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        [field: SerializeField] public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        [field: SerializeField] public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        [field: SerializeField] public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;

        [field: SerializeField] public SoftJointLimit linearLimit { get; set; }
        [field: SerializeField] public SoftJointLimit lowAngularXLimit { get; set; }
        [field: SerializeField] public SoftJointLimit highAngularXLimit { get; set; }
        [field: SerializeField] public SoftJointLimit angularYLimit { get; set; }
        [field: SerializeField] public SoftJointLimit angularZLimit { get; set; }
        [field: SerializeField] public SoftJointLimitSpring linearLimitSpring { get; set; }
        [field: SerializeField] public SoftJointLimitSpring angularXLimitSpring { get; set; }
        [field: SerializeField] public SoftJointLimitSpring angularYZLimitSpring { get; set; }

        /// <summary>
        /// Unity's ConfigurableJoint also has xDrive and zDrive, which this stub does not define.
        /// </summary>
        [field: SerializeField] public JointDrive yDrive { get; set; } = DefaultDrive;
        [field: SerializeField] public JointDrive angularXDrive { get; set; } = DefaultDrive;
        [field: SerializeField] public JointDrive angularYZDrive { get; set; } = DefaultDrive;
        [field: SerializeField] public JointDrive slerpDrive { get; set; } = DefaultDrive;
        [field: SerializeField] public RotationDriveMode rotationDriveMode { get; set; }
        [field: SerializeField] public JointProjectionMode projectionMode { get; set; }

        [field: SerializeField] public Quaternion targetRotation { get; set; } = Quaternion.identity;
        [field: SerializeField] public Vector3 targetAngularVelocity { get; set; }
        [field: SerializeField] public Vector3 targetPosition { get; set; }
    }
}
