using GALVOTIA.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace GALVOTIA.Video.V010 {
    /// <summary>
    /// Noise level in 0..maxDetectionLevel that rises while the object moves and decays after it
    /// stops.
    /// </summary>
    public class MovementLevelCalculator : Module {
        [SerializeField] private float timeBetweenEachDetection = 0.1f; // Minimum time in seconds between detection updates
        [SerializeField] private float amountForEachStep = 0.2f; // Step size for changing detection
        [SerializeField] private float maxDetectionLevel = 1f; // Maximum value for DetectionLevel

        [SerializeField]
        private float noiseReductionDelay = 0.2f; // Time in seconds to wait before reducing detection

        private Vector3 previousPosition;
        public float DetectionLevel;
        private float lastDetectionTime;
        private float lastMovementTime; // Time when movement was last detected

        void Start()
        {
            // Initialize variables
            previousPosition = transform.position;
            DetectionLevel = 0f;
            // A negative start lets the first check pass at time zero.
            lastDetectionTime = -timeBetweenEachDetection; // Ensure the first movement increment can occur immediately
        }

        void OnNoiseMade()
        {
            DetectionLevel = DetectionLevel + amountForEachStep;
            
            // Clamp the DetectionLevel to be within the valid range
            DetectionLevel = Mathf.Clamp(DetectionLevel, 0f, maxDetectionLevel);
        }


        void FixedUpdate()
        {
            // Changes happen at most once per interval, but previousPosition updates every step,
            // so only movement in the checking step counts.
            if (Time.time - lastDetectionTime >= timeBetweenEachDetection)
            {
                if (transform.position != previousPosition)
                {
                    // Position has changed; update the detection level
                    OnNoiseMade();
                    lastDetectionTime = Time.time;
                    lastMovementTime = Time.time; // Record the time of the last movement
                }
                else
                {
                    // Position hasn't changed; check if enough time has passed to start reducing noise
                    if (Time.time - lastMovementTime >= noiseReductionDelay && DetectionLevel > 0f)
                    {
                        // Decay is scaled to the step, so 0.2 per 0.1 s falls at 2 per second,
                        // emptying a full 1.0 in half a second.
                        DetectionLevel -= (amountForEachStep) * Time.deltaTime / timeBetweenEachDetection;
                        if (DetectionLevel < 0f)
                        {
                            DetectionLevel = 0f;
                        }
                    }
                }
            }

            previousPosition = transform.position;
            DrawDetectionLevelLine();
        }

        private void DrawDetectionLevelLine()
        {
            // The label is drawn only outside training.
            if(!SessionType.IsTraining)
                Drawing.Draw.Label2D(Agent.Rig.transform.position, $"Noise level: {DetectionLevel}", 14f);
        }
        protected override ModuleType GetModuleType() => ModuleType.Agent;
    }
}
