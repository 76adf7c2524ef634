/*
 * Runs a two-team soccer match for ML-Agents training and recording: agents named Albert or Kai
 * are sorted into two multi-agent groups, each goal is matched to the team that attacks it and the
 * team that defends it, and the agent nearest the ball is tracked every physics step. A goal
 * raises the scoring team's count, kills all agents outside that team and resets the attempt. When
 * an attempt ends, the groups get a win, loss or interrupted outcome, and a match result goes to
 * TensorBoard through the custom data tracker. Each attempt start reads goal size, placement,
 * swapping and movability from the trainer's environment parameters. A separate coroutine opens
 * the floor, hands the ball and goals over to a second room and then deactivates this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Scene;
using MEC;
using Drawing;
using Unity.MLAgents;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;
using UnityEngine.Serialization;
using Unity.Sentis;

namespace GALVOTIA.Video.V009
{
    public class SoccerRoom : AgentVsAgentRoomController, IResettable
    {
        public SpawnChooser WholeFieldNetSpawner;
        /// <summary>
        /// Start records the defend goals' starting positions and rotations here, and
        /// ResetGoalPosition puts the goals back to them.
        /// </summary>
        private Vector3 albertGoalOriginalTransformPosition;
        private Vector3 kaiGoalOriginalTransformPosition;
        private Quaternion albertGoalOriginalTransformRotation;
        private Quaternion kaiGoalOriginalTransformRotation;
        public bool shouldRandomlyPlaceGoals = false;
        public Camera transitionStackedCamera;
        public FallFromSkyController fallFromSkyController;
        public FloorOpener floorOpener;
        public GameObject boxVolumeRoom2Darkness;
        public GameObject room2Ceiling;
        
        // Currently Used Cameras
        [SerializeField]
        private GameObject room1Camera;
        [SerializeField]
        private GameObject room2Camera;
        
        //--------------
        //--- Agents ---
        //--------------
        [Header("Agents & Groups")] 
        public List<GALVOTIAAgentController> alberts = new List<GALVOTIAAgentController>();
        public List<GALVOTIAAgentController> kais = new List<GALVOTIAAgentController>();
        
        // --------------------
        // Gameplay Flow
        // --------------------
        private bool agentScoredThisAttempt = false;
        /// <summary>
        /// Set by InitiateRoomTwoEndSequence; from then on AgentScored ignores every goal.
        /// </summary>
        private bool inEndSequenceRoom2 = false;
        
        // --------------------
        // Win Conditions
        // --------------------
        [Header("Win Condition")] 
        [FormerlySerializedAs("streakToWin")] public int totalGoalsToWin;
        
        
        // --------------------
        // Room Transition
        // --------------------
        [Header("Room One Transition Values")] 
        public float timeToWaitToMoveCamera;
        /// <summary>
        /// Seconds _MoveToRoomTwo waits after the camera switch before fading the darkness volume
        /// out over lightTurnOnDuration seconds.
        /// </summary>
        public float timeInDarkness;
        public float lightTurnOnDuration;
        /// <summary>
        /// The room whose goals and ball _MoveToRoomTwo enables at the end of the transition.
        /// </summary>
        public SoccerRoom secondRoom;
        
        // --------------------
        // Score & UI
        // --------------------
        private int albertTeamScore = 0;
        /// <summary>
        /// Team goal counts for this room; only AgentScored raises them and nothing here lowers
        /// them, so they carry across attempts.
        /// </summary>
        private int kaiTeamScore = 0;
        
        [Header("Displays")]
        public TMP_Text albertStreakScoreText;
        public TMP_Text kaiStreakScoreText;

        public enum Room
        {
            ROOM_1,
            ROOM_2,
            ROOM_3,
            ROOM_4
        }
        /// <summary>
        /// Picks which goal layout OnPhaseAttemptStart applies (only ROOM_1 and ROOM_2 have one)
        /// and gates the room-one transition.
        /// </summary>
        public Room room;
        
        // --------------------
        // Soccer Goal Settings
        // --------------------
        [Header("Soccer Goal Settings")]
        public SoccerGoal.GOAL_SIZE goalSize;
        public SoccerGoal.GOAL_PLACEMENT_MODE goalPlacementMode;
        /// <summary>
        /// When true, each attempt start has roughly even odds of mirroring which side each team's
        /// target goal is on.
        /// </summary>
        public bool swapGoals;
        public bool moveable;
        
        
        // --------------------
        // Soccer Room Flags
        // --------------------
        [Header("Soccer Room Flags")] 
        public bool albertAlreadyHitGoalPost = false;
        /// <summary>
        /// OnReset clears both goal-post flags at each attempt reset.
        /// </summary>
        public bool kaiAlreadyHitGoalPost = false;
        
        public SoccerBall SoccerBall { get; private set; }
        /// <summary>
        /// Start fills these from the child SoccerGoal components: a goal whose Team is Albert
        /// becomes Albert's target, and one whose DefendingTeam is Albert becomes Albert's defend
        /// goal; Kai is handled the same way.
        /// </summary>
        [field: Header("Soccer Goals")]
        public SoccerGoal albertTargetGoal { get; private set; }
        public SoccerGoal kaiTargetGoal { get; private set; }
        public SoccerGoal albertDefendGoal { get; private set; }
        public SoccerGoal kaiDefendGoal { get; private set; }

        /// <summary>
        /// Group rewards and episode endings for each team go through these; LateInitialize creates
        /// them and registers each agent by its name.
        /// </summary>
        private SimpleMultiAgentGroup albertGroup;
        private SimpleMultiAgentGroup kaiGroup;
        
        // ----------------------------
        // Training & Tensorboard Data 
        // ----------------------------
        [Header("Soccer Room AI Training Data Trackers")] 
        public static float totalAlbertIndividualReward = 0;
        /// <summary>
        /// Static, so every SoccerRoom shares them and they sum across the whole run;
        /// HandleEndEpisode only ever adds to the group totals.
        /// </summary>
        public static float totalKaiIndividualReward = 0;
        public static float totalAlbertGroupReward = 0;
        public static float totalKaiGroupReward = 0;
        public static float episodeCounter = 0;
        
        
        // --------------
        // Phase Data
        // --------------
        [Header("Soccer Room Data")] 
        public GALVOTIAAgentController closestAgentToBall;

        /// <summary>
        /// Trainer-supplied environment parameters, read at each attempt start to override the goal
        /// settings.
        /// </summary>
        private EnvironmentParameters m_ResetParams;
        public SoccerEnvironmentCustomDataTracker soccerEnvironmentCustomDataTracker;

        protected override void Awake()
        {
            base.Awake();

            _ = room;
        }

        protected override void EarlyInitialize()
        {
            base.EarlyInitialize();
            
            soccerEnvironmentCustomDataTracker = new SoccerEnvironmentCustomDataTracker();
            soccerEnvironmentCustomDataTracker.SetUp();
            
            SoccerBall = GetComponentInChildren<SoccerBall>();
            // The ball counts passes and steals into the tracker this room sends.
            if (SoccerBall) SoccerBall.soccerEnvironmentCustomDataTracker = soccerEnvironmentCustomDataTracker;
            // Academy.Instance creates the ML-Agents academy on first use, so this also sets it up
            // if nothing else has done so.
            m_ResetParams = Academy.Instance.EnvironmentParameters;
        }

        protected override void LateInitialize()
        {
            albertGroup = new SimpleMultiAgentGroup();
            kaiGroup = new SimpleMultiAgentGroup();
            
            // An agent whose name is neither Albert nor Kai joins no group and no list.
            foreach (var agent in Agents)
            {
                // A null agent is logged and skipped, so it joins neither group.
                if (agent == null)
                {
                    Debug.Log($"Agent is null in the RoomController", this.gameObject);
                    continue;
                }

                if (agent.AgentName == "Albert")
                {
                    albertGroup.RegisterAgent(agent);
                    alberts.Add(agent);
                }
                else if (agent.AgentName == "Kai")
                {
                    kaiGroup.RegisterAgent(agent);
                    kais.Add(agent);
                }
            }
            
            // Clears null entries that the serialized lists may already hold, since the loop above
            // never adds one.
            alberts.RemoveAll(a => a == null);
            kais.RemoveAll(a => a == null);
            
            // The base step runs only after both groups and lists are filled.
            base.LateInitialize();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // The agent nearest the ball, read by every SoccerHandler as the one in control of it.
            if (!SoccerBall) return;
            // Strict less-than keeps the first of two equally near agents, and Alberts are checked
            // before Kais; if both lists are empty, the previous closestAgentToBall stays.
            float closestDistance = float.MaxValue;
            foreach (var agent in alberts.Concat(kais))
            {
                float distance = Vector3.Distance(agent.Rig.transform.position, SoccerBall.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestAgentToBall = agent;
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            // Looks for the ball again in case EarlyInitialize found none.
            if (!SoccerBall)
            {
                SoccerBall = GetComponentInChildren<SoccerBall>();
            }
            
            SoccerGoal[] soccerGoals = GetComponentsInChildren<SoccerGoal>();
            // A later goal with the same team name overwrites an earlier one, so each slot ends up
            // holding the last match.
            foreach (var soccerGoal in soccerGoals)
            {
                if (soccerGoal.Team.AgentName == "Albert")
                {
                    albertTargetGoal = soccerGoal;
                }
                else if (soccerGoal.Team.AgentName == "Kai")
                {
                    kaiTargetGoal = soccerGoal;
                }

                if (soccerGoal.DefendingTeam.AgentName == "Albert")
                {
                    albertDefendGoal = soccerGoal;
                }
                else if (soccerGoal.DefendingTeam.AgentName == "Kai")
                {
                    kaiDefendGoal = soccerGoal;
                }
            }
            // Both defend goals must have been found; if either is missing, this line throws
            // NullReferenceException.
            albertGoalOriginalTransformPosition = albertDefendGoal.transform.position;
            kaiGoalOriginalTransformPosition = kaiDefendGoal.transform.position;
            albertGoalOriginalTransformRotation = albertDefendGoal.transform.rotation;
            kaiGoalOriginalTransformRotation = kaiDefendGoal.transform.rotation;
        }
        
        public void OnReset()
        {
            // Clears the per-attempt flags so the next attempt can score again.
            albertAlreadyHitGoalPost = false;
            kaiAlreadyHitGoalPost = false;
            agentScoredThisAttempt = false;

            // Timers grow longer as attempts accumulate: attempts 0 to 499 keep the current
            // MaxTimerTime, 500 to 998 get 30 seconds, and 999 or more get 60; for example,
            // AttemptCount 500 sets 30.
            if (AttemptCount >= 999)
            {
                MaxTimerTime = 60f;
                return;
            }

            if (AttemptCount > 499)
            {
                MaxTimerTime = 30f;
            }
        }
        
        public override void AgentKilledHandler(GALVOTIAAgentController agent)
        {
            // A kill only refreshes the two score texts here.
            albertStreakScoreText.text = albertTeamScore.ToString();
            kaiStreakScoreText.text = kaiTeamScore.ToString();
        }

        /// <summary>
        /// Used during the room transition, where the ball and goals have been unparented, so they
        /// are switched on and off directly.
        /// </summary>
        public void EnableGoalsAndBallForThisRoom()
        {
            this.SoccerBall?.gameObject.SetActive(true);
            this.albertDefendGoal?.gameObject.SetActive(true);
            this.kaiDefendGoal?.gameObject.SetActive(true);
        }

        public void DisableGoalsAndBallForThisRoom()
        {
            this.SoccerBall?.gameObject.SetActive(false);
            this.albertDefendGoal?.gameObject.SetActive(false);
            this.kaiDefendGoal?.gameObject.SetActive(false);
        }

        public void AgentScored(SoccerGoal goal, GALVOTIAAgentController agentWhoScored)
        {
            // Only the first goal of an attempt counts, and no goal counts once the room-two end
            // sequence has started.
            if (inEndSequenceRoom2 || agentScoredThisAttempt)
            {
                return;
            }
            
            // Once either team reaches totalGoalsToWin, no further goal counts; for example, with
            // 3 to win and Kai at 2, Kai's next goal makes 3 and every later goal is ignored. A
            // totalGoalsToWin of 0 blocks every goal.
            if (kaiTeamScore < this.totalGoalsToWin && albertTeamScore < this.totalGoalsToWin)
            {
                // Increment Room Streak
                if (goal.Team.AgentName == "Kai")
                {
                    // Credit goes to goal.Team, the side this goal is a target for.
                    kaiTeamScore += 1;
                }
                else if (goal.Team.AgentName == "Albert")
                {
                    albertTeamScore += 1;
                }

                // Set before agents are killed and the attempt is reset, so any further goal
                // reported during that work is ignored.
                agentScoredThisAttempt = true;
                albertStreakScoreText.text = albertTeamScore.ToString();
                kaiStreakScoreText.text = kaiTeamScore.ToString();
                
                // Leaves only the scoring team's agents alive before the attempt is reset.
                Helper.KillAllAgentsExcept(goal.Team.AgentName);
                Helper.ResetAttempt(false);
            }
        }

        protected override void OnTimerFinished()
        {
            base.OnTimerFinished();

            albertStreakScoreText.text = albertTeamScore.ToString();
            kaiStreakScoreText.text = kaiTeamScore.ToString();
        }

        void RewardDebug()
        {
            string str = "";
            for (int i = 0; i < alberts.Count; ++i)
            {
                str += $"{alberts[i].AgentName} {i} -> Rewards: {alberts[i].GetCumulativeReward()}\n";
            }
            for (int i = 0; i < kais.Count; ++i)
            {
                str += $"{kais[i].AgentName} {i} -> Rewards: {kais[i].GetCumulativeReward()}\n";
            }
            Debug.Log(str);
        }

        void HandleEndEpisode()
        {
            // Recording sessions hand out no group rewards and end no group episodes.
            if (SessionType.IsRecording)
            {
                return;
            }

            if (Helper.IsOneTeamLeft(out string teamName))
            {
                // The winner gets 1 plus a tenth of each remaining timer second, and the loser
                // gets -1; for example, 12 seconds left gives 1 + 1.2 = 2.2.
                float timeBonus = timerTimeRemaining * 0.1f;
                if (teamName == "Albert")
                {
                    albertGroup.SetGroupReward(1 + timeBonus);
                    totalAlbertGroupReward += (1 + timeBonus);
                    kaiGroup.SetGroupReward(-1);
                    totalKaiGroupReward += -1;
                }
                else if (teamName == "Kai")
                {
                    albertGroup.SetGroupReward(-1);
                    totalAlbertGroupReward += -1;
                    kaiGroup.SetGroupReward(1 + timeBonus);
                    totalKaiGroupReward += (1 + timeBonus);
                }
                // Also reached when the one team left is named neither Albert nor Kai, which ends
                // both episodes without a reward.
                kaiGroup.EndGroupEpisode();
                albertGroup.EndGroupEpisode();
            }
            else
            {
                // With no single team left, both episodes end as interrupted rather than as a
                // terminal win or loss.
                kaiGroup.GroupEpisodeInterrupted();
                albertGroup.GroupEpisodeInterrupted();
            }
        }
        
        protected override void OnPhaseAttemptEnd()
        {
            // Rewards are settled before the tracker result is set, and the tracker result is sent
            // even in recording sessions, because the recording check lives only in
            // HandleEndEpisode.
            RewardDebug();
            HandleEndEpisode();
            
            episodeCounter += 1;
            
            // Save Custom Data Here
            if(Helper.IsOneTeamLeft(out string teamName))
            {
                if (teamName == "Albert")
                {
                    this.soccerEnvironmentCustomDataTracker.matchResult = SoccerEnvironmentCustomDataTracker.MatchResult.AlbertWin;
                }
                else if (teamName == "Kai")
                {
                    this.soccerEnvironmentCustomDataTracker.matchResult = SoccerEnvironmentCustomDataTracker.MatchResult.KaiWin;
                }
            }
            else // Draw
            {
                this.soccerEnvironmentCustomDataTracker.matchResult = SoccerEnvironmentCustomDataTracker.MatchResult.Tie;
            }

            // Sent before ResetCustomData so this attempt's counts are reported before they are
            // cleared.
            this.soccerEnvironmentCustomDataTracker.SendCustomDataToTensorboard();
            soccerEnvironmentCustomDataTracker.ResetCustomData();
            
            albertStreakScoreText.text = albertTeamScore.ToString();
            kaiStreakScoreText.text = kaiTeamScore.ToString();
        }

        public void InitiateRoomOneEndSequence()
        {
            if (room == Room.ROOM_1)
            {
                Timing.RunCoroutine(_MoveToRoomTwo());
            }
            else
            {
                Debug.LogWarning("This button will only function if Room 1 is the active room.");
            }
        }

        public void InitiateRoomTwoEndSequence()
        {
            // Scoring is blocked first, before the timer is paused and the fall sequence starts.
            inEndSequenceRoom2 = true;
            Helper.PauseTimer();
            
            fallFromSkyController.PlaySequence(null);
        }
        
        /// <summary>
        /// An MEC coroutine in which each yielded WaitForSeconds value pauses it for that many
        /// seconds. It needs at least one Albert and one Kai, since it reads index 0 of both lists.
        /// </summary>
        public IEnumerator<float> _MoveToRoomTwo()
        {
            // Drop the Floor for Room Two to Appear
            // Stop the Timer
            Helper.PauseTimer();
            
            floorOpener.OpenFloor();
            boxVolumeRoom2Darkness.SetActive(true);
            
            // Remove the Rigidbody constraints so the goals can fall freely
            albertDefendGoal.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            // Freed of their constraints, the goals fall with the opened floor; excluding the
            // Default layer (layer 0, so mask 1) from all their mesh colliders, inactive ones
            // included, stops them colliding with Default-layer objects.
            foreach (MeshCollider collider in albertDefendGoal.GetComponentsInChildren<MeshCollider>(true))
            {
                collider.excludeLayers = (1 << LayerMask.NameToLayer("Default"));
            }
            
            kaiDefendGoal.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            foreach (MeshCollider collider in kaiDefendGoal.GetComponentsInChildren<MeshCollider>(true))
            {
                collider.excludeLayers = (1 << LayerMask.NameToLayer("Default"));
            }
            
            yield return Timing.WaitForSeconds(timeToWaitToMoveCamera);
            
            // Handle the Camera Switches
            room2Camera.SetActive(true);
            room1Camera.SetActive(false);
            
            // Unparent Scene Objects
            alberts[0].gameObject.transform.parent = null;
            // Together with the first Albert above, the first Kai, the ball and both goals leave
            // this room's hierarchy, so the final SetActive(false) on this room does not
            // deactivate them.
            kais[0].gameObject.transform.parent = null;
            SoccerBall.gameObject.transform.parent = null;
            albertDefendGoal.gameObject.transform.parent = null;
            kaiDefendGoal.gameObject.transform.parent = null;

            yield return Timing.WaitForSeconds(timeInDarkness);
            
            // Reference the Lighting Move
            boxVolumeRoom2Darkness.GetComponent<HandleVolume>().GraduallyReduceWeight(lightTurnOnDuration, transitionStackedCamera);
            // These are deactivated explicitly because, once unparented, they would stay active
            // after this room is switched off.
            DisableGoalsAndBallForThisRoom();
            secondRoom.EnableGoalsAndBallForThisRoom();
            room2Ceiling.SetActive(false);
            // This is the last step; the room's remaining children, including any other agents, go
            // inactive with it.
            gameObject.SetActive(false);
        }

        protected override void OnPhaseAttemptStart()
        {
            base.OnPhaseAttemptStart();
            
            // Each parameter defaults to the current inspector value, so without a trainer
            // override the setting is unchanged; float values are truncated when cast to the
            // enums.
            goalSize = (SoccerGoal.GOAL_SIZE)m_ResetParams.GetWithDefault("GoalSize", (int)goalSize);
            goalPlacementMode = (SoccerGoal.GOAL_PLACEMENT_MODE)m_ResetParams.GetWithDefault("PlacementMode", 
                (int)goalPlacementMode);
            // Booleans arrive as floats, and any nonzero value counts as true; for example, 0.5 is
            // true.
            swapGoals = m_ResetParams.GetWithDefault("SwapGoals", swapGoals ? 1 : 0) != 0;
            moveable = m_ResetParams.GetWithDefault("Moveable", moveable ? 1 : 0) != 0;
            
            // About half of swap-enabled attempts put Albert's target goal on the left and Kai's
            // on the right; every other attempt uses the reverse.
            if (swapGoals && UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                if (room == Room.ROOM_1)
                {
                    albertTargetGoal.UpdateGoalSettingsRoom1(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.LEFT, moveable);
                    kaiTargetGoal.UpdateGoalSettingsRoom1(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.RIGHT, moveable);
                }
                else if (room == Room.ROOM_2)
                {
                    // Room two always passes false for moveable, whatever the parameter says, and
                    // rooms three and four get no goal update.
                    albertTargetGoal.UpdateGoalSettingsRoom2(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.LEFT, false);
                    kaiTargetGoal.UpdateGoalSettingsRoom2(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.RIGHT, false);
                }
            }
            else
            {
                if (room == Room.ROOM_1)
                {
                    albertTargetGoal.UpdateGoalSettingsRoom1(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.RIGHT,  moveable);
                    kaiTargetGoal.UpdateGoalSettingsRoom1(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.LEFT,  moveable);
                }
                else if (room == Room.ROOM_2)
                {
                    albertTargetGoal.UpdateGoalSettingsRoom2(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.RIGHT, false);
                    kaiTargetGoal.UpdateGoalSettingsRoom2(goalSize, goalPlacementMode, SoccerGoal.GOAL_SIDE.LEFT, false);
                }
            }
        }
        
        protected override void OnPhaseRoomEnd()
        {
            base.OnPhaseRoomEnd();
        }

        public void DisableRoom2Darkness()
        {
            // Turns off the darkness volume that _MoveToRoomTwo switched on.
            boxVolumeRoom2Darkness.SetActive(false);
        }

        /// <summary>
        /// Places each defend goal at its own random spawner position and yaw, independently of the
        /// other, then zeroes both rigidbodies' velocities so no earlier motion carries into the
        /// new pose.
        /// </summary>
        private void RandomizeGoalPosition()
        {
            Quaternion albertTransformRotation = Quaternion.Euler(new Vector3(0, WholeFieldNetSpawner.GetRandomYRotation(), 0));
            Quaternion kaiTransformRotation = Quaternion.Euler(new Vector3(0, WholeFieldNetSpawner.GetRandomYRotation(), 0));
                    
            albertDefendGoal.transform.position = WholeFieldNetSpawner.GetRandomPosition();
            albertDefendGoal.transform.rotation = albertTransformRotation;
                    
            kaiDefendGoal.transform.position = WholeFieldNetSpawner.GetRandomPosition();
            kaiDefendGoal.transform.rotation = kaiTransformRotation;

            albertDefendGoal.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            albertDefendGoal.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
                    
            kaiDefendGoal.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            kaiDefendGoal.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        }
        
        /// <summary>
        /// Restores the poses recorded in Start and leaves rigidbody velocities as they are.
        /// </summary>
        private void ResetGoalPosition()
        {
            albertDefendGoal.transform.position = albertGoalOriginalTransformPosition;
            albertDefendGoal.transform.rotation = albertGoalOriginalTransformRotation;
                    
            kaiDefendGoal.transform.position = kaiGoalOriginalTransformPosition;
            kaiDefendGoal.transform.rotation = kaiGoalOriginalTransformRotation;
        }
        
        public static bool AreCollidersIntersecting(Collider[] array1, Collider[] array2) // THIS METHOD ASSUMES NO INTERACTION BETWEEN COLLIDERS IN THE SAME ARRAY
        {
            // Null or empty arrays log a warning and count as no intersection, and null elements
            // are skipped. Every pair across the two arrays is tested, so the cost is the product
            // of their lengths, and the search stops at the first overlap.
            if (array1 == null || array2 == null || array1.Length == 0 || array2.Length == 0)
            {
                
                Debug.LogWarning("One or both collider arrays are null or empty.");
                return false;
            }

            foreach (var col1 in array1)
            {
                if (col1 == null)
                    continue;

                foreach (var col2 in array2)
                {
                    if (col2 == null)
                        continue;

                    if (AreCollidersIntersecting(col1, col2))
                    {
                        return true; // Return true as soon as any intersection is found
                    }
                }
            }

            return false; // Return false if no intersections are found
        }
        
        /// <summary>
        /// Tests the colliders at their current transforms; ComputePenetration returns true only
        /// when they overlap, and the direction and distance it also computes are discarded.
        /// </summary>
        private static bool AreCollidersIntersecting(Collider collider1, Collider collider2)
        {
            if (collider1 == null || collider2 == null)
            {
                return false;
            }

            // Compute the penetration between the two colliders
            return Physics.ComputePenetration(
                collider1, collider1.transform.position, collider1.transform.rotation,
                collider2, collider2.transform.position, collider2.transform.rotation,
                out _,
                out _
            );
        }
    }
}
