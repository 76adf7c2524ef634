using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using DG.Tweening;
using Drawing;
using UnityEngine;

namespace GALVOTIA.Video.V015
{
    /// <summary>
    /// Red-light doll: waits a random time, then repeats turning around, a deadly ray sweep,
    /// turning back and a random safe pause.
    /// </summary>
    public class DollController : MonoBehaviour, IResettable
    {
        [Tooltip("How long the doll waits before starting the first turn (seconds)")]
        [SerializeField] public float detectionThreshold = 1f;
        [SerializeField] public float initialWaitTime = 1f;
        /// <summary>
        /// Seconds until the doll becomes deadly; -1 while deadly, 0 right after the initial wait
        /// or a stop.
        /// </summary>
        [HideInInspector] public float TimeUntilDeadly{get; private set;}
        /// <summary>
        /// Seconds until the deadly sweep ends; -1 whenever the doll is not sweeping.
        /// </summary>
        [HideInInspector] public float TimeUntilSafe{get; private set;}
        
        [SerializeField] private LightIndicator lightIndicator;

        // Range for random sweep durations (seconds)
        [SerializeField] private float minSweepDuration = 1.5f;
        [SerializeField] private float maxSweepDuration = 4.5f;

        // Range for random safe pause between sweeps (seconds)
        [SerializeField] private float minSafeDuration = 2f;
        [SerializeField] private float maxSafeDuration = 4f;

        // Range for random initial wait time (seconds)
        public float minInitialWaitTime = 2f;
        public float maxInitialWaitTime = 4f;
        
        private RoomController roomController;
        
        private Coroutine _turnCoroutine;
        private Coroutine _killRayCoroutine;

        public bool isDeadly = false;
        
        private Quaternion startRotation;

        /// <summary>
        /// Filled with every room agent at Awake, each set to false.
        /// </summary>
        public Dictionary<GALVOTIAAgentController, bool> IsVisibleDict = new();
        [SerializeField] private Vector3 rayOriginOffset;

        [SerializeField] private SkinnedMeshRenderer mesh;
        
        [SerializeField] private GameObject laserVis;

        [SerializeField] private int steps = 480;
        [SerializeField] private float startAngle = 60f;
        [SerializeField] private float endAngle = -30f;
        [SerializeField] private float fanWidth = 45f;
        [SerializeField] private float rayLength = 100f;
        [SerializeField] private int rayCount = 10; 

        [SerializeField] private LaserBlast blast;

        [SerializeField] private LayerMask layerMask;
        
        internal bool gameOver = false;
        
        private bool coroutinesEnded = false;

        void Awake()
        {
            roomController = GetComponentInParent<RoomController>();
            // An unset mask falls back to the Agent layer so rays ignore other geometry.
            if (layerMask == 0)
            {
                layerMask = LayerMask.GetMask("Agent");
            }

            foreach (var agent in roomController.Agents)
            {
                IsVisibleDict.Add(agent, false);
            }
        }


        void Start()
        {
            startRotation = transform.rotation;
            
            // The handle is kept so StopDollScan and OnReset can stop this routine.
            _turnCoroutine = StartCoroutine(_TurnRoutine());
        }

        public void StopDollScan()
        { 
            if(_killRayCoroutine != null)
            {
                StopCoroutine(_killRayCoroutine);
            }
            StopCoroutine(_turnCoroutine);
            StopCoroutine(_FireRaysRecording(0f));
            lightIndicator.ResetLightAndMaterials();
            laserVis.SetActive(false);
            transform.rotation = startRotation;
            gameOver = true;
            TimeUntilDeadly = 0;
            TimeUntilSafe = -1f;
            coroutinesEnded = true;
            isDeadly = false;
        }

        private IEnumerator _TurnRoutine()
        {
            if(gameOver)
            {
                yield return null;
            }
            // Initial delay before starting the routine
            float elapsedInit = 0f;
            // The serialized initialWaitTime is replaced by a random value on every run.
            initialWaitTime = Random.Range(minInitialWaitTime, maxInitialWaitTime);
            TimeUntilDeadly = initialWaitTime;
            TimeUntilSafe = -1f;
            while (elapsedInit < initialWaitTime)
            {
                TimeUntilDeadly = initialWaitTime - elapsedInit;
                elapsedInit += Time.deltaTime;    
                yield return null;
            }
            TimeUntilDeadly = 0f;
            // Let's store how long each sweeping turn should last
            float rotateDuration = 0.1f;

            // Main loop: turn around, sweep, turn back, wait.
            while (true)
            {  
                float safeDuration = Random.Range(minSafeDuration, maxSafeDuration);

                TimeUntilSafe = -1f;
                
                // 1) Turn around by 180 degrees over rotateDuration, counting the turn down to the sweep
                float targetYaw = transform.eulerAngles.y + 180f;
                float elapsed = 0f;
                var turn = transform.DORotate(new Vector3(0f, targetYaw, 0f), rotateDuration);
                while (turn.IsActive())
                {
                    TimeUntilDeadly = rotateDuration - elapsed;
                    elapsed += Time.deltaTime;
                    yield return null;
                }
                

                // Now the doll is considered "deadly" after turning around.
                TimeUntilDeadly = -1f;
                isDeadly = true;
                lightIndicator.SetDeadlyColor(isDeadly);
                
                if(mesh)
                {
                    mesh.materials[1].SetFloat("_EyeState", 3f);
                }

                // Pick random durations for this deadly sweep from the specified ranges
                // Choose a random sweep duration for how long the doll will stay deadly
                float deadlyDuration = Random.Range(minSweepDuration, maxSweepDuration);
                TimeUntilSafe = deadlyDuration;
                
                // Start new raycast coroutine with the current sweep duration
                if (SessionType.IsRecording)
                {
                    // Waiting on the coroutine makes the doll stay deadly until the whole sweep
                    // finishes.
                    yield return _killRayCoroutine = StartCoroutine(_FireRaysRecording(deadlyDuration));
                } 
                if (SessionType.IsTraining)
                {
                    // Training uses aimed sphere casts per limb instead of the visual fan of rays.
                    yield return _killRayCoroutine = StartCoroutine(_FireRaysTraining(deadlyDuration));
                }
                TimeUntilSafe = -1f;

                // 4) The doll is no longer deadly
                isDeadly = false;
                lightIndicator.SetDeadlyColor(isDeadly);
                
                if(mesh)
                {
                    mesh.materials[1].SetFloat("_EyeState", 2f);
                }
                
                targetYaw = transform.eulerAngles.y + 180f; 
                elapsed = 0f;
                yield return transform.DORotate(new Vector3(0f, targetYaw, 0f), rotateDuration).WaitForCompletion();
                
                // elapsed was set back to 0 before this turn, so the full safe pause counts down
                // after the doll has turned back.
                while (elapsed < safeDuration)
                {
                    if(transform.localRotation.y < -180f || transform.localRotation.y > 180f)
                    {
                        transform.localRotation = new Quaternion(0f, 180f, 0f, 0f);
                    }
                    TimeUntilDeadly = safeDuration - elapsed;
                    TimeUntilSafe = -1f;
                    elapsed += Time.deltaTime;
                    yield return null;
                }
                
            }
        }

        private IEnumerator _FireRaysTraining(float sweepDuration)
        {
            float thisSweepDuration = sweepDuration;
            float elapsed = 0f;
            // A check every duration / steps is asked for, but a wait lasts at least a frame: with
            // steps 480 and 3 s, one check a frame instead of one every 6.25 ms.
            float interval = thisSweepDuration / steps;
            
            float sphereRadius = 0.2f;
            
            while (elapsed < thisSweepDuration)
            {
                TimeUntilSafe = thisSweepDuration - elapsed;
                
                foreach (GALVOTIAAgentController controller in roomController.Agents)
                {
                    // Skip if the controller is not an AgentRigHumanoid.
                    AgentRigHumanoid humanoid = controller.Rig as AgentRigHumanoid;
                    if (humanoid == null)
                        continue;

                    // Get all humanoid limbs for this controller.
                    HumanoidLimb[] limbs = humanoid.Limbs;
                    if (limbs == null)
                        continue;

                    // Iterate through each limb.
                    foreach (HumanoidLimb limb in limbs)
                    {
                        // Define ray origin from this GameObject's position with offset.
                        Vector3 origin = transform.position + rayOriginOffset;
                        // Limb position (target point).
                        Vector3 limbPos = limb.transform.position;
                        // Compute ray direction from the origin to the limb.
                        Vector3 direction = (limbPos - origin).normalized;
                        // Compute the distance from the origin to the limb.
                        float distance = Vector3.Distance(origin, limbPos);

                        // Cast a sphere on the layer mask to check for obstructions.
                        RaycastHit raycastHit;
                        // A sphere cast toward each limb; any collider on the mask hit first
                        // blocks sight of the limb.
                        if (Physics.SphereCast(origin, sphereRadius, direction, out raycastHit, distance, layerMask))
                        {
                            // Check if the hit collider belongs to the limb.
                            if (raycastHit.collider.transform == limb.transform || raycastHit.collider.GetComponentInParent<HumanoidLimb>() == limb) 
                            {
                                MovementThresholdDetector agentMovementDetector = controller.GetComponentInChildren<MovementThresholdDetector>();
                                if (agentMovementDetector != null)
                                {
                                    if (agentMovementDetector.DetectionLevel > detectionThreshold)
                                    {
                                        Draw.ingame.SphereOutline(raycastHit.point, 0.25f, Color.yellow); 
                                        controller.KillAgent();
                                    } 
                                    else
                                    {
                                        Draw.ingame.SphereOutline(raycastHit.point, 0.25f, Color.green); 
                                    }
                                }
                                else
                                {
                                    // Magenta marks a visible agent that has no movement detector,
                                    // so it can never be killed.
                                    Draw.ingame.SphereOutline(raycastHit.point, 0.25f, Color.magenta);
                                }
                            } 
                            else 
                            {
                                // Ray is obstructed by something else.
                                Draw.ingame.SphereOutline(raycastHit.point, 0.25f, Color.red); 
                            }
                        }
                        // Draw the ray in the scene view regardless of hit.
                        Draw.ingame.Line(origin, limbPos, Color.cyan);
                    }
                }
                // Increase elapsed time and wait: a wait lasts at least a frame
                elapsed += Mathf.Max(interval, Time.deltaTime);
                yield return new WaitForSeconds(interval);
            }
            TimeUntilSafe = -1f;
        }

        private IEnumerator _FireRaysRecording(float sweepDuration) 
        {
            if (gameOver)
            {
                yield return null;
            }

            // localRotation.y is a quaternion component, within -1 and 1, so as in the safe pause
            // this guard keeps the turn the doll has just made.
            if (transform.localRotation.y < -180f || transform.localRotation.y > 180f)
            {
                transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
            }
            
            laserVis.SetActive(true);
            Vector3 origin = transform.position + rayOriginOffset;
            // Origin and forward are taken once, so the whole sweep uses the heading from its
            // start.
            Vector3 forward = transform.forward;

            laserVis.transform.position = origin;
            // Start the main sweep loop.
            float thisSweepDuration = sweepDuration;
            float sweepStart = Time.time;
            // Runs steps + 1 iterations, from startAngle to endAngle inclusive.
            for (int i = 0; i <= steps; i++)
            {
                // Compute the vertical angle for this sweep step.
                float t = (float)i / steps;
                float verticalAngle = Mathf.Lerp(startAngle, endAngle, t);

                // Rotate the laser visualization.
                laserVis.transform.rotation = transform.rotation * Quaternion.AngleAxis(verticalAngle, Vector3.right);

                // Compute the central ray direction for this sweep step.
                Vector3 verticalDir = Quaternion.AngleAxis(verticalAngle, transform.right) * forward;

                // Fan the rays horizontally across fanWidth.
                for (float raySpace = -fanWidth; raySpace <= fanWidth; raySpace += fanWidth / rayCount)
                {
                    Vector3 rayDirection = Quaternion.AngleAxis(raySpace, transform.up) * verticalDir;

                    // Perform the raycast with the new max distance.
                    RaycastHit hit;
                    if (Physics.Raycast(origin, rayDirection, out hit, rayLength, layerMask))
                    {
                        // Check for an AgentController on the hit object.
                        GALVOTIAAgentController controller = hit.collider.GetComponentInParent<GALVOTIAAgentController>();

                        MovementThresholdDetector agentMovementDetector = controller ? controller.GetComponentInChildren<MovementThresholdDetector>() : null;

                        // As in training, a collider of no agent or of an agent without a movement
                        // detector is passed over.
                        if (agentMovementDetector != null && agentMovementDetector.DetectionLevel > detectionThreshold)
                        {
                            // The laser fires once, at the agent's first fatal hit.
                            if (blast && !controller.isDead) blast.FireAt(hit.collider.transform);
                            controller.KillAgent();
                        }
                    }
                }

                // Counts down evenly: at step i, the part of the sweep duration still to go.
                TimeUntilSafe = thisSweepDuration - (thisSweepDuration * ((float)i / steps));
                // Each step takes an equal share of the sweep duration; a wait lasts at least a
                // frame, so the steps already due run in the same frame.
                if (Time.time - sweepStart < thisSweepDuration * (i + 1) / steps)
                    yield return new WaitForSeconds(thisSweepDuration / steps);
            }
            TimeUntilSafe = -1f;
            laserVis.SetActive(false);
        }


        /// <summary>
        /// Stops any sweep, returns the doll to its start rotation and starts a new turn cycle.
        /// </summary>
        public void OnReset()
        {
            if(_killRayCoroutine != null)
            {
                StopCoroutine(_killRayCoroutine);
            }
            lightIndicator.ResetLightAndMaterials();
            laserVis.SetActive(false);
            StopCoroutine(_turnCoroutine);
            transform.rotation = startRotation;
            if (transform.localRotation.y < -180f || transform.localRotation.y > 180f)
            {
                transform.localRotation = new Quaternion(0f, -180f, 0f, 0f);
            }

            TimeUntilDeadly = 0f;
            TimeUntilSafe = -1f;
            // StartCoroutine fails on an inactive object, so the cycle restarts only when active.
            if (gameObject.activeInHierarchy)
            {
                _turnCoroutine = StartCoroutine(_TurnRoutine());
            }

            isDeadly = false;
        }
    }
}
