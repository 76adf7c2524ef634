/*
 * Measures how far a humanoid agent has advanced along x on a hurdles course and builds its
 * observation vector. FixedUpdate keeps ProgressX as the furthest distance reached past a
 * reference point 5 units behind the starting average position. It shifts that value into a
 * 120-sample history whose oldest entry becomes PastProgressX, and it sets
 * IsNonFootTouchingGround. HurdlesRoomController reads these values to reset stalled or fallen
 * attempts. HandleAttemptStart clears progress and history and sets the reference, leaving it to
 * FixedUpdate when the rig is not yet initialized.
 */
using System.Diagnostics;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using Sirenix.Utilities;
using UnityEngine;
using Unity.MLAgents.Sensors;
using AgentRigHumanoid = GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
using Debug = UnityEngine.Debug;
using Object = System.Object;

namespace GALVOTIA.Video.V011
{
    public class HurdlesTestHandler : AgentHandler
    {
        
        [field: SerializeField] public float ProgressThreshold { get; private set; } = .3f;
        /// <summary>
        /// The value is NaN before any attempt and negative infinity after an attempt starts on an
        /// uninitialized rig; FixedUpdate treats both as unset.
        /// </summary>
        private                       float  startingXPos      = float.NaN;
        public float           StartingXPos => startingXPos;
        public float           ProgressX         { get; private set; }
        public float           PastProgressX     { get; private set; }
        /// <summary>
        /// This is progress across the history window: ProgressX of 6.2 now against 5.8 in the
        /// oldest sample gives 0.4.
        /// </summary>
        public float           DifferenceInProgressX => ProgressX - PastProgressX; 
        
        private float AheadFromStartX;
        
        
        public bool IsNonFootTouchingGround { get; private set; }
        
        float maxPosition     = 100f; //positions scaled from 0 to 100
        float maxVelocity     = 5f; //velocity range 0 to 5m/s (human walking speed is about 1.4m/s)
        float maxFootHeight   = 1f; //foot height range 0 to 1m
        float maxLimbDistance = 1f; //the difference between each limb and the root is 0 to 1
        
        // HISTORY PROGRESSX VARAIBLES
        // keep in mind 1 unit is +- 1 meter, there are 50 frames in a second 
        // 120 history x int: 2.4 seconds @ 50/fps
        private float[] historyProgressX = new float[120];
        private AgentRigHumanoid rig;

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
        }

        public override void HandleAttemptStart()
        {
            ProgressX        = 0f;
            PastProgressX    = 0f;
            for (var i = 0; i < historyProgressX.Length; i++)
            {
                historyProgressX[i] = 0f;
            }
            startingXPos = float.NegativeInfinity; // set to negative infinity to signal invalid
            rig = Agent.Rig as AgentRigHumanoid;
            if (rig == null || !rig.Initialized) return;
            // An average x of 12 gives a reference of 7, so progress starts at 5 rather than 0.
            startingXPos = rig.AvgPosition.x - 5f;
        }

        void FixedUpdate()
        {
            if (!Agent) return;
            rig = Agent.Rig as AgentRigHumanoid;
            if (rig == null || !rig.Initialized) return;
            // This also catches the NaN of a handler that never ran HandleAttemptStart.
            if (float.IsNaN(startingXPos) || startingXPos == float.NegativeInfinity)
            {
                startingXPos = rig.AvgPosition.x - 5f;
                for (var i = 0; i < historyProgressX.Length; i++) // reset history since xprogress changed a lot 
                {
                    historyProgressX[i] = 0f;
                }
            }
            AheadFromStartX = rig.AvgPosition.x - startingXPos;
            // ProgressX is a high-water mark: moving back along x never lowers it, so only new
            // ground counts as progress.
            if (AheadFromStartX > ProgressX)
            {
                ProgressX = AheadFromStartX;
            }
            // SET PAST PROGRESS
            for (var i = 0; i < historyProgressX.Length-1; i++)
            {
                // Every sample moves one slot toward index 0 and the oldest is dropped; after the
                // newest is written at the end, index 0 holds the value from 119 steps earlier.
                // For the first 119 steps after a reset that slot is still 0, so
                // DifferenceInProgressX equals ProgressX during that time.
                historyProgressX[i] = historyProgressX[i+1];
            }
            historyProgressX[historyProgressX.Length-1] = ProgressX;
            PastProgressX = historyProgressX[0];
            
            // The flag is recomputed every step, and the loop stops at the first limb found
            // touching the ground.
            IsNonFootTouchingGround = false;
            foreach (var limb in rig.Limbs)
            {
                // Feet and limbs marked to count as feet may touch the ground; during the first
                // 0.1 s of room time every limb is skipped.
                if (limb.IsFoot || limb.CountAsFootForGroundCollisions) continue;
                if (Agent.roomController.TimeElapsed <=.1f) continue;
                if (limb.IsColliding("ground"))
                {
                    IsNonFootTouchingGround = true;
                    return;
                }
            }

        }

        /// <summary>
        /// Observations are written in this order: distance to the next hurdle row, one-hot
        /// difficulty, scaled velocity and offsets, trunk heading and uprightness, two movement
        /// alignments, then a block per limb.
        /// </summary>
        public override void AddObservation(VectorSensor sensor)
        {
            //PROGRESS DATA
            if (!Agent) return; // to avoid errors in release
            var rig = Agent.Rig as AgentRigHumanoid;
            if (rig == null) return;
            var room = Agent.roomController as HurdlesRoomController;
            if (room == null) return;
            var hurdleManager = room.HurdleManager;
            // Without a hurdle manager or a row ahead, these defaults are observed: 20 units away,
            // easy difficulty.
            var distanceToNextHurdle = 20f;
            var difficulty = HurdleRowData.HurdleDifficulty.Easy;
            if (hurdleManager != null)
            {
                (HurdleRowData hurdle, float distance) = hurdleManager.GetNextHurdleRow(rig.AvgPosition);
                if (hurdle != null)
                {
                    distanceToNextHurdle = distance;
                    difficulty = hurdle.difficulty;
                }
            }
            sensor.AddObservation(distanceToNextHurdle);
            // The one-hot width follows the enum's member count, so adding a difficulty lengthens
            // the vector.
            int n = System.Enum.GetValues(typeof(HurdleRowData.HurdleDifficulty)).Length;
            sensor.AddOneHotObservation((int)difficulty, n);
            sensor.AddObservation(rig.AvgVelocity / maxVelocity); 
            // The room-relative offsets are squeezed into -1..1, z over 5 units and y over 10, so
            // a height of 2.5 above the origin gives 0.25 and 15 gives 1.
            sensor.AddObservation(Mathf.Clamp((rig.AvgPosition.z - Agent.roomController.Origin.position.z) / 5, -1, 1));
            sensor.AddObservation(Mathf.Clamp((rig.AvgPosition.y - Agent.roomController.Origin.position.y) / 10, -1, 1));
            
            var trunkLimb = rig.GetMainLimbs().FirstOrDefault();
            if (trunkLimb == null) return;
            sensor.AddObservation(trunkLimb.transform.forward);
            sensor.AddObservation(rig.IsUpright(.866f)); // 30 degrees from forward
            
            Vector3 movementDirection = rig.AvgVelocity.normalized;
            Vector3 posXDirection = Vector3.right;
            // The value is 1 when moving straight along +x, the axis progress is measured on, and
            // -1 when moving straight back.
            sensor.AddObservation(Vector3.Dot(movementDirection, posXDirection));
            
            Vector3 limbForwardDirection = trunkLimb.transform.forward;
            // This compares motion with the direction the trunk faces, giving 1 when moving
            // straight ahead of it.
            sensor.AddObservation(Vector3.Dot(movementDirection, limbForwardDirection));
            

            foreach (var limb in rig.Limbs)
            {
                sensor.AddObservation((limb.transform.position - trunkLimb.transform.position)/maxLimbDistance);
                sensor.AddObservation(limb.JointAngle);
                sensor.AddObservation(limb.Rigidbody.linearVelocity);
                sensor.AddObservation(limb.Rigidbody.angularVelocity);
                sensor.AddObservation(limb.Strength / limb.MaxStrength);
                // Fatigue is added only for limbs that have it, and feet add two more values, so
                // the size of each limb's block varies.
                if (limb.HasLimbFatigue(out var limbFatigue))
                {
                    sensor.AddObservation(limbFatigue.Fatigue);
                }

                if (limb.LimbType == LimbType.Foot)
                {
                    sensor.AddObservation(limb.IsGrounded);
                    // Height above the ground is capped to 0..1 m: 0.4 stays 0.4 and 1.5 becomes
                    // 1.
                    sensor.AddObservation(Mathf.Clamp(limb.GetVerticalGroundDistance(out _) / maxFootHeight, 0, 1));
                }
            }

        }

        public override int GetPriority()
        {
            return 10;
        }
        
 
    }
}
