/*
 * Collects per-agent dodgeball observations and the counters that the reward module reads.
 * Initialize builds one DodgeballData per ball in the agent's room, filtered to its ghost instance
 * when the agent is instanced. UpdateData refreshes every entry at attempt start and on each fixed
 * update, then derives how many balls are on the agent's side, the three nearest balls and the
 * ball nearest any opponent. AddObservation writes the agent's own state and, in ROOM_1, ball
 * blocks padded to a fixed length. DodgeballRewards pays and clears the flags set here and by
 * GrabbedBall and ThrewBall, while DodgeballRoom.HitHappened raises agentsHit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scene;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class DodgeballHandler : AgentHandler
    {
        /// <summary>
        /// Set on the component; it decides which ball blocks go into the observation, here and in
        /// KaiHandler.
        /// </summary>
        public enum Room
        {
            ROOM_1,
            ROOM_2,
            ROOM_3,
            ROOM_4
        }

        public int TimesBallGrabbed { get; private set; }
        public int TimesAirBallThrown { get; private set; }
        public DodgeballData[] AllDodgeballData { get; private set; }
        public DodgeballData[] ClosestDodgeballs { get; private set; }
        public DodgeballData ClosestDodgeballToOpponent { get; private set; }

        public Room room;

        public bool canJump;
        public bool holdingBall;
        public int numBallsOnMySide;
        public int numBalls;
        public int lastMovementValue;
        public int agentsHit;
        public bool airBallThrownFlag;
        public bool ballGrabbedFlag;
        public bool movementChangeFlag;

        public override int GetPriority()
        {
            return 0;
        }

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);

            // AllDodgeballData is only built when the agent's room is a DodgeballRoom; otherwise
            // it stays unset and only a warning is logged.
            if (a.roomController is DodgeballRoom dodgeballRoom)
            {
                // Ball order follows the room's child order, so the data indices match the
                // Dodgeballs list or its instance-filtered subset.
                List<Transform> dodgeballTransforms = GetDodgeballsInThisInstance(dodgeballRoom)
                    .Select(ball => ball.transform).ToList();

                int num = dodgeballTransforms.Count;
                AllDodgeballData = new DodgeballData[num];
                int index = 0;
                foreach (Transform t in dodgeballTransforms)
                {
                    AllDodgeballData[index] = new DodgeballData();
                    AllDodgeballData[index].InitializeBallData(a, t);
                    index++;
                }
            }

            else
            {
                Debug.LogWarning("You're using the dodgeball handler on an agent that isn't in a dodgeball room!");
            }
        }

        private void UpdateData()
        {
            numBallsOnMySide = 0;
            // numBallsOnMySide restarts at zero, so it reflects only the sides recorded in this
            // update.
            numBalls = AllDodgeballData.Count();

            foreach (DodgeballData d in AllDodgeballData)
            {
                d.UpdateBallData(Agent);
                if (d.BallOnMySide)
                {
                    numBallsOnMySide++;
                }
            }

            // Takes up to three balls, nearest first; with two balls the array has two entries,
            // which AddObservation pads.
            ClosestDodgeballs = AllDodgeballData.OrderBy(obj => obj.DistanceToBall).Take(3).ToArray();

            // Ranks each ball by its clamped distance to its nearest opponent; FirstOrDefault
            // gives null when there are no balls.
            ClosestDodgeballToOpponent = AllDodgeballData.OrderBy(obj => obj.OpponentDistanceToBall).FirstOrDefault();

            canJump = Agent.isGrounded;
            holdingBall = Agent.isHolding;

            // A change counts only when the previous value was nonzero and differs: 2 then 1 sets
            // the flag, 0 then 1 does not. The flag stays set until DodgeballRewards clears it.
            if (lastMovementValue != 0)
            {
                if (lastMovementValue != Agent.Abilities.GetAbility<CubeMovementAbility>().lastMovementValue)
                {
                    movementChangeFlag = true;
                }
            }

            // Stored after the comparison, so the next update compares against this value.
            lastMovementValue = Agent.Abilities.GetAbility<CubeMovementAbility>().lastMovementValue;
        }

        public override void HandleAttemptStart()
        {
            // Per-attempt counters are cleared before the first refresh, so rewards start from
            // zero in each attempt.
            ballGrabbedFlag = false;
            airBallThrownFlag = false;
            movementChangeFlag = false;
            TimesBallGrabbed = 0;
            TimesAirBallThrown = 0;
            agentsHit = 0;

            UpdateData();
        }

        public override void HandleFixedUpdate()
        {
            UpdateData();
        }

        public override void AddObservation(VectorSensor sensor)
        {
            // These three values come first in every room: grounded, holding and the last movement
            // value.
            sensor.AddObservation(canJump);
            sensor.AddObservation(holdingBall);
            sensor.AddObservation(lastMovementValue);

            if (room == Room.ROOM_1)
            {
                // With exactly one ball this writes one block of 11 values; any other count writes
                // exactly three blocks, real ones first and then empty padding, for 33 values.
                // Rooms other than ROOM_1 add no ball data here.
                if (AllDodgeballData.Count() == 1)
                {
                    AllDodgeballData[0].AddObservation(sensor);
                }
                else
                {
                    // Example: two balls give amountToFill 1, so one empty block follows the two
                    // real ones.
                    int amountToFill = 3 - ClosestDodgeballs.Length;

                    foreach (DodgeballData obs in ClosestDodgeballs)
                    {
                        obs.AddObservation(sensor);
                    }

                    for (int i = 0; i < amountToFill; i++)
                    {
                        DodgeballData.AddEmptyObservation(sensor);
                    }
                }
            }
        }

        public void GrabbedBall()
        {
            ballGrabbedFlag = true;
            TimesBallGrabbed += 1;
        }

        public void ThrewBall(bool isGrounded)
        {
            // Only throws made while airborne are counted.
            if (isGrounded == false)
            {
                airBallThrownFlag = true;
                TimesAirBallThrown += 1;
            }
        }

        private List<Dodgeball> GetDodgeballsInThisInstance(DodgeballRoom dodgeballRoom)
        {
            if (Agent.IsInstanced)
            {
                // For an instanced agent, only balls whose GhostVisualizationEntity matches its
                // instance id are kept, so each ball must carry that component.
                return dodgeballRoom.Dodgeballs
                    .Where(b => b.GetComponent<GhostVisualizationEntity>()
                        .CompareInstance(Agent.GhostEntity.InstanceID))
                    .ToList();
            }

            return dodgeballRoom.Dodgeballs;
        }

        /// <summary>
        /// Cached view of one ball relative to one agent, refreshed by UpdateBallData and written
        /// as 11 observation values.
        /// </summary>
        public class DodgeballData
        {
            public Transform ballTransform;
            public List<GALVOTIAAgentController> opponentControllers;
            public Rigidbody ballRigidbody;
            public Dodgeball dodgeballScript;

            public Vector3 DirectionToBall { get; private set; }
            public float OpponentDistanceToBall { get; private set; }
            public float DistanceToBall { get; private set; }
            public Vector3 BallMovementDirection { get; private set; }
            public float BallSpeed { get; private set; }
            public float DangerScore { get; private set; }
            public bool BallIsLethal { get; private set; }
            public bool BallOnMySide { get; private set; }

            public void InitializeBallData(GALVOTIAAgentController a, Transform ball)
            {
                ballTransform = ball;
                ballRigidbody = ball.GetComponent<Rigidbody>();
                dodgeballScript = ball.GetComponent<Dodgeball>();

                // Opponents are found by name: an Albert agent watches every Kai, and any other
                // agent watches every Albert.
                if (a.AgentName == "Albert")
                {
                    opponentControllers = a.roomController.Helper.GetAgentsByName("Kai", true);
                }
                else
                {
                    opponentControllers = a.roomController.Helper.GetAgentsByName("Albert", true);
                }
            }

            public void UpdateBallData(GALVOTIAAgentController a)
            {
                // Uses the agent's local space and is normalized, so only the direction remains.
                DirectionToBall = a.transform.InverseTransformPoint(ballTransform.position).normalized;
                // A distance is never negative, so the clamp only caps it at 8: a ball 12 units
                // away reads 8.
                DistanceToBall = Mathf.Clamp(Vector3.Distance(a.transform.position, ballTransform.position), -8f, 8f);

                // The nearest opponent decides the value; Min throws if the opponent list is
                // empty.
                OpponentDistanceToBall = opponentControllers.Min(opponentController =>
                    Mathf.Clamp(Vector3.Distance(opponentController.transform.position, ballTransform.position), -8f,
                        8f));

                // A still ball normalizes to the zero vector, which gives a zero direction and a
                // DangerScore of 0.
                BallMovementDirection =
                    a.transform.InverseTransformDirection(ballRigidbody.linearVelocity.normalized);
                BallSpeed = ballRigidbody.linearVelocity.magnitude;
                // Ranges from -1 to 1 and is -1 when the ball moves straight at the agent: a ball
                // ahead at (0,0,1) moving along (0,0,-1) scores -1, and one moving away scores 1.
                DangerScore = Vector3.Dot(DirectionToBall, BallMovementDirection);

                BallIsLethal = dodgeballScript.isLethal;

                if (a.AgentName == "Albert")
                {
                    // The side comes from the last DodgeballSide trigger the ball entered.
                    BallOnMySide = dodgeballScript.side == Dodgeball.Side.ALBERT;
                }
                else
                {
                    BallOnMySide = dodgeballScript.side == Dodgeball.Side.KAI;
                }
            }

            public void AddObservation(VectorSensor sensor)
            {
                // The order and count must match AddEmptyObservation: 3+1+3+1+1+1+1 values.
                sensor.AddObservation(DirectionToBall);
                sensor.AddObservation(DistanceToBall);
                sensor.AddObservation(BallMovementDirection);
                sensor.AddObservation(BallSpeed);
                sensor.AddObservation(DangerScore);
                sensor.AddObservation(BallIsLethal);
                sensor.AddObservation(BallOnMySide);
            }

            public static void AddEmptyObservation(VectorSensor sensor)
            {
                // Padding uses zero vectors and zero values but writes true for both the lethal
                // flag and the own-side flag.
                sensor.AddObservation(Vector3.zero);
                sensor.AddObservation(0f);
                sensor.AddObservation(Vector3.zero);
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);
                sensor.AddObservation(true);
                sensor.AddObservation(true);
            }
        }
    }
}
