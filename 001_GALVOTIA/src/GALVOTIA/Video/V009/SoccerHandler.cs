/*
 * Turns the state of a soccer match into the vector observations one agent sees, and keeps
 * per-episode reward and custom-data tracking alongside them. Initialize finds the soccer room and
 * builds one SoccerBallData and two GoalData helpers, choosing the target and defend goal by agent
 * name. Each fixed update, HandleFixedUpdate shifts the agent's previous and current position and
 * ball distance, then UpdateData recomputes every observation, and AddObservation writes those
 * cached values to the sensor in a fixed order. The nested helpers read the handler's position
 * history and the other helpers' transforms, so Initialize must run before any update, and the
 * history must be refreshed before UpdateData. OnReset sends the reward and custom-data totals
 * out, keeps a text summary of the finished episode and re-seeds the history.
 */
using UnityEngine;
using GALVOTIA.Scene;
using Unity.MLAgents.Sensors;

/// <summary>
/// Keeps track of all soccer observations that the agent will use for decision making.
/// </summary>
namespace GALVOTIA.Video.V009 
{
    /// <summary>
    /// Handles the collection of all the agent's soccer data.
    /// </summary>
    public class SoccerHandler : AgentHandler, IResettable
    {
        #region Observation Data

        //Observation clamp distance in meters. Need this to scale observation values between -1 and 1
        public static float ObservationClampDistance = 15;
        //How accurate you want decimal values to be
        public static int ObservationRoundToDecimalPoints = 3;

        #endregion

        #region Custom Data

        [Header("Agent State Data")]
        public bool jumpedFlag = false;
        /// <summary>
        /// Rig position at the previous and current fixed update. HandleFixedUpdate moves current
        /// into last before reading the new position, and SoccerBallData uses the difference as the
        /// step just taken.
        /// </summary>
        public Vector3 lastPosition = Vector3.zero;
        public Vector3 currentPosition = Vector3.zero;
        /// <summary>
        /// Raw agent-to-ball distance in meters for the previous and current fixed update, not
        /// scaled. Their difference feeds AgentChangeInDistanceToBall, and both are zeroed in
        /// OnReset.
        /// </summary>
        public float lastDistanceToBall = 0;
        public float currentDistanceToBall = 0;
        /// <summary>
        /// Cleared in OnReset, so the flag covers one episode at a time.
        /// </summary>
        public bool alreadyRewardedHitGoalPost = false;

        [Header("Custom Data")] 
        public SoccerAgentCustomDataTracker soccerAgentCustomDataTracker;

        #endregion

        #region Track Reward Data

        [Header("Total Reward Tracker")]
        public TotalRewardTracker totalRewardTracker;
        /// <summary>
        /// Text summary of the finished episode's rewards. OnReset builds it before the tracker is
        /// cleared, and GetRewardsAsString shows it.
        /// </summary>
        public string lastEpisodeTotalRewards = "";

        #endregion
        
        #region Agent Observation Data

        [Header("Environment Observations")]
        public float remainingTime;

        [Header("Self Observations")]
        public bool moveForward;
        public bool moveNone;
        public bool rotateLeft;
        public bool rotateRight;
        public bool rotateNone;
        /// <summary>
        /// canDash is true only when the dash cooldown fraction is exactly 0, while dashCoolDown
        /// holds the fraction itself.
        /// </summary>
        public bool canDash;
        public float dashCoolDown;
        /// <summary>
        /// Refreshed and observed only when the room is ROOM_2; in other rooms it keeps its last
        /// value.
        /// </summary>
        public bool communcationColliderOn;

        [Header("Kick Observations")] 
        public bool canKick;
        public bool ballInKickBox;
        public float kickStrength;
        /// <summary>
        /// Kick direction expressed in the agent rig's local space.
        /// </summary>
        public Vector3 kickForceDirection = Vector3.zero;
        /// <summary>
        /// Dot product of the kick direction and the ball-to-goal direction, both flattened to the
        /// ground plane. It reads 1 when the kick points straight at the goal, 0 when it points
        /// across it and -1 when it points away.
        /// </summary>
        public float kickBallTargetGoalAlinement;
        public float kickBallDefendGoalAlinement;

        #endregion

        //Scripts cached data
        public SoccerBallData soccerBallData { get; private set; }
        /// <summary>
        /// Created in Initialize only when the agent is in a SoccerRoom; otherwise they stay null.
        /// </summary>
        public GoalData targetGoalData { get; private set; }
        public GoalData defendGoalData { get; private set; }

        [Header("Ray Perception Sensors")]
        public RayPerceptionSensorComponent3D AlbertGoalRaycasts;
        public RayPerceptionSensorComponent3D KaiGoalRaycasts;
        public RayPerceptionSensorComponent3D FrontBallRaycasts;
        public RayPerceptionSensorComponent3D BackBallRaycasts;

        /// <summary>
        /// Both are filled in Initialize. room decides whether the ROOM_2-only observation is
        /// collected and sent.
        /// </summary>
        public Room room;
        public SoccerRoom soccerRoom;

        /// <summary>
        /// Calculates different range so we can scale the observations into reasonable ranges
        /// </summary>
        /// <returns></returns>
        public float GetObservationScaledFixedDeltaTime()
        {
            // With a fixed timestep of 0.02 s this gives 0.1, the divisor for
            // AgentSpeedTowardsBall, so a 0.04 m step towards the ball reads 0.4.
            float scale = 5f;
            return Time.fixedDeltaTime * scale;
        }

        /// <summary>
        /// Round value to X amount of decimalpoints
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static float RoundToDecimal(float value, int decimals)
        {
           return value;
        }

        /// <summary>
        /// Round a value to default number of decimal points
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float RoundObservation(float value)
        {
            return RoundToDecimal(value, ObservationRoundToDecimalPoints);
        }

        #region Agent

        public override int GetPriority()
        {
            return 0;
        }

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);

            // The as cast leaves soccerRoom null when the room controller is not a SoccerRoom,
            // which sends control to the warning branch.
            soccerRoom = a.roomController as SoccerRoom;
            
            if (soccerRoom != null)
            {
                // The room's version decides the observation layout.
                room = (Room)soccerRoom.room;
                // The ball helper is made before the goal helpers but reads their transforms only
                // later, in UpdateBallData, so all three must exist before the first update.
                soccerBallData = new();
                soccerBallData.InitializeBallData(a, soccerRoom.SoccerBall.transform);

                targetGoalData = new();
                defendGoalData = new();

                // The target and defend goals are swapped between the two agent names. For any
                // other name both GoalData objects exist but keep a null goalTransform.
                if (a.AgentName == "Albert")
                {
                    targetGoalData.InitializeGoalData(a, soccerRoom.albertTargetGoal.transform);
                    defendGoalData.InitializeGoalData(a, soccerRoom.kaiTargetGoal.transform);
                }
                else if (a.AgentName == "Kai")
                {
                    targetGoalData.InitializeGoalData(a, soccerRoom.kaiTargetGoal.transform);
                    defendGoalData.InitializeGoalData(a, soccerRoom.albertTargetGoal.transform);
                }
            }
            else 
            {
                Debug.LogWarning("You're using the soccer handler on an agent that isn't in a soccer room!");
            }

            // The trackers are built even without a soccer room, so OnReset can flush them either
            // way.
            totalRewardTracker = new TotalRewardTracker();
            totalRewardTracker.SetUp();
            
            soccerAgentCustomDataTracker = new SoccerAgentCustomDataTracker();
            soccerAgentCustomDataTracker.SetUp(this);
        }

        /// <summary>
        /// Reset handler data
        /// </summary>
        public void OnReset()
        {
            // OnReset can be reached before Initialize has assigned Agent, and in that case
            // nothing is reset.
            if(Agent == null) return;
            
            #region Debug Data
            
            jumpedFlag = false;
            // Last and current position are set to the same point and both ball distances to 0. As
            // a result, the UpdateData call at the end of OnReset computes zero movement towards
            // the ball.
            lastPosition = Agent.Rig.transform.position;
            currentPosition = Agent.Rig.transform.position;
            lastDistanceToBall = 0;
            currentDistanceToBall = 0;
            alreadyRewardedHitGoalPost = false;

            // The summary and the send must come before ResetTracker, which clears the totals they
            // read.
            lastEpisodeTotalRewards = "Cumulative Reward: " + totalRewardTracker.GetCumulativeReward() + "\n";
            lastEpisodeTotalRewards += totalRewardTracker.GetRewardTotalsString(true);
            totalRewardTracker.SendTotalRewardsToTensorboard(Agent);
            totalRewardTracker.ResetTracker();
            
            // Custom data follows the same order: send first, then clear.
            soccerAgentCustomDataTracker.SendCustomDataToTensorboard(Agent);
            soccerAgentCustomDataTracker.ResetCustomData();
            
            #endregion
            
            //Update Data
            UpdateData();
        }

        public override void HandleFixedUpdate()
        {
            //custom data
            lastPosition = currentPosition;
            // Last values are shifted and new ones read before UpdateData, because SoccerBallData
            // reads this history to measure the step just taken.
            currentPosition = Agent.Rig.transform.position;
            
            lastDistanceToBall = currentDistanceToBall;
            // This is in meters, unlike AgentDistanceToBall, which is clamped to 15 and then
            // divided by 15.
            currentDistanceToBall = Vector3.Distance(Agent.Rig.transform.position, soccerBallData.ballTransform.position);
            
            //update observations data
            UpdateData();
            
            //custom data tracking
            soccerAgentCustomDataTracker.HandleFixedUpdateCustomDataCalculation();
        }
        
        #endregion

        #region Observation Data

        /// <summary>
        /// Recomputes every cached observation from the room timer, the agent's abilities, the ball
        /// and both goals; AddObservation only reads what this leaves behind. The agent must carry
        /// each ability looked up here. remainingTime is the fraction of the timer left, for
        /// example 30 of 120 seconds gives 0.25.
        /// </summary>
        void UpdateData()
        {
            //Environment observations
            remainingTime = RoundObservation(soccerRoom.timerTimeRemaining / soccerRoom.MaxTimerTime);

            //Self observations
            CubeMovementSoccer moveAbility = Agent.Abilities.GetAbility<CubeMovementSoccer>();
            GALVOTIA.Agent.Abilities.CubeRotateAbility rotateAbility = Agent.Abilities.GetAbility<GALVOTIA.Agent.Abilities.CubeRotateAbility>();
            Dash dashAbility = Agent.Abilities.GetAbility<Dash>();
            SoccerCommunicate communicateAbility = Agent.Abilities.GetAbility<SoccerCommunicate>();

            // Only the FORWARD and NONE movement values get their own flag, so any other value
            // leaves both false.
            moveForward = moveAbility.lastMovementValue == CubeMovementSoccer.FORWARD;
            moveNone = moveAbility.lastMovementValue == CubeMovementSoccer.NONE;

            // One of the three rotate flags is true when lastRotateValue is LEFT, RIGHT or NONE;
            // any other value leaves all three false.
            rotateLeft = rotateAbility.lastRotateValue == GALVOTIA.Agent.Abilities.CubeRotateAbility.LEFT;
            rotateRight = rotateAbility.lastRotateValue == GALVOTIA.Agent.Abilities.CubeRotateAbility.RIGHT;
            rotateNone = rotateAbility.lastRotateValue == GALVOTIA.Agent.Abilities.CubeRotateAbility.NONE;

            // The comparison with 0 is exact, so a cooldown that has not fully run down still
            // reads as unable to dash.
            canDash = dashAbility.RemainingCoolDownTime01 == 0;
            dashCoolDown = RoundObservation(dashAbility.RemainingCoolDownTime01);

            if (room == Room.ROOM_2)
            {
                communcationColliderOn = communicateAbility.communicationColliderOn;
            }

            //Kick Data
            Kick kickAbility = Agent.Abilities.GetAbility<Kick>();
            // Called on the same ability before the kick fields below are read from it.
            kickAbility.GetKickValues();
            
            canKick = kickAbility.RemainingCoolDownTime01 == 0;
            ballInKickBox = kickAbility.BallInKickBox();
            kickStrength = kickAbility.rawValStrength;
            // InverseTransformVector turns the world-space kick direction into the rig's local
            // frame, and the result is affected by the rig's scale.
            kickForceDirection = Agent.Rig.transform.InverseTransformVector(kickAbility.GetKickForceDirection());

            Vector3 kickDir = kickAbility.GetKickForceDirection();
            Vector3 ballToTargetGoal = targetGoalData.goalTransform.position - soccerBallData.ballTransform.position;
            Vector3 ballToDefendGoal = defendGoalData.goalTransform.position - soccerBallData.ballTransform.position;

            // Zeroing y before normalizing compares only ground-plane headings. A vertical or zero
            // kick direction normalizes to zero and gives 0.
            kickBallTargetGoalAlinement = RoundObservation(Vector3.Dot(new Vector3(kickDir.x, 0, kickDir.z).normalized, new Vector3(ballToTargetGoal.x, 0, ballToTargetGoal.z).normalized));
            kickBallDefendGoalAlinement = RoundObservation(Vector3.Dot(new Vector3(kickDir.x, 0, kickDir.z).normalized, new Vector3(ballToDefendGoal.x, 0, ballToDefendGoal.z).normalized));

            //Soccer Ball Data
            soccerBallData.UpdateBallData(Agent);
            
            if (FrontBallRaycasts != null)
            {
                // Mathf.Lerp clamps t to 0..1, and AgentDistanceToBall is already scaled to 0..1.
                // A scaled distance of 0.6 gives t = 0.5 and a radius of 1, and any scaled
                // distance at or below 0.1 gives a radius of 0.
                FrontBallRaycasts.SphereCastRadius = Mathf.Lerp(0, 2, (soccerBallData.AgentDistanceToBall - 0.1f) / 1);
            }

            if (BackBallRaycasts != null)
            {
                // Here t is the scaled distance itself. For example, 0.5 gives 0.1 + 0.5 × 2.9 =
                // 1.55, and the radius reaches 3 when the ball is 15 m or more away.
                BackBallRaycasts.SphereCastRadius = Mathf.Lerp(0.1f, 3f, soccerBallData.AgentDistanceToBall / 1);
            }

            //Goal data
            targetGoalData.UpdateGoalData(Agent);

            if (AlbertGoalRaycasts != null)
            {
                if (Agent.AgentName == "Kai")
                {
                    // Goal sensor radii follow the same pattern with a cap of 1.5, so a scaled
                    // goal distance of 0.6 gives t = 0.5 and a radius of 0.75. The agent name
                    // decides which of the two goal sensors follows the target-goal distance and
                    // which follows the defend-goal distance.
                    AlbertGoalRaycasts.SphereCastRadius = Mathf.Lerp(0, 1.5f, (targetGoalData.AgentDistanceToGoal - 0.1f) / 1); 
                }
                else if (Agent.AgentName == "Albert")
                {
                    KaiGoalRaycasts.SphereCastRadius = Mathf.Lerp(0, 1.5f, (targetGoalData.AgentDistanceToGoal - 0.1f) / 1);
                }
            }

            // Updated before the block below, so the radius set there uses this step's defend-goal
            // distance.
            defendGoalData.UpdateGoalData(Agent);

            if (KaiGoalRaycasts != null)
            {
                if (Agent.AgentName == "Kai")
                {
                    KaiGoalRaycasts.SphereCastRadius = Mathf.Lerp(0, 1.5f, (defendGoalData.AgentDistanceToGoal - 0.1f) / 1);
                }
                else if (Agent.AgentName == "Albert")
                {
                    AlbertGoalRaycasts.SphereCastRadius = Mathf.Lerp(0, 1.5f, (defendGoalData.AgentDistanceToGoal - 0.1f) / 1);
                }
            }
        }
        
        /// <summary>
        /// Adds the handlers observations
        /// </summary>
        /// <param name="sensor"></param>
        public override void AddObservation(VectorSensor sensor)
        {
            //Environment observations
            sensor.AddObservation(remainingTime);

            //Self observation
            sensor.AddObservation(moveForward);
            // Each bool is added as a single value.
            sensor.AddObservation(moveNone);

            sensor.AddObservation(rotateLeft);
            sensor.AddObservation(rotateRight);
            sensor.AddObservation(rotateNone);

            sensor.AddObservation(canDash);
            sensor.AddObservation(dashCoolDown);

            // ROOM_2 adds one value here, so the vector is 41 values in that room and 40
            // elsewhere. The count is 1 environment, 7 self, 7 kick (the direction counts as 3),
            // 15 ball and 5 per goal. The order must stay in step with the layout the policy is
            // trained on.
            if (room == Room.ROOM_2)
            {
                sensor.AddObservation(communcationColliderOn);
            }

            //Kick observation
            sensor.AddObservation(canKick);
            sensor.AddObservation(ballInKickBox);
            sensor.AddObservation(kickStrength);
            // A Vector3 contributes three values.
            sensor.AddObservation(kickForceDirection);
            sensor.AddObservation(kickBallTargetGoalAlinement);
                                                     
            //Soccer ball data
            soccerBallData.AddObservation(sensor);

            //Target goal data
            targetGoalData.AddObservation(sensor);

            //Defend goal data
            defendGoalData.AddObservation(sensor);
        }

        #endregion

        /// <summary>
        /// Builds a readable dump of the cached values with bold rich-text section titles. It reads
        /// only what UpdateData last stored, and the ball and goal sections come from the nested
        /// helpers.
        /// </summary>
        public string GetObservationsAsString()
        {
            string s = "";

            s += "<b>Environment Observations</b>\n";
            s += "Remaining Time: " + remainingTime + " \n";
            s += "\n";

            s += "<b>Self Observations</b>\n";
            s += "Move Forward: " + moveForward + " \n";
            s += "Move None: " + moveNone + " \n";
            s += "Rotate Left: " + rotateLeft + " \n";
            s += "Rotate Right: " + rotateRight + " \n";
            s += "Rotate None: " + rotateNone + " \n";
            s += "Can Dash: " + canDash + " \n";
            s += "Dash Cool Down: " + dashCoolDown + "\n";

            if (room == Room.ROOM_2)
            {
                s += "Communication Collider On: " + communcationColliderOn + "\n";
            }

            s += "\n";

            s += "<b>Kick Observations</b>\n";
            s += "Can Kick: " + canKick + " \n";
            s += "Ball In Kick Box: " + ballInKickBox + " \n";
            s += "Kick Strength: " + kickStrength + " \n";
            s += "Kick Force: " + kickForceDirection + " \n";
            s += "Kick Ball And Target Goal Alinement: " + kickBallTargetGoalAlinement + "\n";
            s += "\n";

            s += "<b>Soccer Ball Observations</b>\n";
            s += soccerBallData.GetObservationsAsString();
            s += "\n";

            s += "<b>Target Goal Observations</b>\n";
            s += targetGoalData.GetObservationsAsString();
            s += "\n";

            s += "<b>Defend Goal Observations</b>\n";
            s += defendGoalData.GetObservationsAsString();
            s += "\n";

            return s;
        }

        /// <summary>
        /// Shows the running totals of the current episode first, then the summary OnReset saved
        /// from the previous one.
        /// </summary>
        public string GetRewardsAsString()
        {
            string s = "";
            
            s += totalRewardTracker.GetRewardTotalsString(true);
            s += "\n";
            
            s += AIDevDebug.AddSectionTitle(Agent.AgentName + "'s Last Episode Rewards");
            s += lastEpisodeTotalRewards;
            
            return s;
        }
        
        #region Soccer Ball Data

        /// <summary>
        /// Holds the ball observations for one agent. It reads the owning handler's position
        /// history and both goal transforms, so UpdateBallData must run after the handler shifts
        /// its history and after both goals are initialized.
        /// </summary>
        public class SoccerBallData
        {
            public SoccerHandler soccerHandler;
            public Transform ballTransform;
            public Rigidbody ballRigidbody;
            public SoccerBall soccerBallScript;
            
            public Vector3 AgentDirectionToBall { get; private set; }
            public float AgentDistanceToBall { get; private set; }
            public float AgentChangeInDistanceToBall { get; private set; }
            public float AgentSpeedTowardsBall { get; private set; }
            public Vector3 BallMovementDirection { get; private set; }
            public float BallSpeed { get; private set; }
            public float BallHeight { get; private set; }
            private bool AgentIsClosestToBall 
            { 
                set
                {
                    _agentIsClosestToBall = value;
                }
            } //this is just so we dont assign it directly
            private bool _agentIsClosestToBall;
            /// <summary>
            /// Compares agent names, so it is true whenever the closest agent has this agent's
            /// name, including the agent itself.
            /// </summary>
            public bool AllyTeamControlsBall { get; private set; }
            /// <summary>
            /// These are divided by 15 but not clamped, so a ball 30 m from a goal reads 2.
            /// </summary>
            public float BallDistanceToTargetGoal { get; private set; }
            public float BallDistanceToDefendGoal { get; private set; }
            public float AgentBallTargetGoalAlinement { get; private set; }
            public float AgentBallDefendGoalAlinement { get; private set; }

            public void InitializeBallData(GALVOTIAAgentController a, Transform ball)
            {
                // Looks up the SoccerHandler among the agent's children instead of taking it as an
                // argument.
                soccerHandler = a.GetComponentInChildren<SoccerHandler>();
                ballTransform = ball;
                ballRigidbody = ball.GetComponent<Rigidbody>();
                soccerBallScript = ball.GetComponent<SoccerBall>();
                
            }

            /// <summary>
            /// Update soccer ball data
            /// </summary>
            /// <param name="a"></param>
            public void UpdateBallData(GALVOTIAAgentController a)
            {
                Transform agentTransform = a.Rig.transform;
                Vector3 agentPos = agentTransform.position; 

                // InverseTransformPoint puts the ball in the rig's local frame before normalizing,
                // so the direction is relative to the way the agent faces.
                AgentDirectionToBall = agentTransform.InverseTransformPoint(ballTransform.position).normalized;
                // Clamped to 15 m and then scaled, so 6 m gives 0.4 and 20 m gives 1.
                AgentDistanceToBall = RoundObservation(Mathf.Clamp(Vector3.Distance(agentPos, ballTransform.position), 0f, ObservationClampDistance) / ObservationClampDistance);

                Vector3 change = (soccerHandler.currentPosition - soccerHandler.lastPosition);
                Vector3 directionFromAgentToBall = (ballTransform.position - agentPos);
                // Positive while the agent closes in. The drop in distance is divided by moveSpeed
                // / 60. With moveSpeed 6 that divisor is 0.1, so closing 0.05 m in one step reads
                // 0.5.
                AgentChangeInDistanceToBall = RoundObservation(-1f * (soccerHandler.currentDistanceToBall - soccerHandler.lastDistanceToBall) / (soccerHandler.Agent.moveSpeed / 60));
                // Projects the step the agent just took onto the direction to the ball, then
                // divides by the scaled timestep from GetObservationScaledFixedDeltaTime.
                AgentSpeedTowardsBall = RoundObservation(Vector3.Dot(change, directionFromAgentToBall.normalized) / soccerHandler.GetObservationScaledFixedDeltaTime());

                // Normalizing first means a ball at rest gives a zero direction. BallSpeed carries
                // the magnitude, for example 5 m/s reads 0.5.
                BallMovementDirection = agentTransform.InverseTransformDirection(ballRigidbody.linearVelocity.normalized);
                BallSpeed = RoundObservation(ballRigidbody.linearVelocity.magnitude / 10);
                // The height is the ball's y in the rig's local frame, so it is measured from the
                // agent, not from the floor.
                BallHeight = RoundObservation(agentTransform.InverseTransformPoint(ballTransform.position).y);

                // When no closest agent is set, AllyTeamControlsBall keeps its value from the last
                // update.
                if (soccerHandler.soccerRoom.closestAgentToBall != null)
                {
                    AgentIsClosestToBall = soccerHandler.soccerRoom.closestAgentToBall == soccerHandler.Agent;
                    AllyTeamControlsBall = soccerHandler.soccerRoom.closestAgentToBall.AgentName == soccerHandler.Agent.AgentName;
                }

                BallDistanceToTargetGoal = RoundObservation(Vector3.Distance(ballTransform.position, soccerHandler.targetGoalData.goalTransform.position) / ObservationClampDistance);
                BallDistanceToDefendGoal = RoundObservation(Vector3.Distance(ballTransform.position, soccerHandler.defendGoalData.goalTransform.position) / ObservationClampDistance);

                Vector3 agentToBallDir = (ballTransform.position - agentPos).normalized;
                Vector3 ballToTargetGoalDir = (soccerHandler.targetGoalData.goalTransform.position - ballTransform.position).normalized;
                Vector3 ballToDefendGoalDir = (soccerHandler.defendGoalData.goalTransform.position - ballTransform.position).normalized;

                // Reads 1 when agent, ball and goal lie in a line with the ball between the agent
                // and the goal. Reads -1 when the ball-to-goal direction points back towards the
                // agent.
                AgentBallTargetGoalAlinement = RoundObservation(Vector3.Dot(agentToBallDir, ballToTargetGoalDir));
                AgentBallDefendGoalAlinement = RoundObservation(Vector3.Dot(agentToBallDir, ballToDefendGoalDir));
            }

            
            /// <summary>
            /// Adds 15 values: two direction vectors of three each and nine scalars, in the order
            /// shown.
            /// </summary>
            public void AddObservation(VectorSensor sensor)
            {
                sensor.AddObservation(AgentDirectionToBall);
                sensor.AddObservation(AgentDistanceToBall);
                sensor.AddObservation(AgentChangeInDistanceToBall);
                sensor.AddObservation(AgentSpeedTowardsBall);
                
                sensor.AddObservation(BallMovementDirection);
                sensor.AddObservation(BallSpeed);
                sensor.AddObservation(BallHeight);

                sensor.AddObservation(BallDistanceToTargetGoal);
                sensor.AddObservation(BallDistanceToDefendGoal);

                sensor.AddObservation(AgentBallTargetGoalAlinement);
                sensor.AddObservation(AgentBallDefendGoalAlinement);
            }

            public string GetObservationsAsString()
            {
                string s = "";

                s += "Agent Direction To Ball: " + AgentDirectionToBall + " \n";
                s += "Agent Distance To Ball: " + AgentDistanceToBall + " \n";
                s += "Agent Change In Distance To Ball: " + AgentChangeInDistanceToBall + "\n";
                s += "Agent Speed Towards Ball: " + AgentSpeedTowardsBall + " \n";
                s += "\n";
                s += "Ball Movement Direction: " + BallMovementDirection + " \n";
                s += "Ball Speed: " + BallSpeed + " \n";
                s += "Ball Height: " + BallHeight + "\n";
                s += "\n";
                s += "Ball Distance To Target Goal: " + BallDistanceToTargetGoal + " \n";
                s += "Ball Distance To Defend Goal: " + BallDistanceToDefendGoal + " \n";
                s += "Agent Ball Target Goal Alinement: " + AgentBallTargetGoalAlinement + " \n";
                s += "Agent Ball Defend Goal Alinement: " + AgentBallDefendGoalAlinement + " \n";

                return s;
            }
        }
        #endregion

        #region Goal Data

        /// <summary>
        /// Holds one goal's observations for one agent; the handler keeps two, one for the goal it
        /// attacks and one for the goal it defends. It reads the ball through the handler's
        /// SoccerBallData, which must exist before UpdateGoalData runs.
        /// </summary>
        public class GoalData
        {
            public SoccerHandler soccerHandler;
            public Transform goalTransform;

            public Vector3 AgentDirectionToGoal { get; private set; }
            public float AgentDistanceToGoal { get; private set; }
            public float BallMovementAlinementWithGoal { get; private set; }
            /// <summary>
            /// Ball-to-goal distance in meters from the previous and current update. Both start at
            /// 0, so on the first update the change is measured against 0.
            /// </summary>
            public float lastBallDistanceToGoal;
            public float currentBallDistanceToGoal;
            public float BallChangeInDistanceToGoal { get; private set; }

            public void InitializeGoalData(GALVOTIAAgentController a, Transform goal)
            {
                soccerHandler = a.GetComponentInChildren<SoccerHandler>();
                // Directions and distances are measured to the goal's ScoredDetectionCube
                // transform, not to the transform passed in.
                goalTransform = goal.GetComponent<SoccerGoal>().ScoredDetectionCube;
            }

            /// <summary>
            /// Update goal data
            /// </summary>
            /// <param name="a"></param>
            public void UpdateGoalData(GALVOTIAAgentController a)
            {
                Transform agentTransform = a.Rig.transform;
                Vector3 agentPos = agentTransform.position;

                AgentDirectionToGoal = agentTransform.InverseTransformPoint(goalTransform.position).normalized;
                // y is dropped after normalizing and the result is not renormalized, so a goal
                // above or below the agent gives x and z with a combined length below 1.
                AgentDirectionToGoal = new Vector3(RoundObservation(AgentDirectionToGoal.x), 0, RoundObservation(AgentDirectionToGoal.z));

                AgentDistanceToGoal = RoundObservation(Mathf.Clamp(Vector3.Distance(agentPos, goalTransform.position), 0f, ObservationClampDistance) / ObservationClampDistance);

                Vector2 ballMovementDir = new Vector2(soccerHandler.soccerBallData.ballRigidbody.linearVelocity.x, soccerHandler.soccerBallData.ballRigidbody.linearVelocity.z).normalized;
                Vector2 ballToGoal = new Vector2(goalTransform.position.x - soccerHandler.soccerBallData.ballTransform.position.x, goalTransform.position.z - soccerHandler.soccerBallData.ballTransform.position.z).normalized;
                // Ground-plane dot product: 1 when the ball moves straight at this goal and -1
                // when it moves straight away. A ball with no horizontal velocity gives 0.
                BallMovementAlinementWithGoal = RoundObservation(Vector2.Dot(ballMovementDir, ballToGoal));

                lastBallDistanceToGoal = currentBallDistanceToGoal;
                currentBallDistanceToGoal = Vector3.Distance(goalTransform.position, soccerHandler.soccerBallData.ballTransform.position);

                // Positive while the ball approaches this goal, for example a 0.02 m approach in
                // one update reads 0.2.
                BallChangeInDistanceToGoal = RoundObservation(-1f * (currentBallDistanceToGoal - lastBallDistanceToGoal) / 0.10f);
            }

            /// <summary>
            /// Adds 5 values and leaves out the y of AgentDirectionToGoal, which UpdateGoalData
            /// sets to 0.
            /// </summary>
            public void AddObservation(VectorSensor sensor)
            {
                sensor.AddObservation(AgentDirectionToGoal.x);
                sensor.AddObservation(AgentDirectionToGoal.z);
                sensor.AddObservation(AgentDistanceToGoal);
                sensor.AddObservation(BallMovementAlinementWithGoal);
                sensor.AddObservation(BallChangeInDistanceToGoal);
            }

            public string GetObservationsAsString()
            {
                string s = "";

                // XXX stands in for the y component, which UpdateGoalData drops.
                s += string.Format("Agent Direction To Goal: ({0}, XXX, {1}) \n", AgentDirectionToGoal.x, AgentDirectionToGoal.z);
                s += "Agent Distance To Goal: " + AgentDistanceToGoal + " \n";
                s += "\n";
                s += "Ball Movement Alinement With Goal: " + BallMovementAlinementWithGoal + "\n";
                s += "Ball Change In Distance To Goal: " + BallChangeInDistanceToGoal + "\n";

                return s;
            }
        }
        #endregion

        /// <summary>
        /// Versions of different soccer rooms
        /// </summary>
        public enum Room
        {
            /// <summary>
            /// Initialize casts soccerRoom.room into this enum by underlying value, so the member
            /// order matters. ROOM_2 (value 1) is the only member that changes the observation
            /// count.
            /// </summary>
            ROOM_1, //regular, no rafaels
            ROOM_2,
            ROOM_3,
            ROOM_4 //floating platform
        }
    }
}
