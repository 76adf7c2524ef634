using System.Linq;
using UnityEngine;
using GALVOTIA.Scene;
using GALVOTIA.Video.V012;
using UnityEngine.SceneManagement;

/// <summary>
/// Per-step and end-of-attempt rewards for red light/green light; each grant is also recorded by
/// name in the handler's tracker.
/// </summary>
public class SquidGameRewards : RewardModule
{
    /**
     * Cached Components aka don't change during the agent's episodes
     */
    [Header("Agent Cached Components")] private GALVOTIAAgentController agentController;

    private SquidGameHandler agentHandler;
    private v015RoomController roomController;

    private void UpdateAgentCachedComponent(GALVOTIAAgentController a)
    {
        agentController = a;
        agentHandler = a.GetHandlerOfType<SquidGameHandler>();
        roomController = a.roomController as v015RoomController;
    }

    /**
     * Rewards that the Agent can get
     */
    [Header("Rewards")] 
    [SerializeField] private float rewardForForwardMovementDuringGreenLight = 1f;
    [SerializeField] private float rewardForNoMovementDuringGreenLight = -1f;
    
    [SerializeField] private float rewardForNoMovementDuringRedLight = 1f;
    [SerializeField] private float rewardForMovementDuringRedLight = -1f;
    // What the detection level is on average when the doll just turns red (like shes turning around but still normally moving) (was 0.5)
    private float redLightDetectionLevelCutOff = 0.5f;
    
    [SerializeField]  float rewardForFinalDistanceToTarget = 100f;
    
    [Header("End Episode Rewards")]
    [SerializeField] private float rewardReachedFinishLine = 100f;
    [SerializeField] private float rewardRemainingTime    = 100f;
    
    [SerializeField] private float rewardDeathByDetection = -50f;
    [SerializeField] private float rewardDeathByRunningOutOfTime = -50f;

    void KeepTrackOfTotalCumulativeReward()
    {
    }

    void AddReward(GALVOTIAAgentController a, float reward, string name , string rewardVariableName)
    {
        // Zero rewards are skipped so neither the agent nor the tracker records empty entries.
        if (reward == 0)
        {
            return;
        }
        
        AddReward(a, reward, name);
        agentHandler.totalRewardTracker.AddReward(rewardVariableName,reward);
    }

    void RewardForForwardMovementDuringGreenLight()
    {
        if (roomController.DollController.isDeadly)
        {
            return;
        }

        float changeInDistance = agentHandler.ChangeInDistanceToTarget.changeInValue;
        
        // change in distance is negative if we are getting closer to the finish line
        // if change is 0 then it end up giving 0 as well
        if (changeInDistance > 0)
        {
            return;
        }
        
        float reward = rewardForForwardMovementDuringGreenLight * Mathf.Abs(changeInDistance);
        AddReward(agentController, reward, "Forward Movement During Green Light", "rewardForForwardMovementDuringGreenLight");
    }
    
    void RewardForNoMovementDuringGreenLight()
    {
        if (roomController.DollController.isDeadly)
        {
            return;
        }

        float detectionLevel = agentHandler.DetectionLevel;
        // Above the cutoff nothing is given; below it the weight scales linearly, e.g. detection
        // 0.25 gives 0.5 of it.
        if (agentHandler.DetectionLevel > redLightDetectionLevelCutOff)
        {
            // the agent is moving too much so dont reward
            return;
        }

        float inverseT = 1.0f - (detectionLevel / redLightDetectionLevelCutOff);
        
        float reward = rewardForNoMovementDuringGreenLight * inverseT;
        AddReward(agentController, reward, "No Movement During Green Light", "rewardForNoMovementDuringGreenLight");
    }
    
    void RewardForNoMovementDuringRedLight()
    {
        if (!roomController.DollController.isDeadly)
        {
            return;
        }
        
        float detectionLevel = agentHandler.DetectionLevel;
        if (agentHandler.DetectionLevel > 0.2)
        {
            // the agent is moving too much so dont reward
            return;
        }

        // Squared falloff keeps most of the reward for near-total stillness: detection 0.1 gives
        // (0.5)^2 = 0.25.
        float inverseT = 1.0f - (detectionLevel / 0.2f);
        
        float reward = rewardForNoMovementDuringRedLight * Mathf.Pow(inverseT, 2f);
        AddReward(agentController, reward, "No Movement During Red Light", "rewardForNoMovementDuringRedLight");
    }
    
    void RewardForMovementDuringRedLight()
    {
        if (!roomController.DollController.isDeadly)
        {
            return;
        }
        
        // Reward if they are doing the thing that will lead to them dying 
        
        // Not sure If I should do this or let the end of the performance reward account for this, but this is probably good to practice
        float detection = agentHandler.DetectionLevel;
        // Scales with detection, so standing still during red costs nothing here.
        float reward = rewardForMovementDuringRedLight * detection;
        
        AddReward(agentController, reward, "Movement During Red Light", "rewardForMovementDuringRedLight");
    }

    void RewardForFinalDistanceToTarget()
    {
        float MAX_FINAL_TARGET_DIST = 25f;
        float currentTargetDist = agentHandler.GetDistanceToTarget();
        currentTargetDist = Mathf.Clamp(currentTargetDist,0,MAX_FINAL_TARGET_DIST);
        float additionalPower = 1;
        
        // the higher the val the higher the t val
        float t = Mathf.Pow(1 - (currentTargetDist / MAX_FINAL_TARGET_DIST), additionalPower);
        
        float reward = rewardForFinalDistanceToTarget * t;
        AddReward(agentController, reward, "Final Distance To Target", "rewardForFinalDistanceToTarget");
    }
    
    void HandleRewardAttemptEnd(GALVOTIAAgentController a)
    {
        if (!agentHandler.ReachedFinishLine)
        {
            RewardForFinalDistanceToTarget();
            
            // Time left on the clock without finishing means the attempt ended by detection.
            if (roomController.timerTimeRemaining > 0)
            {
                // then the agent died from detection
                AddReward(a, rewardDeathByDetection, "Reward Death By Detection", "rewardDeathByDetection");
                return;
            }

            // Running out of time is only penalised after stage 1; earlier stages get just the
            // distance reward.
            if (roomController.TrainingStage > 1)
            {
                // then there reward is cut off bc they ran out of time
                AddReward(a, rewardDeathByRunningOutOfTime, "Reward Death By Running Out Of Time", "rewardDeathByRunningOutOfTime");
                return;
            }
        }
        else
        {
            AddReward(a, rewardReachedFinishLine, "Reached Finish Line", "rewardReachedFinishLine");
            // Bonus proportional to the fraction of time left, e.g. half the timer remaining adds
            // half of rewardRemainingTime.
            AddReward(a, rewardRemainingTime * (roomController.timerTimeRemaining / roomController.MaxTimerTime), "Remaining Time", "rewardRemainingTime");
        }
    }

    void TrackAllRewards(GALVOTIAAgentController a)
    {
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardForForwardMovementDuringGreenLight, "rewardForForwardMovementDuringGreenLight");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardForNoMovementDuringGreenLight, "rewardForNoMovementDuringGreenLight");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardForNoMovementDuringRedLight, "rewardForNoMovementDuringRedLight");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardForMovementDuringRedLight, "rewardForMovementDuringRedLight");
        
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardReachedFinishLine, "rewardReachedFinishLine");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardRemainingTime, "rewardRemainingTime");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardDeathByDetection, "rewardDeathByDetection");
        agentHandler.totalRewardTracker.TrackRewardName(a, rewardDeathByRunningOutOfTime, "rewardDeathByRunningOutOfTime");
    }

    protected override void RewardAttemptEnd(GALVOTIAAgentController a)
    {
        // Cached references are refreshed on every call, so this module can serve whichever agent
        // calls it.
        UpdateAgentCachedComponent(a);
        TrackAllRewards(a);
        HandleRewardAttemptEnd(a);
        KeepTrackOfTotalCumulativeReward();
    }

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        UpdateAgentCachedComponent(a);
        TrackAllRewards(a);
        RewardForForwardMovementDuringGreenLight();
        RewardForNoMovementDuringGreenLight();
        RewardForNoMovementDuringRedLight();
        RewardForMovementDuringRedLight();
    }
}
