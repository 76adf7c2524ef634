using System;
using UnityEngine;

// This class stores the data of a specific body segment relevant for configuration. Use this instead of duplicating fields in many GALVOTIAAgentController subclasses!
// At your option you can also refrain from editing variables here and edit an assigned GALVOTIAAgentSO (with GALVOTIAAgentController) instead, which takes precedence if assigned. We recommend this change for new projects where most, if not all, GALVOTIA.Agents refer to the same ScriptableObject becuase it's cleaner that way. The ScriptableObject also provides some convenience methods for changing or even randomizing the values of attached bodySegmentDatas at game time.
[Serializable]
public class BodySegmentData
{
    // Set via GALVOTIAAgentSO (GALVOTIAAgentController). Needs to be accessed via property!
    private GALVOTIAAgentBodySegmentSO agentBodySegmentSo;
    // Set in agent inspector - if not set, it will search for a body segment with the same AND will set this string accordingly
    // If you have limbs with identical names (may happen with humanoid models), this approach might break!
    // Because of this you can set this string as well
    // This is the only value that never retrieves a value from an GALVOTIAAgentSO because body segments are completely different across agent morphologies
    public string segmentName;
    // Set in agent inspector - DOF - is rotate around this axis possible?
    public bool IsXDof;
    public bool IsYDof;
    public bool IsZDof;
    // Setting the following value SHOULD be done via Unity's custom editor. DO NOT set these values at runtime except you know what you are doing.
    [SerializeField] private SN<float> maxJointSpringNullable;
    [SerializeField] private SN<float> jointDampenNullable;
    [SerializeField] private SN<float> maxJointForceLimitNullable;
    [SerializeField] private SN<float> k_MaxAngularVelocityNullable;

    [SerializeField] private bool isRandomized;

    // Determines if this bodySegment should be randomized in its starting joint direction or not
    public bool IsRandomized => isRandomized;
    
    public bool isChest => this.segmentType == SegmentType.CHEST;
    public bool isHand => this.segmentType == SegmentType.HAND;
    public bool isFoot => this.segmentType == SegmentType.FOOT;

    // Do not edit during runtime. Assigned automatically on Awake. you may use these values. you do not need to - since everything is done via visiting at init, you can also just use GALVOTIAAgentController derivates to define these fields. Only use one method or the other.
    public SegmentType segmentType;
    
    public float MaxJointSpring
    {
        get
        {
            if (agentBodySegmentSo == null)
            {
                Debug.LogError("BodySegmentData: No GALVOTIAAgentSO assigned. Don't access this value early!");
            }
            return maxJointSpringNullable.HasValue ? maxJointSpringNullable.Value : (agentBodySegmentSo?.maxJointSpring ?? 40000f);
        }
    }

    public float JointDampen
    {
        get
        {
            if (agentBodySegmentSo == null)
            {
                Debug.LogError("BodySegmentData: No GALVOTIAAgentSO assigned. Don't access this value early!");
            }
            return jointDampenNullable.HasValue ? jointDampenNullable.Value : (agentBodySegmentSo?.jointDampen ?? 5000f);
        }
    }

    public float MaxJointForceLimit
    {
        get
        {
            if (agentBodySegmentSo == null)
            {
                Debug.LogError("BodySegmentData: No GALVOTIAAgentSO assigned. Don't access this value early!");
            }
            return maxJointForceLimitNullable.HasValue ? maxJointForceLimitNullable.Value : (agentBodySegmentSo?.maxJointForceLimit ?? 20000f);
        }
    }

    public float MaxAngularVelocity
    {
        get
        {
            if (agentBodySegmentSo == null)
            {
                Debug.LogError("BodySegmentData: No GALVOTIAAgentSO assigned. Don't access this value early!");
            }
            return k_MaxAngularVelocityNullable.HasValue ? k_MaxAngularVelocityNullable.Value : (agentBodySegmentSo?.k_MaxAngularVelocity ?? 50f);
        }
    }

    public void SetAgentSO(GALVOTIAAgentBodySegmentSO agentBodySegmentSo)
    {
        if (this.agentBodySegmentSo == null)
        {
            this.agentBodySegmentSo = agentBodySegmentSo;
        }
        else
        {
            Debug.LogError("BodySegmentData: GALVOTIAAgentSO assigned. Don't touch this value post-Initialization!");
        }
    }

    public static void ResetLimb(BodySegment seg)
    {
        seg.transform.localPosition = seg.startingPos;
        seg.transform.localRotation = seg.startingRot;

        seg.MyRigidbody.linearVelocity = Vector3.zero;
        seg.MyRigidbody.angularVelocity = Vector3.zero;
        if (seg.Data.IsRandomized)
        {
            seg.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-30, 30), 0);
        }
    }
}
