/*
 * Runs a ragdoll humanoid made of HumanoidLimb children: it caches the limbs, groups them by type,
 * and re-raises each limb's collision callbacks as its own events. Initialize must run before
 * FixedUpdate does any work; it picks the feet and main limbs, wires the limb events, and creates
 * a child orientation object whose pose is exposed as MainTransform. Each physics step then
 * re-poses that object from the main limbs, sets the grounded flag from the feet, and updates limb
 * averages, centre of mass and head height. ResetRig restores every rigidbody to the local pose
 * captured in Awake, then tilts and yaws the whole body about a pivot and gives it one random
 * horizontal velocity. When the agent is killed, the rig deactivates during training, or
 * dismembers its limbs one at a time during recording.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Recording.Replay.Types;
using GALVOTIA.Utils.Math;
using Drawing;
using MEC;
using Unity.Mathematics;
using UnityEngine;
using float3 = Unity.Mathematics.float3;
using Random = UnityEngine.Random;

namespace GALVOTIA.Agent.Humanoid
{
    public class AgentRigHumanoid : AgentRig
    {
        /// <summary>
        /// Together with backwardSpawnAngleX, this bounds a single random tilt drawn in ResetRig;
        /// with 20 and 5 the tilt falls between -5 and 20 degrees.
        /// </summary>
        [Range(0, 90)]
        [Tooltip("The maximum random forward angle to spawn the humanoid agent at. This is the angle about the X-axis.")]
        public float forwardSpawnAngleX = 20;  // Maximum random forward angle in degrees

        [Range(0, 90)]
        [Tooltip("The maximum random backward angle to spawn the humanoid agent at. This is the angle about the X-axis.")]
        public float backwardSpawnAngleX = 5;  // Maximum random backward angle in degrees

        /// <summary>
        /// The yaw in ResetRig is drawn symmetrically, so a value of 30 gives an angle between -30
        /// and 30 degrees about the root's up axis.
        /// </summary>
        [Range(0, 180)]
        [Tooltip("The maximum random angle to spawn the humanoid agent at. This is the angle about the Y-axis.")]
        public float halfAngleY = 30;

        /// <summary>
        /// ResetRig draws a speed between 0 and this value along a random horizontal heading, and
        /// every rigidbody gets that same velocity.
        /// </summary>
        [Range(0, 10)]
        [Tooltip("The maximum velocity to spawn the humanoid agent at. This is the magnitude of the velocity vector.")]
        public float maxSpawnVelocity = 0.7f;

        public Gradient debug_fatigueGradient;
        public Gradient debug_forceGradient;
        
        
        /// <summary>
        /// Only its offset from the root, stored in Awake, is used: ResetRig rotates the body about
        /// the root position plus that offset.
        /// </summary>
        public Transform rotateAboutAtSpawn;

        /// <summary>
        /// Length of the downward ray cast from the head, and also the CurrentHeight reported when
        /// that ray hits nothing.
        /// </summary>
        public float maxHeight = 4f;

        [Tooltip("The layer mask for 'ground' objects to measure height relative to")]
        public LayerMask heightLayerMask;

        /// <summary>
        /// In the code shown, this is only used to draw the green plane above the height hit point
        /// in gizmos.
        /// </summary>
        public float standingHeightAboveGround = 1.3f;

        [field: SerializeField]
        public bool Debug_HeightInfo { get; private set; } = false;

        [field: SerializeField]
        public bool Debug_LimbInfo { get; set; } = false;

        public GameObject headObject;
        
        
        /// <summary>
        /// Filled on the first read of TotalMass and kept from then on, so later mass changes are
        /// seen only if the setter is used.
        /// </summary>
        [SerializeField]
        private float? _totalMassCache;

        /// <summary>
        /// Set in Initialize; IsUpright reads this field directly and fails when it is empty.
        /// </summary>
        HumanoidLimb[] mainLimbs;
        GameObject[] mainLimbGameObjects;
        bool _isGrounded;
        HumanoidLimb[] _feetLimbs;

        #region Cached Limbs By Type
        
        /// <summary>
        /// Built once from Limbs on first use and never rebuilt, so later changes through
        /// ValidateLimbs or the Limbs setter do not reach GetLimbsOfType.
        /// </summary>
        Dictionary<LimbType, List<HumanoidLimb>> _limbsByType;
        private Dictionary<LimbType, List<HumanoidLimb>> limbsByType
        {
            get
            {
                if (_limbsByType == null)
                {
                    _limbsByType = Limbs.GroupBy(limb => limb.LimbType)
                        .ToDictionary(g => g.Key, g => g.ToList());
                }

                return _limbsByType;
            }
        }
        #endregion

        [SerializeField][HideInInspector]
        Vector3 cachedRotateAboutPosition;

        /// <summary>
        /// Holds one entry per child rigidbody, captured in Awake. Because it is serialized, a list
        /// that already has entries makes Awake skip all of its setup, including the head and pivot
        /// lookups.
        /// </summary>
        [SerializeField][HideInInspector]
        private List<RigidbodyPositionPair> cachedRigidbodyLocalPositions = new List<RigidbodyPositionPair>();

        
        private Rigidbody[] cachedRigidbodies;

        /// <summary>
        /// Created in Initialize, so MainTransform has nothing to return before then.
        /// </summary>
        private GameObject orientationObject;
        
        HumanoidLimb[] _limbs;
        public HumanoidLimb[] Limbs
        {
            get
            {
                // Inactive children are not collected, and an empty result is queried again on
                // every access.
                if (_limbs == null || _limbs.Length == 0)
                {
                    _limbs = GetComponentsInChildren<HumanoidLimb>();
                }

                return _limbs;
            }
            set { _limbs = value; }
        }

        /// <summary>
        /// Builds a new array on each call and logs every limb that has no joint, each time it is
        /// called.
        /// </summary>
        public HumanoidLimb[] ControllableLimbs()
        {
            return Limbs.Where(l =>
            {
                if (l.Joint == null)
                {
                    Debug.Log($"bbb {l.Joint}", l.gameObject);
                }

                return !l.DisableLimbFromJointControllerControl && l.Joint != null;
            }).ToArray();
        }

        #region Calculated Positions
        public float CurrentHeight { get; private set; }
        
        public Vector3? HeightCheckHitPoint { get; private set; }
        
        public Vector3 AvgPosition { get; private set; }
        public Vector3 PrevAvgPosition { get; private set; }

        /// <summary>
        /// Spans one physics step; it is zero right after ResetRig or RefreshLimbAverages.
        /// </summary>
        public Vector3 AvgPositionChange => AvgPosition - PrevAvgPosition;
        
        public Vector3 AvgVelocity { get; private set; }
        public Vector3 PrevAvgVelocity { get; private set; }
        
        /// <summary>
        /// ResetRig does not zero this: PrevAvgVelocity keeps the average velocity from before the
        /// reset.
        /// </summary>
        public Vector3 AvgVelocityChange => AvgVelocity - PrevAvgVelocity;
        public Vector3 CenterOfMass { get; private set; }

        /// <summary>
        /// Sums the mass of every child rigidbody, inactive ones included, on first read.
        /// </summary>
        public float TotalMass
        {
            get
            {
                if (_totalMassCache.HasValue)
                {
                    return _totalMassCache.Value;
                }

                _totalMassCache = CalculateTotalMass();
                return _totalMassCache.Value;
            }
            set => _totalMassCache = value;
        }

        
        public bool IsGrounded { get => _isGrounded; }

        #endregion

        HumanoidExplodeController humanoidExplodeController;
        /// <summary>
        /// In play mode this refreshes the centre of mass and head height with step false, so the
        /// per-step averages and their previous values stay untouched.
        /// </summary>
        public override void DrawGizmos()
        {
            base.DrawGizmos();

            if (Application.isPlaying)
            {
                UpdateLimbAverages(false);
                Draw.Cross(CenterOfMass, 0.5f, Color.red);
            }


            if (Debug_HeightInfo)
            {
                // The gizmo line runs from the head down to the height ray hit, and the plane is
                // drawn standingHeightAboveGround above that hit.
                var head = GetLimbOfType(LimbType.Head);
                if (HeightCheckHitPoint.HasValue)
                {
                    Draw.Line(head.transform.position, HeightCheckHitPoint.Value, Color.green);
                    Draw.SolidPlane(HeightCheckHitPoint.Value + Vector3.up * standingHeightAboveGround, Vector3.up,
                        new float2(1, 1), Color.green);
                }

                Draw.Cross(head.transform.position, .5f, Color.blue);
            }
        }


        #region Delegates/Events

        public delegate void LimbHitDelegate(AgentRigHumanoid rig, HumanoidLimb limb, Collision other);

        public event LimbHitDelegate OnHumanoidCollisionEnter;
        public event LimbHitDelegate OnHumanoidCollisionExit;
        public event LimbHitDelegate OnHumanoidCollisionStay;


        #endregion

        #region Unity Functions
        /// <summary>
        /// Captures each rigidbody's local pose in the rest pose, before any physics step moves it,
        /// so ResetRig can restore it later.
        /// </summary>
        void Awake()
        {
            if (cachedRigidbodyLocalPositions.Any())
            {
                return;
            }

            foreach (var rb in GetComponentsInChildren<Rigidbody>())
            {
                cachedRigidbodyLocalPositions.Add(
                    new RigidbodyPositionPair()
                    {
                        rigidbody = rb, 
                        localPosition = rb.transform.localPosition,
                        localRotation = rb.transform.localRotation
                    });
            }
            
            // If several limbs are of Head type, the last one found overwrites headObject.
            foreach (var limb in Limbs)
            {
                if (limb.LimbType == LimbType.Head)
                {
                    headObject = limb.gameObject;
                }
            }

            if (rotateAboutAtSpawn)
            {
                // Stored as a world-space offset from the root at Awake time.
                cachedRotateAboutPosition = rotateAboutAtSpawn.position - transform.position;
            }
        }

        public void SetSlerpSpring(LimbType limbType, float value)
        {
            foreach (var limb in GetLimbsOfType(limbType))
            {
                // slerpDrive is a JointDrive struct, so it is copied, changed and assigned back;
                // changing only the copy would leave the joint unchanged.
                var drive = limb.Joint.slerpDrive;
                drive.positionSpring = value;
                limb.Joint.slerpDrive = drive;
            }
        }

        public void SetSlerpDamper(LimbType limbType, float value)
        {
            foreach (var limb in GetLimbsOfType(limbType))
            {
                var drive = limb.Joint.slerpDrive;
                drive.positionDamper = value;
                limb.Joint.slerpDrive = drive;
            }
        }

        /// <summary>
        /// The limb arrays must be set before CalculateOrientationObjTransform runs, since that
        /// method logs an error and returns when no main limbs are set.
        /// </summary>
        public override void Initialize()
        {
            _feetLimbs = Limbs.Where(limb => limb.LimbType == LimbType.Foot).ToArray();
            mainLimbs = Limbs.Where(limb => limb.IsMainLimb).ToArray();
            mainLimbGameObjects = mainLimbs.Select(l => l.gameObject).ToArray();
            
            foreach (var rigLimb in Limbs)
            {
                rigLimb.Initialize();
                rigLimb.OnLimbCollisionEnter += OnLimbCollisionEnter;
                rigLimb.OnLimbCollisionExit += OnLimbCollisionExit;
                rigLimb.OnLimbCollisionStay += OnLimbCollisionStay;
                // Limbs flagged as deactivated keep their rigidbody, but all of their colliders
                // are turned off here.
                if (rigLimb.IsColliderDeactivated)
                {
                    foreach (var rigLimbCollider in rigLimb.Colliders)
                    {
                        rigLimbCollider.enabled = false;
                    }
                }
            }
            
            orientationObject = new GameObject("Orientation Obj");
            orientationObject.transform.parent = transform;
            // Placed at once, so the main transform is on the body before the first physics step.
            CalculateOrientationObjTransform();

            humanoidExplodeController = GetComponent<HumanoidExplodeController>();
            // The explode controller is initialised only during recording, and ExplodeAllLimbs
            // depends on it.
            if (humanoidExplodeController && SessionType.IsRecording)
            {
                humanoidExplodeController.Initialize(this);
            }

            // FixedUpdate does nothing until this flag is set.
            Initialized = true;
        }

        void OnDestroy()
        {
            // Detaches the handlers wired in Initialize, so limbs that outlive the rig stop
            // calling into it.
            foreach (var limb in Limbs)
            {
                limb.OnLimbCollisionEnter -= OnLimbCollisionEnter;
                limb.OnLimbCollisionExit -= OnLimbCollisionExit;
                limb.OnLimbCollisionStay -= OnLimbCollisionStay;
            }
        }

        #endregion

        public override void OnAgentKilled()
        {
            if (SessionType.IsTraining)
            {
                gameObject.SetActive(false);
            }

            if (SessionType.IsRecording)
            {
                // Uses a MEC coroutine that waits 0.01 seconds between limbs.
                Timing.RunCoroutine(WaitBetweenDismemberments(0.01f));
            }
        }

        private IEnumerator<float> WaitBetweenDismemberments(float timeToWait)
        {
            foreach (var limb in Limbs)
            {
                // Each limb is dismembered before the wait, so the first limb goes at once.
                limb.Dismember();
                yield return Timing.WaitForSeconds(timeToWait);
            }
           
        }

        public override void ResetRig(AgentSpawnData spawnData)
        {
            // The rig stays inactive while the rigidbody poses and velocities are overwritten, and
            // is switched back on once they are all set.
            gameObject.SetActive(false);

            gameObject.transform.localPosition = Vector3.zero;
           
            foreach (var limb in Limbs)
            {
                limb.ResetLimb();
            }

            // A yaw of 90 degrees and a speed of 0.5 give (0.5, 0, 0): every rigidbody starts at
            // that same horizontal velocity.
            var initialVelocity = Quaternion.Euler(0, Random.Range(0, 360f), 0) * Vector3.forward *
                                  Random.Range(0, maxSpawnVelocity);

            // Generate a random rotation within the specified constraints
            float forwardAngleX = Random.Range(-backwardSpawnAngleX, forwardSpawnAngleX); // Constrain rotation around the X-axis
            float rotationAngleY = Random.Range(-halfAngleY, halfAngleY);

            // Create the random force rotation quaternion
            var yawRotation = Quaternion.AngleAxis(rotationAngleY, transform.up); 
            // These axes are the root's current axes, which carry the spawn yaw set at the end of
            // the previous ResetRig.
            var tiltRotation = Quaternion.AngleAxis(forwardAngleX, transform.right);

            // The product applies the tilt first and then the yaw.
            var combinedQuaternion = yawRotation * tiltRotation;

            // The pivot is taken before the root is moved to the spawn position, so the rotation
            // happens around the old root location.
            var pivotPoint = transform.position + cachedRotateAboutPosition;
            foreach (var posPair in cachedRigidbodyLocalPositions)
            {
                var rb = posPair.rigidbody;

                if (cachedRigidbodyLocalPositions.Count == 0)
                {
                    Debug.LogError("NULL poscache");
                }
                else
                {
                    rb.transform.SetLocalPositionAndRotation(posPair.localPosition, posPair.localRotation);
                }
                // Each rigidbody's offset from the pivot is rotated, and the body turns by the
                // same amount, so the whole ragdoll rotates as one rigid piece.
                var adjustedPosition = (rb.transform.position - pivotPoint);
                
                adjustedPosition = combinedQuaternion * adjustedPosition;
                
                rb.transform.SetPositionAndRotation(pivotPoint + adjustedPosition,
                    combinedQuaternion * rb.transform.rotation);
                
                rb.angularVelocity = Vector3.zero;
                rb.linearVelocity = initialVelocity;
            }
            
            // Turn the rig back on (this is supposed to be disabled before the rigidbodies are reset)
            
            transform.position = spawnData.SpawnPosition;
            // Moving the root carries the already rotated children along with it to the spawn
            // point.
            gameObject.SetActive(true);
            // Setting PrevAvgPosition to the new average makes AvgPositionChange zero for the
            // first step after the reset.
            UpdateLimbAverages();
            PrevAvgPosition = AvgPosition;
            
            // Only the Y part of SpawnRotation is used, so the root stays upright. The averages
            // were taken before this rotation was applied.
            transform.SetPositionAndRotation(spawnData.SpawnPosition, Quaternion.Euler(0, spawnData.SpawnRotation.y, 0));
            // The main transform follows at once, so the next attempt starts from the spawn.
            CalculateOrientationObjTransform();
        }
        
        /// <summary>
        /// Queries the children again when their count differs from the cached array or when any
        /// cached limb has been destroyed. The type dictionary and mainLimbs are not rebuilt.
        /// </summary>
        public void ValidateLimbs()
        {
            var oldLimbs = Limbs;
            if (oldLimbs.Length != GetComponentsInChildren<HumanoidLimb>().Length ||
                oldLimbs.Any(limb => limb == null))
            {
                Limbs = GetComponentsInChildren<HumanoidLimb>(false);
            }
        }

        void OnLimbCollisionEnter(HumanoidLimb limb, Collision other)
        {
            OnHumanoidCollisionEnter?.Invoke(this, limb, other);
        }

        void OnLimbCollisionExit(HumanoidLimb limb, Collision other)
        {
            OnHumanoidCollisionExit?.Invoke(this, limb, other);
        }

        void OnLimbCollisionStay(HumanoidLimb limb, Collision other)
        {
            OnHumanoidCollisionStay?.Invoke(this, limb, other);
        }

        /// <summary>
        /// The orientation object is updated first, then the grounded flag, then the averages,
        /// which shift the previous values so that the Change properties span this step.
        /// </summary>
        void FixedUpdate()
        {
            if (!Initialized)
            {
                return;
            }

            CalculateOrientationObjTransform();
            UpdateGroundedState();
            
            UpdateLimbAverages();
        }
        
        private void CalculateOrientationObjTransform()
        {
            //- Calculate avg transform
            if (mainLimbGameObjects == null || mainLimbGameObjects.Length == 0)
            {
                Debug.LogError("HumanoidRig config error: Main limbs game objects not set for agent.", this);
                return;
            }

            // Uses the main limbs' averaged pose from TransformUtils.
            TransformUtils.CalculateAverageTransform(mainLimbGameObjects, out var averagePosition,
                out var averageRotation);


            orientationObject.transform.position = averagePosition;
            orientationObject.transform.rotation = averageRotation;

            // Parenting is re-applied on every call, keeping the object under the root.
            orientationObject.transform.parent = transform;
        }

        /// <summary>
        /// The rig counts as grounded if any foot is grounded; with no feet at all it is never
        /// grounded.
        /// </summary>
        void UpdateGroundedState()
        {
            foreach (var foot in _feetLimbs)
            {
                if (foot.IsGrounded)
                {
                    _isGrounded = true;
                    return;
                }
            }

            _isGrounded = false;
        }

        float CalculateTotalMass()
        {
            var total = 0f;
            foreach (var rb in GetComponentsInChildren<Rigidbody>(true))
            {
                total += rb.mass;
            }

            return total;
        }

        /// <summary>
        /// Mean position and velocity of the limbs, their mass-weighted centre of mass, and the
        /// head's height over the first heightLayerMask hit straight below it (maxHeight and no
        /// hit point when nothing is within maxHeight). With step false (gizmos) the averages and
        /// their previous values are kept, so AvgPositionChange and AvgVelocityChange still span
        /// one physics step.
        /// </summary>
        void UpdateLimbAverages(bool step = true)
        {
            if (step)
            {
                PrevAvgPosition = AvgPosition;
                PrevAvgVelocity = AvgVelocity;
            }

            var limbs = Limbs;
            // With no limbs, every averaged value, previous value and height keeps its old value.
            if (limbs.Length == 0) return;

            Vector3 positionSum = Vector3.zero;
            Vector3 velocitySum = Vector3.zero;
            Vector3 weightedCenterSum = Vector3.zero;
            float massSum = 0f;
            foreach (var limb in limbs)
            {
                positionSum += limb.transform.position;

                var rb = limb.Rigidbody;
                // A limb without a rigidbody still counts in the position average. The velocity
                // sum is divided by the full limb count, so 4 limbs with 3 moving at 1 m/s average
                // 0.75 m/s.
                if (rb == null) continue;
                velocitySum += rb.linearVelocity;
                weightedCenterSum += rb.worldCenterOfMass * rb.mass;
                massSum += rb.mass;
            }

            if (step)
            {
                AvgPosition = positionSum / limbs.Length;
                AvgVelocity = velocitySum / limbs.Length;
            }
            // If no mass is found, this falls back to AvgPosition, which with step false may be
            // from an earlier step.
            CenterOfMass = massSum > 0f ? weightedCenterSum / massSum : AvgPosition;

            // Without a head, CurrentHeight and HeightCheckHitPoint keep their previous values.
            if (!headObject) return;
            var headPosition = headObject.transform.position;
            if (Physics.Raycast(headPosition, Vector3.down, out var hit, maxHeight, heightLayerMask))
            {
                HeightCheckHitPoint = hit.point;
                // A head at y 1.7 over a hit at y 0.2 gives a height of 1.5.
                CurrentHeight = headPosition.y - hit.point.y;
            }
            else
            {
                HeightCheckHitPoint = null;
                CurrentHeight = maxHeight;
            }
        }

        /// <summary>
        /// Takes the averages at the current pose, with no change from the step before, as ResetRig
        /// does. The first attempt starts where the room put the rig, without a ResetRig.
        /// </summary>
        public void RefreshLimbAverages()
        {
            UpdateLimbAverages();
            PrevAvgPosition = AvgPosition;
        }

        public Transform MainTransform
        {
            // Throws before Initialize, since orientationObject is still null then.
            get { return orientationObject.transform; }
        }

        /// <summary>
        /// Rebuilds the main-limb list from Limbs when it is missing or empty. Unlike IsUpright,
        /// this works before Initialize.
        /// </summary>
        public HumanoidLimb[] GetMainLimbs()
        {
            if (mainLimbs == null || !mainLimbs.Any())
            {
                mainLimbs = Limbs.Where(limb => limb.IsMainLimb).ToArray();
            }

            return mainLimbs;
        }

        void CacheMainLimbs()
        {
            List<HumanoidLimb> tempLimbs = new List<HumanoidLimb>();
            foreach (HumanoidLimb limb in Limbs)
            {
                if (limb.IsMainLimb)
                {
                    tempLimbs.Add(limb);
                }
            }

            mainLimbs = tempLimbs.ToArray();
        }


        /// <summary>
        /// Averages the per-limb scores returned by HumanoidLimb.IsUpright; scores of 1.0, 0.9 and
        /// 0.6 average to 0.833, which fails the 0.866 default.
        /// </summary>
        public bool IsUpright(float uprightThreshold = 0.866f)
        {
            if (mainLimbs == null || mainLimbs.Length == 0)
            {
                Debug.LogError("Humanoid Rig doesn't have any main limbs");
                return false;
            }

            float totalScore = 0;
            var numLimbs = mainLimbs.Length;
            foreach (var limb in mainLimbs)
            {
                limb.IsUpright(out var result);
                totalScore += result;
            }

            return (totalScore / numLimbs) >= uprightThreshold;
        }

        /// <summary>
        /// Returns a new array on each call, an empty array for a type with no limbs, and only
        /// limbs on that side when side is given.
        /// </summary>
        public HumanoidLimb[] GetLimbsOfType(LimbType type, LimbSide? side = null)
        {
            if (Limbs == null)
            {
                LogInitializeError();
                return null;
            }

            if (!limbsByType.TryGetValue(type, out List<HumanoidLimb> typedLimbs))
            {
                return Array.Empty<HumanoidLimb>();
            }

            if (side == null)
            {
                return typedLimbs.ToArray();
            }

            return typedLimbs.Where(l => l.LimbSide == side.Value).ToArray();
        }
        /// <summary>
        /// Gives the first limb in the list for that type, or null when there is none.
        /// </summary>
        public HumanoidLimb GetLimbOfType(LimbType limbType, LimbSide? side = null)
        {
            var limbs = GetLimbsOfType(limbType, side);
            if (limbs == null || limbs.Length == 0)
            {
                return null;
            }

            return limbs[0];
        }


        /// <summary>
        /// Destroyed limbs are skipped, so the dictionary may hold fewer entries than Limbs.
        /// </summary>
        private Dictionary<HumanoidLimb, Vector3> GetAllLimbPositions()
        {
            var positions = new Dictionary<HumanoidLimb, Vector3>();
            foreach (var limb in Limbs)
            {
                if (limb != null)
                {
                    positions[limb] = limb.transform.position;
                }
            }

            return positions;
        }

        private Dictionary<HumanoidLimb, Quaternion> GetAllLimbRotations()
        {
            Dictionary<HumanoidLimb, Quaternion> newCopy = new Dictionary<HumanoidLimb, Quaternion>();
            foreach (var limb in Limbs)
            {
                if (limb != null)
                {
                    newCopy[limb] = limb.transform.rotation;
                }
            }

            return newCopy;
        }

        [Serializable]
        public class LimbTransformData
        {
            public List<AgentHumanoidReplayableEntity.LimbTransformSurrogate> LimbTransforms =
                new List<AgentHumanoidReplayableEntity.LimbTransformSurrogate>();
            
        }
        /// <summary>
        /// Stores world positions and rotation components as integers scaled by 10,000 and
        /// truncated toward zero, so x = 1.23456 becomes 12345. Positions must stay within about
        /// ±214,748 units to fit an int.
        /// </summary>
        public LimbTransformData GetLimbTransforms()
        {
            LimbTransformData transformData = new LimbTransformData();
            foreach (var limb in Limbs)
            {
                if (limb == null) continue;
                
                var position = limb.transform.position;
                var rotation = limb.transform.rotation;

                transformData.LimbTransforms.Add(
                    new AgentHumanoidReplayableEntity.LimbTransformSurrogate()
                    {
                        LimbID = limb.LimbIDData.ID,
                        Position = new int[] { ((int)(position.x * 10_000)), ((int)(position.y * 10_000)), ((int)(position.z * 10_000)) },
                        Rotation = new int[] { ((int)(rotation.x * 10_000)), ((int)(rotation.y * 10_000)), ((int)(rotation.z * 10_000)), ((int)(rotation.w * 10_000))}
                    });
            }

            return transformData;
        }

        /// <summary>
        /// A linear scan over Limbs that returns the first limb with a matching LimbID, or null if
        /// none match.
        /// </summary>
        public HumanoidLimb GetLimbByLimbId(string id)
        {
            foreach (var limb in Limbs)
            {
                if (limb.LimbID == id)
                {
                    return limb;
                }
            }

            return null;
        }

        public void LogInitializeError()
        {
            Debug.LogError("Trying to access humanoid limbs before Rig.Initialized is true. ..." +
                            "\nTry adding an Agent.HasInitialized check to your handlers/rewards/script." +
                            "\n**This is a good habit to get into, since the room, agents, and rigs need to be initialized when entering play mode.**");
        }
        
        public void ExplodeAllLimbs()
        {
            foreach (var limb in Limbs)
            {
                // Depends on the controller being found in Initialize, which only initialises it
                // while recording.
                humanoidExplodeController.ExplodeLimb(limb);
            }
        }
        
        /// <summary>
        /// Casts a ray backward from the foot for up to 4 units. It returns the hit distance only
        /// for objects tagged "obstacle", and -1 otherwise.
        /// </summary>
        private float DistToObstacle(Transform foot)
        {
            if (Physics.Raycast(new Ray(foot.position, -foot.forward), out var hit, 4) &&
                hit.transform.tag == "obstacle")
            {
                return Vector3.Distance(foot.position, hit.point);
            }

            return -1;
        }

    }

    /// <summary>
    /// A serialized record of one rigidbody and the local pose it had in Awake, which ResetRig
    /// restores.
    /// </summary>
    [Serializable]
    public class RigidbodyPositionPair
    {
        public Rigidbody rigidbody;
        public Vector3 localPosition;
        public Quaternion localRotation;
    }
}
