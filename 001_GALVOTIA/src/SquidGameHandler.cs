/*
 * Collects each physics step's observations for a humanoid agent that crosses toward a finish line
 * while a doll switches between safe and deadly, and writes them to an ML-Agents vector sensor.
 * Initialize links every rig limb to a LimbData entry and creates the reward tracker.
 * HandleFixedUpdate then re-centres an orientation cube on the hip, refreshes the agent and
 * per-limb values in that cube's frame, and records the step's change in distance to the finish.
 * AddObservation writes these cached values in a fixed order, and OnReset snapshots the reward
 * totals and clears them between episodes.
 */
using System;
using GALVOTIA;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.MLAgents.Sensors;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Agent;
using GALVOTIA.Video;
using GALVOTIA.Video.V012;
using GALVOTIA.Video.V015;

public class SquidGameHandler : AgentHandler, IResettable
{
    [Header("Agent Observations")]
    public float remainingTime;
    public float DifferenceBetweenAvgAndGoalMovementDirection;
    public Vector3 AverageLimbVelocityInCubeWorldSpace;
    public Quaternion RotationDeltaBetweenMainLimbAndCubeForward;
    public float DistanceToTargetPosition;
    // Signal for if the agent should suddenly stop or not. 
    public bool IsRedLight;
    public bool IsGreenLight;
    public float DetectionLevel;
    public bool DetectedByDoll;

    public float TimeUntilDeadly;
    public float TimeUntilSafe;

    public string GetRewardsAsString(bool biggestFirst = true)
    {
        string r = "";
        // These are the running totals for the current episode; OnReset clears them, so the
        // previous episode's figures come from GetLastEpisodeRewardsAsString.
        r += totalRewardTracker.GetRewardTotalsString(biggestFirst, true);
        r += "\n";
        return r;
    }

    [HideInInspector]
    public string lastEpisodeTotalRewards = "";

    public string GetLastEpisodeRewardsAsString()
    {
        string r = "";
        r += v015AIDevDebug.AddSectionTitle(Agent.AgentName + "'s Last Episode Rewards");
        // This string is filled in OnReset and stays empty until the first reset.
        r += lastEpisodeTotalRewards;
        r += "\n";
        return r;
    }

    [HideInInspector] [Header("References")]
    public v015RoomController roomController;

    [HideInInspector] [Header("Agent References")]
    public AgentRigHumanoid rig;
    [HideInInspector] public HumanoidLimb[] limbs;
    [SerializeField]
    public Transform orientationCube;
    /// <summary>
    /// This transform is the main limb transform (Hip limb), but it there to appear in the inspector
    /// </summary>
    [SerializeField]
    public Transform MainLimbTransform;
    [SerializeField]
    public HumanoidLimb MainLimb;
    [SerializeField]
    public MovementThresholdDetector MovementThresholdDetector;
    [Header("Flag")]
    [SerializeField]
    public bool ReachedFinishLine = false;

    [HideInInspector] [Header("Agent Total Reward Tracker")]
    public v015TotalRewardsTracker totalRewardTracker;

    private Vector3 GetTargetPosition()
    {
        return roomController.FinishLine.position;
    }

    public float GetDistanceToTarget()
    {
        // Distance is measured on the x axis only, so sideways drift does not count: a hip at x 2
        // with the finish at x 10 gives 8.
        return Mathf.Abs(MainLimb.transform.position.x - GetTargetPosition().x);
    }

    private void UpdateCenterOrientationCube()
    {
        orientationCube.position = MainLimb.transform.position;
        
        Vector3 directionToTarget = GetTargetPosition() - orientationCube.position;
        // Keeping only x makes the cube face straight along +x or −x toward the finish, whatever
        // the hip's height or sideways offset.
        directionToTarget.y = 0f;
        directionToTarget.z = 0f;
        
        // Only update rotation if we have a valid direction
        if (directionToTarget != Vector3.zero)
        {
            orientationCube.rotation = Quaternion.LookRotation(directionToTarget);
        }
    }
    
    private void DrawOrientationCube()
    {
        if (MainLimb == null || orientationCube == null) return;

        Vector3 position = MainLimb.transform.position;

        // Calculate the direction to the target
        Vector3 directionToTarget = GetTargetPosition() - position;
        // Uses the same x-only direction as the cube, drawn from the hip to the finish line's x so
        // it shows in the Scene view.
        directionToTarget.y = 0f;
        directionToTarget.z = 0f;

        // Draw a line from the position in the directionToTarget direction
        Vector3 lineEnd = position + directionToTarget;

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(position, lineEnd);
        Gizmos.DrawSphere(lineEnd, 0.1f);
    }
    
    /**
     * Reward Calculating Changes
     */
    /// <summary>
    /// Use to watch the change in values during the current fixed update
    /// </summary>
    [System.Serializable]
    public class ChangeInValue
    {
        public float lastValue;
        public float currentValue;
        public float changeInValue;

        public void Reset(float value)
        {
            // Both values are set equal, so changeInValue is 0 and the first step after a reset
            // sees no movement.
            lastValue = currentValue = value;
            changeInValue = currentValue - lastValue;
        }

        public void Update(float value)
        {
            // The current value shifts into last before the new one is stored: distances 8 then
            // 7.5 give changeInValue −0.5, where negative means closer.
            lastValue = currentValue;
            currentValue = value;
            changeInValue = currentValue - lastValue;
        }
    }

    [SerializeField]
    public ChangeInValue ChangeInDistanceToTarget = new ChangeInValue();

    /**
     * Limb Data Links
     */
    [Serializable]
    public class LimbData
    {
        [Header("References For Calculating Limb Observations")]
        public SquidGameHandler agentHandler;
        public v015RoomController roomController;
        public HumanoidLimb limb;

        [Header("Limb Observations")]
        public bool LimbTouchingGround;
        public Vector3 VelocityInCubeWorldSpace;
        public Vector3 AngularVelocityInCubeWorldSpace;
        public Vector3 PositionToHipInCubeWorldSpace;
        public Quaternion RotationLocalToParentLimb; // not for hips, hands, and head
        public float CurrentStrength;           // not for hips, hands, and head
        public float MovementDetection;

        public void InitializeData(GALVOTIAAgentController a, HumanoidLimb limb)
        {
            // It copies roomController from the handler found through the controller, so that
            // field must already be set; Initialize assigns it before building limb data.
            agentHandler = a.GetComponentInChildren<SquidGameHandler>();
            roomController = agentHandler.roomController;
            this.limb = limb;
        }

        public void UpdateData(GALVOTIAAgentController a)
        {
            LimbTouchingGround = limb.IsGrounded;
            VelocityInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.linearVelocity);
            AngularVelocityInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.angularVelocity);
            PositionToHipInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.position - agentHandler.MainLimb.Rigidbody.position);

            // Hips and both hands skip rotation and strength; AddObservation and
            // GetObservationsAsString use the same name test, so each limb's observation count
            // stays the same from step to step.
            if (limb.name != "Hips" && limb.name != "Hand_L" && limb.name != "Hand_R")
            {
                RotationLocalToParentLimb = limb.transform.localRotation;
                // Strength is scaled by dividing it by a fixed 20000.
                CurrentStrength = limb.Strength / 20000f;
            }
            
            // The limb's GameObject must be a key in LimbPositionDict or the lookup throws. The
            // movement since the stored position is divided by MaxGreatestMovementDetection, so a
            // 0.05 move with the 0.2 default gives 0.25, and nothing clamps it to 1. With no
            // detector, the previous value is kept.
            if (agentHandler.MovementThresholdDetector != null)
            {
                // Get the limb's previous position of this frame
                Vector3 lastFrameLimbPosition = agentHandler.MovementThresholdDetector.LimbPositionDict[limb.gameObject];
                // Compare the current position to the previous position of the last frame, where the result would be the magnitude of difference 
                float Detection = Vector3.Distance(limb.transform.position, lastFrameLimbPosition);
                // Normalize it
                MovementDetection = Detection / MaxGreatestMovementDetection;
            }
        }

        public void AddObservation(VectorSensor sensor)
        {
            // This writes 16 values for most limbs (bool 1, three Vector3 9, Quaternion 4,
            // strength 1, detection 1) and 11 for Hips and the hands, always in this order.
            sensor.AddObservation(LimbTouchingGround);
            sensor.AddObservation(VelocityInCubeWorldSpace);
            sensor.AddObservation(AngularVelocityInCubeWorldSpace);
            sensor.AddObservation(PositionToHipInCubeWorldSpace);

            if (limb.name != "Hips" && limb.name != "Hand_L" && limb.name != "Hand_R")
            {
                sensor.AddObservation(RotationLocalToParentLimb);
                sensor.AddObservation(CurrentStrength);
            }
            
            sensor.AddObservation(MovementDetection);
        }
        
        public string GetObservationsAsString()
        {
            string r = "";
            r += $"<b>{limb.name}</b>\n";
            r += $"Limb Touching Ground: {LimbTouchingGround} \n";
            r += $"\n";
            r += $"Velocity In Cube World Space: {VelocityInCubeWorldSpace} \n";
            r += $"Angular Velocity In Cube World Space: {AngularVelocityInCubeWorldSpace} \n";
            r += $"\n";
            r += $"Position To Hip In Cube World Space: {PositionToHipInCubeWorldSpace} \n";
            r += $"\n";

            if (limb.name != "Hips" && limb.name != "Hand_L" && limb.name != "Hand_R")
            {
                r += $"Rotation Local To Parent Limb: {RotationLocalToParentLimb} \n";
                r += $"Current Strength: {CurrentStrength}\n";
                r += $"\n";
            }
            r += $"Movement Detection: {MovementDetection}\n";
            r += $"\n";
            
            return r;
        }
    }
    [Header("SquidGameLimbObservationStuff")]
    public static float MaxGreatestMovementDetection = 0.2f;
    /// <summary>
    /// Indexed the same as limbs. It stays null until Initialize runs, so HandleFixedUpdate and
    /// AddObservation need Initialize first.
    /// </summary>
    public LimbData[] AllLimbData { get; private set; }

    public override int GetPriority()
    {
        // low numbers have high priority
        return 0;
    }

    public override void Initialize(GALVOTIAAgentController a)
    {
        // assigns the agent controller and start action queride
        base.Initialize(a);
        // This must come before the limb loop, because LimbData.InitializeData reads
        // roomController from the handler.
        roomController = a.roomController as v015RoomController;

        // grab agent references n initialize them
        rig = Agent.Rig as AgentRigHumanoid;
        limbs = rig.Limbs;
        // MainLimbTransform must carry a HumanoidLimb, since MainLimb feeds every distance and
        // orientation value.
        MainLimb = MainLimbTransform.GetComponent<HumanoidLimb>();

        AllLimbData = new LimbData[limbs.Length];
        for (int i = 0; i < limbs.Length; i++)
        {
            AllLimbData[i] = new LimbData();
            AllLimbData[i].InitializeData(a, limbs[i]);
            // Each limb keeps a reference back to its own LimbData entry.
            limbs[i].LimbData = AllLimbData[i];
        }

        totalRewardTracker = new v015TotalRewardsTracker();
        totalRewardTracker.SetUp();
    }

    public void OnReset()
    {
        ReachedFinishLine = false;
        // The distance tracker restarts at the current position; then the totals are copied into
        // lastEpisodeTotalRewards and sent before ResetTracker clears them, and clearing first
        // would record empty totals.
        ChangeInDistanceToTarget.Reset(GetDistanceToTarget());
        
        // Tracking The Rewards
        lastEpisodeTotalRewards = "Cumulative Reward: " + totalRewardTracker.GetCumulativeReward().ToString() + "\n";
        lastEpisodeTotalRewards += totalRewardTracker.GetRewardTotalsString(true, true);
        totalRewardTracker.SendTotalRewardsToTensorboard(this.Agent);
        totalRewardTracker.ResetTracker();
        
    }

    public override void HandleFixedUpdate()
    {
        // this is so you can see the blue line shape of how the lean will be calculated
        UpdateCenterOrientationCube();
        // The cube has to move first, because observations are expressed in its frame.
        UpdateObservationData();
        // This must follow UpdateObservationData so it uses this step's DistanceToTargetPosition
        // and not the last step's.
        ChangeInDistanceToTarget.Update(DistanceToTargetPosition);
    }
    
    private void UpdateObservationData()
    {
        Vector3 CubeForward = orientationCube.transform.forward;
        Vector3 avgVelocity = rig.AvgVelocity;
        
        //Update all the easy to update observations
        remainingTime = roomController.timerTimeRemaining / roomController.MaxTimerTime;
        
        // This is the distance between two unit vectors, from 0 (same direction) to 2 (opposite);
        // a zero average velocity normalizes to zero and gives 1.
        DifferenceBetweenAvgAndGoalMovementDirection = Vector3.Distance(avgVelocity.normalized, CubeForward.normalized);
        AverageLimbVelocityInCubeWorldSpace = orientationCube.transform.InverseTransformDirection(avgVelocity);
        
        // The rotation that would turn the hip's forward onto the cube's forward; it is identity
        // when the hip already faces the finish.
        RotationDeltaBetweenMainLimbAndCubeForward = Quaternion.FromToRotation(MainLimb.transform.forward, CubeForward);
        DistanceToTargetPosition = Mathf.Abs(MainLimb.transform.position.x - GetTargetPosition().x);
        
        IsRedLight = roomController.DollController.isDeadly;
        // This is always the opposite of IsRedLight, yet both go to the sensor.
        IsGreenLight = !roomController.DollController.isDeadly;
        
        // The detector is looked up lazily under the rig's parent; if none is found,
        // DetectionLevel keeps its previous value. Resolving it before the limb loop lets
        // UpdateData use it on the same step.
        if (MovementThresholdDetector == null)
        {
            MovementThresholdDetector = this.rig.transform.parent.GetComponentInChildren<MovementThresholdDetector>();
        }

        if (MovementThresholdDetector != null)
        {
            // A detector level of 0.1 with the 0.2 divisor gives 0.5.
            DetectionLevel = MovementThresholdDetector.DetectionLevel / MaxGreatestMovementDetection;
        }

        TimeUntilDeadly = roomController.DollController.TimeUntilDeadly;
        // Negative times are clamped, so both timing observations are never below 0.
        if (TimeUntilDeadly < 0)
        {
            TimeUntilDeadly = 0f;
        }

        TimeUntilSafe = roomController.DollController.TimeUntilSafe;
        if (TimeUntilSafe < 0)
        {
            TimeUntilSafe = 0f;
        }
        

        foreach (var data in AllLimbData)
        {
            // This runs after the cube update, so limb values use this step's frame.
            data.UpdateData(Agent);
        }
    }

    /// <summary>
    /// Adds 15 agent values (Vector3 counts 3, Quaternion 4, the rest 1 each), then each limb's
    /// block in AllLimbData order. remainingTime is timerTimeRemaining over MaxTimerTime, so 30 of
    /// 60 gives 0.5.
    /// </summary>
    public override void AddObservation(VectorSensor sensor)
    {
        // 1 value
        sensor.AddObservation(remainingTime);
        
        sensor.AddObservation(DifferenceBetweenAvgAndGoalMovementDirection);
        sensor.AddObservation(AverageLimbVelocityInCubeWorldSpace);
        
        sensor.AddObservation(RotationDeltaBetweenMainLimbAndCubeForward);
        
        sensor.AddObservation(DistanceToTargetPosition);
        
        sensor.AddObservation(IsRedLight);
        sensor.AddObservation(IsGreenLight);
        sensor.AddObservation(DetectionLevel);

        sensor.AddObservation(TimeUntilDeadly);
        sensor.AddObservation(TimeUntilSafe);

        foreach (var data in AllLimbData)
        {
            data.AddObservation(sensor);
        }
    }

    public string GetObservationsAsString()
    {
        // This reads whatever the last UpdateObservationData stored, so before the first fixed
        // update it shows defaults.
        string r = "";
        r += "<b>Agent Observations</b>\n";
        r += "Remaining Time: " + remainingTime + "\n";
        r += "Difference Between Avg And Goal Movement Direction: " + DifferenceBetweenAvgAndGoalMovementDirection + "\n";
        r += "Average Limb Velocity In Cube World Space: " + AverageLimbVelocityInCubeWorldSpace + "\n";
        r += "Rotation Delta Between Main Limb And Cube Forward: " + RotationDeltaBetweenMainLimbAndCubeForward + "\n";
        r += "Distance To Target Position: " + DistanceToTargetPosition + "\n";
        r += "\n";
        r += "<b>Squid Game Observations</b>\n";
        r += "Is Red Light: " + IsRedLight + "\n";
        r += "Is Green Light: " + IsGreenLight + "\n";
        r += "Detection Level: " + DetectionLevel + "\n";
        r += "Time Until Deadly: " + TimeUntilDeadly + "\n";
        r += "Time Until Safe: " + TimeUntilSafe + "\n";
        r += "\n";
        
        foreach (var data in AllLimbData)
        {
            r += data.GetObservationsAsString();
        }
        
        return r;
    }

    private void OnDrawGizmos()
    {
        // Draws only in the editor, showing the x-only line from the hip toward the finish.
        DrawOrientationCube();
    }
}
