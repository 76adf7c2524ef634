/*
 * Tracks per-step movement and grounding state for a hide-and-seek agent and writes its
 * observation vector. HandleFixedUpdate and OnReset both run UpdateData, which copies the grounded
 * state and raises movementChangeFlag when the cube movement value changes from a nonzero value.
 * The reward module reads that flag and clears it. OnReset also snapshots the cumulative reward
 * and per-name totals into lastEpisodeTotalRewards, which GetRewardsAsString prints under the live
 * totals.
 */
using JetBrains.Annotations;
using MoreMountains.Tools;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scene;
using GALVOTIA.Utils.Observations;
using Sirenix.OdinInspector;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using Math = System.Math;

namespace GALVOTIA.Video.V010
{
    public class HideAndSeekHandler : AgentHandler, IResettable
    {
        public static  float ObservationClampDistance    = 20f;
        
        public bool canJump;
        public int  lastMovementValue;
        public bool jumpedFlag;
        public bool movementChangeFlag;

        public string lastEpisodeTotalRewards = "";
        
        private CubeMovementAbility cubeMovementAbility;
        private GrabAbility         grabAbility;

        public override int GetPriority()
        {
            return 0;
        }

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);

            // The abilities are looked up only when the room is a HideAndSeekRoom; for any other
            // room the method returns early and both ability fields stay unset.
            if (a.roomController as HideAndSeekRoom == null)
            {
                Debug.LogWarning("You're using the soccer handler on an agent that isn't in a soccer room!");
                return;
            }
            cubeMovementAbility = a.Abilities.GetAbility<CubeMovementAbility>();
            grabAbility         = a.Abilities.GetAbility<GrabAbility>();
        }

        /// <summary>
        /// Run this right before Sendinfo
        /// </summary>
        void UpdateData()
        {
            canJump = Agent.isGrounded;
            
            // Only a change from a nonzero value counts: 3 then 1 sets the flag, 3 then 0 sets it,
            // but 0 then 2 does not. Nothing here clears the flag; OnReset or the reward module
            // does that.
            if (lastMovementValue != 0 //we asume that last movement is 0 when the episode starts
             && lastMovementValue != cubeMovementAbility.lastMovementValue)
            {
                movementChangeFlag = true;
            }
            lastMovementValue = cubeMovementAbility.lastMovementValue;
        }

        public void OnReset()
        {
            jumpedFlag         = false;
            movementChangeFlag = false;
            // The text is built from the totals current when the reset runs.
            lastEpisodeTotalRewards = "Cumulative Reward: " + Agent.GetCumulativeReward().ToString() + "\n";
            lastEpisodeTotalRewards += Agent.GetRewardTotalsString();
            
            UpdateData();
        }
        public override void HandleFixedUpdate()
        {
            UpdateData();
        }

        public override void HandleObservation(ObsData obsData)
        {
        }
        
        /// <summary>
        /// The order and count of values added here fix the layout of the observation vector, so
        /// adding, removing or reordering a line changes what each input means to a trained model.
        /// Positions are relative to the room transform, with the z offset embedded over -2..7 and
        /// the x offset over -5..5.
        /// </summary>
        public override void AddObservation(VectorSensor sensor)
        {
            //observe the position within the room
            ObservationUtils.PositionalEmbedding(sensor, Agent.Rig.transform.position.z - Agent.roomController.transform.position.z, -2, 7);
            ObservationUtils.PositionalEmbedding(sensor, Agent.Rig.transform.position.x - Agent.roomController.transform.position.x, -5, 5);
            // The movement code goes in as one raw number, not one-hot.
            sensor.AddObservation(lastMovementValue);                                          //0 to 4: 0:no move, 1: left, 2: right, 3: forward, 4: backwards;
            sensor.AddObservation(Agent.roomController.TimeElapsed);      
            sensor.AddObservation(canJump);
            // This is the fraction of the timer left; for example, 15 s remaining of 60 gives
            // 0.25.
            sensor.AddObservation(Agent.roomController.timerTimeRemaining / Agent.roomController.MaxTimerTime); 
            sensor.AddObservation(Agent.Rig.transform.position.y - Agent.roomController.transform.position.y);
            sensor.AddObservation(Agent.isGrounded);
            sensor.AddObservation(grabAbility.IsClosingHands);
        }
        
        
        
        /// <summary>
        /// The live per-name totals come first, then the snapshot taken at the last OnReset.
        /// </summary>
        public string GetRewardsAsString()
        {
            return $"" +
                   $"{Agent.GetRewardTotalsString()}\n" +
                   $"Last Episode Total Rewards\n" +
                   $"{lastEpisodeTotalRewards}";
        }

        
    }
}
