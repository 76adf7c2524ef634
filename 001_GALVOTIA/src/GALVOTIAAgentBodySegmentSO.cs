using GALVOTIA.Agent.Humanoid;
using UnityEngine;

[CreateAssetMenu(fileName = "GALVOTIA Agent BodySegment Scriptable Object", menuName = "Scriptable Objects/GALVOTIA Agent Scriptable Object", order = 1)]
public class GALVOTIAAgentBodySegmentSO : ScriptableObject
{
    [Header("Important Limbs")]
    public string mainSegmentName;
    public string randomizedSegmentName;
    
    [Header("All Limbs")]
    public BodySegmentData[] segmentDatas;
    
    // Accessor for this SO are visited once at game start. After this, values WILL NOT be updated when SO is edited in editor.
    // Do not edit the following value via code!
    public float maxJointSpring = 40000f;
    public float jointDampen = 5000f;
    public float maxJointForceLimit = 20000f;
    public float k_MaxAngularVelocity = 50f;

    public bool initialized { get; private set; }


    public void Initialize()
    {
        if (initialized)
        {
            // Don't initialize twice
            return;
        }

        initialized = true;
        foreach (var data in segmentDatas)
        {
            data.SetAgentSO(this);
        }
    }
}
