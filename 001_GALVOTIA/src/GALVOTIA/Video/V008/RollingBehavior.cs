/*
 * Spins a child ball model so it looks like it rolls in the direction its object travels, without
 * touching physics. Each FixedUpdate takes the change in world position since the last accepted
 * step, turns it into a velocity, averages that over the last five samples, and applies a small
 * rotation about a horizontal axis. The model must be assigned, or Start disables the component.
 * The RoomStart subscription only sets isSameRoom.
 */
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class RollingBehavior : MonoBehaviour
    {
        private Rigidbody rb;
        public bool isSameRoom = false;

        [SerializeField]
        private Transform soccerBallModel;
        private float rotationSpeed = 200f;
        /// <summary>
        /// Ring buffer of the last five per-step velocities. It starts as zeros, so the average
        /// ramps up over the first five samples.
        /// </summary>
        private Vector3[] velocityBuffer = new Vector3[5];
        private int bufferIndex = 0;
        private Vector3 previousPosition;
        private float previousTime;

        private void OnEnable()
        {
            PhasePublisher.Subscribe(Phases.RoomStart, EnableIfInSameRoom);
        }

        private void OnDisable()
        {
            PhasePublisher.Unsubscribe(Phases.RoomStart, EnableIfInSameRoom);
        }
        void EnableIfInSameRoom(RoomEventArgs args)
        {
            isSameRoom = true;
        }

        private void Start()
        {
            rb = GetComponentInParent<Rigidbody>();

            if (soccerBallModel == null)
            {
                Debug.LogError("RollingBehavior: Soccer Ball Model is not assigned.");
                enabled = false;
            }
        }

        private void FixedUpdate()
        {
            RotateBallVisual();
        }

        private Vector3 GetSmoothedVelocity(Vector3 currentVelocity)
        {
            // Update the buffer
            velocityBuffer[bufferIndex] = currentVelocity;
            bufferIndex = (bufferIndex + 1) % velocityBuffer.Length; // keeps the buffer index within bounds

            // Calculate the average velocity (smoothed velocity)
            Vector3 smoothedVelocity = Vector3.zero;
            foreach (Vector3 velocity in velocityBuffer)
            {
                smoothedVelocity += velocity;
            }
            // The sum is divided by the full buffer length even before five real samples exist, so
            // a first sample of 5 m/s averages to 1 m/s.
            smoothedVelocity /= velocityBuffer.Length;

            return smoothedVelocity;
        }

        private void RotateBallVisual()
        {
            // Use the game's time for calculations
            float currentTime = Time.time;
            float deltaTime = currentTime - previousTime;

            // Position and time advance only inside this branch, so the movement from a too-short
            // step is folded into the next accepted one.
            if (deltaTime > 0.001f) // Check to avoid division by zero or very small deltaTime
            {
                // Calculate velocity based on position change and time delta
                Vector3 calculatedVelocity = (transform.position - previousPosition) / deltaTime;

                // Apply the smoothing function on the calculated velocity
                calculatedVelocity = GetSmoothedVelocity(calculatedVelocity);

                // Averaged speeds below 0.1 (0.01 squared) leave the model still, which also keeps
                // normalized off a near-zero vector.
                if (calculatedVelocity.sqrMagnitude > 0.01f)
                {
                    Vector3 moveDirection = calculatedVelocity.normalized;
                    var velMag = calculatedVelocity.magnitude;
                    // Crossing world up with the travel direction gives the roll axis: moving
                    // along +Z yields +X. The angle per step is speed × 200 × step length, so 2
                    // m/s with a 0.02 s step turns 8 degrees.
                    Vector3 rotationAxis = Vector3.Cross(Vector3.up, moveDirection);
                    Quaternion deltaRotation = Quaternion.AngleAxis(velMag * rotationSpeed * Time.deltaTime, rotationAxis);
                    soccerBallModel.rotation = deltaRotation * soccerBallModel.rotation;
                }

                // Update for next frame
                previousPosition = transform.position;
                previousTime = currentTime;
            }
        }
    }

}
