/*
 * Drives one physics body part of an agent: it caches its Rigidbody, joint and starting pose,
 * applies drive settings from BodySegmentData, turns actions in [-1,1] into a joint target
 * rotation and force, and writes its state to an ML-Agents sensor. SetData must run before the
 * joint and observation methods, which read Data. The collision callbacks keep a contact list and
 * a flag mask in step.
 */
using GALVOTIA.Agent;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class BodySegment : MonoBehaviour
{
    [HideInInspector] public Vector3 startingPos;
    [HideInInspector] public Quaternion startingRot;
    [HideInInspector] public float currentStrength; // currentStrength is the strength that joint is driven with
    [HideInInspector] public bool disabled; //from bodyPrefabs this enables / disables the bodyPart

    private GALVOTIA.Agent.Humanoid.AgentRigHumanoid rig;

    #region RigAccessProperties

    public GALVOTIAAgentController AgentController { get; private set; }
    public BodySegmentData Data { get; private set; } //data that rigController passed to each bodyPart
    public Rigidbody MyRigidbody { get; protected set; } // this rigidbody, may be null
    public ConfigurableJoint Joint { get; protected set; } // this configurableJoint, may be null

    #endregion

    #region CollisionDetection

    public CollisionType Collisions { get; protected set; }
    /// <summary>
    /// Holds one entry per open contact, duplicates included, so a type's flag is cleared only when
    /// its last contact ends.
    /// </summary>
    private readonly System.Collections.Generic.List<CollisionType> touching = new System.Collections.Generic.List<CollisionType>();

    #endregion

    private void Start() => Initialize();

    /// <summary>
    /// Runs from Start, or earlier from SetData. The starting pose is the local pose at that
    /// moment, and strength is reset to 0.
    /// </summary>
    public void Initialize()
    {
        MyRigidbody = GetComponent<Rigidbody>();
        Joint = GetComponent<ConfigurableJoint>();

        startingPos = transform.localPosition;
        startingRot = transform.localRotation;
        currentStrength = 0;
    }


    public void SetData(BodySegmentData data, GALVOTIAAgentController agentController)
    {
        Data = data;
        AgentController = agentController;

        if (MyRigidbody == null)
            Initialize();

        MyRigidbody.maxAngularVelocity = data.MaxAngularVelocity;
        if (Joint)
        {
            // The first drive allows the full force limit, but currentStrength stays 0 until
            // SetJointStrength runs, so observations report 0 strength until then.
            var jd = new JointDrive
            {
                positionSpring = data.MaxJointSpring,
                positionDamper = data.JointDampen,
                maximumForce = data.MaxJointForceLimit
            };
            Joint.slerpDrive = jd;
        }
    }

    public void SetJointTargetRotation(float x, float y, float z)
    {
        // Maps inputs from [-1,1] to [0,1], and Mathf.Lerp clamps, so values beyond ±1 land on a
        // limit. For example, x = 0 gives 0.5, the midpoint between the low and high X limits, and
        // y = 1 gives +angularYLimit.
        x = (x + 1f) * 0.5f;
        y = (y + 1f) * 0.5f;
        z = (z + 1f) * 0.5f;

        var xRot = Mathf.Lerp(Joint.lowAngularXLimit.limit, Joint.highAngularXLimit.limit, x);
        var yRot = Mathf.Lerp(-Joint.angularYLimit.limit, Joint.angularYLimit.limit, y);
        var zRot = Mathf.Lerp(-Joint.angularZLimit.limit, Joint.angularZLimit.limit, z);

        Joint.targetRotation = Quaternion.Euler(xRot, yRot, zRot);
    }

    /// <summary>
    ///  Sets the strength of the joint using the maximumForce on its JointDrive
    /// </summary>
    /// <param name="strength">Any value between [-1,+1].
    /// Negative values are invalid and will be set to positive.</param>
    public void SetJointStrength(float strength)
    {
        // Only the force cap scales, while spring and damper keep their data values. For example,
        // strength -0.5 with a limit of 1000 gives 500.
        var rawVal = Mathf.Abs(strength) * Data.MaxJointForceLimit;
        var jd = new JointDrive
        {
            positionSpring = Data.MaxJointSpring,
            positionDamper = Data.JointDampen,
            maximumForce = rawVal,
        };
        Joint.slerpDrive = jd;
        // Stored as raw force; AddObservations divides it by the limit again.
        currentStrength = jd.maximumForce;
    }

    /// <summary>
    /// Order and count must stay fixed for the model's input: 3 linear and 3 angular velocity
    /// values, then 3 position values unless this is mainSeg, then 4 rotation values and 1 strength
    /// unless this is a hand. A non-hand segment that is not mainSeg adds 14 values.
    /// </summary>
    public void AddObservations(Transform mainSeg, Unity.MLAgents.Sensors.VectorSensor sensor)
    {
        sensor.AddObservation(mainSeg.InverseTransformDirection(MyRigidbody.linearVelocity)); //bc this can be local, don't have to collect its position
        sensor.AddObservation(mainSeg.InverseTransformDirection(MyRigidbody.angularVelocity));
        if (transform != mainSeg)
            sensor.AddObservation(transform.localPosition);
        if (!Data.isHand)
        {
            sensor.AddObservation(transform.localRotation);
            sensor.AddObservation(currentStrength / Data.MaxJointForceLimit);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        var rand = new System.Random();
        var tag = collision.gameObject.tag;
        // The flags are a bitmask: a tag's bit stays set while any object with that tag touches.
        Collisions |= CollisionTypeHelper.TagToCollisionType(tag);
        // Recorded before the audio check below, so contact tracking works even with audio off.
        touching.Add(CollisionTypeHelper.TagToCollisionType(tag));

        if (Data.isChest)
        {
            if (tag is "ground" or "wall" or "obstacle")
            {
                AgentController.Rig?.Eyes?.PlayEyeAnimation("EyeClose");
            }
        }
        if(!RoomManager.Instance.GlobalRecordingSettings.UseAudio) return;
        if (tag == "ground" || tag == "wall" || tag == "obstacle") // Any physic object will have the correct tag
        {
            // Chest and hand contacts play head-hit sounds and feet play foot-hit sounds, while
            // other segments stay silent.
            if (Data.isChest || Data.isHand)
            {
                var r = rand.Next(1, 3); // Returns 1 or 2
                if (r == 1)
                    SoundProfile.Instance.headHit1.Play();
                else if (r == 2)
                    SoundProfile.Instance.headHit2.Play();
                else
                    SoundProfile.Instance.headHit3.Play();
            }
            else if (Data.isFoot)
            {
                var r = rand.Next(1, 5); // Returns 1, 2, 3, or 4
                var r2 = rand.Next(1, 2); // Returns 1
                if (r2 == 1)
                {
                    if (r == 1)
                        SoundProfile.Instance.footHit1.Play();
                    else if (r == 2)
                        SoundProfile.Instance.footHit2.Play();
                    else if (r == 3)
                        SoundProfile.Instance.footHit3.Play();
                    else if (r == 4)
                        SoundProfile.Instance.footHit4.Play();
                    else
                        SoundProfile.Instance.footHit5.Play();
                }
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        var type = CollisionTypeHelper.TagToCollisionType(collision.gameObject.tag);
        // Removes one matching entry. For example, two ground contacts give [G, G]; the first exit
        // leaves [G] and the flag set, and the second empties the list and clears the flag.
        touching.Remove(type);
        if (!touching.Contains(type))
            Collisions &= ~type;
    }
}
