/*
 * Runs one physics limb of a humanoid ragdoll. It wraps the limb's Rigidbody, child colliders and
 * ConfigurableJoint, turns normalized control values into joint target rotations and drive
 * strengths, and tracks the colliders it is touching. Collision callbacks fill a set of current
 * contacts, which IsColliding and IsGrounded read, and they raise delegates for listeners.
 * Dismember frees the joint and flags descendant limbs, found by walking Rig.Limbs through joint
 * connections. ReattachLimb and ResetLimb restore the motion settings saved in JointInfo, and
 * RagdollLimb saves the drives once so that UnragdollLimb can put them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Physic;
using GALVOTIA.Utils.Debugging;
using Drawing;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid
{
    /// <summary>
    /// Most accessors fetch and cache components from this GameObject or its parents on first use,
    /// so they work even before Initialize has run.
    /// </summary>
    [Serializable]
    public class HumanoidLimb : MonoBehaviourGizmos
    {
        #region Debug
        public bool DisableLimbFromJointControllerControl;

        [Header("AI Dev Data")]
        public SquidGameHandler.LimbData LimbData;

        [Header("Dampening Muscle System")]
        [SerializeField]
        public bool useDampening;

        [SerializeField]
        public float SetJointDampenRatio;
        [SerializeField]
        public float SetJointSpring = 40000;
        [SerializeField]
        public float SetMaxJointForce = 20000;

        [SerializeField]
        public float SetJointDampen = 5000;


        [SerializeField]
        public float SetLowJointDampen = 5000;

        [SerializeField]
        public float SetHighJointDampen = 10000;

        /// <summary>
        /// Added to this GameObject on the first FixedUpdate that runs with strength debugging on,
        /// then reused.
        /// </summary>
        private JointTorqueVisualizer debugJointTorqueVisualizer;

        /// <summary>
        /// These three toggles pick which axes count toward the activation colour computed in
        /// SetJointTargetRotation.
        /// </summary>
        [SerializeField]
        private bool debug_LimbActivation_X;

        [SerializeField]
        private bool debug_LimbActivation_Y;

        [SerializeField]
        private bool debug_LimbActivation_Z;

        #endregion Debug

        [SerializeField]
        public LimbType LimbType;

        public bool IsMainLimb;

        public bool DeactivateColliderOnTraining;

        public bool CountAsFootForGroundCollisions;



        /// <summary>
        /// Scales the drive force worked out in SetJointStrength; at 0 the limb's drives get no
        /// maximum force.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float limbStrengthMultiplier = 1.0f;

        [SerializeField]
        private LimbSide _limbSide = LimbSide.Center;

        [SerializeField]
        private zLimbSide _zLimbSide = zLimbSide.Center;
        /// <summary>
        /// Rebuilt by ValidateLimbID on every OnValidate and Initialize, so a value entered by hand
        /// does not survive.
        /// </summary>
        [SerializeField, HideInInspector]
        public LimbID LimbIDData;
        /// <summary>
        /// Filled only by the first RagdollLimb call, because hasCachedDrive is never cleared;
        /// every later UnragdollLimb restores that first snapshot.
        /// </summary>
        private JointDrive cachedSlerpDrive, cachedXDrive, cachedYZDrive;

        #region References

        internal LimbFatigue LimbFatigue;

        [SerializeField, HideInInspector]
        private AgentRigHumanoid _rig;

        private Rigidbody _rigidbody;
        private Collider[] _colliders;

        [SerializeField, HideInInspector]
        private ConfigurableJoint _joint;

        private CfgJointInfo _jointInfo;
        private float _strength;

        #endregion

        #region Properties

        /// <summary>
        /// Overwritten by SetJointStrength whenever it applies a drive; 20000 until then.
        /// </summary>
        public float MaxStrength { get; private set; } = 20000;



        public bool Debug_StrengthForces { get; private set; } = false;
        public bool Debug_LimbActivation { get; private set; } = false;
        public bool Debug_Upright { get; private set; } = false;

        /// <summary>
        /// Colliders are not switched off here; while this is true, collision enter is ignored and
        /// IsColliding reports false. It is false when there is no rig or agent.
        /// </summary>
        public bool IsColliderDeactivated
        {
            get
            {
                if (Rig == null || Rig.Agent == null) return false;
                return Rig.Agent.IsTraining && DeactivateColliderOnTraining;
            }
        }

        public bool IsBody => LimbType == LimbType.Body;
        public bool IsHead => LimbType == LimbType.Head;
        public bool IsHand => LimbType == LimbType.Hand;
        public bool IsFoot => LimbType == LimbType.Foot;

        public LimbSide LimbSide
        {
            get => _limbSide;
            set => _limbSide = value;
        }

        public zLimbSide zLimbSide
        {
            get => _zLimbSide;
            set => _zLimbSide = value;
        }

        public string LimbID => LimbIDData.ID;

        /// <summary>
        /// Set for a dismembered limb and for each of its descendants; while it is set, FixedUpdate
        /// zeroes the slerp drive's maximum force every physics step.
        /// </summary>
        public bool IsDismembered { get; set; }

        //Marks that a device in the dismemberment has destroyed this limb
        //Will not reactivate a limb if it has been destroyed by something besides a dismemberment device
        public bool IsSelfDismembered { get; private set; }

        public bool IsLeftLimb => LimbSide == LimbSide.Left;
        public bool IsRightLimb => LimbSide == LimbSide.Right;

        public delegate void LimbHitDelegate(HumanoidLimb limb, Collision other);

        public LimbHitDelegate OnLimbCollisionEnter;
        public LimbHitDelegate OnLimbCollisionExit;
        public LimbHitDelegate OnLimbCollisionStay;

        /// <summary>
        /// Gains colliders on collision enter and loses them on exit; being a set, repeated enters
        /// from one collider count once.
        /// </summary>
        private readonly HashSet<Collider> _currentCollisions = new HashSet<Collider>();

        /// <summary>
        /// Caches the component on first success; the return value uses Unity's bool conversion, so
        /// a missing or destroyed component gives false.
        /// </summary>
        public bool HasLimbFatigue(out LimbFatigue limbFatigue)
        {
            if (LimbFatigue == null) TryGetComponent(out LimbFatigue);
            limbFatigue = LimbFatigue;
            return limbFatigue;
        }

        /// <summary>
        /// The Unity bool test treats a destroyed rig as missing, so the parent search runs again.
        /// </summary>
        public AgentRigHumanoid Rig
        {
            get
            {
                if (!_rig)
                    _rig = GetComponentInParent<AgentRigHumanoid>();
                return _rig;
            }
            set => _rig = value;
        }

        public Rigidbody Rigidbody => _rigidbody ?? (_rigidbody = GetComponent<Rigidbody>());

        /// <summary>
        /// Includes inactive children and is cached on first read, so colliders added later are not
        /// seen.
        /// </summary>
        public Collider[] Colliders =>
            _colliders ?? (_colliders = GetComponentsInChildren<Collider>(true));

        /// <summary>
        /// Looked up on every read and stored in _joint, which FixedUpdate uses directly, so the
        /// field needs one read of this property before that path runs.
        /// </summary>
        public ConfigurableJoint Joint
        {
            get
            {
                if (TryGetComponent(out _joint))
                    return _joint;
                return GetComponent<ConfigurableJoint>();
            }
        }

        /// <summary>
        /// Needs a connected body; gives null when that body carries no HumanoidLimb.
        /// </summary>
        public HumanoidLimb GetConnectedLimb()
        {
            return Joint.connectedBody.GetComponent<HumanoidLimb>();
        }

        /// <summary>
        /// Built once on first read and then kept. It must first be read while the joint still has
        /// its authored motion settings (for example through SetJointStrength), because
        /// ReattachLimb restores from this snapshot.
        /// </summary>
        public CfgJointInfo JointInfo
        {
            get
            {
                if (_jointInfo == null)
                {
                    if (_joint == null) _joint = GetComponent<ConfigurableJoint>();
                    _jointInfo = new CfgJointInfo(Joint);
                }

                return _jointInfo;
            }
        }

        public float Strength => _strength;
        public Vector3 InitLocalPosition { get; private set; }
        public Quaternion InitLocalRotation { get; private set; }


        /// <summary>
        /// One slot each, so the non-allocating casts report at most one hit per call.
        /// </summary>
        private RaycastHit[] _raycastHitBuffer = new RaycastHit[1];
        private RaycastHit[] _spherecastHitBuffer = new RaycastHit[1];

        #region Contact/Grounded

        public bool IsGrounded => GetIsGrounded();

        private bool GetIsGrounded()
        {
            return IsColliding("ground");
        }

        /// <summary>
        /// Returns false with no contacts, during training when the limb's colliders count as
        /// deactivated, or when every collider is disabled. Otherwise any touched collider with the
        /// tag gives true; touching a wall and a "ground" collider gives true for "ground".
        /// </summary>
        public bool IsColliding(string tag)
        {
            if (_currentCollisions.Count <= 0 || IsColliderDeactivated) return false;

            if (Colliders.All(c => !c.enabled)) return false;

            foreach (Collider collider in _currentCollisions)
            {
                if (collider.CompareTag(tag))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #endregion

        #region Mono

        /// <summary>
        /// Identity when there is no joint or connected body.
        /// </summary>
        public Quaternion JointAngle => GetJointAngle();

        private Quaternion GetJointAngle()
        {
            if (Joint == null || Joint.connectedBody == null)
                return Quaternion.identity;

            // This limb's rotation relative to the connected body. GetJointAngleDegrees gives its
            // angle in degrees.
            return Quaternion.Inverse(Joint.connectedBody.transform.rotation) * transform.rotation;
        }

        /// <summary>
        /// Rig is assigned before ValidateLimbID because the duplicate check walks Rig.Limbs.
        /// </summary>
        public void Initialize()
        {
            Rig = GetComponentInParent<AgentRigHumanoid>();
            InitLocalPosition = transform.localPosition;
            InitLocalRotation = transform.localRotation;
            ValidateLimbID();
        }

        /// <summary>
        /// Clearing keeps contacts from before the component was disabled from counting once it is
        /// enabled again.
        /// </summary>
        private void OnDisable()
        {
            _currentCollisions.Clear();
        }

        /// <summary>
        /// While dismembered, the max force is zeroed again each step, so a SetJointStrength call
        /// cannot re-drive the limb; only the slerp drive is touched here.
        /// </summary>
        private void FixedUpdate()
        {
            if (IsDismembered)
            {
                var drive = _joint.slerpDrive;
                drive.maximumForce = 0;
                _joint.slerpDrive = drive;
            }

            if (Debug_StrengthForces)
            {
                DoDebug_StrengthInPlayMode();
                if (!debugJointTorqueVisualizer)
                    debugJointTorqueVisualizer = gameObject.AddComponent<JointTorqueVisualizer>();
            }

            if (Debug_Upright) DoDebug_UprightInPlaymode();
        }

        private void OnValidate()
        {
            ValidateLimbID();
        }

        /// <summary>
        /// The ID is derived from this limb each time, so the count below includes this limb
        /// itself, and a count above 1 means another limb produced the same ID. Two limbs yielding
        /// one ID give a count of 2, and each logs the error.
        /// </summary>
        private void ValidateLimbID()
        {
            LimbIDData = new LimbID(this);

            if (LimbIDData == null || string.IsNullOrEmpty(LimbIDData.ID))
            {
                LimbIDData = new LimbID(this);
            }

            // Skipped when there is no rig, so limbs outside an AgentRigHumanoid are never
            // checked.
            if (Rig != null && !string.IsNullOrEmpty(LimbIDData.ID))
            {
                var duplicates = 0;
                foreach (var limb in Rig.Limbs)
                {
                    if (limb == null || limb.LimbIDData == null) continue;
                    if (limb.LimbIDData.ID == LimbIDData.ID)
                        duplicates++;
                }

                if (duplicates > 1)
                {
                    Debug.LogError($"[HumanoidLimb] Duplicate LimbID '{LimbIDData.ID}' detected limb '{name}'.", gameObject);
                }
            }
        }

        /// <summary>
        /// Spring, damper and force all go to zero on every rotation drive, so the limb swings
        /// freely within its limits; copying the slerp drive keeps its other fields.
        /// </summary>
        public void RagdollLimb()
        {
            if (!hasCachedDrive)
            {
                cachedSlerpDrive = Joint.slerpDrive;
                cachedXDrive = Joint.angularXDrive;
                cachedYZDrive = Joint.angularYZDrive;
                hasCachedDrive = true;
            }

            // Every rotation drive is zeroed, since the joint's mode reads either the slerp drive
            // or the X and YZ drives.
            JointDrive drive = Joint.slerpDrive;
            drive.positionSpring = 0f;
            drive.positionDamper = 0f;
            drive.maximumForce = 0f;
            Joint.slerpDrive = drive;
            Joint.angularXDrive = Joint.angularYZDrive = drive;
            limbRagdolled = true;
        }

        /// <summary>
        /// Does nothing unless RagdollLimb has run at least once.
        /// </summary>
        public void UnragdollLimb()
        {
            if (!hasCachedDrive) return;
            Joint.slerpDrive = cachedSlerpDrive;
            Joint.angularXDrive = cachedXDrive;
            Joint.angularYZDrive = cachedYZDrive;
            limbRagdolled = false;
        }

        public bool limbRagdolled;

        private bool hasCachedDrive;

        /// <summary>
        /// A limb that is already self-dismembered returns at once. Freeing all six motion axes
        /// lets the limb leave its joint, and enabling collision lets it hit the body it hung from.
        /// If the sound profile has no limbPopOff source, the method returns before descendants are
        /// flagged.
        /// </summary>
        public void Dismember()
        {
            if (IsSelfDismembered) return;

            Joint.SetAllAngularMotion(ConfigurableJointMotion.Free);
            Joint.SetAllLinearMotion(ConfigurableJointMotion.Free);
            Joint.enableCollision = true;
            IsDismembered = true;
            IsSelfDismembered = true;

            int soundIndex = UnityEngine.Random.Range(0, 2);

            if (!SoundProfile.Instance.limbPopOff) return;

            switch (soundIndex)
            {
                case 0:
                    SoundProfile.Instance.limbPopOff.PlayOneShot(SoundProfile.Instance.handHit1.clip);
                    break;

                case 1:
                    SoundProfile.Instance.limbPopOff.PlayOneShot(SoundProfile.Instance.handHit2.clip);
                    break;

                case 2:
                    SoundProfile.Instance.limbPopOff.PlayOneShot(SoundProfile.Instance.handHit3.clip);
                    break;
            }

            // Holds every descendant, not just direct children, found breadth-first.
            HumanoidLimb[] connectedLimbs = GetConnectedLimbsDown();

            // Children only get IsDismembered, not IsSelfDismembered. That makes their drives go
            // limp while their own joints stay attached, and their own ReattachLimb call only
            // clears that flag for them.
            foreach (HumanoidLimb limb in connectedLimbs) limb.IsDismembered = true;
        }

        public void ReattachLimb()
        {
            // Only a limb that was itself detached is rejoined. Descendants marked through a
            // parent only lose IsDismembered here.
            IsDismembered = false;
            if (!IsSelfDismembered) return;

            // Restores all six motion settings from the JointInfo snapshot.
            Joint.xMotion = JointInfo.InitialMotionData.UsesXLinearMotion;
            Joint.yMotion = JointInfo.InitialMotionData.UsesYLinearMotion;
            Joint.zMotion = JointInfo.InitialMotionData.UsesZLinearMotion;
            Joint.angularXMotion = JointInfo.InitialMotionData.UsesXAngularMotion;
            Joint.angularYMotion = JointInfo.InitialMotionData.UsesYAngularMotion;
            Joint.angularZMotion = JointInfo.InitialMotionData.UsesZAngularMotion;

            // Collision with the connected body is set to false here whatever it was before
            // Dismember.
            Joint.enableCollision = false;
            IsSelfDismembered = false;
        }

        #endregion

        /// <summary>
        /// While the colliders count as deactivated, the contact is neither recorded nor reported
        /// to listeners.
        /// </summary>
        private void OnCollisionEnter(Collision other)
        {
            if (IsColliderDeactivated) return;

            _currentCollisions.Add(other.collider);
            OnLimbCollisionEnter?.Invoke(this, other);
            // Contact tracking and the enter delegate run regardless; only the sounds depend on
            // recording.
            if (RoomManager.Instance.IsRecording)
            {
                HandleLimbSound(other);
            }
        }

        /// <summary>
        /// Reads the _rig field directly, so Rig or Initialize must have resolved it before the
        /// first collision. Limb types without a case, such as Head, play nothing.
        /// </summary>
        private void HandleLimbSound(Collision other)
        {
            //ignores collision sound between limbs of the same rig
            if (_rig.Limbs.Contains(other.transform.GetComponent<HumanoidLimb>())) return;

            // Each limb type picks one of its sound sources at random per collision.
            switch (LimbType)
            {
                case LimbType.Foot:
                    var randomFoot = UnityEngine.Random.Range(0, 6);

                    switch (randomFoot)
                    {
                        case 0:
                            SoundProfile.Instance.footHit1.PlayOneShot(SoundProfile.Instance.footHit1.clip);
                            break;

                        case 1:
                            SoundProfile.Instance.footHit2.PlayOneShot(SoundProfile.Instance.footHit2.clip);
                            break;

                        case 2:
                            SoundProfile.Instance.footHit3.PlayOneShot(SoundProfile.Instance.footHit3.clip);
                            break;

                        case 3:
                            SoundProfile.Instance.footHit4.PlayOneShot(SoundProfile.Instance.footHit4.clip);
                            break;

                        case 4:
                            SoundProfile.Instance.footHit5.PlayOneShot(SoundProfile.Instance.footHit5.clip);
                            break;
                    }
                    break;

                case LimbType.Body:
                    var randomBody = UnityEngine.Random.Range(0, 4);

                    switch (randomBody)
                    {
                        case 0:
                            SoundProfile.Instance.headHit1.PlayOneShot(SoundProfile.Instance.headHit1.clip);
                            break;

                        case 1:
                            SoundProfile.Instance.headHit2.PlayOneShot(SoundProfile.Instance.headHit2.clip);
                            break;

                        case 2:
                            SoundProfile.Instance.headHit3.PlayOneShot(SoundProfile.Instance.headHit3.clip);
                            break;
                    }

                    break;

                case LimbType.Hand:
                    var randomHand = UnityEngine.Random.Range(0, 5);

                    switch (randomHand)
                    {
                        case 0:
                            SoundProfile.Instance.handHit1.PlayOneShot(SoundProfile.Instance.handHit1.clip);
                            break;

                        case 1:
                            SoundProfile.Instance.handHit2.PlayOneShot(SoundProfile.Instance.handHit2.clip);
                            break;

                        case 2:
                            SoundProfile.Instance.handHit3.PlayOneShot(SoundProfile.Instance.handHit3.clip);
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Removal runs even when colliders count as deactivated; removing an absent collider
        /// leaves the set unchanged.
        /// </summary>
        private void OnCollisionExit(Collision other)
        {
            _currentCollisions.Remove(other.collider);
            OnLimbCollisionExit?.Invoke(this, other);
        }

        private void OnCollisionStay(Collision other)
        {
            OnLimbCollisionStay?.Invoke(this, other);
        }

        /// <summary>
        /// Each axis input runs from -1 to 1 and maps onto that axis's joint limits; NaN keeps the
        /// axis at its current target. With X limits of -40 and 80, x = 0 becomes 0.5 and then 20
        /// degrees. Lerp clamps, so inputs outside -1..1 stop at the limits.
        /// </summary>
        public void SetJointTargetRotation(float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            // Handle NaN inputs by falling back to current rotation.
            float inputZ = z;
            float inputY = y;
            float inputX = x;
            if (float.IsNaN(x))
            {
              // A NaN axis is replaced by the lerp factor of the current target Euler angle
              // between the limits below, so that axis keeps its current rotation.
              x = Mathf.InverseLerp(Joint.lowAngularXLimit.limit, Joint.highAngularXLimit.limit, Mathf.DeltaAngle(0f, Joint.targetRotation.eulerAngles.x));
            }
            else
            {
              // Maps -1..1 onto 0..1, so -1 gives the low limit and 1 the high limit.
              x = (x + 1f) * 0.5f;
            }
            if (float.IsNaN(y))
            {
              // DeltaAngle turns the stored Euler angle into -180..180 before the lerp factor is
              // found; an angle of 350 becomes -10, and with a limit of 30 the factor is 1/3,
              // which Lerp maps back to -10.
              y = Mathf.InverseLerp(-Joint.angularYLimit.limit, Joint.angularYLimit.limit, Mathf.DeltaAngle(0f, Joint.targetRotation.eulerAngles.y));
            }
            else
            {
              y = (y + 1f) * 0.5f;
            }
            if (float.IsNaN(z))
            {
              z = Mathf.InverseLerp(-Joint.angularZLimit.limit, Joint.angularZLimit.limit, Mathf.DeltaAngle(0f, Joint.targetRotation.eulerAngles.z));
            }
            else
            {
              z = (z + 1f) * 0.5f;
            }

            // Compute individual angles based on joint limits.
            float newX = Mathf.Lerp(Joint.lowAngularXLimit.limit, Joint.highAngularXLimit.limit, x);
            // X uses separate low and high limits, while Y and Z are symmetric around zero.
            float newY = Mathf.Lerp(-Joint.angularYLimit.limit, Joint.angularYLimit.limit, y);
            float newZ = Mathf.Lerp(-Joint.angularZLimit.limit, Joint.angularZLimit.limit, z);

            // Set the target rotation using Euler angles.
            Joint.targetRotation = Quaternion.Euler(newX, newY, newZ);

            // The colour value is the share of the enabled, non-NaN axes' absolute inputs. With X
            // and Z enabled, inputs 0.5 and -1, and Y NaN, the sum is 1.5 of 2, giving 0.75.
            if (Debug_LimbActivation)
            {
                // Weighted sum: sum of absolute values multiplied by toggles.
                float absX = debug_LimbActivation_X && !float.IsNaN(inputX) ? Mathf.Abs(inputX) : 0f;
                float absY = debug_LimbActivation_Y && !float.IsNaN(inputY) ? Mathf.Abs(inputY) : 0f;
                float absZ = debug_LimbActivation_Z && !float.IsNaN(inputZ) ? Mathf.Abs(inputZ) : 0f;
                float weightedSum = absX + absY + absZ;

                // Maximum possible weighted sum: 3 (if a dimension is enabled, its max absolute value is 1).
                float maxWeightedSum = (debug_LimbActivation_X && !float.IsNaN(inputX) ? 1 : 0) +
                                       (debug_LimbActivation_Y && !float.IsNaN(inputY) ? 1 : 0) +
                                       (debug_LimbActivation_Z && !float.IsNaN(inputZ) ? 1 : 0);

                DoDebug_LimbActivationInPlaymode(weightedSum, maxWeightedSum);
            }
        }

        /// <summary>
        /// Nothing is applied unless JointInfo reports at least one of its six motion flags. The
        /// strength input runs from -1 to 1, and spring and damper pass through unchanged.
        /// </summary>
        public void SetJointStrength(float strength, float maxStrength, float jointSpring, float jointDampen)
        {
            if (JointInfo.UsesXAngularMotion || JointInfo.UsesYAngularMotion ||
                JointInfo.UsesZAngularMotion || JointInfo.UsesXLinearMotion ||
                JointInfo.UsesYLinearMotion || JointInfo.UsesZLinearMotion)
            {
               this.MaxStrength = maxStrength;
                // Example: strength 0 with maxStrength 20000 gives 10000; with a multiplier of 0.5
                // the force becomes 5000.
                _strength = (strength + 1) * 0.5f * maxStrength;
                _strength *= limbStrengthMultiplier;

                // The drive is written to whichever set the joint's rotation mode uses: the slerp
                // drive, or the X and YZ drives.
                if (Joint.rotationDriveMode == RotationDriveMode.Slerp)
                {
                    var drive = new JointDrive
                    {
                        positionSpring = jointSpring,
                        positionDamper = jointDampen,
                        maximumForce = _strength
                    };
                    Joint.slerpDrive = drive;
                }
                else
                {
                    var xyzDrive = new JointDrive
                    {
                        positionSpring = jointSpring,
                        positionDamper = jointDampen,
                        maximumForce = _strength
                    };

                    Joint.angularXDrive = xyzDrive;
                    Joint.angularYZDrive = xyzDrive;
                }
            }
        }

        /// <summary>
        /// The LimbFatigue field is filled only by an earlier HasLimbFatigue call; without one,
        /// fatigue is not reset.
        /// </summary>
        public void ResetLimb()
        {
            ReattachLimb();

            if (LimbFatigue) LimbFatigue.ResetFatigue();
        }

        /// <summary>
        /// The cast starts at the limb's pivot and returns the single hit held in the buffer.
        /// </summary>
        public bool RaycastFromLimbNonAlloc(Vector3 directionInWorldSpace, out RaycastHit hit, float maxDistance = 4f,
            int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Clearing the buffer keeps the previous call's hit from staying in it.
            Array.Clear(_raycastHitBuffer, 0, _raycastHitBuffer.Length);

            if (Physics.RaycastNonAlloc(transform.position, directionInWorldSpace, _raycastHitBuffer, maxDistance,
                    layerMask, queryTriggerInteraction) > 0
               )
            {
                hit = _raycastHitBuffer[0];
                return true;
            }

            hit = default;

            return false;
        }

        public bool SpherecastFromLimbNonAlloc(Vector3 directionInWorldSpace, out RaycastHit hit, float maxDistance = 4f,
            float sphereRadius = 0.1f, int layerMask = Physics.DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Array.Clear(_spherecastHitBuffer, 0, _spherecastHitBuffer.Length);

            if (Physics.SphereCastNonAlloc(transform.position, sphereRadius, directionInWorldSpace, _spherecastHitBuffer,
                    maxDistance,
                    layerMask, queryTriggerInteraction) > 0)
            {
                hit = _spherecastHitBuffer[0];
                return true;
            }

            hit = default;

            return false;
        }

        /// <summary>
        /// Casts along the limb's own down axis, not world down, and returns -1 when nothing is
        /// found. Only the one buffered hit is checked, so the result is -1 when that hit is not
        /// tagged "ground".
        /// </summary>
        public float GetVerticalGroundDistance(out RaycastHit hit)
        {
            bool hasHit = SpherecastFromLimbNonAlloc(-transform.up, out hit, 10f, 0.1f);

            // The drawing call runs only when ground is found.
            if (hasHit && hit.collider != null && hit.collider.CompareTag("ground"))
            {
                GALVOTIADraw.Spherecast(transform.position, -transform.up, 10f, 0.1f, hit);
                return hit.distance;
            }

            return -1f;
        }

        /// <summary>
        /// Unlike GetVerticalGroundDistance, this gathers every hit, skips triggers and returns the
        /// nearest one tagged "ground", or -1 when none is found. It allocates a new array on each
        /// call.
        /// </summary>
        public float GetDistanceFromGroundBelow(out RaycastHit hit)
        {
            RaycastHit[] hits = Physics.SphereCastAll(
                transform.position,
                0.1f,
                -transform.up,
                10f,
                Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore
            );

            // Sorting by distance makes the first "ground" match the nearest.
            foreach (var h in hits.OrderBy(h => h.distance))
            {
                if (h.collider.CompareTag("ground"))
                {
                    hit = h;
                    GALVOTIADraw.Spherecast(transform.position, -transform.up, 10f, 0.1f, hit);
                    return hit.distance;
                }
            }

            hit = default;
            return -1f;
        }

        public bool RaycastFromLimb(Vector3 directionInWorldSpace, out RaycastHit hit, float maxDistance = 4f)
        {
            return Physics.Raycast(new Ray(transform.position, directionInWorldSpace), out hit, maxDistance);
        }

        public bool SpherecastFromLimb(Vector3 directionInWorldSpace, out RaycastHit hit, float maxDistance = 4f, float sphereRadius = .1f)
        {
            return Physics.SphereCast(new Ray(transform.position, directionInWorldSpace), sphereRadius, out hit, maxDistance);
        }

        /// <summary>
        /// True for any hit in the limb's forward direction, whatever its tag.
        /// </summary>
        public bool IsObjectInFront(float detectionRange = 3f, float sphereRadius = .1f) => SpherecastFromLimbNonAlloc(transform.forward, out RaycastHit hit, detectionRange, sphereRadius);
        /// <summary>
        /// True for any hit along the limb's local down axis, whatever its tag.
        /// </summary>
        public bool IsObjectBelow(float detectionRange = 3f, float sphereRadius = .1f) => SpherecastFromLimbNonAlloc(-transform.up, out RaycastHit hit, detectionRange, sphereRadius);

        /// <summary>
        /// Returns the zero vector when nothing is hit, so callers need to check for it before
        /// using the normal.
        /// </summary>
        public Vector3 GetSurfaceNormal(Vector3 direction, float maxDistance = 3f)
        {
            if (RaycastFromLimbNonAlloc(direction, out RaycastHit hit, maxDistance))
                return hit.normal;
            return Vector3.zero;
        }

        /// <summary>
        /// Compares the limb's up axis with world up; a limb tilted 45 degrees fails the default
        /// 30-degree tolerance.
        /// </summary>
        public bool IsUpright(float toleranceDegrees = 30f)
        {
            return Vector3.Angle(transform.up, Vector3.up) <= toleranceDegrees;
        }

        /// <summary>
        /// Uprightness is the cosine of the tilt clamped to 0..1: 1 when level, 0.5 at 60 degrees,
        /// and 0 when horizontal or upside down.
        /// </summary>
        public bool IsUpright(out float uprightness, float toleranceDegrees = 30f)
        {
            float angle = Vector3.Angle(transform.up, Vector3.up);
            uprightness = Mathf.Clamp01(Vector3.Dot(transform.up.normalized, Vector3.up));
            return angle <= toleranceDegrees;
        }

        /// <summary>
        /// Gives the whole rotation difference to the parent limb, 0 to 180 degrees on any axis, so
        /// the rest pose between the two bodies is included. Returns 0 when there is no connected
        /// body or it carries no HumanoidLimb.
        /// </summary>
        public float GetJointAngleDegrees()
        {
            if (Joint?.connectedBody == null) return 0f;

            var parent = Joint.connectedBody.GetComponent<HumanoidLimb>();

            if (!parent) return 0f;
            return Quaternion.Angle(parent.transform.rotation, transform.rotation);
        }


        /// <summary>
        /// Each limb whose joint is connected to this body is queued, then each dequeued limb's
        /// children are found by scanning Rig.Limbs again. The visited set stops a limb from being
        /// added twice, and limbs without a joint are skipped. For an upper arm above a lower arm
        /// and a hand, the result is the lower arm, then the hand.
        /// </summary>
        public HumanoidLimb[] GetConnectedLimbsDown()
        {
            var connectedLimbs = new List<HumanoidLimb>();
            var visitedLimbs = new HashSet<HumanoidLimb>();
            var queue = new Queue<HumanoidLimb>();

            foreach (HumanoidLimb limb in Rig.Limbs)
            {
                if (limb == this || limb.Joint == null) continue;

                bool connectedToThis = true;
                if (limb.Joint.connectedBody == null) connectedToThis = false;
                else if (limb.Joint.connectedBody == GetComponent<Rigidbody>())
                    connectedToThis = true;
                else connectedToThis = false;

                if (connectedToThis)
                {
                    queue.Enqueue(limb);
                    connectedLimbs.Add(limb);
                    visitedLimbs.Add(limb);
                }
            }

            // Breadth-first order: every direct child comes before any grandchild.
            while (queue.Count > 0)
            {
              HumanoidLimb currentLimb = queue.Dequeue();

                foreach (HumanoidLimb limb in Rig.Limbs)
                {
                    if (limb == currentLimb || limb.Joint == null) continue;

                    if (visitedLimbs.Contains(limb)) continue;

                    bool connectedToCurrentLimb = limb.Joint.connectedBody == currentLimb.Rigidbody;
                    if (limb.Joint.connectedBody == null) connectedToCurrentLimb = false;

                    if (connectedToCurrentLimb)
                    {
                        queue.Enqueue(limb);
                        connectedLimbs.Add(limb);
                        visitedLimbs.Add(limb);
                    }
                }
            }

            return connectedLimbs.ToArray();
        }

        /// <summary>
        /// First throws when no rig limb's joint connects to the given body.
        /// </summary>
        private HumanoidLimb FindConnectedConfigurableJoints(Rigidbody rb)
        {
            return Rig.Limbs.First(limb => limb.Joint.connectedBody == rb);
        }

        /// <summary>
        /// At each step this takes the first limb in Rig.Limbs whose joint connects to the current
        /// limb's body, so it follows a single chain of bodies hanging from this one. Where a body
        /// has several such limbs, list order decides which branch is followed.
        /// </summary>
        public HumanoidLimb[] GetConnectedLimbsUp()
        {
            var connectedLimbs = new List<HumanoidLimb>();
            HumanoidLimb currentLimb = this;

            while (true)
            {
                HumanoidLimb nextLimb = Rig.Limbs.FirstOrDefault(l =>
                    l.Joint?.connectedBody == currentLimb.GetComponent<Rigidbody>());

                // Stops when no limb hangs from the current one.
                if (nextLimb == null || nextLimb == currentLimb)
                    break;

                connectedLimbs.Add(nextLimb);
                currentLimb = nextLimb;
            }

            return connectedLimbs.ToArray();
        }

        /// <summary>
        /// Colours the mesh by current joint torque relative to the highest torque seen so far,
        /// using the rig's gradient. With a peak of 800 and a current torque of 200, the gradient
        /// is sampled at 0.25.
        /// </summary>
        private void DoDebug_StrengthInPlayMode()
        {
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null) return;
            if (Joint == null) return;

            float rawStrength = Joint.currentTorque.magnitude;

            if (rawStrength > debug_maxObservedTorque) debug_maxObservedTorque = rawStrength;

            // The peak starts at 1 and only grows, so the range never has zero width.
            float normalizedStrength = Mathf.InverseLerp(0f, debug_maxObservedTorque,
                rawStrength); //This is is used since in ragdoll mode we easily reach a threhold of 500 which is not a useful default to normalize against.

            var gradient = GetComponentInParent<AgentRigHumanoid>().debug_fatigueGradient;
            Color color = gradient.Evaluate(normalizedStrength);
            meshRenderer.material.SetColor("_BaseColor", color);
        }

        /// <summary>
        /// Starting at 1 keeps the InverseLerp range above zero before any torque is seen.
        /// </summary>
        private float debug_maxObservedTorque = 1;

        private float debug_currentHighestStrength = 0;

        /// <summary>
        /// Needs a MeshRenderer on this object and a gradient on the parent rig; without either, no
        /// colour changes.
        /// </summary>
        private void DoDebug_LimbActivationInPlaymode(float value, float maxValue)
        {
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null) return;
            if (Joint == null) return;

            // When no axis is enabled, maxValue is 0 and InverseLerp returns 0, so the gradient's
            // start colour is used.
            float normalizedValue = Mathf.InverseLerp(0f, maxValue, value);

            AgentRigHumanoid rig = GetComponentInParent<AgentRigHumanoid>();

            if (rig != null && rig.debug_fatigueGradient != null)
            {
                Color col = rig.debug_fatigueGradient.Evaluate(normalizedValue);
                meshRenderer.material.SetColor("_BaseColor", col);
            }
        }

        /// <summary>
        /// Draws the limb's up axis for one frame: green within 30 degrees of world up, red
        /// otherwise.
        /// </summary>
        private void DoDebug_UprightInPlaymode()
        {
            Color color = IsUpright(30f) ? Color.green : Color.red;
            Debug.DrawRay(transform.position, transform.up, color);
        }
    }

    /// <summary>
    /// Holds the six motion settings of a joint so that they can be restored later.
    /// </summary>
    [Serializable]
    public class ConfigurableJointMotionData
    {
        public ConfigurableJointMotion UsesXAngularMotion;
        public ConfigurableJointMotion UsesYAngularMotion;
        public ConfigurableJointMotion UsesZAngularMotion;

        public ConfigurableJointMotion UsesXLinearMotion;
        public ConfigurableJointMotion UsesYLinearMotion;
        public ConfigurableJointMotion UsesZLinearMotion;

        /// <summary>
        /// A null joint leaves every field at the enum's default value, Locked.
        /// </summary>
        public ConfigurableJointMotionData(ConfigurableJoint joint)
        {
            if (joint == null) return;

            UsesXAngularMotion = joint.angularXMotion;
            UsesYAngularMotion = joint.angularYMotion;
            UsesZAngularMotion = joint.angularZMotion;
            UsesXLinearMotion = joint.xMotion;
            UsesYLinearMotion = joint.yMotion;
            UsesZLinearMotion = joint.zMotion;
        }
    }
}
