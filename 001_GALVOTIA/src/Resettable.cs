/*
 * Returns an object to the position and rotation it had in Awake and stops its rigidbody motion,
 * and on recording sessions adds a TransformReplayableEntity to it. OnReset does nothing while
 * training randomization is enabled, while ResetObject always resets.
 */
using UnityEngine;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Recording.Replay.Types;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;

public class Resettable : MonoBehaviour, IResettable
{
    public Rigidbody Rb { get; private set; }
    private Vector3 startingPosition;
    private Quaternion startingRotation;
    private float minPitch = 0.8f;
    private float maxPitch = 1f;

    private IResettable[] resettables;
    private bool usingTrainingRandomization;
    [field: SerializeField] public string resettableId { get; private set; }

    void Awake()
    {
        if (SessionType.IsRecording)
        {
            gameObject.AddComponent<TransformReplayableEntity>();
        }
        startingPosition = transform.position;
        startingRotation = transform.rotation;
        Rb = GetComponent<Rigidbody>();
    }

    public void OnReset()
    {
        // EnableTrainingRandomization(true) turns this call into a no-op.
        if (usingTrainingRandomization)
            return;
        
        ResetObject();   
    }

    public void EnableTrainingRandomization(bool value)
    {
        usingTrainingRandomization = value;
    }
    
    public void ResetObject()
    {
        StopVelocity();
        transform.position = startingPosition;
        transform.rotation = startingRotation;
    }

    public void StopVelocity()
    {
        // Kinematic bodies and objects without a rigidbody are left as they are.
        if(Rb && !Rb.isKinematic) { 
            Rb.linearVelocity = Vector3.zero;
            Rb.angularVelocity = Vector3.zero;
        }
    }
}
