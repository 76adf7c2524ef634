/*
 * Measures how far every transform under the agent's humanoid rig moves between physics steps and
 * turns that into DetectionLevel. Start snapshots each limb's position. Each FixedUpdate runs the
 * one strategy picked by detectorType against that snapshot, then refreshes the snapshot and draws
 * the level above the rig. Cumulative steps the level up while any limb moves and decays it after
 * stillness, Average maps each moving limb's distance onto an increment range and averages them,
 * and MaxLimbMovement reports the largest raw distance.
 */
using Drawing;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MovementThresholdDetector : MonoBehaviour, GALVOTIA.Scene.IResettable
{
    /// <summary>
    /// Keys are the GameObjects of every Transform under Rig, Rig's own included; values hold each
    /// one's position as of the previous FixedUpdate.
    /// </summary>
    public Dictionary<GameObject, Vector3> LimbPositionDict = new Dictionary<GameObject, Vector3>();

    [SerializeField] private float timeBetweenEachDetection = 0.01f;
    [SerializeField] private float amountForEachStep = 0.05f;
    [SerializeField] private float decayAmountForEachStep = 0.05f;
    [SerializeField] private float maxDetectionLevel = 1f;
    [SerializeField] private float noiseReductionDelay = 0.01f;

    [SerializeField] private float minErrorThreshold = 0.0025f;
    [SerializeField] private float maxErrorThreshold = 0.1f;
    [SerializeField] private float minIncrement = 0.01f;
    [SerializeField] private float maxIncrement = 1f;
    public DetectorType detectorType;
    private GALVOTIA.Agent.Humanoid.AgentRigHumanoid Rig;
    public float DetectionLevel;
    private float lastDetectionTime;
    private GALVOTIAAgentController agent;
    private float lastMovementTime;
    public enum DetectorType
    {
        Cumulative,
        Average,
        MaxLimbMovement,
    }
    private void Awake()
    {
        Rig = GetComponentInParent<GALVOTIAAgentController>().GetComponentInChildren<GALVOTIA.Agent.Humanoid.AgentRigHumanoid>();
    }
    private void Start()
    {
        // The helpers keep a reference to this detector and read and write its fields directly, so
        // they share its state rather than holding copies.
        cumulativeCompute = new(this);
        averageCompute = new(this);
        greatestLimbMovement = new(this);

        LimbPositionDict.Clear();
        foreach (Transform limb in Rig.GetComponentsInChildren<Transform>())
        {
            LimbPositionDict[limb.gameObject] = limb.position;
        }

        DetectionLevel = 0f;
        lastDetectionTime = -timeBetweenEachDetection; // Initialize to allow detection at the start
        agent = GetComponentInParent<GALVOTIAAgentController>();
    }

    private ComputeCumulative cumulativeCompute;

    internal class ComputeCumulative
    {
        MovementThresholdDetector d;
        public ComputeCumulative(MovementThresholdDetector d)
        {
            this.d = d;
        }

        void OnNoiseMade()
        {
            // Adds a fixed step clamped to [0, maxDetectionLevel]; with the defaults, 20
            // detections take the level from 0 to 1.
            d.DetectionLevel += d.amountForEachStep;
            d.DetectionLevel = Mathf.Clamp(d.DetectionLevel, 0f, d.maxDetectionLevel);
        }

        public void Compute()
        {
            bool movementDetected = false;
            // When this gate is closed, neither increase nor decay happens that step, yet
            // FixedUpdate still refreshes the snapshot, so movement during a skipped step is not
            // counted.
            if (Time.time - d.lastDetectionTime >= d.timeBetweenEachDetection)
            {
                foreach (KeyValuePair<GameObject, Vector3> pair in d.LimbPositionDict)
                {

                    GameObject limb = pair.Key;
                    Vector3 previousPos = pair.Value;
                    // A single limb past minErrorThreshold is enough, so the loop stops at the
                    // first one; how far it moved does not change the step size.
                    if (Vector3.Distance(limb.transform.position, previousPos) > d.minErrorThreshold)
                    {
                        movementDetected = true;
                        break;
                    }
                }

                if (movementDetected)
                {
                    OnNoiseMade();
                    d.lastDetectionTime = Time.time;
                    d.lastMovementTime = Time.time;
                }
                else
                {
                    // Decay waits noiseReductionDelay after the last movement. lastDetectionTime
                    // is not touched here, so the gate stays open and decay repeats every step.
                    // Example: decay 0.05, deltaTime 0.02, interval 0.01 removes 0.1 per step.
                    if (Time.time - d.lastMovementTime >= d.noiseReductionDelay && d.DetectionLevel > 0f)
                    {
                        // Apply decay proportionally
                        d.DetectionLevel -= (d.decayAmountForEachStep * Time.deltaTime) / d.timeBetweenEachDetection;
                        if (d.DetectionLevel < 0f) d.DetectionLevel = 0f;
                    }
                }
            }
        }
    }

    private ComputeAverage averageCompute;
    internal class ComputeAverage
    {
        private MovementThresholdDetector detector;

        public ComputeAverage(MovementThresholdDetector detector)
        {
            this.detector = detector;
        }

        public void Compute()
        {
            float totalIncrement = 0f;
            int limbCount = 0;

            foreach (KeyValuePair<GameObject, Vector3> pair in detector.LimbPositionDict)
            {
                GameObject limb = pair.Key;
                Vector3 previousPos = pair.Value;
                float distance = Vector3.Distance(limb.transform.position, previousPos);

                // Limbs below the threshold are left out of both the sum and the count, so the
                // result averages only the limbs that moved.
                if (distance < detector.minErrorThreshold) continue;

                float increment;
                if (distance >= detector.maxErrorThreshold)
                {
                    increment = detector.maxIncrement;
                }
                else
                {
                    // Interpolate increment based on distance
                    float t = (distance - detector.minErrorThreshold) / (detector.maxErrorThreshold - detector.minErrorThreshold);
                    // Example with defaults: distance 0.05 gives t = 0.0475 / 0.0975 ≈ 0.487, so
                    // increment ≈ 0.01 + 0.99 × 0.487 ≈ 0.492.
                    increment = Mathf.Lerp(detector.minIncrement, detector.maxIncrement, t);
                }

                totalIncrement += increment;
                limbCount++;
            }

            // Compute average DetectionLevel and apply directly
            detector.DetectionLevel = limbCount > 0 ? totalIncrement / limbCount : 0f;
            // The level is replaced, not accumulated, so this mode keeps no memory between steps
            // and drops to 0 as soon as nothing moves.
            detector.DetectionLevel = Mathf.Clamp(detector.DetectionLevel, 0f, detector.maxDetectionLevel);
        }
    }

    private ComputeGreatestLimbMovement greatestLimbMovement;
    internal class ComputeGreatestLimbMovement
    {
        private MovementThresholdDetector detector;

        public ComputeGreatestLimbMovement(MovementThresholdDetector detector)
        {
            this.detector = detector;
        }

        public void Compute()
        {
            float maxDistance = 0f;

            foreach (KeyValuePair<GameObject, Vector3> pair in detector.LimbPositionDict)
            {
                GameObject limb = pair.Key;
                Vector3 previousPos = pair.Value;

                // Calculate the distance the limb has moved
                float distance = Vector3.Distance(limb.transform.position, previousPos);

                // Track the highest movement
                if (distance > maxDistance)
                {
                    // Distances start from 0, so with no limbs or no motion the result is 0.
                    maxDistance = distance;
                }
            }

            // Set DetectionLevel directly based on the maximum movement
            detector.DetectionLevel = maxDistance;
        }
    }

    private void FixedUpdate()
    {
        if (detectorType == DetectorType.Average)
        {
            averageCompute.Compute();
        }
        if (detectorType == DetectorType.Cumulative)
        {
            cumulativeCompute.Compute();
        }
        if (detectorType == DetectorType.MaxLimbMovement)
        {
            greatestLimbMovement.Compute();
        }
        // This must run after the compute call; refreshing first would compare each limb with
        // itself and always measure zero.
        UpdatePreviousLimbPositions();

        DrawDetectionLevelLine();
    }


    private void UpdatePreviousLimbPositions()
    {
        // Update the previous limb positions after each frame update
        foreach (GameObject limb in new List<GameObject>(LimbPositionDict.Keys))
        {
            // Iterating a copied key list lets values be assigned without changing the collection
            // being enumerated.
            LimbPositionDict[limb] = limb.transform.position;
        }
    }

    private void DrawDetectionLevelLine()
    {
        // Draws a dashed line one unit above the rig's main transform with the current level as a
        // red label at its top.
        Draw.DashedLine(Rig.MainTransform.position, Rig.MainTransform.position + Vector3.up * 1f, 0.1f, 0.1f);
        Draw.Label2D(Rig.MainTransform.position + Vector3.up * 1f, $"{DetectionLevel}", 24, Color.red);
    }

    public void OnReset()
    {
        // Only the level is cleared; the position snapshot and the detection and movement timers
        // keep their values.
        DetectionLevel = 0f;
    }
}
