/*
 * Tracks the humanoid's chest for the reward modules and rooms: height above the rig root, time
 * spent low, the rig's orientation as signed angles, and chest velocity in the rig's frame.
 * Physics steps refresh height, ground time and rotation, while observation time refreshes
 * velocity and its change. The sensor receives height, local velocity and pitch offset from the
 * goal.
 */
using UnityEngine;
using Unity.MLAgents.Sensors;

public class ChestHandler : AgentHandler
{
    [SerializeField] private float standingChestHeight = .75f;
    [SerializeField] private float groundChestHeight = .3f;
    [SerializeField] private float timeGroundedToReset = 5f;
    [SerializeField] private float goalChestXRot = -15f;

    private float chestStartingHeight;
    private Rigidbody chestRb;
    private GALVOTIA.Agent.Humanoid.AgentRigHumanoid myRig;

    public float ChestHeight { get; private set; }
    /// <summary>
    /// With the defaults, a chest at 0.8 counts as standing and stable, one at 0.5 only as stable,
    /// and one at 0.2 as neither.
    /// </summary>
    public bool IsStanding => ChestHeight > standingChestHeight;
    public bool IsStable => ChestHeight > groundChestHeight;
    /// <summary>
    /// Counts only while the chest is not stable; it is cleared at each attempt start and read by
    /// rooms to reset an agent that stays down.
    /// </summary>
    public float TimeOnGround { get; private set; }
    public float TimeGroundedToReset => timeGroundedToReset;
    public Vector3 AgentSpawnPosition { get; private set; }
    public float ChestVelocityDifference { get; private set; }
    public Vector3 ChestVelocity { get; private set; } = Vector3.zero;
    public Vector3 ChestRotation { get; private set; } = Vector3.zero;
    public float GoalChestXRot => goalChestXRot;

    private Vector3 prevChestVelocity = Vector3.zero;

    public override int GetPriority() => 1;
    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
        myRig = a.Rig as GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
        // MainTransform is a bare orientation object with no body, so the chest is the first
        // Body limb.
        chestRb = myRig.GetLimbOfType(GALVOTIA.Agent.Humanoid.LimbType.Body).Rigidbody;
    }

    public override void HandleAttemptStart()
    {
        // Taken at attempt start, so FellOffReward measures drops from where this attempt began.
        AgentSpawnPosition = transform.position;
        TimeOnGround = 0;
    }

    public override void HandleFixedUpdate()
    {
        // Height above the rig's root, which ResetRig puts on the spawn point.
        ChestHeight = chestRb.position.y - myRig.transform.position.y;

        // No time accrues while the room is disabled or while FallFromSky recording is on.
        if (!IsStable && !Agent.roomController.RoomDisabled && !RoomManager.Instance.GlobalRecordingSettings.FallFromSky)
        {
            TimeOnGround += Time.fixedDeltaTime;
        }

        Vector3 rotation = myRig.MainTransform.rotation.eulerAngles;
        // eulerAngles come in [0, 360); each axis is mapped to (-180, 180], so a 345° tilt reads
        // -15°.
        for (int i = 0; i <= 2; i++)
        {
            rotation[i] = NormalizeAngle(rotation[i]);
        }
        ChestRotation = rotation;
    }

    public override void HandleObservation(ObsData obsData)
    {
        ChestVelocity = myRig.MainTransform.InverseTransformDirection(chestRb.linearVelocity);
        // Measured against the previous observation, not the previous physics step.
        ChestVelocityDifference = (ChestVelocity - prevChestVelocity).magnitude;
        prevChestVelocity = ChestVelocity;
    }

    public override void AddObservation(VectorSensor sensor)
    {
        sensor.AddObservation(ChestHeight);
        sensor.AddObservation(ChestVelocity);
        // Pitch relative to the goal, so 0 means the goal tilt, -15° by default.
        sensor.AddObservation(ChestRotation[0] - GoalChestXRot);
    }

    private float NormalizeAngle(float angle)
    {
        // An input of -370 gives -10 here, which is lifted to 350 and then returned as -10.
        float normalizedAngle = angle % 360f;
        if (normalizedAngle < 0f)
        {
            normalizedAngle += 360f;
            
        }
        if (normalizedAngle > 180f)
        {
            return normalizedAngle - 360f;
        }
        return normalizedAngle;
    }
}
